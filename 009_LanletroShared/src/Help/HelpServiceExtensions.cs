/*
 * Registers typed HttpClients for the help data and help debug clients. Both share the SystemDbApi
 * base address from configuration and a bearer-token message handler.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Shared.Auth;

namespace Lanletro.Shared.Help;

/// <summary>ヘルプデータ/ヘルプデバッグ API クライアントの DI 登録。</summary>
public static class HelpServiceExtensions
{
    public static IServiceCollection AddHelpClients(this IServiceCollection services, IConfiguration configuration)
    {
        // Throws during registration when the endpoint setting is missing, rather than on the
        // first request.
        var systemDbApi = configuration["ApiEndpoints:SystemDbApi"]
            ?? throw new InvalidOperationException("ApiEndpoints:SystemDbApi が未設定です");

        // Registered so AddHttpMessageHandler can resolve a handler for each client pipeline.
        services.AddTransient<BearerAuthHandler>();

        services.AddHttpClient<IHelpDataClient, HelpDataClient>(c =>
            {
                c.BaseAddress = new Uri(systemDbApi);
            })
            .AddHttpMessageHandler<BearerAuthHandler>();

        services.AddHttpClient<IHelpDebugClient, HelpDebugClient>(c =>
            {
                c.BaseAddress = new Uri(systemDbApi);
            })
            .AddHttpMessageHandler<BearerAuthHandler>();

        return services;
    }
}
