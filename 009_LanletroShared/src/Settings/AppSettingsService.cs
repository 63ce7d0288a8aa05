/*
 * Holds per-PC settings in memory and notifies bound views. Scale, customer, user and display name
 * all change through Set, which raises PropertyChanged only on a real change. Login state has its
 * own path that also raises LoginStateChanged. AspName and IsAsp are read from the legacy-system
 * service on each access and never raise change events.
 */
using System.ComponentModel;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Settings;

/// <summary>
/// PC 単位のアプリ設定（表示倍率・ログイン中の利用者）。
/// 起動処理が <see cref="IAppSettingsInitializer"/> で書き込み、画面は <see cref="IAppSettingsService"/> で読む。
/// ASP（サーバ配信）かどうかとその利用者名は旧システムの設定から読む。
/// </summary>
public sealed class AppSettingsService : IAppSettingsService, IAppSettingsInitializer
{
    private readonly ILegacySystemService _legacy;

    public AppSettingsService(ILegacySystemService legacy)
    {
        _legacy = legacy;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public event Action? LoginStateChanged;

    public double CurrentScale { get; private set; } = 1.0;

    /// <summary>
    /// Starts as default, i.e. CustomerId.Empty with a null Value, until Initialize or SetUserInfo
    /// runs.
    /// </summary>
    public CustomerId CustomerId { get; private set; }

    public UserId UserId { get; private set; }

    public string DisplayName { get; private set; } = string.Empty;

    public string AspName => _legacy.AspUserName;

    public bool IsAsp => _legacy.IsAsp;

    public bool IsLoggedIn { get; private set; }

    public void ChangeScale(double scale) => Set(CurrentScale, scale, v => CurrentScale = v, nameof(CurrentScale));

    public void Initialize(double scale, CustomerId customerId)
    {
        // Goes through ChangeScale, so an initial scale raises the same notification as a later
        // change.
        ChangeScale(scale);
        Set(CustomerId, customerId, v => CustomerId = v, nameof(CustomerId));
    }

    public void SetLoggedIn(bool isLoggedIn)
    {
        // A call with the current value does nothing, so LoginStateChanged fires only on a real
        // transition, after PropertyChanged.
        if (IsLoggedIn == isLoggedIn) return;
        IsLoggedIn = isLoggedIn;
        OnPropertyChanged(nameof(IsLoggedIn));
        LoginStateChanged?.Invoke();
    }

    public void SetUserInfo(CustomerId customerId, UserId userId, string displayName)
    {
        // Each field is compared on its own, so a call that changes only DisplayName raises a
        // single PropertyChanged for DisplayName.
        Set(CustomerId, customerId, v => CustomerId = v, nameof(CustomerId));
        Set(UserId, userId, v => UserId = v, nameof(UserId));
        Set(DisplayName, displayName, v => DisplayName = v, nameof(DisplayName));
    }

    // Stores the value and raises PropertyChanged only when it differs from the current one.
    private void Set<T>(T current, T value, Action<T> store, string name)
    {
        // Uses default equality, which compares record structs such as CustomerId by value.
        if (EqualityComparer<T>.Default.Equals(current, value)) return;
        store(value);
        OnPropertyChanged(name);
    }

    private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
