/*
 * Calls the customer database HTTP API for the per-year data under one 所定労働 record: it lists the
 * years, saves one year with PUT and deletes one year. Each request method builds a relative URL
 * from the 所定労働SEQ and gallenoSeq, logs it, sends it through _httpClient, and then passes the
 * response to EnsureSuccessOrThrowAsync, which turns any non-success status into an
 * HttpRequestException. Save and delete also add the escaped user id from settings to the query.
 * Failures are logged and rethrown, except that a 409 on save becomes
 * SyoteiWorkYearDuplicateException.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>
/// 所定労働コンポジット（年度別配下リソース）のAPIクライアント実装。
/// エンドポイント: api/customerdb/syotei/{所定労働SEQ}/work
/// </summary>
public class ApiSyoteiWorkService : ApiClientBase, ISyoteiWorkService
{
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiSyoteiWorkService> _logger;

    public ApiSyoteiWorkService(
        HttpClient httpClient,
        IAppSettingsService appSettings,
        ILogger<ApiSyoteiWorkService> logger) : base(httpClient)
    {
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>
    /// Because this is a property, UserId is read on every use, so a changed setting shows up in
    /// the next write. Uri.EscapeDataString keeps characters such as &amp; or = in the id from
    /// breaking the query string.
    /// </summary>
    private string UserIdQuery => $"userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}";

    public async Task<IReadOnlyList<SyoteiWorkYearDetailDto>> GetAllAsync(GallenoSeq gallenoSeq, SyoteiSeq syoteiSeq)
    {
        var url = $"api/customerdb/syotei/{syoteiSeq}/work?gallenoSeq={gallenoSeq}";

        _logger.LogInformation("年度別所定労働一覧取得 GET 所定労働SEQ={Seq}", syoteiSeq);
        _logger.LogDebug("年度別所定労働一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try
        {
            var response = await _httpClient.GetAsync(url);
            // A failure status becomes an HttpRequestException here, which then also reaches the
            // catch below, so it is logged twice before the caller sees it.
            await EnsureSuccessOrThrowAsync(response, "年度別所定労働一覧取得");

            var items = await response.Content.ReadFromJsonAsync<List<SyoteiWorkYearDetailDto>>();
            _logger.LogInformation("年度別所定労働一覧取得 成功 Count={Count}", items?.Count ?? 0);
            // A body of JSON null deserializes to null, so the caller gets an empty list in that
            // case and never null.
            return items ?? new List<SyoteiWorkYearDetailDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "年度別所定労働一覧取得に失敗 所定労働SEQ={Seq}", syoteiSeq);
            throw;
        }
    }

    /// <summary>
    /// 年度一覧を取得し、その先頭の年度詳細を返す。一覧が空なら null。
    /// </summary>
    public async Task<SyoteiWorkYearDetailDto?> GetLatestAsync(GallenoSeq gallenoSeq, SyoteiSeq syoteiSeq)
    {
        var years = await GetAllAsync(gallenoSeq, syoteiSeq);
        // Takes the first element in the order the API returned it; nothing here sorts by year.
        return years.Count > 0 ? years[0] : null;
    }

    public async Task SaveAsync(GallenoSeq gallenoSeq, SyoteiSeq syoteiSeq, SaveSyoteiWorkRequest request)
    {
        // The year goes into the path, so it is escaped: a value such as 2024/25 becomes 2024%2F25
        // instead of adding another path segment.
        var url = $"api/customerdb/syotei/{syoteiSeq}/work/{Uri.EscapeDataString(request.所定労働年度)}?gallenoSeq={gallenoSeq}&{UserIdQuery}";

        _logger.LogInformation("年度別所定労働保存 PUT 所定労働SEQ={Seq} 年度={Year} 新規={New}", syoteiSeq, request.所定労働年度, request.新規年度);
        _logger.LogDebug("年度別所定労働保存 URL={Base}{Url} 月別={Months}件", _httpClient.BaseAddress, url, request.Months.Count);

        try
        {
            var response = await _httpClient.PutAsJsonAsync(url, request);

            // 年度重複は HTTP 409。専用例外を送出して呼び出し側で重複メッセージに分岐させる
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("年度別所定労働保存 年度重複 (409) 年度={Year}", request.所定労働年度);
                throw new SyoteiWorkYearDuplicateException();
            }

            await EnsureSuccessOrThrowAsync(response, "年度別所定労働保存");
            _logger.LogInformation("年度別所定労働保存 成功 所定労働SEQ={Seq} 年度={Year}", syoteiSeq, request.所定労働年度);
        }
        catch (SyoteiWorkYearDuplicateException)
        {
            // The exception is rethrown unchanged, so the duplicate case skips the LogError below
            // and is logged only by the warning above.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "年度別所定労働保存に失敗 所定労働SEQ={Seq} 年度={Year}", syoteiSeq, request.所定労働年度);
            throw;
        }
    }

    public async Task DeleteYearAsync(GallenoSeq gallenoSeq, SyoteiSeq syoteiSeq, string 所定労働年度)
    {
        var url = $"api/customerdb/syotei/{syoteiSeq}/work/{Uri.EscapeDataString(所定労働年度)}?gallenoSeq={gallenoSeq}&{UserIdQuery}";

        _logger.LogInformation("年度別所定労働削除 DELETE 所定労働SEQ={Seq} 年度={Year}", syoteiSeq, 所定労働年度);
        _logger.LogDebug("年度別所定労働削除 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try
        {
            var response = await _httpClient.DeleteAsync(url);
            await EnsureSuccessOrThrowAsync(response, "年度別所定労働削除");
            _logger.LogInformation("年度別所定労働削除 成功 所定労働SEQ={Seq} 年度={Year}", syoteiSeq, 所定労働年度);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "年度別所定労働削除に失敗 所定労働SEQ={Seq} 年度={Year}", syoteiSeq, 所定労働年度);
            throw;
        }
    }

    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        if (response.IsSuccessStatusCode) return;

        string body = "";
        // If reading the body fails, that error is dropped and the empty body is kept, so the
        // status code is still reported.
        try { body = await response.Content.ReadAsStringAsync(); }
        catch { }

        _logger.LogError("{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}",
            operation, (int)response.StatusCode, response.ReasonPhrase, body);

        // The message carries the status code, the reason phrase and the server's body text, and
        // the catch blocks in the calling methods log it again.
        throw new HttpRequestException($"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}");
    }
}
