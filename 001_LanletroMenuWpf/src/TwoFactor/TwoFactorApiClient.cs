using Microsoft.Extensions.Logging;
using Lanletro.Shared.TwoFactor;
using Lanletro.Shared.ValueObjects;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lanletro.Menu.Wpf.TwoFactor;

public class TwoFactorApiClient : ITwoFactorClient
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly HttpClient _httpClient;
    private readonly ILogger<TwoFactorApiClient> _logger;

    public TwoFactorApiClient(
        HttpClient httpClient,
        ILogger<TwoFactorApiClient> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<TwoFactorSettingDto> GetSettingAsync(UserId userId)
    {
        var endpoint = $"api/customerdb/users/{Uri.EscapeDataString(userId.RequiredValue(nameof(userId)))}/two-factor";

        try
        {
            var response = await _httpClient.GetAsync(endpoint);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync();
                _logger.LogWarning("二段階認証設定取得失敗: Status={Status}", (int)response.StatusCode);
                _logger.LogDebug("二段階認証設定取得失敗: Status={Status} Body={Body}", (int)response.StatusCode, body);
                return new TwoFactorSettingDto { IsRequired = false };
            }

            return await response.Content.ReadFromJsonAsync<TwoFactorSettingDto>(JsonOptions)
                   ?? new TwoFactorSettingDto { IsRequired = false };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "二段階認証設定取得でHTTP例外: {Endpoint}", endpoint);
            return new TwoFactorSettingDto { IsRequired = false };
        }
    }
}
