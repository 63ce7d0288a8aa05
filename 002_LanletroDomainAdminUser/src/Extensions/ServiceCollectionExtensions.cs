/*
 * Registers the AdminUser domain services in one of two ways. The stub path maps four interfaces
 * to in-memory or no-op classes and returns early. The API path reads two endpoint URLs and
 * registers typed and named HttpClients, each paired with the auth handler for its database. The
 * interfaces are then mapped onto those typed clients through scoped factories. The revocation
 * notifier is the one singleton in the API path.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Domain.AdminUser.Services.Api;
using Lanletro.Domain.AdminUser.Services.InMemory;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Users;

namespace Lanletro.Domain.AdminUser.Extensions;

/// <summary>
/// AdminUserドメインサービスのDI登録拡張。
/// API 経由の実装を登録する。
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <param name="useStubs">
    /// 開発モードでインメモリ実装を使う場合は true。
    /// </param>
    public static IServiceCollection AddAdminUserDomainServices(
        this IServiceCollection services,
        IConfiguration config,
        bool useStubs = false)
    {
        // The stub path returns before any configuration is read, so the ApiEndpoints keys need
        // not exist in that mode.
        if (useStubs)
        {
            services.AddScoped<IAdminUserListService, InMemoryAdminUserListService>();
            services.AddScoped<IMfaSettingService, InMemoryMfaSettingService>();
            services.AddScoped<IPcRegistrationService, InMemoryPcRegistrationService>();
            services.AddScoped<IAdminRevocationNotifier, NoOpAdminRevocationNotifier>();
            return services;
        }

        // A missing key throws here, at registration time, rather than when a client is first
        // created.
        string systemDbApi = config["ApiEndpoints:SystemDbApi"]
            ?? throw new InvalidOperationException("ApiEndpoints:SystemDbApi が未設定です");
        string customerDbApi = config["ApiEndpoints:CustomerDbApi"]
            ?? throw new InvalidOperationException("ApiEndpoints:CustomerDbApi が未設定です");

        // The handlers are registered as transient because IHttpClientFactory creates a new
        // handler instance for each handler pipeline it builds.
        services.AddTransient<BearerAuthHandler>();
        services.AddTransient<CustomerDbBearerAuthHandler>();

        // SystemDb clients use BearerAuthHandler. The MFA client at the customer endpoint uses
        // CustomerDbBearerAuthHandler instead, so each base address keeps its own auth handler.
        services.AddHttpClient<ApiAdminAuthorizationService>(c =>
        {
            c.BaseAddress = new Uri(systemDbApi);
        })
        .AddHttpMessageHandler<BearerAuthHandler>();

        services.AddHttpClient<ApiPcRegistrationService>(c =>
        {
            c.BaseAddress = new Uri(systemDbApi);
        })
        .AddHttpMessageHandler<BearerAuthHandler>();

        services.AddHttpClient<ApiMfaSettingService>(c =>
        {
            c.BaseAddress = new Uri(customerDbApi);
        })
        .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

        // 名前付き HttpClient
        services.AddHttpClient("AdminUser:SystemDb", c =>
        {
            // The named clients reuse the same pairing of base address and handler as the typed
            // clients.
            c.BaseAddress = new Uri(systemDbApi);
        }).AddHttpMessageHandler<BearerAuthHandler>();

        services.AddHttpClient("AdminUser:CustomerDb", c =>
        {
            c.BaseAddress = new Uri(customerDbApi);
        }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

        // ユーザーディレクトリ用 HttpClient
        services.AddHttpClient<IUserDirectoryClient, UserDirectoryClient>(c =>
        {
            c.BaseAddress = new Uri(systemDbApi);
        }).AddHttpMessageHandler<BearerAuthHandler>();

        services.AddScoped<IAdminUserListService, ApiAdminUserListService>();
        services.AddScoped<IUserDeleteService, ApiUserDeleteService>();

        // The interface resolves to the typed client, so it keeps that client's base address and
        // handler. The scoped factory returns one instance per scope.
        services.AddScoped<IAdminAuthorizationService>(sp => sp.GetRequiredService<ApiAdminAuthorizationService>());
        // Built over IAdminAuthorizationService, so within a scope the provider shares the same
        // ApiAdminAuthorizationService instance.
        services.AddScoped<IAdminStatusProvider>(sp => new AdminStatusProvider(sp.GetRequiredService<IAdminAuthorizationService>()));
        services.AddScoped<IPcRegistrationService>(sp => sp.GetRequiredService<ApiPcRegistrationService>());
        services.AddScoped<IMfaSettingService>(sp => sp.GetRequiredService<ApiMfaSettingService>());

        // 遠隔失効通知の SignalR クライアントはアプリケーションスコープで 1 インスタンスとし、全画面で共有する。
        services.AddSingleton<IAdminRevocationNotifier, Services.Api.SignalRAdminRevocationNotifier>();

        return services;
    }
}
