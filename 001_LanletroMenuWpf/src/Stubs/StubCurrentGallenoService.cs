using Lanletro.Shared.Context;
using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;
using System.ComponentModel;

namespace Lanletro.Menu.Wpf.Stubs;

/// <summary>
/// 바로가기 창 전용 ICurrentGallenoService 스텁.
/// BootstrapperService가 이미 설정한 CurrentJgy를 유지하므로 빈 구현으로 충분합니다.
/// </summary>
internal sealed class StubCurrentGallenoService : ICurrentGallenoService
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Every read returns this same default-valued instance.
    /// </summary>
    public GallenoDto CurrentGalleno { get; } = new GallenoDto(
        default(GallenoSeq), default(GallenoCode), "", "", false);

    /// <summary>
    /// Ignores its argument; CurrentGalleno never changes and PropertyChanged is never raised.
    /// </summary>
    public void ChangeCurrentGalleno(GallenoDto currentGalleno) { }
}
