using System.Linq;
using FluentValidation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Domain.AdminUser;
using Lanletro.Domain.AdminUser.Extensions;
using Lanletro.Domain.CMN;
using Lanletro.Domain.DataMigration.Extensions;
using Lanletro.Domain.DataMigration.UI.Pages.Upload;
using Lanletro.Domain.DomainMenuPage;
using Lanletro.Domain.Home;
using Lanletro.Domain.Home.Extensions;
using Lanletro.Domain.GALLENO;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.NsMemoConverter.Extensions;
using Lanletro.Menu.Wpf.Auth;
using Lanletro.Menu.Wpf.DomainMenu;
using Lanletro.Menu.Wpf.Favorites;
using Lanletro.Menu.Wpf.LayoutSize;
using Lanletro.Menu.Wpf.Navigation;
using Lanletro.Shared;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Help;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Notices;
using Lanletro.Shared.Services;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.TwoFactor;

namespace Lanletro.Menu.Wpf.Hosting;

/// <summary>
/// お知らせ・ドメインメニュー・ナビゲーション・各ドメイン機能の登録を担う内部クラス。
/// </summary>
internal static class AppFeatureServiceRegistration
{
    /// <summary>
    /// お知らせ・ドメインメニュー・ナビゲーション・各ドメイン機能(お気に入り/
    /// NS変換ツール/データ移行/AdminUser)と MediatR・FluentValidation を DI へ登録する
    /// (AddWpfAppFeatures)。
    /// </summary>
    internal static IServiceCollection AddWpfAppFeatures(this IServiceCollection services,
        Microsoft.Extensions.Configuration.IConfiguration configuration,
        bool isE2EMode)
    {
        // お知らせテーマ
        var noticeSection = configuration.GetSection("NoticeTheme");
        // A missing section gives default theme options instead of null.
        var noticeOptions = noticeSection.Get<NoticeThemeOptions>() ?? new NoticeThemeOptions();
        services.AddSingleton(noticeOptions);

        // ドメインメニュー・ナビゲーション
        services.AddSingleton<IDomainMenuService, DomainMenuService>();
        // Fully qualified, so this resolves to the Navigation namespace type rather than any other
        // ArgumentResolver in scope.
        services.AddSingleton<IArgumentResolver, Navigation.ArgumentResolver>();

        // AdminUser ドメインのサービス(アプリケーション層は含めない)
        services.AddAdminUserDomainServices(configuration, false);

        // お気に入り機能: E2E モード時はスタブ版を登録する
        if (isE2EMode)
        {
            services.AddFavoritesE2E();
        }
        else
        {
            services.AddFavorites(configuration);
        }

        // NS変換ツール
        services.AddNsMemoConverterPlugin(configuration);

        // データ移行
        services.AddDataMigrationPlugin(configuration, opts =>
        {
            // DataMigration の SignalR 接続は IPv4 限定
            opts.HttpMessageHandlerFactory = _ => Auth.Ipv4OnlyConnect.CreateIpv4Handler();
            // The handler factory covers HTTP negotiation and this factory covers the WebSocket
            // transport; both are set so every SignalR connection stays on IPv4.
            opts.WebSocketFactory = Auth.Ipv4OnlyConnect.CreateSignalRWebSocketFactory();
        });

        // MediatRハンドラとFluentValidationバリデータをドメイン層アセンブリからスキャン登録
        var domainAssemblies = new[]
        {
            typeof(HomeModule).Assembly,
            typeof(AdminUserModule).Assembly,
            typeof(OLDJGYModule).Assembly
        }.Distinct().ToArray();
        // Handlers are found only in the listed assemblies, so a domain whose assembly is not in
        // this array gets no MediatR handlers or validators.
        services.AddMediatR(cfg =>
            cfg.RegisterServicesFromAssemblies(domainAssemblies));
        // Validators are scoped, so they should only be resolved inside a scope, not from
        // singletons.
        services.AddValidatorsFromAssemblies(
            domainAssemblies,
            Microsoft.Extensions.DependencyInjection.ServiceLifetime.Scoped);

        return services;
    }
}
