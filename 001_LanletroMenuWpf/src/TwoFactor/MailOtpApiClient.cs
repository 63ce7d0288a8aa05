/*
 * Requests and checks one-time passcodes by posting JSON to two paths on the injected HttpClient,
 * which are resolved against its base address. Both methods follow one flow: a non-success status
 * returns false, otherwise the method returns the Success flag read from the JSON reply.
 * Exceptions from sending or parsing are logged and also become false, so callers never see a
 * throw and cannot tell a rejection from a failure.
 */
using Microsoft.Extensions.Logging;
using Lanletro.Shared.TwoFactor;
using Lanletro.Shared.ValueObjects;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lanletro.Menu.Wpf.TwoFactor;

public class MailOtpApiClient : IMailOtpClient
{
    /// <summary>
    /// Case-insensitive matching lets a camelCase "success" field fill SuccessDto.Success.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly HttpClient _httpClient;
    private readonly ILogger<MailOtpApiClient> _logger;

    public MailOtpApiClient(
        HttpClient httpClient,
        ILogger<MailOtpApiClient> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<bool> CreateOtpAsync(UserId userId)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/CreateOTP", new { userId });
            if (!response.IsSuccessStatusCode)
            {
                // The body is read only for the debug log; the warning log records just the status
                // code.
                var body = await response.Content.ReadAsStringAsync();
                _logger.LogWarning("CreateOTP 失敗: Status={Status}", (int)response.StatusCode);
                _logger.LogDebug("CreateOTP 失敗: Status={Status} Body={Body}", (int)response.StatusCode, body);
                return false;
            }

            var dto = await response.Content.ReadFromJsonAsync<SuccessDto>(JsonOptions);
            // A JSON null reply or a reply with no Success field both give false.
            return dto?.Success ?? false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "CreateOTP でHTTP例外");
            return false;
        }
    }

    public async Task<bool> VerifyOtpAsync(UserId userId, string otp)
    {
        try
        {
            // The anonymous object's names become the JSON fields userId and otp.
            var response = await _httpClient.PostAsJsonAsync("api/VerifyOtpAsync", new { userId, otp });
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync();
                _logger.LogWarning("VerifyOtpAsync 失敗: Status={Status}", (int)response.StatusCode);
                _logger.LogDebug("VerifyOtpAsync 失敗: Status={Status} Body={Body}", (int)response.StatusCode, body);
                return false;
            }

            var dto = await response.Content.ReadFromJsonAsync<SuccessDto>(JsonOptions);
            return dto?.Success ?? false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "VerifyOtpAsync でHTTP例外");
            return false;
        }
    }

    private sealed class SuccessDto
    {
        public bool Success { get; set; }
    }
}
