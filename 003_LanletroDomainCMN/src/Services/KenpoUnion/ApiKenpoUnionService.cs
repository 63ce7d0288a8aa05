/*
 * Implements the kenpo-union master service as an HTTP client over the api/customerdb/kenpo-union
 * endpoints, turning responses into DTOs or exceptions. Each method builds a relative path with
 * the code escaped as one path segment, logs the call, sends it through the _httpClient inherited
 * from ApiClientBase, and, except for ImportAsync, passes non-special responses to
 * EnsureSuccessOrThrowAsync. Status codes with their own meaning (404, 409, a 400 carrying
 * duplicates) are checked before that generic check. Every write call adds the userId query from
 * _appSettings, so settings must hold a user ID before any create, update, delete, rate save or
 * import.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.CMN.Services.Import;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KenpoUnion;

/// <summary>
/// 健保組合マスタの CRUD を API 経由で実現するクライアント実装。
/// 更新系操作に [ユーザー ID] が必要 (<c>userId</c> は AppSettings から自動取得)。
/// </summary>
public class ApiKenpoUnionService : ApiClientBase, IKenpoUnionService
{
    /// <summary>
    /// Read through UserIdQuery each time that property is evaluated, not captured when the service
    /// is constructed.
    /// </summary>
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiKenpoUnionService> _logger;

    /// <summary>
    /// Passed into RateStartMonthConflictException by UpdateAsync as the target named in the
    /// conflict.
    /// </summary>
    internal const string KenpoUnionTargetName = "健康保険組合";

    /// <summary>
    /// The HttpClient goes to ApiClientBase, and every path below is relative, so requests resolve
    /// against that client's BaseAddress.
    /// </summary>
    public ApiKenpoUnionService(
        HttpClient httpClient,
        IAppSettingsService appSettings,
        ILogger<ApiKenpoUnionService> logger)
        : base(httpClient)
    {
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>既定のユーザー ID を <c>userId</c> クエリ値として組み立てる (VO からの復元を 1 か所に集約)。</summary>
    private string UserIdQuery => "userId=" + Uri.EscapeDataString(_appSettings.UserId.RequiredValue("_appSettings.UserId"));

    // ---- CRUD ----

    public async Task<IReadOnlyList<KenpoUnionDto>> GetListAsync()
    {
        // A JSON body of literal null becomes an empty list, so callers never receive null, and
        // the logged count is 0 in that case.
        _logger.LogInformation("健保組合マスタ一覧取得 GET");
        try
        {
            var response = await _httpClient.GetAsync("api/customerdb/kenpo-union/list");
            await EnsureSuccessOrThrowAsync(response, "健保組合マスタ一覧取得");

            var result = await response.Content.ReadFromJsonAsync<List<KenpoUnionDto>>();
            _logger.LogInformation("健保組合マスタ一覧取得 成功 Count={Count}", result?.Count ?? 0);
            return result ?? new List<KenpoUnionDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // The filtered catch must come before catch (Exception); otherwise an
            // unreachable-network failure would be logged and rethrown raw instead of converted by
            // ApiFailureClassifier.
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "健保組合マスタ一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "健保組合マスタ一覧取得に失敗");
            throw;
        }
    }

    public async Task<KenpoUnionDto?> GetAsync(KenpoUnionCode code)
    {
        // Escaping keeps characters such as '/' or '?' in the code inside a single path segment.
        var path = $"api/customerdb/kenpo-union/{Uri.EscapeDataString(code.RequiredValue(nameof(code)))}";
        _logger.LogInformation("健保組合マスタ単一取得 GET 健保組合コード={Code}", code);
        try
        {
            var response = await _httpClient.GetAsync(path);
            // A 404 means the code does not exist and yields null; this check must come before
            // EnsureSuccessOrThrowAsync, which throws for any non-success status.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            await EnsureSuccessOrThrowAsync(response, "健保組合マスタ単一取得");
            return await response.Content.ReadFromJsonAsync<KenpoUnionDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "健保組合マスタ単一取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "健保組合マスタ単一取得に失敗 健保組合コード={Code}", code);
            throw;
        }
    }

    /// <summary>
    /// The with-expression copies the request with RateDraft set, so the caller's request object
    /// keeps its own RateDraft value.
    /// </summary>
    public async Task CreateAsync(CreateKenpoUnionRequest request, SaveSyahoRateRequest? rateDraft = null)
    {
        var path = $"api/customerdb/kenpo-union?{UserIdQuery}";
        _logger.LogInformation(
            "健保組合マスタ新規登録 POST 健保組合コード={Code} 料率ドラフト={HasDraft}",
            request.健保組合コード, rateDraft != null);
        var body = request with { RateDraft = rateDraft };
        try
        {
            var response = await _httpClient.PostAsJsonAsync(path, body);
            // A 409 is turned into KenpoUnionCodeDuplicateException before the generic check,
            // which would otherwise throw a plain HttpRequestException.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("健保組合マスタ新規登録 重複 (409)");
                throw new KenpoUnionCodeDuplicateException();
            }
            await EnsureSuccessOrThrowAsync(response, "健保組合マスタ新規登録");
            _logger.LogInformation("健保組合マスタ新規登録 成功 健保組合コード={Code}", request.健保組合コード);
        }
        catch (KenpoUnionCodeDuplicateException)
        {
            // Rethrown as is so the catch (Exception) below does not log the duplicate as an
            // error; this catch must stay above it.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "健保組合マスタ新規登録");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "健保組合マスタ新規登録に失敗");
            throw;
        }
    }

    /// <summary>
    /// Update path and userId query are both required; the body is sent as given, including
    /// ChangedFields and whichever rate form it carries.
    /// </summary>
    public async Task UpdateAsync(KenpoUnionCode code, UpdateKenpoUnionRequest request)
    {
        var path = $"api/customerdb/kenpo-union/{Uri.EscapeDataString(code.RequiredValue(nameof(code)))}?{UserIdQuery}";
        _logger.LogInformation(
            "健保組合マスタ更新 PUT 健保組合コード={Code} 変更列=[{Fields}] 料率={RateState}",
            code, string.Join(",", request.ChangedFields), DescribeRateState(request));
        try
        {
            var response = await _httpClient.PutAsJsonAsync(path, request);
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("健保組合マスタ更新 重複 (409)");
                throw new KenpoUnionCodeDuplicateException();
            }
            // A 400 can mean a start-month conflict or some other rejection; only when the body
            // lists duplicates is it mapped to RateStartMonthConflictException, otherwise it falls
            // through to the generic check.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var duplicates = await ReadStartMonthConflictAsync(response);
                if (duplicates != null)
                {
                    _logger.LogWarning(
                        "健保組合マスタ更新 適用開始月の競合 (400) 重複={Starts}", string.Join(",", duplicates));
                    throw new RateStartMonthConflictException(KenpoUnionTargetName, duplicates);
                }
            }
            await EnsureSuccessOrThrowAsync(response, "健保組合マスタ更新");
            // Parsing the save counts is wrapped separately so a missing or unexpected body after
            // a successful PUT is only logged, not reported as a failure; for example
            // {"updated":2,"inserted":1} logs 更新=2 追加=1 削除=0 据置=0.
            try
            {
                var body = await response.Content.ReadFromJsonAsync<SaveCountsBody>();
                _logger.LogInformation(
                    "健保組合マスタ更新 成功 健保組合コード={Code} 更新={U} 追加={I} 削除={D} 据置={S}",
                    code, body?.updated ?? 0, body?.inserted ?? 0, body?.deleted ?? 0, body?.skipped ?? 0);
            }
            catch (Exception parseEx)
            {
                _logger.LogInformation(parseEx, "健保組合マスタ更新 成功 健保組合コード={Code} (保存件数ログの読取に失敗)", code);
            }
        }
        catch (KenpoUnionCodeDuplicateException)
        {
            throw;
        }
        catch (RateStartMonthConflictException)
        {
            // Like the duplicate case, the conflict is rethrown without the error log below; both
            // specific catches must precede the general ones.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "健保組合マスタ更新");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "健保組合マスタ更新に失敗 健保組合コード={Code}", code);
            throw;
        }
    }

    /// <summary>
    /// Used only for the log line. RateChanges wins over Rates: 1 add, 0 updates and 2 deletes give
    /// "差分 追加1/変更0/削除2"; with only Rates holding 3 items it gives "全置換3件"; with both null, "不干渉".
    /// </summary>
    private static string DescribeRateState(UpdateKenpoUnionRequest request)
    {
        var changes = request.RateChanges;
        if (changes != null)
        {
            return $"差分 追加{changes.Adds.Count}/変更{changes.Updates.Count}/削除{changes.DeleteSeqs.Count}";
        }
        return request.Rates != null ? $"全置換{request.Rates.Count}件" : "不干渉";
    }

    /// <summary>400 応答の本文から適用開始月の競合を読む。競合が読めない 400 は null。</summary>
    private static async Task<IReadOnlyList<string>?> ReadStartMonthConflictAsync(HttpResponseMessage response)
    {
        try
        {
            var body = await response.Content.ReadFromJsonAsync<RateConflictBody>();
            // An empty duplicates list also returns null, so it is handled like any other 400.
            return body?.duplicates is { Count: > 0 } ? body.duplicates : null;
        }
        catch
        {
            // A body that is not JSON of this shape gives null instead of an exception, leaving
            // the 400 to EnsureSuccessOrThrowAsync.
            return null;
        }
    }

    /// <summary>
    /// There is no 404 mapping here, so deleting an unknown code surfaces as an
    /// HttpRequestException carrying the status code.
    /// </summary>
    public async Task DeleteAsync(KenpoUnionCode code)
    {
        var path = $"api/customerdb/kenpo-union/{Uri.EscapeDataString(code.RequiredValue(nameof(code)))}?{UserIdQuery}";
        _logger.LogInformation("健保組合マスタ削除 DELETE 健保組合コード={Code}", code);
        try
        {
            var response = await _httpClient.DeleteAsync(path);
            await EnsureSuccessOrThrowAsync(response, "健保組合マスタ削除");
            _logger.LogInformation("健保組合マスタ削除 成功 健保組合コード={Code}", code);
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "健保組合マスタ削除");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "健保組合マスタ削除に失敗 健保組合コード={Code}", code);
            throw;
        }
    }

    // ---- 料率: 対象として明示された適用期間の 1 件 ----

    public async Task<SyahoRateViewDto?> GetRateAsync(KenpoUnionCode code, string? startDate = null)
    {
        var path = $"api/customerdb/kenpo-union/{Uri.EscapeDataString(code.RequiredValue(nameof(code)))}/rate";
        // A null or empty startDate sends no query parameter at all.
        if (!string.IsNullOrEmpty(startDate))
        {
            path += $"?startDate={Uri.EscapeDataString(startDate)}";
        }
        _logger.LogInformation("健保組合料率取得 GET 健保組合コード={Code} 適用開始日={StartDate}", code, startDate);
        try
        {
            var response = await _httpClient.GetAsync(path);
            await EnsureSuccessOrThrowAsync(response, "健保組合料率取得");
            var result = await response.Content.ReadFromJsonAsync<SyahoRateViewDto>();
            // A returned DTO whose 適用開始日 is empty is treated as no rate and gives null; unlike
            // GetAsync, a 404 here throws instead.
            return result != null && !string.IsNullOrEmpty(result.適用開始日) ? result : null;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "健保組合料率取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "健保組合料率取得に失敗 健保組合コード={Code}", code);
            throw;
        }
    }

    /// <summary>
    /// All periods for one code; a null body becomes an empty list.
    /// </summary>
    public async Task<IReadOnlyList<SyahoRatePeriodDto>> GetRatePeriodsAsync(KenpoUnionCode code)
    {
        var path = $"api/customerdb/kenpo-union/{Uri.EscapeDataString(code.RequiredValue(nameof(code)))}/rate/periods";
        _logger.LogInformation("健保組合料率適用期間一覧取得 GET 健保組合コード={Code}", code);
        try
        {
            var response = await _httpClient.GetAsync(path);
            await EnsureSuccessOrThrowAsync(response, "健保組合料率適用期間一覧取得");
            return await response.Content.ReadFromJsonAsync<List<SyahoRatePeriodDto>>() ?? new List<SyahoRatePeriodDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "健保組合料率適用期間一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "健保組合料率適用期間一覧取得に失敗 健保組合コード={Code}", code);
            throw;
        }
    }

    /// <summary>
    /// No status codes are mapped here, so every failure, including a 409 or 400, arrives as
    /// HttpRequestException from EnsureSuccessOrThrowAsync.
    /// </summary>
    public async Task SaveRateAsync(KenpoUnionCode code, SaveSyahoRateRequest request)
    {
        var path = $"api/customerdb/kenpo-union/{Uri.EscapeDataString(code.RequiredValue(nameof(code)))}/rate?{UserIdQuery}";
        _logger.LogInformation(
            "健保組合料率保存 POST 健保組合コード={Code} 適用開始日={Start} 新規期間={IsNew}",
            code, request.適用開始日, request.IsNewPeriod);
        try
        {
            var response = await _httpClient.PostAsJsonAsync(path, request);
            await EnsureSuccessOrThrowAsync(response, "健保組合料率保存");
            _logger.LogInformation("健保組合料率保存 成功 健保組合コード={Code}", code);
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "健保組合料率保存");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "健保組合料率保存に失敗 健保組合コード={Code}", code);
            throw;
        }
    }

    // ---- 料率: 健保組合単位の一括 (全期間) ----

    public async Task<IReadOnlyList<SyahoRateViewDto>> GetRatesAsync(KenpoUnionCode code)
    {
        // All rate periods in one call; a null body becomes an empty list.
        var path = $"api/customerdb/kenpo-union/{Uri.EscapeDataString(code.RequiredValue(nameof(code)))}/rates";
        _logger.LogInformation("健保組合料率 全期間取得 GET 健保組合コード={Code}", code);
        try
        {
            var response = await _httpClient.GetAsync(path);
            await EnsureSuccessOrThrowAsync(response, "健保組合料率 全期間取得");
            return await response.Content.ReadFromJsonAsync<List<SyahoRateViewDto>>() ?? new List<SyahoRateViewDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "健保組合料率 全期間取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "健保組合料率 全期間取得に失敗 健保組合コード={Code}", code);
            throw;
        }
    }

    /// <summary>
    /// Posts to the same endpoint as the other CreateAsync overload, but builds the request field
    /// by field from the DTO and sends rates as full Rates inputs rather than a RateDraft; DTO
    /// fields not listed are not sent.
    /// </summary>
    public async Task CreateAsync(KenpoUnionDto dto, IReadOnlyList<SyahoRateViewDto> rates)
    {
        var path = $"api/customerdb/kenpo-union?{UserIdQuery}";
        _logger.LogInformation(
            "健保組合マスタ新規登録 POST 健保組合コード={Code} 料率件数={Count}", dto.健保組合コード, rates.Count);
        var request = new CreateKenpoUnionRequest
        {
            健保組合コード = KenpoUnionCode.FromInput(dto.健保組合コード),
            健保組合名称 = dto.健保組合名称,
            保険者番号 = dto.保険者番号,
            都道府県コード = dto.都道府県コード,
            郵便番号 = dto.郵便番号,
            住所1 = dto.住所1,
            住所2 = dto.住所2,
            電話番号 = dto.電話番号,
            FAX番号 = dto.FAX番号,
            健組介護保険料調整方法 = dto.健組介護保険料調整方法,
            健組調整保険料調整方法 = dto.健組調整保険料調整方法,
            メモ = dto.メモ,
            資格取得届名称 = dto.資格取得届名称,
            資格喪失届名称 = dto.資格喪失届名称,
            算定基礎届名称 = dto.算定基礎届名称,
            月額変更届名称 = dto.月額変更届名称,
            賞与支払届名称 = dto.賞与支払届名称,
            被扶養者異動届名称 = dto.被扶養者異動届名称,
            Rates = ToRateInputs(rates),
        };
        try
        {
            var response = await _httpClient.PostAsJsonAsync(path, request);
            // Same duplicate mapping as the other overload, so both creation paths report an
            // existing code the same way.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("健保組合マスタ新規登録 重複 (409)");
                throw new KenpoUnionCodeDuplicateException();
            }
            await EnsureSuccessOrThrowAsync(response, "健保組合マスタ新規登録");
            _logger.LogInformation("健保組合マスタ新規登録 成功 健保組合コード={Code}", dto.健保組合コード);
        }
        catch (KenpoUnionCodeDuplicateException)
        {
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "健保組合マスタ新規登録");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "健保組合マスタ新規登録に失敗");
            throw;
        }
    }

    /// <summary>
    /// The path uses the code argument while the body's 健保組合コード comes from dto through
    /// KenpoUnionCode.FromInput; the two are taken separately.
    /// </summary>
    public async Task SaveWithRatesAsync(KenpoUnionCode code, KenpoUnionDto dto, IReadOnlyList<SyahoRateViewDto> rates)
    {
        var path = $"api/customerdb/kenpo-union/{Uri.EscapeDataString(code.RequiredValue(nameof(code)))}/with-rates?{UserIdQuery}";
        _logger.LogInformation(
            "健保組合マスタ一括保存 PUT 健保組合コード={Code} 料率件数={Count}", code, rates.Count);
        var request = new SaveKenpoUnionWithRatesRequest
        {
            健保組合コード = KenpoUnionCode.FromInput(dto.健保組合コード),
            健保組合名称 = dto.健保組合名称,
            保険者番号 = dto.保険者番号,
            都道府県コード = dto.都道府県コード,
            郵便番号 = dto.郵便番号,
            住所1 = dto.住所1,
            住所2 = dto.住所2,
            電話番号 = dto.電話番号,
            FAX番号 = dto.FAX番号,
            健組介護保険料調整方法 = dto.健組介護保険料調整方法,
            健組調整保険料調整方法 = dto.健組調整保険料調整方法,
            メモ = dto.メモ,
            資格取得届名称 = dto.資格取得届名称,
            資格喪失届名称 = dto.資格喪失届名称,
            算定基礎届名称 = dto.算定基礎届名称,
            月額変更届名称 = dto.月額変更届名称,
            賞与支払届名称 = dto.賞与支払届名称,
            被扶養者異動届名称 = dto.被扶養者異動届名称,
            Rates = ToRateInputs(rates),
        };
        try
        {
            // PUT to the with-rates endpoint; only 409 is mapped, so a 400 from this endpoint is
            // not read for start-month duplicates.
            var response = await _httpClient.PutAsJsonAsync(path, request);
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("健保組合マスタ一括保存 重複 (409)");
                throw new KenpoUnionCodeDuplicateException();
            }
            await EnsureSuccessOrThrowAsync(response, "健保組合マスタ一括保存");
            _logger.LogInformation("健保組合マスタ一括保存 成功 健保組合コード={Code}", code);
        }
        catch (KenpoUnionCodeDuplicateException)
        {
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "健保組合マスタ一括保存");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "健保組合マスタ一括保存に失敗 健保組合コード={Code}", code);
            throw;
        }
    }

    /// <summary>
    /// Every input is marked IsNewPeriod = true and only 適用開始日, 従業員 and 事業主 are copied; an empty
    /// list gives an empty list.
    /// </summary>
    private static List<SaveSyahoRateRequest> ToRateInputs(IReadOnlyList<SyahoRateViewDto> rates)
    {
        return rates.Select(r => new SaveSyahoRateRequest
        {
            適用開始日 = r.適用開始日,
            IsNewPeriod = true,
            従業員 = r.従業員,
            事業主 = r.事業主,
        }).ToList();
    }

    // ---- 共通ヘルパ ----

    /// <summary>料率保存の競合応答 (400) の本文。</summary>
    private sealed class RateConflictBody
    {
        /// <summary>
        /// Lowercase property names match the keys of the 400 body; message is read but not used
        /// here.
        /// </summary>
        public string? message { get; set; }
        public List<string>? duplicates { get; set; }
    }

    /// <summary>PUT /api/customerdb/kenpo-union/{code} 応答の本文 (保存件数)。</summary>
    private sealed class SaveCountsBody
    {
        /// <summary>
        /// Keys absent from the body leave these at 0, which is what the update log then shows.
        /// </summary>
        public int updated { get; set; }
        public int inserted { get; set; }
        public int deleted { get; set; }
        public int skipped { get; set; }
    }

    /// <summary>
    /// Returns quietly on any 2xx. Otherwise reading the body is best effort, and a read failure
    /// leaves it empty; the thrown HttpRequestException carries StatusCode so callers can inspect
    /// it, for example with the message "健保組合マスタ削除 失敗: HTTP 500 Internal Server Error - ...".
    /// </summary>
    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        if (response.IsSuccessStatusCode) return;

        string body = "";
        try { body = await response.Content.ReadAsStringAsync(); }
        catch { }
        _logger.LogError(
            "{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}",
            operation, (int)response.StatusCode, response.ReasonPhrase, body);
        throw new HttpRequestException(
            $"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}",
            null,
            response.StatusCode);
    }

    /// <summary>
    /// CSV インポート。
    /// <c>POST /api/customerdb/kenpo-union/import</c> を呼ぶ。
    /// </summary>
    public async Task<MasterImportResult> ImportAsync(
        IReadOnlyList<KenpoUnionImportRowDto> rows,
        DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        // Each row is mapped to an anonymous object with camelCase names, duplicateHandling is
        // sent as its integer value, and properties is built from boundFieldIds by
        // CmnImportBoundFields.
        var path = $"api/customerdb/kenpo-union/import?{UserIdQuery}";
        var requestData = new
        {
            rows = rows.Select(r => new
            {
                kenpoUnionCode = r.健保組合コード,
                kenpoUnionName = r.健保組合名称,
                insuranceNumber = r.保険者番号,
                prefectureCode = r.都道府県コード,
                postalCode = r.郵便番号,
                address1 = r.住所1,
                address2 = r.住所2,
                tel = r.電話番号,
                fax = r.FAX番号,
                kousaiNursingRateA = r.健組介護保険料調整方法,
                kousaiKaisokiChoseiKeisan = r.健組調整保険料調整方法,
                kousaiYusei1 = r.健組固有項目01,
                kousaiYusei2 = r.健組固有項目02,
                kousaiYusei3 = r.健組固有項目03,
                kousaiYusei4 = r.健組固有項目04,
                kousaiYusei5 = r.健組固有項目05,
                kousaiYusei6 = r.健組固有項目06,
                note = r.メモ,
            }).ToList(),
            duplicateHandling = (int)duplicateHandling,
            properties = CmnImportBoundFields.ToRowProperties<KenpoUnionImportRowDto>(boundFieldIds),
        };

        try
        {
            var response = await _httpClient.PostAsJsonAsync(path, requestData);
            // Import failures go through ApiErrorReader instead of EnsureSuccessOrThrowAsync, so
            // the thrown exception is whatever BuildImportFailureAsync returns.
            if (!response.IsSuccessStatusCode)
            {
                throw await ApiErrorReader.BuildImportFailureAsync(response, _logger, "KenpoUnionインポート");
            }
            // ImportResponse.ReadAsync turns the success body into the MasterImportResult.
            return await ImportResponse.ReadAsync(response.Content);
        }
        catch (ApiUserFacingException)
        {
            // An ApiUserFacingException passes through unchanged, without the network
            // classification or the error log below; this catch must stay first.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "KenpoUnionインポート");
        }
        catch (Exception ex)
        {
            // Anything else, such as a parse failure in ImportResponse.ReadAsync, is logged and
            // rethrown unchanged.
            _logger.LogError(ex, "KenpoUnionインポートに失敗");
            throw;
        }
    }
}
