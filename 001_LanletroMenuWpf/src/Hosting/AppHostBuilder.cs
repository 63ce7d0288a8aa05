using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Lanletro.Domain.AdminUser.Extensions;
using Lanletro.Domain.DataMigration.Extensions;
using Lanletro.Domain.Home.Extensions;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.NsMemoConverter.Extensions;
using Lanletro.Menu.Wpf.Auth;
using Lanletro.Menu.Wpf.Favorites;
using Lanletro.Menu.Wpf.LayoutSize;
using Serilog;
using Serilog.Extensions.Logging;

namespace Lanletro.Menu.Wpf.Hosting;

/// <summary>
/// Host 組立(DI・構成ロード・Serilog)を担う内部クラス。
/// </summary>
internal static class AppHostBuilder
{
#if DEBUG
    private const bool IsDebugBuild = true;
#else
    private const bool IsDebugBuild = false;
#endif

    /// <summary>
    /// 構成・Serilog・DI を組み立てた Host を構築する
    /// </summary>
    internal static IHost Build()
    {
        var builder = Host.CreateApplicationBuilder();

        // 構成の読み込み(埋め込み appsettings → Auth:UseLocalApi 時の接続先上書き)
        AppConfigurationLoader.Load(builder.Configuration);
        // Must run after Load, because it reads Auth:UseLocalApi and the *Local endpoints from the
        // embedded settings.
        AppConfigurationLoader.ApplyLocalApiOverride(builder.Configuration);

        // ログ設定
        ConfigureSerilog(builder);

        // DI設定
        ConfigureServices(builder.Services, builder.Configuration);

        return builder.Build();
    }

    /// <summary>
    /// Serilog設定
    /// </summary>
    private static void ConfigureSerilog(HostApplicationBuilder builder)
    {
        // Reads the configuration already loaded above, so this step must follow the two loader
        // calls.
        Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(builder.Configuration)
            .Enrich.FromLogContext()
            .CreateLogger();

        // Microsoft.Extensions.Logging API のバックエンドを Serilog に差し替え
        builder.Services.AddSerilog();
    }

    /// <summary>
    /// DI設定
    /// </summary>
    private static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // ホスト固有のWPF依存サービスを登録
        services.AddWpfHostServices();

        // ドメインモジュール登録とE2E判定
        services.AddWpfDomainModules();
        // Endpoints are resolved once here and passed to the later registrations, so every client
        // is given the same base addresses.
        var endpoints = HostApiEndpoints.Resolve(configuration);
        var authConfig = services.AddWpfAuthServices(configuration, endpoints);
        // E2E mode follows this environment variable, in Debug builds only.
        var isE2EMode = Lanletro.Shared.Helpers.E2EModeGate.ShouldEnableE2EMode(
            System.Environment.GetEnvironmentVariable("OBLEBEX_E2E_MODE"),
            IsDebugBuild);
        // Must come after AddWpfAuthServices, because it uses the returned AuthConfig and may set
        // SkipLogin on it.
        services.AddWpfDomainServices(configuration, endpoints, authConfig, isE2EMode);
        services.AddGallenoCmnMasterServices(endpoints, authConfig, isE2EMode);
        services.AddWpfAppFeatures(configuration, isE2EMode);
    }
}
