/*
 * Calls the payroll system group endpoints over HTTP to list groups for an office, list closing
 * days, save a batch of adds, updates and deletes, and import rows. Each method builds a relative
 * URL, logs it, sends the request and turns a non-success status into an exception. The save and
 * import URLs also carry the user id from app settings through UserIdQuery. Exceptions that
 * ApiFailureClassifier reports as network-unreachable are replaced by what it builds. Other
 * exceptions are logged and rethrown, except the duplicate-code and user-facing ones, which pass
 * through unlogged.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;
using Microsoft.Extensions.Logging;

namespace Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;

public class ApiPayrollSystemGroupService : ApiClientBase, IPayrollSystemGroupService
{
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiPayrollSystemGroupService> _logger;

    public ApiPayrollSystemGroupService(
        HttpClient httpClient,
        IAppSettingsService appSettings,
        ILogger<ApiPayrollSystemGroupService> logger) : base(httpClient)
    {
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>
    /// Read on every access, so each request uses the user id as it stands at call time;
    /// EscapeDataString keeps characters such as &amp; or = from breaking the query string.
    /// </summary>
    private string UserIdQuery =>
        $"userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}";

    public async Task<IReadOnlyList<PayrollSystemGroupDto>> GetListAsync(GallenoSeq gallenoSeq)
    {
        var url = $"api/customerdb/payrollsystemgroup?gallenoSeq={gallenoSeq}";
        _logger.LogInformation("体系グループ一覧取得 GET");
        _logger.LogDebug("体系グループ一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            // Without this check, an error response body would be handed to the JSON reader and
            // fail with a less useful message.
            await EnsureSuccessOrThrowAsync(response, "体系グループ一覧取得");
            var result = await response.Content.ReadFromJsonAsync<List<PayrollSystemGroupDto>>();
            _logger.LogInformation("体系グループ一覧取得 成功 Count={Count}", result?.Count ?? 0);
            // ReadFromJsonAsync yields null when the body is the JSON literal null, so callers get
            // an empty list rather than null.
            return result ?? new List<PayrollSystemGroupDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // The when filter on this clause picks network failures first, so they reach the
            // classifier's exception instead of the generic error log below.
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "体系グループ一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "体系グループ一覧取得に失敗");
            throw;
        }
    }

    public async Task<IReadOnlyList<OfficeClosingDay>> GetClosingDaysAsync()
    {
        const string url = "api/customerdb/payrollsystemgroup/closingdays";
        _logger.LogInformation("体系グループ締日一覧取得 GET");
        _logger.LogDebug("体系グループ締日一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            // Same status, deserialize and fallback path as GetListAsync, with no query
            // parameters.
            await EnsureSuccessOrThrowAsync(response, "体系グループ締日一覧取得");
            var result = await response.Content.ReadFromJsonAsync<List<OfficeClosingDay>>();
            _logger.LogInformation("体系グループ締日一覧取得 成功 Count={Count}", result?.Count ?? 0);
            return result ?? new List<OfficeClosingDay>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "体系グループ締日一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "体系グループ締日一覧取得に失敗");
            throw;
        }
    }

    public async Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<PayrollSystemGroupBatchItem> adds,
        IReadOnlyList<PayrollSystemGroupBatchItem> updates,
        IReadOnlyList<PayrollSystemGroupSeq> deleteSeqs)
    {
        var url = $"api/customerdb/payrollsystemgroup/save-batch?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("体系グループ一括保存 PUT 追加={A} 更新={U} 削除={D}",
            adds.Count, updates.Count, deleteSeqs.Count);
        _logger.LogDebug("体系グループ一括保存 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            // The anonymous object's property names adds, updates and deleteSeqs become the JSON
            // keys of the request body.
            var response = await _httpClient.PutAsJsonAsync(url, new { adds, updates, deleteSeqs });
            // A 400 is inspected for duplicate codes before the generic status check. If
            // ParseDuplicateCodes returns null, the 400 falls through to EnsureSuccessOrThrowAsync
            // as an ordinary failure.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                var dup = GallenoMasterBatchWire.ParseDuplicateCodes(await response.Content.ReadAsStringAsync());
                if (dup is not null)
                {
                    _logger.LogWarning("体系グループ一括保存 コード重複 (400) Count={Count}", dup.Count);
                    throw new GallenoMasterSaveDuplicateCodesException(dup);
                }
            }
            await EnsureSuccessOrThrowAsync(response, "体系グループ一括保存");
            var result = await GallenoMasterBatchWire.ReadResultAsync(response.Content);
            _logger.LogInformation("体系グループ一括保存 成功 追加={C} 更新={U} 削除={D} 据置={S} 復元={R}",
                result.Created, result.Updated, result.Deleted, result.Skipped, result.Restored.Count);
            return result;
        }
        catch (GallenoMasterSaveDuplicateCodesException)
        {
            // Listed first so the duplicate-code exception skips the network check and the error
            // log and reaches the caller unchanged.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "体系グループ一括保存");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "体系グループ一括保存に失敗");
            throw;
        }
    }

    /// <summary>
    /// Returns quietly on a 2xx status. Otherwise it logs and throws an HttpRequestException that
    /// carries the status code, so callers can branch on StatusCode.
    /// </summary>
    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        if (response.IsSuccessStatusCode)
            return;
        string body = "";
        // A failure while reading the body is swallowed so the status error is still raised, with
        // an empty body in the message.
        try { body = await response.Content.ReadAsStringAsync(); } catch { }
        _logger.LogError("{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}",
            operation, (int)response.StatusCode, response.ReasonPhrase, body);
        throw new HttpRequestException(
            $"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}",
            null, response.StatusCode);
    }

    public async Task<MasterImportResult> ImportAsync(
        IReadOnlyList<PayrollSystemGroupImportRowDto> rows,
        int? gallenoSeq,
        DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        var url = $"api/customerdb/payrollsystemgroup/import?{UserIdQuery}";
        // Only the seven import columns are projected, and the anonymous property names match the
        // row DTO's member names.
        var dtos = rows.Select(r => new
        {
            r.体系グループコード,
            r.体系グループ名称,
            r.締日,
            r.支払日,
            r.支払月区分,
            r.支払休日区分,
            r.月度表示,
        }).ToList();
        // A null gallenoSeq throws here, before the try block, so that error is neither logged nor
        // sent. duplicateHandling goes over the wire as its integer value.
        var request = new
        {
            rows = dtos,
            gallenoSeq = gallenoSeq ?? throw new InvalidOperationException("事業所SEQ は必須です"),
            duplicateHandling = (int)duplicateHandling,
            boundFieldIds
        };
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, request);
            if (!response.IsSuccessStatusCode)
                throw await ApiErrorReader.BuildImportFailureAsync(response, _logger, "PayrollSystemGroupインポート");
            return await ImportResponse.ReadAsync(response.Content);
        }
        catch (ApiUserFacingException)
        {
            // ApiUserFacingException is rethrown untouched so it skips the classifier and the
            // error log.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "PayrollSystemGroupインポート");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PayrollSystemGroupインポートに失敗");
            throw;
        }
    }
}
