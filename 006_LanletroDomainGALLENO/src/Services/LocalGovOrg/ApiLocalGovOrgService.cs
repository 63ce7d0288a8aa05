/*
 * Wraps the HTTP endpoints under api/customerdb/localgovorg for listing, creating, updating,
 * bulk-updating, deleting and importing 事業所団体 records. Each method builds a relative URL, sends it
 * through the _httpClient from ApiClientBase, and hands the response to EnsureSuccessOrThrowAsync,
 * which logs the body and throws HttpRequestException with the status code. Exceptions that
 * ApiFailureClassifier reports as network-unreachable are replaced by the exception it builds, and
 * other exceptions are logged and rethrown unchanged. Write calls append the userId query taken
 * from app settings. Create turns HTTP 409 into a duplicate exception before the general check,
 * and import builds its errors through ApiErrorReader instead.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.ValueObjects;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Import;
using Lanletro.Shared.Settings;

namespace Lanletro.Domain.GALLENO.Services.LocalGovOrg;

public class ApiLocalGovOrgService : ApiClientBase, ILocalGovOrgService {
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiLocalGovOrgService> _logger;

    public ApiLocalGovOrgService(HttpClient httpClient, IAppSettingsService appSettings, ILogger<ApiLocalGovOrgService> logger)
        : base(httpClient) {
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>
    /// Re-evaluated on every read, so a changed UserId setting reaches the next request. The value
    /// is escaped so that characters such as &amp; or = in the id cannot break the query string.
    /// The list read does not send it.
    /// </summary>
    private string UserIdQuery => $"userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}";

    public async Task<IReadOnlyList<LocalGovOrgDto>> GetListAsync(GallenoSeq gallenoSeq) {
        var url = $"api/customerdb/localgovorg?gallenoSeq={gallenoSeq}";
        _logger.LogInformation("事業所団体一覧取得 GET");
        _logger.LogDebug("事業所団体一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try {
            var response = await _httpClient.GetAsync(url);
            await EnsureSuccessOrThrowAsync(response, "事業所団体一覧取得");
            // If the body deserializes to null (for example JSON null), items is null and the log
            // reports Count=0.
            var items = await response.Content.ReadFromJsonAsync<List<LocalGovOrgDto>>();
            _logger.LogInformation("事業所団体一覧取得 成功 Count={Count}", items?.Count ?? 0);
            // Callers get an empty list rather than null.
            return items ?? new List<LocalGovOrgDto>();
        } catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex)) {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所団体一覧取得");
        } catch (Exception ex) {
            _logger.LogError(ex, "事業所団体一覧取得に失敗");
            throw;
        }
    }

    public async Task CreateAsync(GallenoSeq gallenoSeq, CreateLocalGovOrgRequest request) {
        var url = $"api/customerdb/localgovorg?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("事業所団体新規登録 POST");
        _logger.LogDebug("事業所団体新規登録 URL={Base}{Url} 団体コード={Code} 徴収義務者番号={No}",
            _httpClient.BaseAddress, url, request.団体コード, request.徴収義務者番号);
        try {
            var response = await _httpClient.PostAsJsonAsync(url, request);
            // The 409 check must run before EnsureSuccessOrThrowAsync, which would otherwise turn
            // the conflict into a generic HttpRequestException and callers could not tell a
            // duplicate 団体コード apart.
            if (response.StatusCode == HttpStatusCode.Conflict) {
                _logger.LogWarning("事業所団体新規登録 重複 (409)");
                throw new LocalGovOrgCodeDuplicateException();
            }
            await EnsureSuccessOrThrowAsync(response, "事業所団体新規登録");
            _logger.LogInformation("事業所団体新規登録 成功 団体コード={Code}", request.団体コード);
        } catch (LocalGovOrgCodeDuplicateException) {
            throw;
        } catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex)) {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所団体新規登録");
        } catch (Exception ex) {
            _logger.LogError(ex, "事業所団体新規登録に失敗");
            throw;
        }
    }

    public async Task UpdateAsync(GallenoSeq gallenoSeq, string 団体コード, UpdateLocalGovOrgRequest request) {
        // The code is escaped into the path segment, so a code containing / or ? cannot change the
        // route or the query.
        var url = $"api/customerdb/localgovorg/{Uri.EscapeDataString(団体コード)}?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("事業所団体更新 PUT");
        // Only the names in ChangedFields are logged, not their values.
        _logger.LogDebug("事業所団体更新 URL={Base}{Url} 変更列=[{Fields}]",
            _httpClient.BaseAddress, url, string.Join(",", request.ChangedFields));
        try {
            var response = await _httpClient.PutAsJsonAsync(url, request);
            await EnsureSuccessOrThrowAsync(response, "事業所団体更新");
            _logger.LogInformation("事業所団体更新 成功 団体コード={Code}", 団体コード);
        } catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex)) {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所団体更新");
        } catch (Exception ex) {
            _logger.LogError(ex, "事業所団体更新に失敗 団体コード={Code}", 団体コード);
            throw;
        }
    }

    /// <summary>登録済み団体の一括更新。更新件数を返す（応答に無ければ要求件数）。</summary>
    public async Task<int> SaveBulkAsync(GallenoSeq gallenoSeq, IReadOnlyList<BulkLocalGovOrgItem> items) {
        var url = $"api/customerdb/localgovorg/bulk?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("事業所団体一括更新 PUT Count={Count}", items.Count);
        _logger.LogDebug("事業所団体一括更新 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try {
            // The list is wrapped in an anonymous object, so the JSON is {"items":[...]} rather
            // than a bare array.
            var response = await _httpClient.PutAsJsonAsync(url, new { items });
            await EnsureSuccessOrThrowAsync(response, "事業所団体一括更新");
            var body = await response.Content.ReadFromJsonAsync<BulkResult>();
            // The fallback applies only when the whole body deserializes to null: with 5 items and
            // a null body, 5 is returned. A body object without an updated property yields 0,
            // because the property is a plain int.
            var updated = body?.updated ?? items.Count;
            _logger.LogInformation("事業所団体一括更新 成功 要求={Count} 更新={Updated}", items.Count, updated);
            return updated;
        } catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex)) {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所団体一括更新");
        } catch (Exception ex) {
            _logger.LogError(ex, "事業所団体一括更新に失敗 Count={Count}", items.Count);
            throw;
        }
    }

    public async Task DeleteAsync(GallenoSeq gallenoSeq, string 団体コード) {
        // The key is escaped the same way as in UpdateAsync. No request body is sent.
        var url = $"api/customerdb/localgovorg/{Uri.EscapeDataString(団体コード)}?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("事業所団体削除 DELETE");
        _logger.LogDebug("事業所団体削除 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try {
            var response = await _httpClient.DeleteAsync(url);
            await EnsureSuccessOrThrowAsync(response, "事業所団体削除");
            _logger.LogInformation("事業所団体削除 成功 団体コード={Code}", 団体コード);
        } catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex)) {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所団体削除");
        } catch (Exception ex) {
            _logger.LogError(ex, "事業所団体削除に失敗 団体コード={Code}", 団体コード);
            throw;
        }
    }

    /// <summary>
    /// This is the shared non-success path for all calls except import. A success status returns at
    /// once and leaves the content unread for the caller.
    /// </summary>
    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation) {
        if (response.IsSuccessStatusCode) return;

        // The body is read best-effort. A failure while reading is swallowed, so the status-based
        // exception below is still thrown, with an empty body text.
        var body = "";
        try {
            body = await response.Content.ReadAsStringAsync();
        } catch {
        }
        _logger.LogError("{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}",
            operation, (int)response.StatusCode, response.ReasonPhrase, body);
        // Passing statusCode lets callers inspect HttpRequestException.StatusCode instead of
        // parsing the message.
        throw new HttpRequestException(
            $"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}",
            inner: null,
            statusCode: response.StatusCode);
    }

    /// <summary>事業所団体一括登録（取込確定）。</summary>
    public async Task<MasterImportResult> ImportAsync(IReadOnlyList<LocalGovOrgImportRowDto> rows, GallenoSeq 事業所SEQ, DuplicateHandling duplicateHandling = DuplicateHandling.Skip, IReadOnlyList<string>?
        boundFieldIds = null) {
        // Unlike the other calls there is no gallenoSeq query; the 事業所SEQ travels in the body.
        var url = $"api/customerdb/localgovorg/import?{UserIdQuery}";

        // Only 団体コード and 徴収義務者番号 are sent from each row. The enum is serialized as its int value.
        var request = new {
            rows = rows.Select(r => new { 団体コード = r.団体コード, 徴収義務者番号 = r.徴収義務者番号 }).ToList(),
            事業所SEQ = 事業所SEQ,
            duplicateHandling = (int)duplicateHandling,
            boundFieldIds = boundFieldIds
        };

        try {
            var response = await _httpClient.PostAsJsonAsync(url, request);
            // Non-success responses are not passed to EnsureSuccessOrThrowAsync; ApiErrorReader
            // builds the exception, which is then thrown.
            if (!response.IsSuccessStatusCode) throw await ApiErrorReader.BuildImportFailureAsync(response, _logger, "LocalGovOrgインポート", "");

            return await ImportResponse.ReadAsync(response.Content);
        } catch (ApiUserFacingException) {
            throw;
        } catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex)) {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "LocalGovOrgインポート");
        } catch (Exception ex) {
            _logger.LogError(ex, "LocalGovOrgインポートに失敗");
            throw;
        }
    }

    /// <summary>一括更新の応答（件数のみ）。</summary>
    private sealed class BulkResult {
        public int requested { get; set; }

        public int updated { get; set; }

        public int skipped { get; set; }
    }
}
