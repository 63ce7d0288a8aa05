/*
 * Read side of app settings: scale, customer, user, display name and login state. It implements
 * INotifyPropertyChanged and also has a separate LoginStateChanged event.
 */
using System.ComponentModel;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Settings;

/// <summary>
/// アプリ設定（表示倍率・ログインユーザー情報）を参照するサービス
/// </summary>
public interface IAppSettingsService : INotifyPropertyChanged
{
    double CurrentScale { get; }

    /// <summary>
    /// Within this contract, ChangeScale is the only member that changes state.
    /// </summary>
    void ChangeScale(double scale);

    CustomerId CustomerId { get; }

    UserId UserId { get; }

    string DisplayName { get; }

    string AspName { get; }

    bool IsAsp { get; }

    bool IsLoggedIn { get; }

    event Action? LoginStateChanged;
}
