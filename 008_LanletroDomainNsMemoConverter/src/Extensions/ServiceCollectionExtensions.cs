/*
 * Registers the memo converter: a typed HttpClient for the memo API whose requests pass through
 * the customer-DB bearer handler, and the converter service per scope.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Domain.NsMemoConverter.Services;
using Lanletro.Domain.NsMemoConverter.Services.Abstractions;
using Lanletro.Domain.NsMemoConverter.Services.Api;
using Lanletro.Shared.Auth;

namespace Lanletro.Domain.NsMemoConverter.Extensions;

/// <summary>
/// メモデータ移行（旧メモ ini → メモ API）のサービス登録。
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddNsMemoConverterPlugin(this IServiceCollection services, IConfiguration config)
    {
        // A missing endpoint throws here, at registration, not on the first API call.
        string customerDbApi = config["ApiEndpoints:CustomerDbApi"]
            ?? throw new InvalidOperationException("ApiEndpoints:CustomerDbApi が未設定です");

        // Registered as transient so that each handler pipeline the HTTP client factory builds
        // gets its own instance.
        services.AddTransient<CustomerDbBearerAuthHandler>();
        services.AddHttpClient<IMemoApiClient, MemoApiClient>(client =>
        {
            client.BaseAddress = new Uri(customerDbApi);
        })
        .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

        services.AddScoped<IMemoConverterService, MemoConverterService>();
        return services;
    }
}
