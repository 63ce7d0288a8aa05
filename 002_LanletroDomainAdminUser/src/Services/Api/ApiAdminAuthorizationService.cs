/*
 * Calls the admin-user HTTP API to check administrator status for the current user, one user or a
 * batch, to grant or revoke administrator rights for a set of users, and to count active
 * administrators. Batch calls send the ids as a JSON body, and action results pass through
 * MapResult, which the MFA and PC-registration clients also reuse.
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
/// IAdminAuthorizationService の実サーバー実装。adminuser-api への通信を行います。
/// </summary>
internal sealed class ApiAdminAuthorizationService : ApiClientBase, IAdminAuthorizationService
{
    public ApiAdminAuthorizationService(HttpClient httpClient) : base(httpClient) { }

    public async Task<bool> IsAdminAsync(CancellationToken ct = default)
    {
        var result = await GetAsync<IsAdminDto>("api/adminuser/admin/me", ct);
        // A missing response body counts as not an administrator rather than as an error.
        return result?.IsAdmin ?? false;
    }

    public async Task<bool> IsAdminAsync(UserId userId, CancellationToken ct = default)
    {
        // The id is escaped so characters such as '/' or '?' stay inside a single path segment.
        var id = userId.RequiredValue(nameof(userId));
        var result = await GetAsync<IsAdminDto>(
            $"api/adminuser/admin/{Uri.EscapeDataString(id)}", ct);
        return result?.IsAdmin ?? false;
    }

    public async Task<IReadOnlyDictionary<UserId, bool>?> GetAdminInquiryAsync(
        IEnumerable<UserId> userIds, CancellationToken ct = default)
    {
        // The ids are copied into the request once, so a lazy sequence is enumerated only here.
        var request = new UserIdsRequestDto { UserIds = [.. userIds] };
        var result = await PostAsync<UserIdsRequestDto, Dictionary<string, bool>>(
            "api/adminuser/admin/inquiry", request, ct);
        // Keys come back as raw strings and are wrapped with UserId.FromRaw; a null body yields an
        // empty dictionary, so this code never returns null despite the nullable return type.
        return result?.ToDictionary(kv => UserId.FromRaw(kv.Key), kv => kv.Value) ?? new Dictionary<UserId, bool>();
    }

    public async Task<AdminActionResult> GrantAdminAsync(IEnumerable<UserId> userIds, CancellationToken ct = default)
    {
        var request = new UserIdsRequestDto { UserIds = [.. userIds] };
        var dto = await PostAsync<UserIdsRequestDto, AdminActionResultDto>(
            "api/adminuser/admin/grant", request, ct);
        return MapResult(dto);
    }

    public async Task<AdminActionResult> RevokeAdminAsync(IEnumerable<UserId> userIds, CancellationToken ct = default)
    {
        var request = new UserIdsRequestDto { UserIds = [.. userIds] };
        var dto = await PostAsync<UserIdsRequestDto, AdminActionResultDto>(
            "api/adminuser/admin/revoke", request, ct);
        return MapResult(dto);
    }

    public async Task<int> CountActiveAdminsAsync(CancellationToken ct = default)
        => await GetAsync<int>("api/adminuser/admin/count", ct);

    /// <summary>
    /// Turns a null DTO into a failure result carrying a fixed message, so callers always get an
    /// AdminActionResult rather than null.
    /// </summary>
    internal static AdminActionResult MapResult(AdminActionResultDto? dto)
        => dto is not null
            ? new AdminActionResult(dto.Success, dto.AffectedCount, dto.SkippedUserIds, dto.ErrorMessage)
            : AdminActionResult.Fail("API から結果が返りませんでした。");

    // ---- private ---------------------------------------------------

    private sealed class IsAdminDto
    {
        public bool IsAdmin { get; set; }
    }
}
