/*
 * Implements IJobPostService by calling an HTTP API through the HttpClient inherited from
 * ApiClientBase: a GET lists rows for a gallenoSeq, a PUT saves a batch of adds, updates and
 * deletes, and a POST imports rows. Each method builds a URL relative to the client's base
 * address, logs it, sends or reads JSON and turns failures into exceptions. Connection-level
 * failures go to ApiFailureClassifier, and other non-success statuses become HttpRequestException.
 * Duplicate-code and user-facing exceptions are rethrown before the generic catch, so they are not
 * logged again as errors.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.JobPost;

public class ApiJobPostService : ApiClientBase, IJobPostService
{
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiJobPostService> _logger;

    public ApiJobPostService(
        HttpClient httpClient,
        IAppSettingsService appSettings,
        ILogger<ApiJobPostService> logger) : base(httpClient)
    {
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>
    /// UserId is escaped so characters such as '&amp;' or spaces cannot break the query string. It
    /// is read on every access, so a changed setting applies to the next call. Only save and import
    /// send it; the list GET does not.
    /// </summary>
    private string UserIdQuery => $"userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}";

    public async Task<IReadOnlyList<JobPostDto>> GetListAsync(GallenoSeq gallenoSeq)
    {
        var url = $"api/customerdb/jobpost?gallenoSeq={gallenoSeq}";
        _logger.LogInformation("役職一覧取得 GET");
        _logger.LogDebug("役職一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            await EnsureSuccessOrThrowAsync(response, "役職一覧取得");
            // A JSON body of literal null gives a null list, which is logged as Count 0 and
            // replaced with an empty list, so callers never receive null.
            var list = await response.Content.ReadFromJsonAsync<List<JobPostDto>>();
            _logger.LogInformation("役職一覧取得 成功 Count={Count}", list?.Count ?? 0);
            return list ?? new List<JobPostDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "役職一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "役職一覧取得に失敗");
            throw;
        }
    }

    public async Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<JobPostBatchItem> adds,
        IReadOnlyList<JobPostBatchItem> updates,
        IReadOnlyList<JobPostSeq> deleteSeqs)
    {
        var url = $"api/customerdb/jobpost/save-batch?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("役職マスタ一括保存 PUT 追加={A} 更新={U} 削除={D}", adds.Count, updates.Count, deleteSeqs.Count);
        _logger.LogDebug("役職マスタ一括保存 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            // The anonymous object becomes a JSON body holding three arrays named adds, updates
            // and deleteSeqs.
            var response = await _httpClient.PutAsJsonAsync(url, new { adds, updates, deleteSeqs });

            // A 400 is inspected before the general success check because the server can report
            // duplicate codes that way. If ParseDuplicateCodes returns null, the 400 falls through
            // to EnsureSuccessOrThrowAsync as an ordinary failure.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                var body = await response.Content.ReadAsStringAsync();
                var dups = GallenoMasterBatchWire.ParseDuplicateCodes(body);
                if (dups is not null)
                {
                    _logger.LogWarning("役職マスタ一括保存 コード重複 (400) Count={Count}", dups.Count);
                    throw new GallenoMasterSaveDuplicateCodesException(dups);
                }
            }

            await EnsureSuccessOrThrowAsync(response, "役職マスタ一括保存");
            var result = await GallenoMasterBatchWire.ReadResultAsync(response.Content);
            _logger.LogInformation("役職マスタ一括保存 成功 追加={C} 更新={U} 削除={D} 据置={S} 復元={R}",
                result.Created, result.Updated, result.Deleted, result.Skipped, result.Restored.Count);
            return result;
        }
        catch (GallenoMasterSaveDuplicateCodesException)
        {
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "役職マスタ一括保存");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "役職マスタ一括保存に失敗");
            throw;
        }
    }

    /// <summary>
    /// The body is read on a best-effort basis. If reading fails, it stays empty and the exception
    /// still carries the status code. For example, a 404 with reason Not Found and body "x" gives
    /// the message "&lt;operation&gt; 失敗: HTTP 404 Not Found - x".
    /// </summary>
    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        if (response.IsSuccessStatusCode) return;
        var body = "";
        try
        {
            body = await response.Content.ReadAsStringAsync();
        }
        catch
        {
            // ignore
        }
        _logger.LogError("{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}",
            operation, (int)response.StatusCode, response.ReasonPhrase, body);
        throw new HttpRequestException(
            $"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}",
            null, response.StatusCode);
    }

    public async Task<MasterImportResult> ImportAsync(
        IReadOnlyList<JobPostImportRowDto> rows, int? gallenoSeq,
        DuplicateHandling duplicateHandling = default,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        // Unlike the list and save calls, gallenoSeq travels in the JSON body here and may be
        // null.
        var url = $"api/customerdb/jobpost/import?{UserIdQuery}";
        var payload = new
        {
            rows = rows.Select(r => new { r.役職コード, r.役職名称, r.役職手当 }).ToList(),
            gallenoSeq,
            duplicateHandling = (int)duplicateHandling,
            boundFieldIds
        };
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, payload);
            // Non-success here goes through ApiErrorReader rather than EnsureSuccessOrThrowAsync,
            // and the exception it builds is thrown. An ApiUserFacingException passes through the
            // catch below without further logging.
            if (!response.IsSuccessStatusCode)
            {
                throw await ApiErrorReader.BuildImportFailureAsync(response, _logger, "JobPostインポート");
            }
            return await ImportResponse.ReadAsync(response.Content);
        }
        catch (ApiUserFacingException)
        {
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "JobPostインポート");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "JobPostインポートに失敗");
            throw;
        }
    }
}
