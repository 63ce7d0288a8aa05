/*
 * Wraps a remote HTTP API under the relative path api/customerdb/jimu-union: listing, single
 * fetch, create, update, delete, per-code labour-insurance-number and bank-account lists, and bulk
 * import. Each method builds its path, escaping the code segment with Uri.EscapeDataString, and
 * sends the request through the _httpClient inherited from ApiClientBase. The POST, PUT and DELETE
 * calls append a userId query read from app settings. Some status codes get their own handling:
 * 404 and 409 in some methods, and any non-success status during import. Every other non-success
 * status goes through EnsureSuccessOrThrowAsync. Exceptions matched by
 * ApiFailureClassifier.IsNetworkUnreachable are replaced by the exception that
 * ApiFailureClassifier.NetworkUnreachable builds, and all others are logged and rethrown.
 */
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Domain.CMN.Services.Import;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>
/// Holds no state between calls beyond the injected client, settings and logger, so the methods can
/// be called in any order.
/// </summary>
public class ApiJimuUnionService : ApiClientBase, IJimuUnionService
{
    /// <summary>
    /// Read on every mutating call through UserIdQuery, so RequiredValue() is evaluated per request
    /// rather than once at construction.
    /// </summary>
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiJimuUnionService> _logger;

    public ApiJimuUnionService(
        HttpClient httpClient,
        IAppSettingsService appSettings,
        ILogger<ApiJimuUnionService> logger)
        : base(httpClient)
    {
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>mutating 系 API がクエリで渡す UserId</summary>
    private string UserIdQuery =>
        $"userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}";

    /// <summary>
    /// Returns an empty list, not null, when the response body deserializes to null (for example a
    /// JSON literal null), so callers can iterate without a null check.
    /// </summary>
    public async Task<IReadOnlyList<JimuUnionDto>> GetListAsync()
    {
        _logger.LogInformation("事務組合マスタ一覧取得 GET");

        try
        {
            var response = await _httpClient.GetAsync("api/customerdb/jimu-union/list");
            // A non-success status throws an HttpRequestException here, and that exception then
            // passes through the catch clauses below, so it can be logged both by
            // EnsureSuccessOrThrowAsync and by the general catch.
            await EnsureSuccessOrThrowAsync(response, "事務組合マスタ一覧取得");

            var items = await response.Content.ReadFromJsonAsync<List<JimuUnionDto>>();

            _logger.LogInformation("事務組合マスタ一覧取得 成功 Count={Count}", items?.Count ?? 0);

            return items ?? new List<JimuUnionDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事務組合マスタ一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事務組合マスタ一覧取得に失敗");
            throw;
        }
    }

    /// <summary>
    /// A 404 yields null instead of an exception, so callers can treat "no such code" as a normal
    /// result.
    /// </summary>
    public async Task<JimuUnionDto?> GetAsync(JimuUnionCode code)
    {
        var path = $"api/customerdb/jimu-union/{Uri.EscapeDataString(code.RequiredValue())}";

        _logger.LogInformation("事務組合マスタ単一取得 GET 事務組合コード={Code}", code);

        try
        {
            var response = await _httpClient.GetAsync(path);

            // This check must run before EnsureSuccessOrThrowAsync, which would otherwise turn the
            // 404 into an exception.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            await EnsureSuccessOrThrowAsync(response, "事務組合マスタ単一取得");

            // May still return null if the body itself is JSON null.
            return await response.Content.ReadFromJsonAsync<JimuUnionDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事務組合マスタ単一取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事務組合マスタ単一取得に失敗 事務組合コード={Code}", code);
            throw;
        }
    }

    /// <summary>
    /// RohoNumbers and BankAccounts are only counted for the log, and a null collection is logged
    /// as 0.
    /// </summary>
    public async Task CreateAsync(CreateJimuUnionRequest request)
    {
        var path = $"api/customerdb/jimu-union?{UserIdQuery}";

        _logger.LogInformation(
            "事務組合マスタ新規登録 POST 事務組合コード={Code} 労保番号行数={Roho} 口座ドラフト数={Bank}",
            request.事務組合コード,
            request.RohoNumbers?.Count ?? 0,
            request.BankAccounts?.Count ?? 0);

        try
        {
            var response = await _httpClient.PostAsJsonAsync(path, request);

            // A 409 is turned into the domain exception before the generic status check, so
            // callers can tell a duplicate code apart from other HTTP failures.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("事務組合マスタ新規登録 重複 (409)");
                throw new JimuUnionCodeDuplicateException();
            }

            await EnsureSuccessOrThrowAsync(response, "事務組合マスタ新規登録");

            _logger.LogInformation("事務組合マスタ新規登録 成功 事務組合コード={Code}", request.事務組合コード);
        }
        catch (JimuUnionCodeDuplicateException)
        {
            // Rethrown untouched so the general catch below does not log the expected duplicate as
            // an error.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事務組合マスタ新規登録");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事務組合マスタ新規登録に失敗");
            throw;
        }
    }

    /// <summary>
    /// Sends the request with PUT. ChangedFields is joined only for logging, and the log records
    /// whether RohoNumbers is included (non-null), not its size.
    /// </summary>
    public async Task UpdateAsync(JimuUnionCode code, UpdateJimuUnionRequest request)
    {
        var path = $"api/customerdb/jimu-union/{Uri.EscapeDataString(code.RequiredValue())}?{UserIdQuery}";

        _logger.LogInformation(
            "事務組合マスタ更新 PUT 事務組合コード={Code} 変更列=[{Fields}] 労保番号同梱={Roho}",
            code,
            string.Join(",", request.ChangedFields),
            request.RohoNumbers is not null);

        try
        {
            var response = await _httpClient.PutAsJsonAsync(path, request);

            // A 409 on update is reported with the same duplicate exception as create.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("事務組合マスタ更新 重複 (409)");
                throw new JimuUnionCodeDuplicateException();
            }

            await EnsureSuccessOrThrowAsync(response, "事務組合マスタ更新");

            _logger.LogInformation("事務組合マスタ更新 成功 事務組合コード={Code}", code);
        }
        catch (JimuUnionCodeDuplicateException)
        {
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事務組合マスタ更新");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事務組合マスタ更新に失敗 事務組合コード={Code}", code);
            throw;
        }
    }

    /// <summary>
    /// Unlike GetAsync, a 404 here has no special case, so deleting an unknown code throws through
    /// EnsureSuccessOrThrowAsync.
    /// </summary>
    public async Task DeleteAsync(JimuUnionCode code)
    {
        var path = $"api/customerdb/jimu-union/{Uri.EscapeDataString(code.RequiredValue())}?{UserIdQuery}";

        _logger.LogInformation("事務組合マスタ削除 DELETE 事務組合コード={Code}", code);

        try
        {
            var response = await _httpClient.DeleteAsync(path);
            await EnsureSuccessOrThrowAsync(response, "事務組合マスタ削除");

            _logger.LogInformation("事務組合マスタ削除 成功 事務組合コード={Code}", code);
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事務組合マスタ削除");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事務組合マスタ削除に失敗 事務組合コード={Code}", code);
            throw;
        }
    }

    /// <summary>
    /// A 404 for the code is mapped to an empty list, so a missing code and a code with no rows
    /// look the same to the caller.
    /// </summary>
    public async Task<IReadOnlyList<JimuUnionRohoDto>> GetRohoNumbersAsync(JimuUnionCode code)
    {
        var path = $"api/customerdb/jimu-union/{Uri.EscapeDataString(code.RequiredValue())}/roho-numbers";

        _logger.LogInformation("労働保険番号取得 GET 事務組合コード={Code}", code);

        try
        {
            var response = await _httpClient.GetAsync(path);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return new List<JimuUnionRohoDto>();
            }

            await EnsureSuccessOrThrowAsync(response, "労働保険番号取得");

            return await response.Content.ReadFromJsonAsync<List<JimuUnionRohoDto>>()
                ?? new List<JimuUnionRohoDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "労働保険番号取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "労働保険番号取得に失敗 事務組合コード={Code}", code);
            throw;
        }
    }

    /// <summary>
    /// Follows the same pattern as GetRohoNumbersAsync: 404 or a null body gives an empty list, and
    /// only a successful call logs the item count.
    /// </summary>
    public async Task<IReadOnlyList<JimuUnionBankAccountDto>> GetBankAccountsAsync(JimuUnionCode code)
    {
        var path = $"api/customerdb/jimu-union/{Uri.EscapeDataString(code.RequiredValue())}/bank-accounts";

        _logger.LogInformation("銀行口座一覧取得 GET 事務組合コード={Code}", code);

        try
        {
            var response = await _httpClient.GetAsync(path);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return new List<JimuUnionBankAccountDto>();
            }

            await EnsureSuccessOrThrowAsync(response, "銀行口座一覧取得");

            var items = await response.Content.ReadFromJsonAsync<List<JimuUnionBankAccountDto>>();

            _logger.LogInformation("銀行口座一覧取得 成功 Count={Count}", items?.Count ?? 0);

            return items ?? new List<JimuUnionBankAccountDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "銀行口座一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "銀行口座一覧取得に失敗 事務組合コード={Code}", code);
            throw;
        }
    }

    public async Task<MasterImportResult> ImportAsync(
        IReadOnlyList<JimuUnionImportRowDto> rows,
        DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        // The userId is sent in the query string, while the rows travel in the JSON body.
        var path = $"api/customerdb/jimu-union/import?{UserIdQuery}";

        _logger.LogInformation("事務組合マスタインポート POST 行数={Count} DuplicateHandling={DuplicateHandling}", rows.Count, duplicateHandling);

        try
        {
            // The anonymous projection copies only the listed row properties into the payload.
            // Each row becomes {事務組合コード, 事務組合名称, …, 予備欄03}, so any other property on
            // JimuUnionImportRowDto is not sent.
            var request = new
            {
                Rows = rows.Select(r => new
                {
                    r.事務組合コード, r.事務組合名称, r.都道府県コード, r.郵便番号, r.住所1, r.住所2, r.住所3,
                    r.電話番号, r.FAX番号, r.代表者職名, r.代表者氏名, r.担当者氏名,
                    r.法人番号登録有無, r.法人番号, r.登録番号,
                    r.予備欄01, r.予備欄02, r.予備欄03,
                }).ToList(),
                DuplicateHandling = (int)duplicateHandling,
                BoundFieldIds = CmnImportBoundFields.ToRowProperties<JimuUnionImportRowDto>(boundFieldIds),
            };

            var response = await _httpClient.PostAsJsonAsync(path, request);

            // Import failures skip EnsureSuccessOrThrowAsync and use ApiErrorReader to build the
            // exception from the response, so the caller gets a purpose-built failure rather than
            // a raw HttpRequestException.
            if (!response.IsSuccessStatusCode)
            {
                var business = await ApiErrorReader.BuildImportFailureAsync(response, _logger, "事務組合マスタインポート", "");
                throw business;
            }

            var result = await ImportResponse.ReadAsync(response.Content);

            _logger.LogInformation(
                "事務組合マスタインポート 成功 追加={Inserted} 更新={Updated} スキップ={Skipped} 失敗={Failed}",
                result.Inserted, result.Updated, result.Skipped, result.Failed);

            return result;
        }
        catch (ApiUserFacingException)
        {
            // Rethrown as is, so an ApiUserFacingException escapes without being reclassified or
            // logged again by the clauses below.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事務組合マスタインポート");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事務組合マスタインポートに失敗");
            throw;
        }
    }

    /// <summary>
    /// Shared by every method except ImportAsync. On success it returns at once; otherwise it logs
    /// the status, reason and body, then throws.
    /// </summary>
    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        // Starts as "" so that, if reading the body fails, the log and exception message still
        // format with an empty body.
        var body = "";

        try
        {
            // Any exception from reading the body is swallowed, so a broken response stream never
            // hides the original HTTP failure.
            body = await response.Content.ReadAsStringAsync();
        }
        catch
        {
        }

        _logger.LogError(
            "{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}",
            operation,
            (int)response.StatusCode,
            response.ReasonPhrase,
            body);

        // The status code is passed to the HttpRequestException constructor, so callers can
        // inspect StatusCode, for example 500, without parsing the message text.
        throw new HttpRequestException(
            $"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}",
            null, response.StatusCode);
    }
}
