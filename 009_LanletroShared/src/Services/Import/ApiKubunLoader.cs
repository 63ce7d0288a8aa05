/*
 * Loads the choice list for an import master field from one of two sources. When KubunSource is
 * ApiEndpoint, it GETs KubunApiUrl with a named client from IHttpClientFactory and maps each
 * Code/Name pair to CodeMasterOptionDto; otherwise it asks the code master service by
 * KubunCodeKey. A field with neither source configured yields an empty list. ApiFailureClassifier
 * converts network-unreachable failures, and any other failure is logged and rethrown.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.CodeMaster;

namespace Lanletro.Shared.Services.Import;

/// <summary>
/// 区分選択肢ロードの HTTP 実装。
/// </summary>
public class ApiKubunLoader : IKubunLoader
{
    /// <summary>KubunApiClientName 未指定時に使う既定クライアント名</summary>
    public const string DefaultClientName = "SystemDbApi";

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ICodeMasterService _codeMaster;
    private readonly ILogger<ApiKubunLoader> _logger;

    public ApiKubunLoader(
        IHttpClientFactory httpClientFactory,
        ICodeMasterService codeMaster,
        ILogger<ApiKubunLoader> logger)
    {
        _httpClientFactory = httpClientFactory;
        _codeMaster = codeMaster;
        _logger = logger;
    }

    /// <summary>
    /// API から取得する区分選択肢 DTO（Code/Name）。
    /// </summary>
    private sealed record KubunOptionDto(string Code, string Name);

    public async Task<IReadOnlyList<CodeMasterOptionDto>> LoadAsync(ImportMasterField field)
    {
        if (field.KubunSource == KubunSource.ApiEndpoint)
        {
            // KubunApiUrl はクライアントの BaseAddress からの相対パス
            if (field.KubunApiUrl is null)
            {
                _logger.LogWarning("KubunSource.ApiEndpoint が指定されましたが KubunApiUrl が未設定です。フィールド: {Id}", field.Id);
                // This only warns and returns no choices; no request is sent.
                return [];
            }

            // A field without its own client name uses the "SystemDbApi" client, whose BaseAddress
            // the relative URL resolves against.
            var clientName = field.KubunApiClientName ?? DefaultClientName;
            var httpClient = _httpClientFactory.CreateClient(clientName);
            _logger.LogInformation("区分選択肢取得 GET {Url} フィールド={Id} クライアント={ClientName}", field.KubunApiUrl, field.Id, clientName);

            try
            {
                var options = await httpClient.GetFromJsonAsync<List<KubunOptionDto>>(field.KubunApiUrl);
                // A JSON null response gives an empty list instead of null.
                return options?.Select(x => new CodeMasterOptionDto { Code = x.Code, Name = x.Name }).ToList()
                    ?? [];
            }
            catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
            {
                // The exception built by ApiFailureClassifier is thrown in place of the original,
                // so callers get its classification rather than the raw exception.
                throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "区分選択肢取得");
            }
            catch (Exception ex)
            {
                // 失敗は例外を再送出する
                _logger.LogError(ex, "区分選択肢取得に失敗 {Url}", field.KubunApiUrl);
                throw;
            }
        }

        // This is reached only when KubunSource is not ApiEndpoint; an ApiEndpoint field never
        // falls back to KubunCodeKey, even if its URL is missing.
        if (field.KubunCodeKey is not null)
            return await _codeMaster.GetOptionsOrThrowAsync(field.KubunCodeKey);

        return [];
    }
}
