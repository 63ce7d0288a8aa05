/*
 * Separates failures that got no HTTP response from those with a status. An HttpRequestException
 * with a null StatusCode counts as unreachable, and NetworkUnreachable logs it and returns a
 * fixed-message exception for the caller to throw.
 */
using Microsoft.Extensions.Logging;

using System.Net.Http;

namespace Lanletro.Shared.ApiClient;

/// <summary>
/// API 失敗時の通信断判定
/// HTTP 4xx/5xx など応答がある失敗とは分離し、通信不能時の汎用文言を返す
/// </summary>
public static class ApiFailureClassifier
{
    public static bool IsNetworkUnreachable(Exception? ex)
        => ex is HttpRequestException { StatusCode: null };

    public static ApiUserFacingException NetworkUnreachable(
        Exception ex,
        ILogger logger,
        string operationLabel)
    {
        logger.LogError(ex, "{Operation}に失敗 (通信断: 応答なし)", operationLabel);
        return new ApiUserFacingException("ネットワークをご確認ください。");
    }
}
