/*
 * Deletes users across two HTTP back ends, using named clients from IHttpClientFactory. A
 * preflight call asks the system DB whether the deletion would still leave an administrator.
 * QueueDeleteAsync then runs the system-DB delete, which returns a queue row with per-user
 * results. It forwards only the users that succeeded there to the customer DB, and finalizes the
 * queue row only when that second step did not fail. Rows that were never finalized are read back
 * by GetActiveDeleteRequestsAsync. The class keeps no state of its own beyond the factory and
 * logger.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Domain.AdminUser.Services.Api.Dtos;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.Api;

/// <summary>
/// HTTP 経由で SystemDBApi / CustomerDBApi を操作する IUserDeleteService 実装。
/// </summary>
internal sealed class ApiUserDeleteService : IUserDeleteService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<ApiUserDeleteService> _logger;

    /// <summary>SystemDB 操作用 HTTP クライアント名。</summary>
    private const string SystemDbClientName = "AdminUser:SystemDb";

    /// <summary>CustomerDB 操作用 HTTP クライアント名。</summary>
    private const string CustomerDbClientName = "AdminUser:CustomerDb";

    public ApiUserDeleteService(
        IHttpClientFactory httpClientFactory,
        ILogger<ApiUserDeleteService> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    /// <summary>
    /// Each access asks the factory for a fresh HttpClient under the named registration; no client
    /// is kept in a field.
    /// </summary>
    private HttpClient SystemDbClient => _httpClientFactory.CreateClient(SystemDbClientName);
    private HttpClient CustomerDbClient => _httpClientFactory.CreateClient(CustomerDbClientName);

    /// <summary>
    /// 指定ユーザーを削除しても管理者が 1 人以上残るか先行確認する (SystemDBApi /api/adminuser/delete/preflight)。
    /// 戻り値 true = 安全に削除できる / false = 削除してはならない。
    /// </summary>
    public async Task<bool> CanRemoveUsersSafelyAsync(IEnumerable<UserId> userIds, CancellationToken ct = default)
    {
        // The collection expression enumerates userIds once, into a new list.
        var dto = new UserIdsRequestDto { UserIds = [.. userIds] };
        var response = await SystemDbClient.PostAsJsonAsync("api/adminuser/delete/preflight", dto, ct);
        // A non-success status throws HttpRequestException here, so a server error reaches the
        // caller instead of being read as unsafe.
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<DeletePreflightResponseDto>(ct);
        // A null JSON body is treated as not safe, so the deletion is refused.
        if (result is null) return false;
        if (!result.Safe) _logger.LogInformation("delete/preflight: 安全でない判定 Reason={Reason}", result.Reason);
        return result.Safe;
    }

    /// <summary>
    /// 一般利用者を即時削除する。SystemDBApi で削除を実行して削除依頼キューに記録し、
    /// 成功したユーザーを CustomerDBApi で削除した後、キュー行を finalize する。
    /// </summary>
    public async Task<DeleteRequestItem> QueueDeleteAsync(
        IEnumerable<UserId> userIds, string operatorUserId, CancellationToken ct = default)
    {
        var userIdList = userIds.ToList();
        var dto = new DeleteExecuteRequestDto { UserIds = userIdList, OperatorUserId = operatorUserId };
        var response = await SystemDbClient.PostAsJsonAsync("api/adminuser/delete/execute", dto, ct);
        response.EnsureSuccessStatusCode();

        // A null body throws, because neither the customer DB step nor finalize can run without
        // the queue ID.
        var auditLog = await response.Content.ReadFromJsonAsync<DeleteAuditLogDto>(ct)
                       ?? throw new InvalidOperationException("delete/execute: null response");

        // CustomerDBApi 失敗時は finalize をスキップすることでキュー行をサーバー側で保持する。
        var succeededUserIds = auditLog.Results.Where(r => r.Succeeded).Select(r => r.UserId).ToList();

        // customerDbOk starts true. When no user succeeded in the system DB, the customer DB call
        // is skipped and the queue row is still finalized.
        var customerDbOk = true;
        string? customerDbError = null;
        if (succeededUserIds.Count > 0)
        {
            try
            {
                var customerDbDto = new UserIdsRequestDto { UserIds = succeededUserIds };
                var customerDbResponse = await CustomerDbClient.PostAsJsonAsync(
                    "api/customerdb/admin/users/delete", customerDbDto, ct);
                if (!customerDbResponse.IsSuccessStatusCode)
                {
                    customerDbOk = false;
                    customerDbError = $"customerdb-api 削除失敗 HTTP {(int)customerDbResponse.StatusCode}";
                    _logger.LogError("delete/customerdb: HTTP {Status} (RequestQueueId={Id})",
                        (int)customerDbResponse.StatusCode, auditLog.RequestQueueId);
                }
                else
                {
                    // A success status with a null body counts as success; only an explicit
                    // Success=false marks the step as failed.
                    var customerResult = await customerDbResponse.Content.ReadFromJsonAsync<AdminActionResultDto>(ct);
                    if (customerResult is not null && !customerResult.Success)
                    {
                        customerDbOk = false;
                        customerDbError = customerResult.ErrorMessage ?? "customerdb-api 削除失敗";
                        _logger.LogError("delete/customerdb: Success=false (RequestQueueId={Id}) Error={Error}",
                            auditLog.RequestQueueId, customerDbError);
                    }
                    else
                    {
                        _logger.LogDebug("delete/customerdb: 成功 RequestQueueId={Id} Affected={Affected}",
                            auditLog.RequestQueueId, customerResult?.AffectedCount ?? 0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception lands here, including cancellation through ct. It marks the
                // customer DB step failed, which skips finalize and rewrites the results below.
                customerDbOk = false;
                customerDbError = ex.Message;
                _logger.LogError(ex, "delete/customerdb: 例外 (RequestQueueId={Id})", auditLog.RequestQueueId);
            }
        }

        // customerdb-api が成功した場合のみキュー行を消去する。失敗時はキュー行をサーバー側に残す。
        if (customerDbOk)
        {
            try
            {
                var finalizeDto = new DeleteFinalizeRequestDto { RequestQueueId = auditLog.RequestQueueId };
                var finalizeResponse = await SystemDbClient.PostAsJsonAsync(
                    "api/adminuser/delete/finalize", finalizeDto, ct);
                // Finalize failures are only logged; customerDbOk and the returned results stay as
                // they are.
                if (!finalizeResponse.IsSuccessStatusCode)
                {
                    _logger.LogWarning("delete/finalize: HTTP {Status} (RequestQueueId={Id})",
                        (int)finalizeResponse.StatusCode, auditLog.RequestQueueId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "delete/finalize: 例外 (RequestQueueId={Id})", auditLog.RequestQueueId);
            }
        }

        // When the customer DB step failed, each user the system DB reported as deleted is
        // rewritten as failed, with status 500 and customerDbError. Users that already failed keep
        // their own result. Example: A succeeded, B failed, and the customer DB answers HTTP 503.
        // A becomes (500, false, the HTTP 503 message) and B is mapped unchanged.
        var adminResults = auditLog.Results.Select(r => r.Succeeded && !customerDbOk
            ? new DeleteUserResult(r.UserId, r.UserName, r.MailAddress, 500, false, customerDbError)
            : MapResult(r)).ToList();

        return new DeleteRequestItem(
            auditLog.RequestQueueId, auditLog.RequestedByUserId, auditLog.RequestedByMail,
            auditLog.RequestedAt, auditLog.TargetUserIds, adminResults);
    }

    /// <summary>finalize されていない (キューに残っている) 削除依頼の一覧を取得する。</summary>
    public async Task<IReadOnlyList<DeleteRequestItem>> GetActiveDeleteRequestsAsync(CancellationToken ct = default)
    {
        // GetFromJsonAsync throws on a non-success status; a null body becomes an empty list.
        var items = await SystemDbClient.GetFromJsonAsync<List<DeleteAuditLogDto>>(
            "api/adminuser/delete/pending", ct) ?? [];

        return [.. items.Select(d => new DeleteRequestItem(
            d.RequestQueueId, d.RequestedByUserId, d.RequestedByMail,
            d.RequestedAt, d.TargetUserIds, d.Results.Select(MapResult).ToList()))];
    }

    /// <summary>
    /// Copies a result DTO field by field into the domain record. Used both for unaffected results
    /// in QueueDeleteAsync and for the pending list.
    /// </summary>
    private static DeleteUserResult MapResult(DeleteUserResultDto r) =>
        new(r.UserId, r.UserName, r.MailAddress, r.StatusCode, r.Succeeded, r.Error);
}
