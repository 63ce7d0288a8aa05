/*
 * Serves a fixed list of four sample users and a fixed account limit for stub or demo mode,
 * without any network calls. The first row stands for the signed-in user and takes its id,
 * customer id and display name from app settings where they are present.
 */
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Shared.Settings;

namespace Lanletro.Domain.AdminUser.Services.InMemory;

/// <summary>
/// AdminUserListService のインメモリ実装（Stub/デモモード用）。
/// </summary>
internal sealed class InMemoryAdminUserListService : IAdminUserListService
{
    private readonly IAppSettingsService _appSettings;

    public InMemoryAdminUserListService(IAppSettingsService appSettings)
    {
        _appSettings = appSettings;
    }

    public Task<IReadOnlyList<AdminUserListItem>> GetUserListAsync(CancellationToken ct = default)
    {
        // 設定に UserId/CustomerId が無い場合は stub-user-01 / 00000000 を使う
        var stubUserId = string.IsNullOrEmpty(_appSettings.UserId)
            ? Shared.ValueObjects.UserId.FromRaw("stub-user-01")
            : _appSettings.UserId;
        var stubCustomerId = string.IsNullOrEmpty(_appSettings.CustomerId)
            ? Shared.ValueObjects.CustomerId.FromRaw("00000000")
            : _appSettings.CustomerId;

        // Machine names and MFA flags here are hard-coded, so enabling MFA or removing a PC
        // through the other in-memory stubs does not change this list.
        var items = new List<AdminUserListItem>
        {
            new()
            {
                // Only this row sets IsOwn; the other three rows leave it unset.
                UserId = stubUserId,
                DisplayName = string.IsNullOrEmpty(_appSettings.DisplayName) ? "自分" : _appSettings.DisplayName,
                Mail = "me@example.com",
                UserPrincipalName = "me@example.com",
                CustomerId = stubCustomerId,
                MachineName = "MY-PC",
                IsAdmin = true,
                IsMfaEnabled = true,
                IsOwn = true
            },
            new()
            {
                UserId = Shared.ValueObjects.UserId.FromRaw("stub-user-02"),
                DisplayName = "山田 太郎",
                Mail = "taro@example.com",
                UserPrincipalName = "taro@example.com",
                CustomerId = stubCustomerId,
                MachineName = "PC-TARO",
                IsAdmin = false,
                IsMfaEnabled = false
            },
            new()
            {
                UserId = Shared.ValueObjects.UserId.FromRaw("stub-user-03"),
                DisplayName = "佐藤 花子",
                Mail = "hanako@example.com",
                UserPrincipalName = "hanako@example.com",
                CustomerId = stubCustomerId,
                MachineName = null,
                IsAdmin = true,
                IsMfaEnabled = true
            },
            new()
            {
                UserId = Shared.ValueObjects.UserId.FromRaw("stub-user-04"),
                DisplayName = "鈴木 次郎",
                Mail = "jiro@example.com",
                UserPrincipalName = "jiro@example.com",
                CustomerId = stubCustomerId,
                MachineName = "PC-JIRO",
                IsAdmin = false,
                IsMfaEnabled = true
            }
        };
        // A new list is built on each call, so edits made to returned items do not carry over to
        // the next call.
        return Task.FromResult<IReadOnlyList<AdminUserListItem>>(items);
    }

    /// <summary>
    /// The limit is a constant 10 regardless of settings.
    /// </summary>
    public Task<int> GetAccountLimitAsync(CancellationToken ct = default)
        => Task.FromResult(10);
}
