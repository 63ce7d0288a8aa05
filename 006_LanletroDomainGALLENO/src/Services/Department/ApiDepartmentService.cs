/*
 * Wraps the department master HTTP endpoints: reading an office's list, saving adds, updates and
 * deletes in one PUT, and importing CSV rows by POST. Each call builds a URL relative to the
 * client's base address and logs the request. Failures are mapped in order: specific status codes
 * become domain exceptions, other non-success statuses become exceptions, ApiFailureClassifier
 * converts network-unreachable errors, and anything else is logged and rethrown.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Department;

/// <summary>部門マスタ操作の API 実装</summary>
public class ApiDepartmentService : ApiClientBase, IDepartmentService
{
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiDepartmentService> _logger;

    public ApiDepartmentService(
        HttpClient httpClient,
        IAppSettingsService appSettings,
        ILogger<ApiDepartmentService> logger)
        : base(httpClient)
    {
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>
    /// Read afresh on each use and escaped, so characters such as &amp; or = in the user ID cannot
    /// break the query string.
    /// </summary>
    private string UserIdQuery => $"userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}";

    public async Task<IReadOnlyList<DepartmentDto>> GetListAsync(GallenoSeq gallenoSeq)
    {
        var url =
            $"api/customerdb/department?gallenoSeq={gallenoSeq}";
        _logger.LogInformation("部門一覧取得 GET");
        _logger.LogDebug("部門一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try
        {
            var response = await _httpClient.GetAsync(url);
            await EnsureSuccessOrThrowAsync(response, "部門一覧取得");
            // A JSON null body becomes null here, is logged as Count=0 and is replaced by an empty
            // list, so callers never get null.
            var result = await response.Content.ReadFromJsonAsync<List<DepartmentDto>>();
            _logger.LogInformation("部門一覧取得 成功 Count={Count}", result?.Count ?? 0);
            return result ?? new List<DepartmentDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "部門一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "部門一覧取得に失敗");
            throw;
        }
    }

    public async Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<BulkDepartmentItem> adds,
        IReadOnlyList<BulkDepartmentItem> updates,
        IReadOnlyList<DepartmentSeq> deleteSeqs)
    {
        var url = $"api/customerdb/department/save-changes?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("部門マスタ一括保存 PUT 追加={A} 更新={U} 削除={D}",
            adds.Count, updates.Count, deleteSeqs.Count);
        _logger.LogDebug("部門マスタ一括保存 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try
        {
            var response = await _httpClient.PutAsJsonAsync(url, new { adds, updates, deleteSeqs });
            if (response.StatusCode == System.Net.HttpStatusCode.UnprocessableEntity)
            {
                _logger.LogWarning("部門マスタ一括保存 循環 (422)");
                // Rethrown untouched by its dedicated catch below, so it skips the network check
                // and the error log.
                throw new DepartmentCycleException();
            }
            // A 400 becomes a duplicate-codes exception only when the body parses as a duplicate
            // list; otherwise it falls through and is thrown as HttpRequestException with status
            // 400.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                var body = await response.Content.ReadAsStringAsync();
                if (GallenoMasterBatchWire.ParseDuplicateCodes(body) is { } duplicates)
                {
                    _logger.LogWarning("部門マスタ一括保存 コード重複 (400) Count={Count}", duplicates.Count);
                    throw new GallenoMasterSaveDuplicateCodesException(duplicates);
                }
            }
            // An HttpRequestException thrown here is still inside the try, so it meets the network
            // check below and, if not classed as unreachable, is logged again.
            await EnsureSuccessOrThrowAsync(response, "部門マスタ一括保存");

            var result = await GallenoMasterBatchWire.ReadResultAsync(response.Content);
            _logger.LogInformation("部門マスタ一括保存 成功 追加={C} 更新={U} 削除={D} 据置={S} 復元={R}",
                result.Created, result.Updated, result.Deleted, result.Skipped, result.Restored.Count);
            return result;
        }
        catch (DepartmentCycleException) { throw; }
        catch (GallenoMasterSaveDuplicateCodesException) { throw; }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "部門マスタ一括保存");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "部門マスタ一括保存に失敗");
            throw;
        }
    }

    /// <summary>
    /// Returns on any 2xx status; otherwise it logs and throws HttpRequestException carrying the
    /// status code. A 500 Internal Server Error in the list call gives "部門一覧取得 失敗: HTTP 500
    /// Internal Server Error - " plus the body.
    /// </summary>
    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        if (response.IsSuccessStatusCode) return;

        var body = "";
        // Reading the body is best effort: if it fails the empty string stays, and the
        // status-based exception is still thrown.
        try
        {
            body = await response.Content.ReadAsStringAsync();
        }
        catch
        {
        }

        _logger.LogError("{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}",
            operation, (int)response.StatusCode, response.ReasonPhrase, body);
        throw new HttpRequestException(
            $"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}",
            null,
            response.StatusCode);
    }

    /// <summary>取込（POST api/customerdb/department/import）。</summary>
    public async Task<MasterImportResult> ImportAsync(
        IReadOnlyList<DepartmentImportRowDto> rows,
        GallenoSeq jgyseq,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        var url = $"api/customerdb/department/import?{UserIdQuery}";
        // Sends only the three import columns per row and duplicateHandling as its integer value;
        // the office goes in the body as jgyseq, not the query.
        var request = new
        {
            rows = rows.Select(r => new { r.部門コード, r.部門名称, r.親部門コード }).ToList(),
            jgyseq,
            duplicateHandling = (int)duplicateHandling,
            boundFieldIds
        };

        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, request);
            if (!response.IsSuccessStatusCode)
                throw await ApiErrorReader.BuildImportFailureAsync(response, _logger, "Departmentインポート");

            var result = await ImportResponse.ReadAsync(response.Content);
            _logger.LogInformation(
                "Departmentインポート 成功 追加={Inserted} 更新={Updated} スキップ={Skipped} 失敗={Failed}",
                result.Inserted, result.Updated, result.Skipped, result.Failed);
            return result;
        }
        catch (ApiUserFacingException)
        {
            // Rethrown before the network check and the error log, so it reaches the caller
            // unchanged.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "Departmentインポート");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Departmentインポートに失敗");
            throw;
        }
    }
}
