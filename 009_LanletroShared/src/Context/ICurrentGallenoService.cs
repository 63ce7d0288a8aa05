/*
 * Exposes the current office as a GallenoDto and lets callers replace it.
 */
using System.ComponentModel;
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Context;

/// <summary>
/// ログイン中の事業所。変更は PropertyChanged で通知する。
/// </summary>
public interface ICurrentGallenoService : INotifyPropertyChanged
{
    GallenoDto CurrentGalleno { get; }

    void ChangeCurrentGalleno(GallenoDto currentGalleno);
}
