/*
 * Turns a failed HTTP response into a message that can be shown to the user. For a 4xx response
 * whose body is a JSON object with a non-blank string "message", that text is used; otherwise the
 * caller's generic reason is returned. ReadReasonAsync and BuildImportFailureAsync both read the
 * body as a string, use an empty body if reading throws, and pass it to ReadReason.
 * BuildImportFailureAsync also logs the status, reason phrase and body before wrapping the reason
 * in ApiUserFacingException, which the caller throws.
 */
using Microsoft.Extensions.Logging;

using System.Net.Http;
using System.Text.Json;

namespace Lanletro.Shared.ApiClient;

/// <summary>
/// HTTP 失敗時の共通エラー読み取り
/// 4xx の Body から message を抽出し、取得できなければ汎用理由を返す
/// </summary>
public static class ApiErrorReader
{
    public static string ReadReason(int statusCode, string body, string genericReason)
    {
        // Only 400–499 bodies are inspected; for example, a 500 with {"message":"x"} still yields
        // the generic reason.
        if (statusCode >= 400 && statusCode < 500)
        {
            try
            {
                using var doc = JsonDocument.Parse(body);
                if (doc.RootElement.ValueKind == JsonValueKind.Object
                    && doc.RootElement.TryGetProperty("message", out var messageProp)
                    && messageProp.ValueKind == JsonValueKind.String)
                {
                    var message = messageProp.GetString();
                    // A null, empty or whitespace-only message such as "   " also falls back to
                    // the generic reason.
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        return message;
                    }
                }
            }
            catch
            {
                // 本文が JSON でない場合は汎用理由を返す
            }
        }
        return genericReason;
    }

    /// <summary>
    /// レスポンス本文を読み取り、<see cref="ReadReason"/> で理由を返す
    /// </summary>
    public static async Task<string> ReadReasonAsync(HttpResponseMessage response, string genericReason)
    {
        string body;
        try
        {
            body = await response.Content.ReadAsStringAsync();
        }
        catch
        {
            // An unreadable body becomes empty, and the parse then fails into the generic reason.
            body = "";
        }
        return ReadReason((int)response.StatusCode, body, genericReason);
    }

    /// <summary>
    /// Import 系 API 共通の HTTP 失敗処理
    /// HTTP 本文をロギングし <see cref="ApiUserFacingException"/> を返す（呼出側は throw）
    /// </summary>
    public static async Task<ApiUserFacingException> BuildImportFailureAsync(
        HttpResponseMessage response,
        ILogger logger,
        string operationLabel,
        string genericReason = "")   
    {
        string body;
        try
        {
            body = await response.Content.ReadAsStringAsync();
        }
        catch
        {
            body = "";
        }

        logger.LogError(
            "{Operation}が失敗: HTTP {Status} {Reason} / Body={Body}",
            operationLabel, (int)response.StatusCode, response.ReasonPhrase, body);

        return new ApiUserFacingException(
            ReadReason((int)response.StatusCode, body, genericReason));
    }
}
