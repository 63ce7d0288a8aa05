using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Menu.Wpf.Import;
using Lanletro.Menu.Wpf.Lifecycle;
using Lanletro.Menu.Wpf.Platform;
using Lanletro.Menu.Wpf.Services;
using Lanletro.Menu.Wpf.Startup;
using Lanletro.Menu.Wpf.SubWindows;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using MudBlazor.Services;

namespace Lanletro.Menu.Wpf.Hosting;

/// <summary>
/// WPF ホスト固有のサービス(BlazorWebView・MudBlazor・共有サービス・ウィンドウ・ホストクラス)の登録を担う内部クラス。
/// </summary>
internal static class WpfHostServiceRegistration
{
    /// <summary>
    /// BlazorWebView・MudBlazor・LANLETRO.Shared のサービス群と、
    /// ウィンドウ・レガシー連携・アプリ終了・SignalR ハブ・取込ファイル選択を DI へ登録する(AddWpfHostServices)。
    /// </summary>
    internal static IServiceCollection AddWpfHostServices(this IServiceCollection services)
    {
        // Blazor
        services.AddWpfBlazorWebView();
        // The WPF-free part is kept separate so it can be registered without WPF types.
        services.AddWpfFreeHostServices();

        // ウィンドウ(メインは 1 つ、サブウィンドウは開くたびに新規)
        services.AddSingleton<MainWindow>();
        // Transient: every resolve gives a new host, one for each sub window.
        services.AddTransient<SubWindowHost>();
        services.AddSingleton<WebViewKeyHandler>();
        // Singleton because it must watch the session for the whole process.
        services.AddSingleton<WindowsSessionMonitor>();

        // レガシーシステム情報・アプリ終了
        services.AddSingleton<ILegacySystemService, LegacySystemService>();
        services.AddSingleton<IAppLifecycleService, AppLifecycleService>();

        // SignalR ハブ(お知らせ・事業所権限)
        services.AddSingleton<INotificationHubClient, NotificationHubClient>();
        services.AddSingleton<IOfficeAuthorityHubClient, OfficeAuthorityHubClient>();

        // 取込ファイル選択・ドラッグ&ドロップ
        services.AddSingleton<IFileOpenService, WpfFileOpenService>();
        services.AddSingleton<IImportDndService, WpfImportDndService>();

        // サブウィンドウ・外部起動・メインウィンドウ前面化
        services.AddSingleton<ISubWindowService, SubWindowService>();
        services.AddSingleton<IExternalLauncher, ExternalLauncher>();
        services.AddSingleton<IMainWindowActivator, MainWindowActivator>();

        return services;
    }

    /// <summary>
    /// AddWpfHostServices のうち WPF の型に触れない部分(MudBlazor・共有サービス・起動フロー・× ボタンからのログアウト)。
    /// </summary>
    internal static IServiceCollection AddWpfFreeHostServices(this IServiceCollection services)
    {
        services.AddMudServices();

        // LANLETRO.Shared(ナビゲーション・事業所・設定・テーマ・スナックバー等)
        services.AddSharedServices();

        // 起動フロー(WindowsSessionMonitor がルートから取り出すためシングルトン。フェーズの書き込み口も同じインスタンス)
        services.AddSingleton<StartupService>();
        // Both interfaces forward to the one StartupService, so phase writes and reads share
        // state. Separate registrations would create separate instances with separate phases.
        services.AddSingleton<IStartupService>(sp => sp.GetRequiredService<StartupService>());
        services.AddSingleton<IStartupPhaseHost>(sp => sp.GetRequiredService<StartupService>());
        // Closing with the × button logs out through this trigger.
        services.AddSingleton<ILogoutTrigger, LogoutTrigger>();

        return services;
    }
}
