using Lanletro.Domain.AdminUser.Models;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Domain.Home.Features.Menu;
using Lanletro.Menu.Wpf.LayoutSize;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.Logout;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.Stubs;

/// <summary>レイアウトサイズサービスの null 実装</summary>
internal sealed class StubLayoutSizeService : ILayoutSizeService
{
    /// <summary>
    /// Completes at once; no layout is applied and nothing is saved for any user or index.
    /// </summary>
    public Task ApplyAsync() => Task.CompletedTask;
    public Task SaveAsync(UserId userId, int index) => Task.CompletedTask;
}

/// <summary>ホームメニューサービスの null 実装</summary>
internal sealed class StubHomeMenuService : IHomeMenuService
{
    /// <summary>
    /// An empty list, so a home menu built from it shows no domains.
    /// </summary>
    public Task<IReadOnlyList<HomeMenuDomain>> GetMenuDomainsAsync() =>
        Task.FromResult<IReadOnlyList<HomeMenuDomain>>(Array.Empty<HomeMenuDomain>());

    public IReadOnlyList<HomeMenuDomain> GetAllDomainDefinitions() => Array.Empty<HomeMenuDomain>();

    /// <summary>
    /// A new empty set on each call, so every domain ID counts as not visible.
    /// </summary>
    public Task<IReadOnlySet<string>> GetVisibleDomainIdsAsync() =>
        Task.FromResult<IReadOnlySet<string>>(new HashSet<string>());
}

/// <summary>NavigationHistory の null 実装</summary>
internal sealed class StubNavigationHistory : INavigationHistory
{
    public NavigationLocation? Current => null;
    public bool CanGoBack => false;
    public bool CanGoForward => false;
    /// <summary>
    /// One empty array per instance, created at construction and never changed.
    /// </summary>
    public IReadOnlyList<NavigationLocation> History { get; } = Array.Empty<NavigationLocation>();
    /// <summary>
    /// Declared to satisfy the interface but never raised, because no method here changes the
    /// history.
    /// </summary>
    public event Action? HistoryChanged;

    public void Push(NavigationLocation location) { }
    public void ReplaceCurrent(NavigationLocation location) { }
    /// <summary>
    /// Null results agree with CanGoBack and CanGoForward being false.
    /// </summary>
    public NavigationLocation? GoBack() => null;
    public NavigationLocation? GoForward() => null;
    public void CommitPending() { }
    public void Clear() { }
}

/// <summary>レガシーシステム情報の null 実装</summary>
internal sealed class StubLegacySystemService : ILegacySystemService
{
    public string Validate() => string.Empty;
    /// <summary>
    /// The "0" flag agrees with IsAsp returning false.
    /// </summary>
    public string AspFlg => "0";
    public bool IsAsp => false;
    public CustomerId CustomerId => CustomerId.FromRaw(string.Empty);
    public string MicrosoftEntraId => string.Empty;
    public string AccessToken => string.Empty;
    public string ApliDirectory => string.Empty;
    public string SettingDirectory => string.Empty;
    public string DataDirectory => string.Empty;
    public string HelpDirectory => string.Empty;
    public string FormDirectory => string.Empty;
    public string Edition => string.Empty;
    public bool IsDemoMode => false;
    public string Galleno => string.Empty;
    public string Version => string.Empty;
    public string DateCheck => "0";
    public string ExpirationDate => string.Empty;
    public string AspUserName => string.Empty;
    public string ClientPcName => string.Empty;
    public string ApiWebUrl => string.Empty;
    public string Kijunbi => string.Empty;
    public DateFormat DateFormat => DateFormat.Wareki;

    public string GetIniValue(string filePath, string section, string key) => string.Empty;
    /// <summary>
    /// False for every customer ID, including an empty one.
    /// </summary>
    public bool HasCustomerSpecificMenu(CustomerId customerId) => false;
    public string GetCustomerSpecificMenuName(CustomerId customerId) => string.Empty;
    /// <summary>
    /// Returns null rather than an empty string, unlike the other string members here, so callers
    /// must handle null.
    /// </summary>
    public string? GetRdpUserName() => null;
}

/// <summary>未保存データ破棄確認の null 実装</summary>
internal sealed class StubLogoutGuard : ILogoutGuard
{
    /// <summary>
    /// Always reports logout as allowed with no confirmation shown, so logout is never blocked.
    /// </summary>
    public Task<(bool Proceed, bool ShowedConfirm)> ConfirmIfDirtyAsync() =>
        Task.FromResult((true, false));
}

/// <summary>
/// 管理者権限サービスの null 実装。
/// </summary>
internal sealed class StubAdminAuthorizationService : IAdminAuthorizationService
{
    /// <summary>
    /// Both overloads report false, so the current user and any given user are treated as
    /// non-administrators.
    /// </summary>
    public Task<bool> IsAdminAsync(CancellationToken ct = default) =>
        Task.FromResult(false);

    public Task<bool> IsAdminAsync(UserId userId, CancellationToken ct = default) =>
        Task.FromResult(false);

    /// <summary>
    /// The dictionary is empty, so it has no entry for any requested user and lookups miss rather
    /// than yield false.
    /// </summary>
    public Task<IReadOnlyDictionary<UserId, bool>> GetAdminInquiryAsync(
        IEnumerable<UserId> userIds, CancellationToken ct = default) =>
        Task.FromResult<IReadOnlyDictionary<UserId, bool>>(
            new Dictionary<UserId, bool>());

    /// <summary>
    /// Reports failure instead of silent success, so callers can see that no grant happened; revoke
    /// returns the same message.
    /// </summary>
    public Task<AdminActionResult> GrantAdminAsync(
        IEnumerable<UserId> userIds, CancellationToken ct = default) =>
        Task.FromResult(AdminActionResult.Fail("B-2c スタブ: 未実装"));

    public Task<AdminActionResult> RevokeAdminAsync(
        IEnumerable<UserId> userIds, CancellationToken ct = default) =>
        Task.FromResult(AdminActionResult.Fail("B-2c スタブ: 未実装"));

    /// <summary>
    /// Zero active administrators, consistent with IsAdminAsync always returning false.
    /// </summary>
    public Task<int> CountActiveAdminsAsync(CancellationToken ct = default) =>
        Task.FromResult(0);
}
