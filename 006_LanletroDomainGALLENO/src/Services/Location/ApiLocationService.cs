/*
 * Defines the production implementation of the location service, which turns each list, create,
 * update, bulk-save, delete and import call into a request against the api/customerdb/location
 * endpoints on the injected HttpClient. Every write call adds a userId query parameter built from
 * app settings. Listing sends only gallenoSeq, and import sends the galleno sequence inside its
 * JSON body as jgyseq. Each method follows the same pattern: log the call, send it, check for
 * success, then deserialize the response body. A conflict status on create or update becomes
 * LocationCodeDuplicateException, and failures the classifier marks as network-unreachable are
 * rethrown through ApiFailureClassifier.NetworkUnreachable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Location;

/// <summary>
/// API 経由で事業場データを CRUD する本番用サービス。
/// UserId はクエリで API に渡す。
/// </summary>
public class ApiLocationService : ApiClientBase, ILocationService
{
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiLocationService> _logger;

    public ApiLocationService(HttpClient httpClient, IAppSettingsService appSettings, ILogger<ApiLocationService> logger)
        : base(httpClient)
    {
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>
    /// Rebuilt on every access, so a changed UserId takes effect on the next request. The value
    /// goes through RequiredValue with a label naming the setting, and is then percent-escaped so
    /// characters such as &amp; or = cannot split the query string.
    /// </summary>
    private string UserIdQuery => "userId=" + Uri.EscapeDataString(_appSettings.UserId.RequiredValue("_appSettings.UserId"));

    public async Task<IReadOnlyList<LocationDto>> GetListAsync(GallenoSeq gallenoSeq)
    {
        // Listing sends only gallenoSeq, with no userId.
        var url = $"api/customerdb/location?gallenoSeq={gallenoSeq}";
        _logger.LogInformation("事業場一覧取得 GET");
        _logger.LogDebug("事業場一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            await EnsureSuccessOrThrowAsync(response, "事業場一覧取得");
            // A response body of JSON null deserializes to null, and the method then returns an
            // empty list rather than null.
            var list = await response.Content.ReadFromJsonAsync<List<LocationDto>>();
            _logger.LogInformation("事業場一覧取得 成功 Count={Count}", list?.Count ?? 0);
            return list ?? new List<LocationDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // The exception filter is tested before the general catch, so a transport failure the
            // classifier recognises is replaced by the exception NetworkUnreachable builds instead
            // of being logged and rethrown unchanged.
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業場一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事業場一覧取得に失敗");
            throw;
        }
    }

    public async Task<LocationSeq> CreateAsync(GallenoSeq gallenoSeq, CreateLocationRequest request)
    {
        var url = $"api/customerdb/location?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("事業場新規作成 POST");
        _logger.LogDebug("事業場新規作成 URL={Base}{Url} 事業場コード={Code} 事業場名称={Name}", _httpClient.BaseAddress, url, request.事業場コード, request.事業場名称);
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, request);
            // The 409 check has to come before EnsureSuccessOrThrowAsync. Otherwise a conflict
            // would become a generic HttpRequestException, and callers could no longer tell a
            // duplicate location code from other failures.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("事業場新規作成 重複 (409)");
                throw new LocationCodeDuplicateException();
            }
            await EnsureSuccessOrThrowAsync(response, "事業場新規作成");
            var result = await response.Content.ReadFromJsonAsync<CreateResult>();
            _logger.LogInformation("事業場新規作成 成功 事業場SEQ={Seq}", result?.事業場SEQ ?? LocationSeq.Unset);
            // If the body deserializes to null, LocationSeq.Unset is returned instead of throwing,
            // so callers must handle an unset sequence.
            return result?.事業場SEQ ?? LocationSeq.Unset;
        }
        catch (LocationCodeDuplicateException)
        {
            // This catch comes ahead of the general catches, so a duplicate is neither logged as
            // an error nor passed to the network classifier.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業場新規作成");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事業場新規作成に失敗");
            throw;
        }
    }

    public async Task UpdateAsync(GallenoSeq gallenoSeq, LocationSeq 事業場SEQ, UpdateLocationRequest request)
    {
        var url = $"api/customerdb/location/{事業場SEQ}?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("事業場更新 PUT");
        // ChangedFields is joined with commas for the debug log. For example, fields 住所1 and 電話番号
        // are logged as [住所1,電話番号].
        _logger.LogDebug("事業場更新 URL={Base}{Url} 変更列=[{Fields}]", _httpClient.BaseAddress, url, string.Join(",", request.ChangedFields));
        try
        {
            var response = await _httpClient.PutAsJsonAsync(url, request);
            // This follows the same rule as CreateAsync: a 409 is turned into
            // LocationCodeDuplicateException before the generic status check can run.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                _logger.LogWarning("事業場更新 重複 (409)");
                throw new LocationCodeDuplicateException();
            }
            await EnsureSuccessOrThrowAsync(response, "事業場更新");
            _logger.LogInformation("事業場更新 成功 事業場SEQ={Seq}", 事業場SEQ);
        }
        catch (LocationCodeDuplicateException)
        {
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業場更新");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事業場更新に失敗 事業場SEQ={Seq}", 事業場SEQ);
            throw;
        }
    }

    public async Task<int> SaveBulkAsync(GallenoSeq gallenoSeq, IReadOnlyList<BulkLocationItem> items)
    {
        var url = $"api/customerdb/location/bulk?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("事業場一括更新 PUT Count={Count}", items.Count);
        _logger.LogDebug("事業場一括更新 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            // The list is wrapped in an anonymous object, so the request body is {"items":[...]}
            // rather than a bare JSON array.
            var response = await _httpClient.PutAsJsonAsync(url, new { items });
            await EnsureSuccessOrThrowAsync(response, "事業場一括更新");
            var result = await response.Content.ReadFromJsonAsync<BulkResult>();
            // When the response body is null, the requested count is reported as updated. For
            // example, sending 5 items with a null body returns 5.
            var updated = result?.updated ?? items.Count;
            _logger.LogInformation("事業場一括更新 成功 要求={Count} 更新={Updated}", items.Count, updated);
            return updated;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業場一括更新");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事業場一括更新に失敗 Count={Count}", items.Count);
            throw;
        }
    }

    public async Task DeleteAsync(GallenoSeq gallenoSeq, LocationSeq 事業場SEQ)
    {
        var url = $"api/customerdb/location/{事業場SEQ}?gallenoSeq={gallenoSeq}&{UserIdQuery}";
        _logger.LogInformation("事業場削除 DELETE");
        _logger.LogDebug("事業場削除 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.DeleteAsync(url);
            await EnsureSuccessOrThrowAsync(response, "事業場削除");
            _logger.LogInformation("事業場削除 成功 事業場SEQ={Seq}", 事業場SEQ);
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業場削除");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事業場削除に失敗 事業場SEQ={Seq}", 事業場SEQ);
            throw;
        }
    }

    /// <summary>
    /// Shared by every method except ImportAsync. A non-success status is logged here, and the
    /// resulting exception is caught and logged again by the caller's general catch.
    /// </summary>
    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        if (response.IsSuccessStatusCode) return;
        var body = "";
        // Failing to read the body is ignored, so the status-based exception below is still
        // thrown, with an empty body text.
        try { body = await response.Content.ReadAsStringAsync(); } catch { }
        _logger.LogError("{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}", operation, (int)response.StatusCode, response.ReasonPhrase, body);
        // The status code is passed to the HttpRequestException constructor, so callers can read
        // it from StatusCode instead of parsing the message.
        throw new HttpRequestException($"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}", null, response.StatusCode);
    }

    /// <summary>POST /location/import: 事前読み込んでおいた dto 配列を一括 INSERT/UPDATE(jgyseq 同梱)。</summary>
    public async Task<MasterImportResult> ImportAsync(IReadOnlyList<LocationImportRowDto> rows, GallenoSeq jgyseq, DuplicateHandling duplicateHandling = default, IReadOnlyList<string>? boundFieldIds = null)
    {
        // Import puts only userId in the query string. The galleno sequence travels in the body as
        // jgyseq.
        var url = $"api/customerdb/location/import?{UserIdQuery}";
        // Each row is projected down to the listed fields before sending. duplicateHandling is
        // sent as its integer value, and boundFields is sent as null when no ids are given.
        var body = new
        {
            rows = rows.Select(r => new
            {
                r.事業場コード, r.事業場名称, r.事業場カナ名, r.郵便番号, r.都道府県コード,
                r.住所1, r.住所2, r.住所カナ1, r.住所カナ2, r.電話番号, r.FAX番号,
                r.代表者氏名, r.代表者カナ氏名, r.代表者職名,
            }).ToList(),
            jgyseq,
            duplicateHandling = (int)duplicateHandling,
            boundFields = boundFieldIds,
        };
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, body);
            if (!response.IsSuccessStatusCode)
            {
                // Non-success responses are converted by ApiErrorReader instead of
                // EnsureSuccessOrThrowAsync, and the built exception is thrown as-is.
                throw await ApiErrorReader.BuildImportFailureAsync(response, _logger, "Locationインポート", "");
            }
            // ImportResponse.ReadAsync maps the response content to the returned
            // MasterImportResult.
            return await ImportResponse.ReadAsync(response.Content);
        }
        catch (ApiUserFacingException) { throw; }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "Locationインポート");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Locationインポートに失敗");
            throw;
        }
    }

    /// <summary>
    /// Holds the JSON shape of the create response; only 事業場SEQ is read from it.
    /// </summary>
    private sealed class CreateResult
    {
        public LocationSeq 事業場SEQ { get; set; }
    }

    /// <summary>
    /// Holds the JSON shape of the bulk-save response. The property names are lower-case so they
    /// match the response's JSON keys.
    /// </summary>
    private sealed class BulkResult
    {
        public int requested { get; set; }
        public int updated { get; set; }
        public int skipped { get; set; }
    }
}
