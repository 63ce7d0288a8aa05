/*
 * Calls the admin-user API to remove PC registrations for a batch of users and to fetch the map of
 * linked machine names, sharing its result mapping with ApiAdminAuthorizationService.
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
/// IPcRegistrationService の実サーバー実装。
/// adminuser-api の管理者 PC 登録削除・machine_name 一覧エンドポイントを呼ぶ。
/// </summary>
internal sealed class ApiPcRegistrationService : ApiClientBase, IPcRegistrationService
{
    public ApiPcRegistrationService(HttpClient httpClient) : base(httpClient) { }

    public async Task<AdminActionResult> RemovePcRegistrationAsync(
        IEnumerable<UserId> userIds,
        CancellationToken ct = default)
    {
        var request = new UserIdsRequestDto { UserIds = [.. userIds] };
        var dto = await PostAsync<UserIdsRequestDto, AdminActionResultDto>(
            "api/adminuser/pc/remove", request, ct);
        // A null response is mapped to a failure result, not an exception.
        return ApiAdminAuthorizationService.MapResult(dto);
    }

    public async Task<IReadOnlyDictionary<string, string>> GetLinkedMachinesAsync(CancellationToken ct = default)
    {
        var result = await GetAsync<Dictionary<string, string>>("api/adminuser/pc", ct);
        // A missing body becomes an empty dictionary rather than null.
        return result ?? new Dictionary<string, string>();
    }
}
