/*
 * Registers the layout size, office list and office selection services and the permission and help
 * clients, then picks one of three home service sets. E2E mode takes precedence: it sets SkipLogin
 * on the shared AuthConfig and registers the E2E home services. Otherwise SkipLogin from
 * configuration selects the plain home services. Only when both are off are the API-backed home
 * services used, with the system DB and customer DB endpoints.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Domain.Home.Extensions;
using Lanletro.Menu.Wpf.Galleno;
using Lanletro.Menu.Wpf.LayoutSize;
using Lanletro.Menu.Wpf.OfficeSelect;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Help;
using Lanletro.Shared.Galleno;

namespace Lanletro.Menu.Wpf.Hosting;

/// <summary>
/// 表示サイズ設定(LayoutSizeApiClient/ILayoutSizeService)・事業所一覧プロバイダ(RennoliaGallenoListProvider)・
/// 事業所選択サービス(OfficeSelectService)・JGY権限/ヘルプのクライアント群と
/// ホーム用サービスの登録を担う内部クラス。
/// </summary>
internal static class DomainServiceRegistration
{
    /// <summary>
    /// 表示サイズ設定(LayoutSizeApiClient/ ILayoutSizeService)・事業所一覧プロバイダ(RennoliaGallenoListProvider)・
    /// 事業所選択サービス(OfficeSelectService)・JGY権限/ヘルプのクライアント群・
    /// ホーム用サービスを DI へ登録する
    /// </summary>
    internal static IServiceCollection AddWpfDomainServices(this IServiceCollection services,
        Microsoft.Extensions.Configuration.IConfiguration configuration,
        HostApiEndpoints endpoints,
        Auth.AuthConfig authConfig,
        bool isE2EMode)
    {
        // 表示サイズ設定(顧客DB API)
        services.AddHttpClient<LayoutSizeApiClient>((client) =>
            {
                // The base address is applied when each client is created, and every request goes
                // through the customer DB bearer handler.
                client.BaseAddress = new Uri(endpoints.CustomerDb);
            })
            .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
        // Scoped, so each DI scope gets its own service instance on top of the typed client.
        services.AddScoped<ILayoutSizeService, LayoutSizeService>();

        // 事業所一覧プロバイダ
        // SHMSTR01.DB から直接取得し、接続に失敗した場合は空の一覧を返す
        services.AddSingleton<IGallenoListProvider, RennoliaGallenoListProvider>();

        // 事業所選択サービス
        services.AddScoped<IOfficeSelectService, OfficeSelectService>();

        // 次世代版事業所選択
        services.AddNextGenOfficeSelect(configuration);

        // GALLENO 権限クライアント
        services.AddGallenoPermissionClients(configuration);

        // ヘルプクライアント
        services.AddHelpClients(configuration);

        // Setting SkipLogin here changes the AuthConfig singleton registered earlier, so anything
        // that resolves AuthConfig sees true in E2E mode.
        if (isE2EMode)
        {
            // E2E 用モック
            authConfig.SkipLogin = true;
            services.AddHomeE2EServices();
        }
        else if (authConfig.SkipLogin)
        {
            // ログインをスキップする場合のホーム用サービス
            services.AddHomeServices();
        }
        else
        {
            // 通常: システムDB/顧客DB の API を使うホーム用サービス
            services.AddHomeApiServices(endpoints.SystemDb, endpoints.CustomerDb);
        }

        // Returns the same collection so calls can be chained.
        return services;
    }
}
