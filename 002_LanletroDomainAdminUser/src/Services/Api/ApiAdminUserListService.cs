/*
 * Builds the administrator screen's user list by fetching directory users, marking which row is
 * the signed-in user, and then filling in each user's two-factor status from a second API reached
 * through a named HTTP client. The two-factor lookup is optional: when it fails, the list still
 * comes back with IsMfaEnabled left null, so the screen can show it as unknown instead of failing.
 * The account limit is read from the system database API through another named client.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Users;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.Api;

/// <summary>
/// IAdminUserListService の実サーバー実装。
/// systemdb-api からユーザー一覧（DirectoryUserDto[]）を取得し、
/// customerdb-api から userId → 二段階認証状態のマップを取得して
/// IsMfaEnabled を合成します。
/// </summary>
internal sealed class ApiAdminUserListService : IAdminUserListService
{
    /// <summary>
    /// Names of the HttpClient registrations this class looks up through the factory; registration
    /// must use the same strings.
    /// </summary>
    internal const string SystemDbClientName   = "AdminUser:SystemDb";
    internal const string CustomerDbClientName = "AdminUser:CustomerDb";

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IUserDirectoryClient _userDirectory;
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiAdminUserListService> _logger;

    public ApiAdminUserListService(
        IHttpClientFactory httpClientFactory,
        IUserDirectoryClient userDirectory,
        IAppSettingsService appSettings,
        ILogger<ApiAdminUserListService> logger)
    {
        _httpClientFactory = httpClientFactory;
        _userDirectory = userDirectory;
        _appSettings = appSettings;
        _logger = logger;
    }

    public async Task<IReadOnlyList<AdminUserListItem>> GetUserListAsync(CancellationToken ct = default)
    {
        _logger.LogDebug("ユーザー一覧の取得を開始します。");

        var directoryUsers = await _userDirectory.GetUsersAsync(ct);
        _logger.LogDebug("systemdb-api から {Count} 件取得しました。", directoryUsers.Count);

        // An empty or missing configured user id means no row is flagged as the user's own.
        var me = _appSettings.UserId;
        var items = directoryUsers.Select(d => new AdminUserListItem
        {
            UserId              = d.UserId,
            DisplayName         = d.DisplayName,
            Mail                = d.Mail,
            UserPrincipalName   = d.UserPrincipalName,
            CustomerId          = d.CustomerId,
            AccountEnabled      = d.AccountEnabled,
            MachineName         = d.MachineName,
            IsAdmin             = d.IsAdmin,
            IsMfaEnabled        = null,
            IsOwn               = !string.IsNullOrEmpty(me) && d.UserId == me,
        }).ToList();

        // With no users there is nothing to look up, so the second API call is skipped.
        if (items.Count == 0)
        {
            _logger.LogDebug("ユーザー一覧は 0 件です。MFA 状態取得をスキップします。");
            return items;
        }

        var mfaMap = await TryGetTwoFactorStatusesAsync(items.Select(i => i.UserId).ToArray(), ct);
        if (mfaMap is null)
        {
            _logger.LogDebug("customerdb-api から MFA 状態を取得できませんでした。{Count} 件を IsMfaEnabled=null で返却します。", items.Count);
            LogItems(items);
            return items;
        }

        // Users absent from a successful map are shown as false, not null, so null only ever means
        // the whole lookup failed.
        foreach (var item in items)
            item.IsMfaEnabled = mfaMap.TryGetValue(item.UserId.RequiredValue("item.UserId"), out var v) ? v : false;

        _logger.LogDebug("ユーザー一覧の取得を完了しました。総件数={Total}, MFA状態取得済={MfaResolved}", items.Count, mfaMap.Count);
        LogItems(items);
        return items;
    }

    private void LogItems(IReadOnlyList<AdminUserListItem> items)
    {
        // Returning early avoids formatting one message per user when debug output is off.
        if (!_logger.IsEnabled(LogLevel.Debug)) return;
        foreach (var item in items)
        {
            _logger.LogDebug(
                "ユーザー: UserId={UserId}, DisplayName={DisplayName}, Mail={Mail}, CustomerId={CustomerId}, MachineName={MachineName}, IsAdmin={IsAdmin}, IsMfaEnabled={IsMfaEnabled}, IsOwn={IsOwn}",
                item.UserId, item.DisplayName, item.Mail, item.CustomerId, item.MachineName ?? "(none)", item.IsAdmin, item.IsMfaEnabled?.ToString() ?? "(unknown)", item.IsOwn);
        }
    }

    public async Task<int> GetAccountLimitAsync(CancellationToken ct = default)
    {
        var client = _httpClientFactory.CreateClient(SystemDbClientName);
        // Unlike the two-factor lookup, this call has no catch, so HTTP or JSON errors reach the
        // caller.
        return await client.GetFromJsonAsync<int>("api/adminuser/account-limit", ct);
    }

    /// <summary>
    /// customerdb-api の GET /api/customerdb/two-factor/statuses を呼び、
    /// userId → IsMfaEnabled のマップを返します。失敗時は null。
    /// </summary>
    private async Task<IReadOnlyDictionary<string, bool>?> TryGetTwoFactorStatusesAsync(
        IReadOnlyList<UserId> userIds,
        CancellationToken ct)
    {
        // Any exception, including cancellation through ct, is logged as a warning and turned into
        // null, which the caller reads as status unknown.
        try
        {
            var client = _httpClientFactory.CreateClient(CustomerDbClientName);
            // All ids are joined with commas and then escaped as one value, so the commas travel
            // as %2C; for two ids whose text is a and b, the query becomes userIds=a%2Cb.
            var idsParam = Uri.EscapeDataString(string.Join(',', userIds));
            return await client.GetFromJsonAsync<Dictionary<string, bool>>(
                $"api/customerdb/two-factor/statuses?userIds={idsParam}", ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "二段階認証状態の取得に失敗しました。IsMfaEnabled は null として表示します。");
            return null;
        }
    }
}
