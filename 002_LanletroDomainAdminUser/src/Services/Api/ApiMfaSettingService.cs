/*
 * Calls the customer database API to turn two-factor authentication on or off for a batch of
 * users, to read one user's setting, and to list the users who have it enabled. Batch results go
 * through the shared mapping in ApiAdminAuthorizationService, so a missing body becomes a failure
 * result.
 */
using System.Net.Http.Json;
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Domain.AdminUser.Services.Api.Dtos;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.Api;

/// <summary>
/// IMfaSettingService の実サーバー実装。
/// customerdb-api の管理者 MFA 一括操作・単一ユーザー取得・一覧取得エンドポイントを呼ぶ。
/// </summary>
internal sealed class ApiMfaSettingService : ApiClientBase, IMfaSettingService
{
    public ApiMfaSettingService(HttpClient httpClient) : base(httpClient) { }

    public async Task<AdminActionResult> EnableMfaAsync(IEnumerable<UserId> userIds, CancellationToken ct = default)
    {
        // Enable and disable send the same request shape; only the endpoint path differs.
        var request = new UserIdsRequestDto { UserIds = [.. userIds] };
        var dto = await PostAsync<UserIdsRequestDto, AdminActionResultDto>(
            "api/customerdb/admin/two-factor/enable", request, ct);
        return ApiAdminAuthorizationService.MapResult(dto);
    }

    public async Task<AdminActionResult> DisableMfaAsync(IEnumerable<UserId> userIds, CancellationToken ct = default)
    {
        var request = new UserIdsRequestDto { UserIds = [.. userIds] };
        var dto = await PostAsync<UserIdsRequestDto, AdminActionResultDto>(
            "api/customerdb/admin/two-factor/disable", request, ct);
        return ApiAdminAuthorizationService.MapResult(dto);
    }

    public async Task<bool> IsMfaEnabledAsync(UserId userId, CancellationToken ct = default)
    {
        var id = userId.RequiredValue(nameof(userId));
        var result = await GetAsync<TwoFactorSettingResponse>(
            $"api/customerdb/users/{Uri.EscapeDataString(id)}/two-factor", ct);
        // The per-user endpoint reports the flag as IsRequired; a missing body is treated as
        // disabled.
        return result?.IsRequired ?? false;
    }

    public async Task<IReadOnlyList<string>> GetMfaEnabledUserIdsAsync(CancellationToken ct = default)
    {
        var result = await GetAsync<List<string>>(
            "api/customerdb/admin/two-factor/enabled", ct);
        // A missing body becomes an empty list, so callers never receive null.
        return result ?? new List<string>();
    }

    // ---- private DTO ---------------------------------------------------

    private sealed class TwoFactorSettingResponse
    {
        public bool IsRequired { get; set; }
    }
}
