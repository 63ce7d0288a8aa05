/*
 * Registers IGallenoAuthorityClient as a typed HttpClient that targets the configured CustomerDb
 * API and sends requests through the bearer auth handler.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Shared.Auth;

namespace Lanletro.Shared.Galleno;

/// <summary>
/// 事業所権限クライアントの DI 拡張。利用側は AddGallenoPermissionClients を呼ぶだけで、
/// 認証ハンドラ付きの HttpClient が CustomerDb API のエンドポイントで組み立てられる。
/// </summary>
public static class GallenoPermissionServiceExtensions
{
    /// <summary>
    /// 事業所権限クライアントの DI 登録拡張。
    /// </summary>
    public static IServiceCollection AddGallenoPermissionClients(this IServiceCollection services, IConfiguration configuration)
    {
        var customerDbApi = configuration["ApiEndpoints:CustomerDbApi"];
        // A missing or blank endpoint fails at registration instead of on the first request.
        if (string.IsNullOrWhiteSpace(customerDbApi))
            throw new InvalidOperationException("ApiEndpoints:CustomerDbApi が未設定です");

        // The handler must be in the container because AddHttpMessageHandler resolves it there for
        // each handler pipeline it builds.
        services.AddTransient<CustomerDbBearerAuthHandler>();
        services.AddHttpClient<IGallenoAuthorityClient, GallenoAuthorityClient>(c =>
        {
            // new Uri needs an absolute address here, and a relative value throws
            // UriFormatException.
            c.BaseAddress = new Uri(customerDbApi);
        }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

        return services;
    }
}
