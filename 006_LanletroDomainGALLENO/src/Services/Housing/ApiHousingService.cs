/*
 * Calls the housing master REST endpoints over the injected HttpClient to list records by
 * gallenoSeq, batch-save adds, updates and deletes, and import rows. Save and import append the
 * escaped user id from settings to the query; listing does not. Each call runs in a try block.
 * There, exceptions that ApiFailureClassifier reports as network-unreachable are replaced by the
 * exception it builds, and other failures are logged and rethrown. Save and import first let their
 * own domain exceptions pass through untouched.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Housing;

/// <summary>住居マスタ API のクライアント実装。</summary>
/// <remarks>
/// 住居マスタは事業所ごとに保持される。
/// </remarks>
public class ApiHousingService : ApiClientBase, IHousingService
{
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiHousingService> _logger;

    public ApiHousingService(
        HttpClient httpClient,
        IAppSettingsService appSettings,
        ILogger<ApiHousingService> logger)
        : base(httpClient)
    {
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>
    /// userId クエリ断片 ("userId=xxx")。AppSettings.UserId を使う。
    /// </summary>
    private string UserIdQuery => $"userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue("_appSettings.UserId"))}";

    #region データ取得

    /// <summary>
    /// 住居一覧を取得する。
    /// </summary>
    public async Task<IReadOnlyList<HousingDto>> GetListAsync(GallenoSeq gallenoSeq)
    {
        var url = $"api/customerdb/housing?gallenoSeq={gallenoSeq}";
        _logger.LogInformation("住居一覧取得 GET");
        _logger.LogDebug("住居一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            // A non-success status becomes an HttpRequestException carrying the status and body.
            // It is thrown inside the try, so it also goes through the network classifier filter
            // below.
            await EnsureSuccessOrThrowAsync(response, "住居一覧取得");
            var list = await response.Content.ReadFromJsonAsync<List<HousingDto>>();
            _logger.LogInformation("住居一覧取得 成功 Count={Count}", list?.Count ?? 0);
            // A JSON null body yields an empty list rather than null.
            return list ?? [];
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "住居一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "住居一覧取得に失敗");
            throw;
        }
    }

    #endregion

    #region 保存

    /// <summary>
    /// 住居マスタの一括マージ保存。
    /// </summary>
    public async Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<HousingBatchItem> adds,
        IReadOnlyList<HousingBatchItem> updates,
        IReadOnlyList<HousingSeq> deleteSeqs)
    {
        var url = $"api/customerdb/housing/save-batch?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation(
            "住居マスタ一括保存 PUT 追加={A} 更新={U} 削除={D}",
            adds.Count, updates.Count, deleteSeqs.Count);
        _logger.LogDebug("住居マスタ一括保存 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            // Sent as one object with adds, updates and deleteSeqs, so deletions are identified
            // only by their seq values.
            var body = new { adds, updates, deleteSeqs };
            var response = await _httpClient.PutAsJsonAsync(url, body);

            // コード重複は共通のエラー本文読取に流さず専用ハンドリングする。
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // Only a 400 whose body ParseDuplicateCodes recognizes becomes the duplicate-code
                // exception. Any other 400 falls through to EnsureSuccessOrThrowAsync below.
                var badRequestBody = await response.Content.ReadAsStringAsync();
                var dupCodes = GallenoMasterBatchWire.ParseDuplicateCodes(badRequestBody);
                if (dupCodes is not null)
                {
                    _logger.LogWarning("住居マスタ一括保存 コード重複 (400) Count={Count}", dupCodes.Count);
                    throw new GallenoMasterSaveDuplicateCodesException(dupCodes);
                }
            }

            await EnsureSuccessOrThrowAsync(response, "住居マスタ一括保存");
            var result = await GallenoMasterBatchWire.ReadResultAsync(response.Content);
            _logger.LogInformation(
                "住居マスタ一括保存 成功 追加={C} 更新={U} 削除={D} 据置={S} 復元={R}",
                result.Created, result.Updated, result.Deleted, result.Skipped, result.Restored.Count);
            return result;
        }
        catch (GallenoMasterSaveDuplicateCodesException)
        {
            // Comes before the other catches, so the duplicate-code exception skips both the
            // network classifier and the error log and reaches the caller as thrown.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "住居マスタ一括保存");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "住居マスタ一括保存に失敗");
            throw;
        }
    }

    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        if (response.IsSuccessStatusCode) return;
        var body = "";
        // A failure while reading the body is swallowed, so the status-based exception is still
        // thrown, with an empty body in its message.
        try { body = await response.Content.ReadAsStringAsync(); } catch { /* 本文読取の失敗は無視 */ }
        _logger.LogError("{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}",
            operation, (int)response.StatusCode, response.ReasonPhrase, body);
        // The status is set on HttpRequestException.StatusCode as well as in the message, and no
        // inner exception is attached.
        throw new HttpRequestException(
            $"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}",
            null, response.StatusCode);
    }

    #endregion

    #region 取り込み

    /// <summary>住居マスタのインポート。</summary>
    public async Task<MasterImportResult> ImportAsync(
        IReadOnlyList<HousingImportRowDto> rows,
        int? gallenoSeq,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        var url = $"api/customerdb/housing/import?{UserIdQuery}";
        // Only code, name and allowance are sent for each row. The allowance stays the raw text
        // from the import, gallenoSeq may be null, and duplicateHandling goes as its integer value
        // (Skip by default).
        var request = new
        {
            rows = rows.Select(r => new { r.住居コード, r.住居名称, r.住居手当 }).ToList(),
            gallenoSeq,
            duplicateHandling = (int)duplicateHandling,
            boundFieldIds,
        };
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, request);
            // Failed imports are turned into an exception by ApiErrorReader instead of
            // EnsureSuccessOrThrowAsync.
            if (!response.IsSuccessStatusCode)
                throw await ApiErrorReader.BuildImportFailureAsync(
                    response, _logger, "Housingインポート");
            return await ImportResponse.ReadAsync(response.Content);
        }
        catch (ApiUserFacingException)
        {
            // ApiUserFacingException is rethrown unchanged, ahead of the classifier and the error
            // log.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "Housingインポート");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Housingインポートに失敗");
            throw;
        }
    }

    #endregion
}
