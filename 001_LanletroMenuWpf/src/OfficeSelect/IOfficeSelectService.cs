using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;

namespace Lanletro.Menu.Wpf.OfficeSelect;

/// <summary>
/// 旧ユーザー選択 UI を Popup として表示する開局選択サービス。
/// </summary>
public interface IOfficeSelectService
{
    /// <summary>
    /// The result may be null, so callers must handle getting no office back.
    /// </summary>
    Task<GallenoDto?> SelectAsync(LegacyOfficeSelectSource source);
}
