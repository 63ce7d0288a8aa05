/*
 * Talks to a remote HTTP API for the qualification master: it lists rows for a given seq, saves
 * adds, updates and deletes in one PUT, and imports rows by POST. Each call builds a relative URL
 * against the HttpClient base address. The save and import calls also append the user id from app
 * settings. Each of the three public methods sorts failures the same way: network-unreachable
 * errors are replaced through ApiFailureClassifier, and other errors are logged and rethrown
 * unchanged. The domain exceptions for duplicate codes and for user-facing import errors pass
 * through without extra logging.
 */
using System.Net;
using System.Net.Http.Json;
using System.Linq;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Qualification;

public class ApiQualificationService : ApiClientBase, IQualificationService {
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiQualificationService> _logger;

    public ApiQualificationService(HttpClient httpClient, IAppSettingsService appSettings,
        ILogger<ApiQualificationService> logger) : base(httpClient) {
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>
    /// Built again on every access, so the next request picks up a changed user id. The value is
    /// escaped so characters such as &amp; or spaces cannot break the query string.
    /// </summary>
    private string UserIdQuery => $"userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue("_appSettings.UserId"))}";

    public async Task<IReadOnlyList<QualificationDto>> GetListAsync(GallenoSeq gallenoSeq) {
        var url = $"api/customerdb/qualification?gallenoSeq={gallenoSeq}";
        _logger.LogInformation("資格一覧取得 GET");
        _logger.LogDebug("資格一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try {
            var response = await _httpClient.GetAsync(url);
            await EnsureSuccessOrThrowAsync(response, "資格一覧取得");

            var result = await response.Content.ReadFromJsonAsync<List<QualificationDto>>();
            _logger.LogInformation("資格一覧取得 成功 Count={Count}", result?.Count ?? 0);
            // A JSON body of literal null becomes an empty list, so callers never receive null.
            return result ?? new List<QualificationDto>();
        } catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex)) {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "資格一覧取得");
        } catch (Exception ex) {
            _logger.LogError(ex, "資格一覧取得に失敗");
            throw;
        }
    }

    public async Task<GallenoMasterBatchSaveResult> SaveBatchAsync(GallenoSeq gallenoSeq,
        IReadOnlyList<QualificationBatchItem> adds, IReadOnlyList<QualificationBatchItem> updates,
        IReadOnlyList<QualificationSeq> deleteSeqs) {
        // The request body below carries all three change sets as Adds, Updates and DeleteSeqs.
        // The counts logged before the call are request sizes, and the counts logged after it come
        // from the server's result.
        var url = $"api/customerdb/qualification/save-batch?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("資格マスタ一括保存 PUT 追加={A} 更新={U} 削除={D}", adds.Count, updates.Count, deleteSeqs.Count);
        _logger.LogDebug("資格マスタ一括保存 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try {
            var response = await _httpClient.PutAsJsonAsync(url, new {
                Adds = adds,
                Updates = updates,
                DeleteSeqs = deleteSeqs
            });

            // A 400 is first checked for a duplicate-code payload. Only when ParseDuplicateCodes
            // returns a list does it become GallenoMasterSaveDuplicateCodesException; any other
            // 400 falls through to EnsureSuccessOrThrowAsync like other failures.
            if (response.StatusCode == HttpStatusCode.BadRequest) {
                var dupCodes = GallenoMasterBatchWire.ParseDuplicateCodes(await response.Content.ReadAsStringAsync());
                if (dupCodes != null) {
                    _logger.LogWarning("資格マスタ一括保存 コード重複 (400) Count={Count}", dupCodes.Count);
                    throw new GallenoMasterSaveDuplicateCodesException(dupCodes);
                }
            }

            await EnsureSuccessOrThrowAsync(response, "資格マスタ一括保存");
            var result = await GallenoMasterBatchWire.ReadResultAsync(response.Content);
            _logger.LogInformation("資格マスタ一括保存 成功 追加={C} 更新={U} 削除={D} 据置={S} 復元={R}",
                result.Created, result.Updated, result.Deleted, result.Skipped, result.Restored.Count);
            return result;
        } catch (GallenoMasterSaveDuplicateCodesException) {
            throw;
        } catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex)) {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "資格マスタ一括保存");
        } catch (Exception ex) {
            _logger.LogError(ex, "資格マスタ一括保存に失敗");
            throw;
        }
    }

    /// <summary>
    /// Returns quietly on a 2xx status. Otherwise it reads the body for diagnostics, logs it, and
    /// throws HttpRequestException carrying the status code so callers can inspect it.
    /// </summary>
    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation) {
        if (response.IsSuccessStatusCode) {
            return;
        }

        var body = "";
        // A failure while reading the body is ignored and the body stays empty, so the HTTP
        // failure itself is still reported.
        try {
            body = await response.Content.ReadAsStringAsync();
        } catch {
        }

        _logger.LogError("{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}",
            operation, (int)response.StatusCode, response.ReasonPhrase, body);
        throw new HttpRequestException($"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}",
            null, response.StatusCode);
    }

    public async Task<MasterImportResult> ImportAsync(IReadOnlyList<QualificationImportRowDto> rows, int? gallenoSeq,
        DuplicateHandling duplicateHandling = default, IReadOnlyList<string>? boundFieldIds = null) {
        var url = $"api/customerdb/qualification/import?{UserIdQuery}";

        // Each row is projected to only its code, name and allowance. The duplicate-handling enum
        // is sent as its integer value, and the bound field ids are passed through as given,
        // possibly null.
        var payload = new {
            Rows = rows.Select(r => new { r.資格コード, r.資格名称, r.資格手当 }).ToList(),
            GallenoSeq = gallenoSeq,
            DuplicateHandling = (int)duplicateHandling,
            BoundFieldIds = boundFieldIds
        };

        try {
            var response = await _httpClient.PostAsJsonAsync(url, payload);

            // If ApiErrorReader builds an ApiUserFacingException here, the first catch below lets
            // it through without logging or wrapping.
            if (!response.IsSuccessStatusCode) {
                throw await ApiErrorReader.BuildImportFailureAsync(response, _logger, "Qualificationインポート", "");
            }

            return await ImportResponse.ReadAsync(response.Content);
        } catch (ApiUserFacingException) {
            throw;
        } catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex)) {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "Qualificationインポート");
        } catch (Exception ex) {
            _logger.LogError(ex, "Qualificationインポートに失敗");
            throw;
        }
    }
}
