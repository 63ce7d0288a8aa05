/*
 * Implements IKikinOrgService by calling an HTTP API under api/customerdb/kikin-org for a
 * fund-organisation master and its rates, plus a pension-rate lookup, through the HttpClient held
 * by ApiClientBase. Each public method builds a relative URL, escaping any code or date it embeds,
 * then logs, sends the request and checks the status. Most methods check the status with
 * EnsureSuccessOrThrowAsync, which logs the response body and throws HttpRequestException. Create,
 * save-with-rates, update, delete and import append a userId query that is read from the app
 * settings on each call. Mapped exceptions are rethrown untouched, network failures accepted by
 * ApiFailureClassifier are replaced by the exception it builds, and anything else is logged and
 * rethrown.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.CMN.Services.KenpoUnion;
using Lanletro.Domain.CMN.Services.Import;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KikinOrg;

/// <summary>
/// <see cref="IKikinOrgService"/> のリモート実装。
/// </summary>
public class ApiKikinOrgService : ApiClientBase, IKikinOrgService
{
    /// <summary>
    /// Read only through UserIdQuery, so only the write calls depend on the settings.
    /// </summary>
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiKikinOrgService> _logger;

    /// <summary>
    /// <see cref="RateStartMonthConflictException"/> に渡す対象名。
    /// API コントローラー側のダイアログ呼出し文言 (<c>"基金団体"</c>) と完全一致させる。
    /// </summary>
    internal const string KikinOrgTargetName = "基金団体";

    /// <summary>
    /// <paramref name="httpClient"/> は DI コンテナから注入することで、
    /// HttpClientFactory の標準ライフサイクル管理下で共用される (IHttpClientFactory のベストプラクティスに従った生成)。
    /// 利用側は自前で <c>new HttpClient()</c> を繰り返し生成しない。
    /// <paramref name="appSettings"/> は保存系操作で
    /// 画面利用者のログインID を取得し、ヘッダー／クエリに載せて監査ログに記録する。
    /// </summary>
    public ApiKikinOrgService(HttpClient httpClient,
        IAppSettingsService appSettings,
        ILogger<ApiKikinOrgService> logger)
        : base(httpClient)
    {
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>
    /// 保存系操作の URL に付与する監査用操作者クエリ。<see cref="IAppSettingsService.UserId"/> は必須値として取得する。
    /// </summary>
    private string UserIdQuery =>
        $"userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}";

    /// <inheritdoc />
    public async Task<IReadOnlyList<KikinOrgDto>> GetListAsync()
    {
        _logger.LogInformation("基金団体マスタ一覧取得 GET");
        try
        {
            // A failure status leaves EnsureSuccessOrThrowAsync as HttpRequestException; unless
            // the classifier accepts it, the generic catch below logs it a second time and
            // rethrows.
            var response = await _httpClient.GetAsync("api/customerdb/kikin-org/list");
            await EnsureSuccessOrThrowAsync(response, "基金団体マスタ一覧取得");
            var result = await response.Content.ReadFromJsonAsync<List<KikinOrgDto>>();
            _logger.LogInformation("基金団体マスタ一覧取得 成功 Count={Count}", result?.Count ?? 0);
            // A JSON body of null gives a null list; it is logged as Count=0 and returned as an
            // empty list, so callers never receive null.
            return result ?? new List<KikinOrgDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "基金団体マスタ一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "基金団体マスタ一覧取得に失敗");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<KikinOrgDto?> GetAsync(KikinOrgCode code)
    {
        // The URL is built before the try block, so an exception from RequiredValue or the
        // escaping is neither logged nor classified here.
        var url = $"api/customerdb/kikin-org/{Uri.EscapeDataString(code.RequiredValue())}";
        _logger.LogInformation("基金団体マスタ単一取得 GET 基金団体コード={Code}", code);
        try
        {
            var response = await _httpClient.GetAsync(url);
            // 404 is checked before EnsureSuccessOrThrowAsync, which would otherwise throw;
            // callers see a missing code as null, while other failures still throw.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;
            await EnsureSuccessOrThrowAsync(response, "基金団体マスタ単一取得");
            return await response.Content.ReadFromJsonAsync<KikinOrgDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "基金団体マスタ単一取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "基金団体マスタ単一取得に失敗 基金団体コード={Code}", code);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task CreateAsync(KikinOrgDto dto, IReadOnlyList<KikinOrgRateDto> rates)
    {
        var url = $"api/customerdb/kikin-org?{UserIdQuery}";
        _logger.LogInformation(
            "基金団体マスタ新規登録 POST 基金団体コード={Code} 料率件数={Count}",
            dto.基金団体コード, rates.Count);
        // The anonymous object's property names become the JSON keys the API expects, and rates is
        // serialised as-is under the key rates.
        var body = new
        {
            team = dto.基金団体コード,
            dantaiName = dto.基金団体名称,
            fundNo = dto.基金番号,
            kenNo = dto.都道府県コード,
            zip = dto.郵便番号,
            address1 = dto.住所1,
            address2 = dto.住所2,
            address3 = dto.住所3,
            tel = dto.電話番号,
            fax = dto.FAX番号,
            kyosaiKbn = dto.共済区分,
            rates
        };
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, body);
            // 409 is turned into KikinOrgCodeDuplicateException before the generic status check,
            // which would otherwise turn it into a plain HttpRequestException.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("基金団体マスタ新規登録 重複 (409)");
                throw new KikinOrgCodeDuplicateException();
            }
            await EnsureSuccessOrThrowAsync(response, "基金団体マスタ新規登録");
            _logger.LogInformation("基金団体マスタ新規登録 成功 基金団体コード={Code}", dto.基金団体コード);
        }
        catch (KikinOrgCodeDuplicateException) { throw; }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // HTTP 疎通不能は誘導つきメッセージに置換して再送出（呼び出し元とログを利用者案内と一致させる）
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "基金団体マスタ新規登録");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "基金団体マスタ新規登録に失敗");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task SaveWithRatesAsync(KikinOrgCode code, KikinOrgDto dto, IReadOnlyList<KikinOrgRateDto> rates)
    {
        // The path carries the code parameter while the body's team key carries dto.基金団体コード; both
        // are sent as given, even if they differ.
        var url = $"api/customerdb/kikin-org/{Uri.EscapeDataString(code.RequiredValue())}/with-rates?{UserIdQuery}";
        _logger.LogInformation(
            "基金団体マスタ一括保存 PUT 基金団体コード={Code} 料率件数={Count}",
            code, rates.Count);
        var body = new
        {
            team = dto.基金団体コード,
            dantaiName = dto.基金団体名称,
            fundNo = dto.基金番号,
            kenNo = dto.都道府県コード,
            zip = dto.郵便番号,
            address1 = dto.住所1,
            address2 = dto.住所2,
            address3 = dto.住所3,
            tel = dto.電話番号,
            fax = dto.FAX番号,
            kyosaiKbn = dto.共済区分,
            rates
        };
        try
        {
            var response = await _httpClient.PutAsJsonAsync(url, body);
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("基金団体マスタ一括保存 重複 (409)");
                throw new KikinOrgCodeDuplicateException();
            }
            await EnsureSuccessOrThrowAsync(response, "基金団体マスタ一括保存");
            _logger.LogInformation("基金団体マスタ一括保存 成功 基金団体コード={Code}", code);
        }
        catch (KikinOrgCodeDuplicateException) { throw; }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // HTTP 疎通不能は誘導つきメッセージに置換して再送出
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "基金団体マスタ一括保存");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "基金団体マスタ一括保存に失敗 基金団体コード={Code}", code);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task UpdateAsync(KikinOrgCode code, UpdateKikinOrgRequest request)
    {
        // 更新は差分・不干渉で保存する
        // （<see cref="UpdateKikinOrgRequest"/> の場合分け二値契約）
        var url =
            $"api/customerdb/kikin-org/{Uri.EscapeDataString(code.RequiredValue())}?{UserIdQuery}";
        _logger.LogInformation(
            "基金団体マスタ更新 PUT 基金団体コード={Code} 変更列=[{Fields}] 料率={RateState}",
            code, string.Join(",", request.ChangedFields), DescribeRateState(request));
        try
        {
            // The request object is serialised directly rather than remapped, so its own property
            // names and values decide which columns and rate instruction the server receives.
            var response = await _httpClient.PutAsJsonAsync(url, request);
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("基金団体マスタ更新 重複 (409)");
                throw new KikinOrgCodeDuplicateException();
            }
            // Only a 400 whose body names duplicates becomes RateStartMonthConflictException; any
            // other 400 falls through to EnsureSuccessOrThrowAsync and becomes
            // HttpRequestException.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // 400 は名称矛盾と混合しうるため本文の識別子で分岐（安全側: 誤った年号訂正文言を出さない）
                var startConflict = await ReadStartMonthConflictAsync(response);
                if (startConflict != null)
                {
                    _logger.LogWarning(
                        "基金団体マスタ更新 適用開始月の競合 (400) 重複={Starts}",
                        string.Join(",", startConflict));
                    throw new RateStartMonthConflictException(KikinOrgTargetName, startConflict);
                }
            }
            await EnsureSuccessOrThrowAsync(response, "基金団体マスタ更新");

            // The inner try is reached only after success, so a count body that cannot be parsed
            // is logged at information level and never reaches the outer catch as a failed save.
            try
            {
                var body = await response.Content
                    .ReadFromJsonAsync<SaveCountsBody>();
                _logger.LogInformation(
                    "基金団体マスタ更新 成功 基金団体コード={Code} 更新={U} 追加={I} 削除={D} 据置={S}",
                    code, body?.updated ?? 0, body?.inserted ?? 0,
                    body?.deleted ?? 0, body?.skipped ?? 0);
            }
            catch (Exception parseEx)
            {
                _logger.LogInformation(parseEx,
                    "基金団体マスタ更新 成功 基金団体コード={Code} (保存件数ログの読取に失敗)",
                    code);
            }
        }
        catch (KikinOrgCodeDuplicateException) { throw; }
        catch (RateStartMonthConflictException) { throw; }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // HTTP 疎通不能は誘導つきメッセージに置換して再送出
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "基金団体マスタ更新");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "基金団体マスタ更新に失敗 基金団体コード={Code}", code);
            throw;
        }
    }

    /// <summary>
    /// ログ用の料率指示表現。差分／全置換／不干渉のいずれが送られたかを区別できるようにする。
    /// </summary>
    private static string DescribeRateState(UpdateKikinOrgRequest request)
    {
        // RateChanges takes precedence over Rates; for example, 2 adds, 1 update and no deletes
        // produce 差分 追加2/変更1/削除0, and with neither set the result is 不干渉.
        if (request.RateChanges != null)
            return $"差分 追加{request.RateChanges.Adds.Count}/変更{request.RateChanges.Updates.Count}/削除{request.RateChanges.DeleteSeqs.Count}";
        if (request.Rates != null)
            return $"全置換{request.Rates.Count}件";
        return "不干渉";
    }

    /// <summary>
    /// 適用開始月の競合（400 本文。<c>duplicates</c> キー: 食い違いの開始月の一覧）を
    /// 識別して返す。<c>duplicates</c> が無いか空の 400（名称矛盾等）、または解析失敗時は <c>null</c> を返す
    /// （名称矛盾を年号訂正へ誘導しないための安全側判定）。
    /// </summary>
    private static async Task<IReadOnlyList<string>?> ReadStartMonthConflictAsync(HttpResponseMessage response)
    {
        try
        {
            var body = await response.Content.ReadFromJsonAsync<RateConflictBody>();
            // The property pattern rejects both a null list and an empty one, so a body with
            // "duplicates": [] returns null, while a body with one entry returns that one-item
            // list.
            return body?.duplicates is { Count: > 0 } ? body.duplicates : null;
        }
        catch
        {
            return null; // 解析失敗時は名称矛盾へ回さず、従来文言（EnsureSuccessOrThrowAsync）で利用者を案内
        }
    }

    /// <summary>
    /// API 400 本文（<c>message</c>＋<c>duplicates[]</c>）。プロパティは本文キー名に合わせ camelCase。
    /// </summary>
    private sealed class RateConflictBody
    {
        /// <summary>
        /// ReadFromJsonAsync is called without options here, which in System.Net.Http.Json means
        /// web defaults with case-insensitive matching, so these lower-case names bind to the body
        /// keys.
        /// </summary>
        public string? message { get; set; }
        public List<string>? duplicates { get; set; }
    }

    /// <inheritdoc />
    public async Task DeleteAsync(KikinOrgCode code)
    {
        // The DELETE carries only the escaped code and the userId query; 404 is not special-cased
        // here, so it throws like any other failure status.
        var url =
            $"api/customerdb/kikin-org/{Uri.EscapeDataString(code.RequiredValue())}?{UserIdQuery}";
        _logger.LogInformation("基金団体マスタ削除 DELETE 基金団体コード={Code}", code);
        try
        {
            var response = await _httpClient.DeleteAsync(url);
            await EnsureSuccessOrThrowAsync(response, "基金団体マスタ削除");
            _logger.LogInformation("基金団体マスタ削除 成功 基金団体コード={Code}", code);
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // HTTP 疎通不能は誘導つきメッセージに置換して再送出
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "基金団体マスタ削除");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "基金団体マスタ削除に失敗 基金団体コード={Code}", code);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<KikinOrgRateDto>> GetRatesAsync(KikinOrgCode code)
    {
        var url = $"api/customerdb/kikin-org/{Uri.EscapeDataString(code.RequiredValue())}/rates";
        _logger.LogInformation("基金団体料率 全期間取得 GET 基金団体コード={Code}", code);
        try
        {
            var response = await _httpClient.GetAsync(url);
            await EnsureSuccessOrThrowAsync(response, "基金団体料率 全期間取得");
            // As in GetListAsync, a JSON null becomes an empty list rather than null.
            return await response.Content.ReadFromJsonAsync<List<KikinOrgRateDto>>()
                   ?? new List<KikinOrgRateDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "基金団体料率 全期間取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "基金団体料率 全期間取得に失敗 基金団体コード={Code}", code);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<KonenRateDto>> GetKonenRateAsync(string asOfDate)
    {
        // Uri.EscapeDataString throws ArgumentNullException on a null asOfDate; this happens
        // before the try block, so that case is neither logged nor classified.
        var url = $"api/customerdb/kikin-org/konen-rate?asOfDate={Uri.EscapeDataString(asOfDate)}";
        _logger.LogInformation("厚生年金料率マスタ取得 GET 適用開始日={AsOfDate}", asOfDate);
        try
        {
            var response = await _httpClient.GetAsync(url);
            await EnsureSuccessOrThrowAsync(response, "厚生年金料率マスタ取得");
            return await response.Content.ReadFromJsonAsync<List<KonenRateDto>>()
                   ?? new List<KonenRateDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "厚生年金料率マスタ取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "厚生年金料率マスタ取得に失敗 適用開始日={AsOfDate}", asOfDate);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<MasterImportResult> ImportAsync(IReadOnlyList<KikinOrgImportRowDto> rows,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        var url = $"api/customerdb/kikin-org/import?{UserIdQuery}";
        // Each row is projected to the same camelCase keys as the create body, with address1 and
        // address2 only; ToList materialises the projection before serialisation.
        var body = new
        {
            rows = rows.Select(r => new
            {
                team = r.基金団体コード,
                dantaiName = r.基金団体名称,
                fundNo = r.基金番号,
                kenNo = r.都道府県コード,
                zip = r.郵便番号,
                address1 = r.住所1,
                address2 = r.住所2,
                tel = r.電話番号,
                fax = r.FAX番号,
                kyosaiKbn = r.共済区分,
            }).ToList(),
            duplicateHandling = (int)duplicateHandling,
            boundFields = CmnImportBoundFields.ToRowProperties<KikinOrgImportRowDto>(boundFieldIds),
        };
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, body);
            // Every non-success status, 400 or otherwise, goes to ApiErrorReader, which builds the
            // exception thrown here; EnsureSuccessOrThrowAsync is not used on this path.
            if (!response.IsSuccessStatusCode)
            {
                // 行解決例外（基金団体コード解決不能／既存データに無い等）は型付き
                // ユーザー向け例外で利用者へ案内する。他400（件数超過等）・他サーバエラーは横取りせず呼出し側の汎用表示へ委ねる（安全側）。
                throw await ApiErrorReader.BuildImportFailureAsync(
                    response, _logger, "KikinOrgインポート", "");
            }
            return await ImportResponse.ReadAsync(response.Content);
        }
        catch (ApiUserFacingException) { throw; }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "KikinOrgインポート");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "KikinOrgインポートに失敗");
            throw;
        }
    }

    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        // Success returns at once without touching the content, so the caller can still read the
        // body afterwards.
        if (response.IsSuccessStatusCode) return;
        var body = "";
        // A failure while reading the body is swallowed so that it cannot hide the status error;
        // the message then ends with an empty body.
        try { body = await response.Content.ReadAsStringAsync(); } catch { }
        _logger.LogError(
            "{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}",
            operation, (int)response.StatusCode, response.ReasonPhrase, body);
        // The status code is attached to the exception for callers to inspect; for example, a 500
        // with body x yields "基金団体マスタ削除 失敗: HTTP 500 Internal Server Error - x".
        throw new HttpRequestException(
            $"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}",
            null,
            response.StatusCode);
    }

    /// <summary>保存件数ログ用: サーバ応答の件数（camelCase）。</summary>
    private sealed class SaveCountsBody
    {
        /// <summary>
        /// The lower-case names match the count keys in the update response body, and any key that
        /// is missing stays 0.
        /// </summary>
        public int updated { get; set; }
        public int inserted { get; set; }
        public int deleted { get; set; }
        public int skipped { get; set; }
    }
}
