/*
 * HTTP client for the transfer bank master under api/customerdb/transbank, covering list, create,
 * update, bulk save, delete and import. Each call builds a URL from gallenoSeq. Write calls also
 * append userId from the app settings. Non-success statuses are turned into HttpRequestException
 * by EnsureSuccessOrThrowAsync, except on import, which uses ApiErrorReader. In every method, an
 * exception that ApiFailureClassifier counts as network-unreachable is replaced by the
 * classifier's exception. Any other exception is logged and rethrown. Create and update check for
 * 409 first and throw TransBankCodeDuplicateException.
 */
namespace Lanletro.Domain.GALLENO.Services.TransBank;

using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

/// <summary>
/// 取引銀行マスタ API クライアント（ITransBankService の実装）
/// </summary>
public class ApiTransBankService : ApiClientBase, ITransBankService
{
    /// <summary>
    /// Read on every write call through UserIdQuery, so a change to the UserId setting applies to
    /// the next request.
    /// </summary>
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiTransBankService> _logger;

    /// <summary>コンストラクタ</summary>
    public ApiTransBankService(
        HttpClient httpClient,
        IAppSettingsService appSettings,
        ILogger<ApiTransBankService> logger)
        : base(httpClient)
    {
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>user_id クエリ文字列（作業者はアプリ設定から自動付与）。</summary>
    private string UserIdQuery =>
        $"userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}";

    /// <inheritdoc/>
    public async Task<IReadOnlyList<TransBankDto>> GetListAsync(GallenoSeq gallenoSeq)
    {
        // Reads send only gallenoSeq, without userId.
        var url = $"api/customerdb/transbank?gallenoSeq={gallenoSeq}";
        _logger.LogInformation("取引銀行一覧取得 GET");
        _logger.LogDebug("取引銀行一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try
        {
            var response = await _httpClient.GetAsync(url);
            // Must run before the body is read. A failed response never reaches deserialization.
            await EnsureSuccessOrThrowAsync(response, "取引銀行一覧取得");
            var result = await response.Content.ReadFromJsonAsync<List<TransBankDto>>();
            _logger.LogInformation("取引銀行一覧取得 成功 Count={Count}", result?.Count ?? 0);
            // A JSON null body gives an empty list, so callers never receive null.
            return result ?? new List<TransBankDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // This filtered catch sits above the general catch. A network failure is therefore
            // rethrown as the classifier's exception instead of being logged and rethrown raw.
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "取引銀行一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "取引銀行一覧取得に失敗");
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<TransBankSeq> CreateAsync(GallenoSeq gallenoSeq, CreateTransBankRequest request)
    {
        var url = $"api/customerdb/transbank?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("取引銀行新規作成 POST");
        _logger.LogDebug("取引銀行新規作成 URL={Base}{Url} 取引銀行コード={Code}",
            _httpClient.BaseAddress, url, request.取引銀行コード);
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, request);
            // Checked before EnsureSuccessOrThrowAsync, which would otherwise turn a 409 into a
            // plain HttpRequestException. The 409 body is neither read nor logged.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                // コード重複は専用例外で返す。
                _logger.LogWarning("取引銀行新規作成 重複 (409)");
                throw new TransBankCodeDuplicateException();
            }
            await EnsureSuccessOrThrowAsync(response, "取引銀行新規作成");
            var result = await response.Content.ReadFromJsonAsync<CreateResult>();
            _logger.LogInformation("取引銀行新規作成 成功 取引銀行SEQ={Seq}",
                result?.取引銀行SEQ ?? TransBankSeq.Unset);
            // A null body or a missing 取引銀行SEQ gives TransBankSeq.Unset instead of an exception,
            // so callers need to check for Unset.
            return result?.取引銀行SEQ ?? TransBankSeq.Unset;
        }
        catch (TransBankCodeDuplicateException)
        {
            throw; // ネットワーク系ラップ・汎用ログ分岐に落とさず識別のまま返す
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "取引銀行新規作成");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "取引銀行新規作成に失敗");
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task UpdateAsync(GallenoSeq gallenoSeq, TransBankSeq 取引銀行SEQ, UpdateTransBankRequest request)
    {
        // 取引銀行SEQ goes into the path and gallenoSeq into the query, the same URL form that
        // DeleteAsync uses.
        var url = $"api/customerdb/transbank/{取引銀行SEQ}?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("取引銀行更新 PUT");
        _logger.LogDebug("取引銀行更新 URL={Base}{Url} 変更列=[{Fields}]",
            _httpClient.BaseAddress, url, string.Join(",", request.ChangedFields));
        try
        {
            var response = await _httpClient.PutAsJsonAsync(url, request);
            // Same 409 handling as CreateAsync, because an update can also change the bank code.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("取引銀行更新 重複 (409)");
                throw new TransBankCodeDuplicateException();
            }
            await EnsureSuccessOrThrowAsync(response, "取引銀行更新");
            _logger.LogInformation("取引銀行更新 成功 取引銀行SEQ={Seq}", 取引銀行SEQ);
        }
        catch (TransBankCodeDuplicateException)
        {
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "取引銀行更新");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "取引銀行更新に失敗 取引銀行SEQ={Seq}", 取引銀行SEQ);
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<int> SaveBulkAsync(GallenoSeq gallenoSeq, IReadOnlyList<BulkTransBankItem> items)
    {
        var url = $"api/customerdb/transbank/bulk?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("取引銀行一括更新 PUT Count={Count}", items.Count);
        _logger.LogDebug("取引銀行一括更新 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try
        {
            // The items are sent wrapped in an object with a single Items property, not as a bare
            // array.
            var response = await _httpClient.PutAsJsonAsync(url, new { Items = items });
            await EnsureSuccessOrThrowAsync(response, "取引銀行一括更新");
            var result = await response.Content.ReadFromJsonAsync<BulkResult>();
            // Only a null body falls back to the requested count, so 5 items with a null body
            // return 5. A body without an updated field deserializes to 0 and returns 0.
            var updated = result?.updated ?? items.Count;
            _logger.LogInformation("取引銀行一括更新 成功 要求={Count} 更新={Updated}", items.Count, updated);
            return updated;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "取引銀行一括更新");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "取引銀行一括更新に失敗 Count={Count}", items.Count);
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task DeleteAsync(GallenoSeq gallenoSeq, TransBankSeq 取引銀行SEQ)
    {
        var url = $"api/customerdb/transbank/{取引銀行SEQ}?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("取引銀行削除 DELETE");
        _logger.LogDebug("取引銀行削除 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try
        {
            // Delete has no 409 case, so any failure status takes the generic HttpRequestException
            // path.
            var response = await _httpClient.DeleteAsync(url);
            await EnsureSuccessOrThrowAsync(response, "取引銀行削除");
            _logger.LogInformation("取引銀行削除 成功 取引銀行SEQ={Seq}", 取引銀行SEQ);
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "取引銀行削除");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "取引銀行削除に失敗 取引銀行SEQ={Seq}", 取引銀行SEQ);
            throw;
        }
    }

    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        // A successful response returns at once and leaves its content unread for the caller.
        if (response.IsSuccessStatusCode) return;
        string body = "";
        // A failure to read the body is ignored so that the status can still be logged and thrown,
        // with an empty body.
        try { body = await response.Content.ReadAsStringAsync(); } catch { }
        _logger.LogError(
            "{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}",
            operation, (int)response.StatusCode, response.ReasonPhrase, body);
        // The status code is passed into the exception, so callers can inspect StatusCode. The
        // message includes the body text.
        throw new HttpRequestException(
            $"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}",
            null,
            response.StatusCode);
    }

    /// <inheritdoc/>
    public async Task<MasterImportResult> ImportAsync(
        IReadOnlyList<TransBankImportRowDto> rows,
        GallenoSeq 事業所SEQ,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        // Unlike the other calls, gallenoSeq is sent in the request body as 事業所SEQ, not in the query
        // string.
        var url = "api/customerdb/transbank/import?" + UserIdQuery;
        // Only the listed row fields are sent, under their own member names. DuplicateHandling is
        // sent as its integer value, and BoundFieldIds may be null.
        var request = new
        {
            Rows = rows.Select(r => new
            {
                r.取引銀行コード,
                r.全銀コード,
                r.全銀支店コード,
                r.預金種別,
                r.口座番号,
                r.口座名義,
                r.口座名義カナ,
                r.FB会社コード,
            }).ToList(),
            事業所SEQ,
            DuplicateHandling = (int)duplicateHandling,
            BoundFieldIds = boundFieldIds,
        };

        // An ApiUserFacingException passes through unchanged, ahead of the network filter and the
        // error log.
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, request);
            // Import failures are built by ApiErrorReader.BuildImportFailureAsync, not by
            // EnsureSuccessOrThrowAsync, and that result is thrown.
            if (!response.IsSuccessStatusCode)
            {
                throw await ApiErrorReader.BuildImportFailureAsync(
                    response, _logger, "TransBankインポート", "");
            }
            // ImportResponse.ReadAsync turns the success body into MasterImportResult.
            return await ImportResponse.ReadAsync(response.Content);
        }
        catch (ApiUserFacingException) { throw; }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "TransBankインポート");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "TransBankインポートに失敗");
            throw;
        }
    }

    /// <summary>
    /// Only the new 取引銀行SEQ is read from the create response.
    /// </summary>
    private sealed class CreateResult
    {
        public TransBankSeq 取引銀行SEQ { get; set; }
    }

    /// <summary>
    /// Matches the bulk response. Of these fields, SaveBulkAsync reads only updated.
    /// </summary>
    private sealed class BulkResult
    {
        public int requested { get; set; }
        public int updated { get; set; }
        public int skipped { get; set; }
    }
}
