/*
 * Wraps the customerdb syotei HTTP endpoints in typed async calls on the HttpClient supplied to
 * ApiClientBase. Each method builds a relative URL carrying gallenoSeq, and every call except
 * GetListAsync also appends the userId query. It sends the request, turns a non-success status
 * into an exception, and deserializes the reply. Failures go one of three ways: a 409 becomes
 * SyoteiCodeDuplicateException and passes through unchanged, network-unreachable errors are
 * rethrown as the exception ApiFailureClassifier builds, and anything else is logged and rethrown.
 * The only state is the injected client, settings and logger, so calls need no particular order.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>
/// 所定労働(Syotei)サービス(.NET API 呼出し実装)。<br/>
/// エンドポイント:
/// <list type="bullet">
///   <item><c>GET /api/customerdb/syotei?gallenoSeq=</c></item>
///   <item><c>POST /api/customerdb/syotei?gallenoSeq=</c> / <c>/with-years?gallenoSeq=</c></item>
///   <item><c>PUT /api/customerdb/syotei/{所定労働SEQ}?gallenoSeq=</c> / <c>/with-years?gallenoSeq=</c> / <c>/bulk?gallenoSeq=</c></item>
///   <item><c>DELETE /api/customerdb/syotei/{所定労働SEQ}?gallenoSeq=</c></item>
/// </list>
/// </summary>
public class ApiSyoteiService : ApiClientBase, ISyoteiService
{
    /// <summary>
    /// Read only through UserIdQuery, so the user id is fetched again on every mutating call rather
    /// than cached at construction.
    /// </summary>
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiSyoteiService> _logger;

    public ApiSyoteiService(
        HttpClient httpClient,
        IAppSettingsService appSettings,
        ILogger<ApiSyoteiService> logger)
        : base(httpClient)
    {
        _appSettings = appSettings;
        _logger = logger;
    }

    // 業務操作系は fail-fast のため userId を付与する。
    private string UserIdQuery => $"userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}";

    /// <summary>
    /// Read-only, so unlike every other method here the URL carries no userId.
    /// </summary>
    public async Task<IReadOnlyList<SyoteiDto>> GetListAsync(GallenoSeq gallenoSeq)
    {
        var url = $"api/customerdb/syotei?gallenoSeq={gallenoSeq}";
        _logger.LogInformation("所定労働一覧取得 GET");
        // The URL is relative and resolves against BaseAddress, so both are logged to show the
        // address actually requested.
        _logger.LogDebug("所定労働一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try
        {
            var response = await _httpClient.GetAsync(url);
            await EnsureSuccessOrThrowAsync(response, "所定労働一覧取得");
            // ReadFromJsonAsync yields null when the body is the JSON literal null; the log then
            // reports Count 0.
            var result = await response.Content.ReadFromJsonAsync<List<SyoteiDto>>();
            _logger.LogInformation("所定労働一覧取得 成功 Count={Count}", result?.Count ?? 0);
            // A null body becomes an empty list, so callers never receive null.
            return result ?? [];
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "所定労働一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "所定労働一覧取得に失敗");
            throw;
        }
    }

    public async Task<SyoteiSeq> CreateAsync(GallenoSeq gallenoSeq, CreateSyoteiRequest request)
    {
        var url = $"api/customerdb/syotei?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("所定労働新規作成 POST");
        _logger.LogDebug("所定労働新規作成 URL={Base}{Url} 所定労働コード={Code} 所定労働名称={Name}",
            _httpClient.BaseAddress, url, request.所定労働コード, request.所定労働名称);

        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, request);

            // Checked before EnsureSuccessOrThrowAsync, which would otherwise turn the 409 into a
            // generic HttpRequestException carrying only the status code.
            if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                _logger.LogWarning("所定労働新規作成 重複 (409)");
                throw new SyoteiCodeDuplicateException();
            }

            await EnsureSuccessOrThrowAsync(response, "所定労働新規作成");
            var result = await response.Content.ReadFromJsonAsync<CreateResult>();
            _logger.LogInformation("所定労働新規作成 成功 所定労働SEQ={Seq}", result?.所定労働SEQ ?? SyoteiSeq.Unset);
            // A body that deserializes to null, or lacks the 所定労働SEQ key, yields SyoteiSeq.Unset
            // instead of throwing; callers must check for Unset.
            return result?.所定労働SEQ ?? SyoteiSeq.Unset;
        }
        catch (SyoteiCodeDuplicateException)
        {
            // Catch clauses are tried in order, so this rethrow keeps the duplicate out of the
            // classifier and the error log below; the 409 warning is its only log entry.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "所定労働新規作成");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "所定労働新規作成に失敗");
            throw;
        }
    }

    public async Task<SyoteiSeq> CreateWithYearsAsync(GallenoSeq gallenoSeq, CreateSyoteiRequest request, IReadOnlyList<SaveSyoteiWorkRequest> years)
    {
        var url = $"api/customerdb/syotei/with-years?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        // years.Count is read here, before the try, so a null list throws before any request is
        // sent.
        _logger.LogInformation("所定労働新規作成(年度同時) POST 年度数={Years}", years.Count);
        _logger.LogDebug("所定労働新規作成(年度同時) URL={Base}{Url} 所定労働コード={Code}",
            _httpClient.BaseAddress, url, request.所定労働コード);

        try
        {
            // Copies the request's fields one by one and adds the year list under the key
            // age_info, so header and years go in a single request body.
            var payload = new
            {
                所定労働コード = request.所定労働コード,
                所定労働名称 = request.所定労働名称,
                所定労働起算月度 = request.所定労働起算月度,
                所定労働起算日付 = request.所定労働起算日付,
                法定休日曜日 = request.法定休日曜日,
                所定休日曜日 = request.所定休日曜日,
                年間休日数 = request.年間休日数,
                一日所定時間 = request.一日所定時間,
                基準月オフセット区分 = request.基準月オフセット区分,
                age_info = years,
            };
            var response = await _httpClient.PostAsJsonAsync(url, payload);

            if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                _logger.LogWarning("所定労働新規作成(年度同時) 重複 (409)");
                throw new SyoteiCodeDuplicateException();
            }

            await EnsureSuccessOrThrowAsync(response, "所定労働新規作成(年度同時)");
            // Same reply shape as CreateAsync, read through CreateResult, with SyoteiSeq.Unset as
            // the fallback.
            var result = await response.Content.ReadFromJsonAsync<CreateResult>();
            _logger.LogInformation("所定労働新規作成(年度同時) 成功 所定労働SEQ={Seq} 年度数={Years}", result?.所定労働SEQ ?? SyoteiSeq.Unset, years.Count);
            return result?.所定労働SEQ ?? SyoteiSeq.Unset;
        }
        catch (SyoteiCodeDuplicateException)
        {
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "所定労働新規作成(年度同時)");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "所定労働新規作成(年度同時)に失敗");
            throw;
        }
    }

    /// <summary>
    /// Sends the same body shape as CreateWithYearsAsync but as a PUT to the record's own
    /// with-years path; success returns nothing and reads no body.
    /// </summary>
    public async Task UpdateWithYearsAsync(GallenoSeq gallenoSeq, SyoteiSeq 所定労働SEQ, CreateSyoteiRequest request, IReadOnlyList<SaveSyoteiWorkRequest> years)
    {
        var url = $"api/customerdb/syotei/{所定労働SEQ}/with-years?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("所定労働更新(年度同時) PUT 所定労働SEQ={Seq} 年度数={Years}", 所定労働SEQ, years.Count);
        _logger.LogDebug("所定労働更新(年度同時) URL={Base}{Url} 所定労働コード={Code}",
            _httpClient.BaseAddress, url, request.所定労働コード);

        try
        {
            var payload = new
            {
                所定労働コード = request.所定労働コード,
                所定労働名称 = request.所定労働名称,
                所定労働起算月度 = request.所定労働起算月度,
                所定労働起算日付 = request.所定労働起算日付,
                法定休日曜日 = request.法定休日曜日,
                所定休日曜日 = request.所定休日曜日,
                年間休日数 = request.年間休日数,
                一日所定時間 = request.一日所定時間,
                基準月オフセット区分 = request.基準月オフセット区分,
                age_info = years,
            };
            var response = await _httpClient.PutAsJsonAsync(url, payload);

            // A 409 on update is also reported as SyoteiCodeDuplicateException, so a caller
            // handles update and create conflicts the same way.
            if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                _logger.LogWarning("所定労働更新(年度同時) 重複 (409)");
                throw new SyoteiCodeDuplicateException();
            }

            await EnsureSuccessOrThrowAsync(response, "所定労働更新(年度同時)");
            _logger.LogInformation("所定労働更新(年度同時) 成功 所定労働SEQ={Seq} 年度数={Years}", 所定労働SEQ, years.Count);
        }
        catch (SyoteiCodeDuplicateException)
        {
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "所定労働更新(年度同時)");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "所定労働更新(年度同時)に失敗 所定労働SEQ={Seq}", 所定労働SEQ);
            throw;
        }
    }

    /// <summary>
    /// Unlike the with-years variant, the UpdateSyoteiRequest is serialized as-is rather than
    /// copied into an anonymous payload.
    /// </summary>
    public async Task UpdateAsync(GallenoSeq gallenoSeq, SyoteiSeq 所定労働SEQ, UpdateSyoteiRequest request)
    {
        var url = $"api/customerdb/syotei/{所定労働SEQ}?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("所定労働更新 PUT");
        // ChangedFields is joined with commas purely for the debug log; for example, two fields A
        // and B log as 変更列=[A,B].
        _logger.LogDebug("所定労働更新 URL={Base}{Url} 変更列=[{Fields}]",
            _httpClient.BaseAddress, url, string.Join(",", request.ChangedFields));

        try
        {
            var response = await _httpClient.PutAsJsonAsync(url, request);

            if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                _logger.LogWarning("所定労働更新 重複 (409)");
                throw new SyoteiCodeDuplicateException();
            }

            await EnsureSuccessOrThrowAsync(response, "所定労働更新");
            _logger.LogInformation("所定労働更新 成功 所定労働SEQ={Seq}", 所定労働SEQ);
        }
        catch (SyoteiCodeDuplicateException)
        {
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "所定労働更新");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "所定労働更新に失敗 所定労働SEQ={Seq}", 所定労働SEQ);
            throw;
        }
    }

    /// <summary>
    /// 所定労働の一括更新 (<c>PUT /api/customerdb/syotei/bulk?gallenoSeq=</c>)。
    /// </summary>
    public async Task<int> SaveBulkAsync(GallenoSeq gallenoSeq, IReadOnlyList<BulkSyoteiItem> items)
    {
        var url = $"api/customerdb/syotei/bulk?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("所定労働一括更新 PUT Count={Count}", items.Count);
        _logger.LogDebug("所定労働一括更新 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try
        {
            // The list is wrapped in an object, so the body is {"items":[...]} rather than a bare
            // array.
            var response = await _httpClient.PutAsJsonAsync(url, new { items });
            await EnsureSuccessOrThrowAsync(response, "所定労働一括更新");
            var result = await response.Content.ReadFromJsonAsync<BulkResult>();
            // Of the reply, only updated is used. With 5 items and a null body the method returns
            // 5. A body without an updated key deserializes to 0, and 0 is returned.
            var updated = result?.updated ?? items.Count;
            _logger.LogInformation("所定労働一括更新 成功 要求={Count} 更新={Updated}", items.Count, updated);
            return updated;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "所定労働一括更新");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "所定労働一括更新に失敗 Count={Count}", items.Count);
            throw;
        }
    }

    /// <summary>
    /// No 409 branch here: a conflict on delete reaches EnsureSuccessOrThrowAsync and surfaces as
    /// an HttpRequestException with StatusCode 409.
    /// </summary>
    public async Task DeleteAsync(GallenoSeq gallenoSeq, SyoteiSeq 所定労働SEQ)
    {
        var url = $"api/customerdb/syotei/{所定労働SEQ}?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("所定労働削除 DELETE");
        _logger.LogDebug("所定労働削除 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try
        {
            var response = await _httpClient.DeleteAsync(url);
            await EnsureSuccessOrThrowAsync(response, "所定労働削除");
            _logger.LogInformation("所定労働削除 成功 所定労働SEQ={Seq}", 所定労働SEQ);
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "所定労働削除");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "所定労働削除に失敗 所定労働SEQ={Seq}", 所定労働SEQ);
            throw;
        }
    }

    /// <summary>
    /// The shared status check for all methods except ImportAsync. A 404 Not Found on delete, for
    /// example, throws with the message "所定労働削除 失敗: HTTP 404 Not Found - " followed by the body.
    /// The status code rides on the exception's StatusCode property.
    /// </summary>
    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        // Any 2xx status returns immediately without touching the body, so the caller can still
        // read it.
        if (response.IsSuccessStatusCode) return;
        string body = "";
        // Reading the error body is best effort. If the read fails, body stays empty and the
        // status error below is still thrown, not replaced by the read failure.
        try { body = await response.Content.ReadAsStringAsync(); } catch { }
        _logger.LogError("{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}",
            operation, (int)response.StatusCode, response.ReasonPhrase, body);
        throw new HttpRequestException(
            $"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}",
            null, response.StatusCode);
    }

    /// <summary>
    /// 所定マスタ インポート (POST api/customerdb/syotei/import)。
    /// </summary>
    public async Task<Lanletro.Shared.Import.MasterImportResult> ImportAsync(
        IReadOnlyList<SyoteiImportRowDto> rows,
        int? jgyseq,
        Lanletro.Shared.Import.DuplicateHandling duplicateHandling = Lanletro.Shared.Import.DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        // Unlike the other endpoints, the business unit is sent in the body as jgyseq and may be
        // null, so there is no gallenoSeq in the query.
        var url = "api/customerdb/syotei/import?" + UserIdQuery;
        // Each row is projected to the eight listed columns only. duplicateHandling is cast to int
        // so it always serializes as a number. boundFieldIds is sent even when null.
        var envelope = new
        {
            rows = rows.Select(r => new
            {
                所定労働コード = r.所定労働コード,
                所定労働名称 = r.所定労働名称,
                所定労働起算月度 = r.所定労働起算月度,
                所定労働起算日付 = r.所定労働起算日付,
                基準月オフセット区分 = r.基準月オフセット区分,
                法定休日曜日 = r.法定休日曜日,
                所定休日曜日 = r.所定休日曜日,
                一日所定時間 = r.一日所定時間,
            }).ToList(),
            jgyseq,
            duplicateHandling = (int)duplicateHandling,
            boundFieldIds,
        };

        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, envelope);
            // Import failures skip EnsureSuccessOrThrowAsync: ApiErrorReader builds the exception
            // to throw from the response, and this method throws it.
            if (!response.IsSuccessStatusCode)
                throw await Lanletro.Shared.ApiClient.ApiErrorReader.BuildImportFailureAsync(
                    response, _logger, "Syoteiインポート");
            // Parsing the success body into MasterImportResult is left entirely to
            // ImportResponse.ReadAsync.
            return await Lanletro.Shared.Import.ImportResponse.ReadAsync(response.Content);
        }
        catch (Lanletro.Shared.ApiClient.ApiUserFacingException) { throw; }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // An ApiUserFacingException was already passed through by the clause above, so only
            // other exceptions reach this classifier check.
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "Syoteiインポート");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Syoteiインポートに失敗");
            throw;
        }
    }

    /// <summary>
    /// Reply shape of both create endpoints. Only 所定労働SEQ is bound; any other keys in the reply are
    /// ignored.
    /// </summary>
    private sealed class CreateResult
    {
        public SyoteiSeq 所定労働SEQ { get; set; }
    }

    /// <summary>
    /// Reply shape of the bulk endpoint. Its lowercase property names match the JSON keys;
    /// SaveBulkAsync reads only updated.
    /// </summary>
    private sealed class BulkResult
    {
        public int requested { get; set; }
        public int updated { get; set; }
        public int skipped { get; set; }
    }
}
