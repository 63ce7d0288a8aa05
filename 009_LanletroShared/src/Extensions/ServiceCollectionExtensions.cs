/*
 * Registers the shared library's services on an IServiceCollection in one call and returns it for
 * chaining. Lifetimes are chosen per service: singletons give one instance for the application,
 * scoped services one per scope, and transients a new instance per resolution. It also sets up a
 * typed HttpClient whose base address comes from configuration and whose requests pass through
 * BearerAuthHandler. Registrations are added without checking for existing ones, so calling it
 * twice duplicates them, which matters most for the multiple IDataExporter entries.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Auth.PcRegistration;
using Lanletro.Shared.Context;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Dirty;
using Lanletro.Shared.Export;
using Lanletro.Shared.Favorites;
using Lanletro.Shared.Help;
using Lanletro.Shared.Import;
using Lanletro.Shared.Localization;
using Lanletro.Shared.ManualMode;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Services.Loading;
using Lanletro.Shared.Services.Logout;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;

namespace Lanletro.Shared.Extensions;

/// <summary>
/// LANLETRO.Sharedアセンブリのサービス登録を一括で行うDI拡張メソッド
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// LANLETRO.Shared に属する Scoped / Singleton サービスを登録します。
    /// プロジェクトごとに AddScoped / AddSingleton を列挙するのではなく、
    /// 呼ぶだけで Navigation / Context / Services / Export / Import / Help / ManualMode のサービス群が揃います。
    /// </summary>
    /// <param name="services">サービスコンテナ</param>
    /// <returns>チェーン用の同じ <see cref="IServiceCollection"/></returns>
    public static IServiceCollection AddSharedServices(this IServiceCollection services)
    {
        // Navigation
        services.AddScoped<ILaunchService, LaunchService>();
        services.AddSingleton<IAppThemeFactory, AppThemeFactory>();

        // Help
        services.AddSingleton<IHelpService, HelpService>();

        // Help 編集モード
        services.AddSingleton<IHelpAuthoringMode, HelpAuthoringMode>();

        // ManualMode
        services.AddSingleton<IManualDisplayMode, ManualDisplayMode>();

        // ナビゲーション基盤
        services.AddSingleton<INavigationHistory, NavigationHistory>();
        services.AddSingleton<INavigationDriver, NavigationDriver>();

        // メインエリア切替制御
        services.AddSingleton<IContentAreaController, ContentAreaController>();

        // ログイン中の事業所情報
        services.AddSingleton<ICurrentGallenoService, CurrentGallenoService>();
        // 選択中決算seq
        services.AddSingleton<ISelectedGallenoSeqService, SelectedGallenoSeqService>();

        // サイドメニュー展開状態管理（ウィンドウごと: 各ウィンドウの枠が自分の折りたたみ状態を持つ）
        services.AddScoped<ISideMenuStateService, SideMenuStateService>();

        // 新GUI「教区選択」画面の入口seq受渡し
        services.AddSingleton<INextGenOfficeSelectRequest, NextGenOfficeSelectRequest>();

        // 教区新規登録の遷移所属ドメイン一時値
        services.AddSingleton<IOfficeCreateIntent, OfficeCreateIntent>();

        // ログイン計測
        services.AddSingleton<ILoginMetrics, LoginMetrics>();

        // セッション満了
        services.AddSingleton<ISessionExpiryState, SessionExpiryState>();
        // Registered under its concrete type only, so consumers must request
        // SessionExpiryPhaseCoordinator itself.
        services.AddSingleton<SessionExpiryPhaseCoordinator>();

        // ログイン操作ログ
        services.AddSingleton<ILoginActivityNotifier, LoginActivityNotifier>();
        // Delegating handlers attached through AddHttpMessageHandler must be transient, because
        // the HttpClient factory builds fresh handler chains and each chain needs its own
        // instance.
        services.AddTransient<BearerAuthHandler>();
        // The configure callback runs whenever the factory creates a LoginActivityClient, so the
        // base address is read from configuration at that time.
        services.AddHttpClient<ILoginActivityClient, LoginActivityClient>((sp, client) =>
        {
            // GetService is used instead of GetRequiredService, so with no IConfiguration
            // registered this yields null and the client gets no base address instead of an
            // exception.
            var config = sp.GetService<Microsoft.Extensions.Configuration.IConfiguration>();
            var baseUrl = config?["ApiEndpoints:SystemDbApi"];
            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                // A non-blank value that is not an absolute URI makes the Uri constructor throw
                // when the client is created.
                client.BaseAddress = new Uri(baseUrl);
            }
        }).AddHttpMessageHandler<BearerAuthHandler>();
        services.AddSingleton<IUsageLog, UsageLog>();

        // PC単位設定
        services.AddSingleton<AppSettingsService>();
        // AppSettingsService is registered once, and both interfaces forward to that same
        // instance; registering each interface with the concrete type would create separate
        // singletons with separate state.
        services.AddSingleton<IAppSettingsService>(sp => sp.GetRequiredService<AppSettingsService>());
        services.AddSingleton<IAppSettingsInitializer>(sp => sp.GetRequiredService<AppSettingsService>());

        // LANLETRO.Sharedサービス
        services.AddSingleton<IAppEventBus, AppEventBus>();
        // A scope is one WebView, so each window (the main window and every sub-window) gets its
        // own snackbar, message-box, modal and loading services, while the singletons are shared
        // by all windows.
        services.AddScoped<ILoadingService, LoadingService>();
        services.AddScoped<IMessageBoxService, MessageBoxService>();
        services.AddScoped<ISnackbarService, Lanletro.Shared.Services.Snackbar.SnackbarService>();
        services.AddScoped<INsModalService, NsModalService>();
        // MudDataGrid / MudPagination の日本語文言
        services.AddTransient<MudLocalizer, JapaneseMudLocalizer>();

        // ダーティ追跡（未保存変更の確認）
        services.AddSingleton<IDirtyTrackerRegistry, DirtyTrackerRegistry>();
        // ILogoutGuard is created per scope, whereas the dirty-tracker registry above is one
        // instance for the whole app.
        services.AddScoped<ILogoutGuard, LogoutGuard>();

        // PC識別
        services.AddSingleton<IPcIdentity, DefaultPcIdentity>();

        // 端末登録
        services.AddScoped<IPcRegistrationFlow, PcRegistrationFlow>();
        // The registration flow is created per scope, while this coordinator is a single
        // concrete-type instance shared by all scopes.
        services.AddSingleton<PcRegistrationCoordinator>();

        // ファイル帳票出力サービス
        services.AddSingleton<IDataExporter, CsvExporter>();
        // Several IDataExporter registrations coexist: resolving IEnumerable<IDataExporter>
        // returns the Csv, Txt and Excel exporters in this order, while resolving a single
        // IDataExporter returns the last one, ExcelExporter.
        services.AddSingleton<IDataExporter, TxtExporter>();
        services.AddSingleton<IDataExporter, ExcelExporter>();
        services.AddSingleton<IExportService, ExportService>();
        services.AddSingleton<IFolderExportService, FolderExportService>();

        // 取込の列バインド解決
        services.AddSingleton<IImportBindingMapper, ImportBindingMapper>();

        // お気に入り（保存先 IFavoriteRepository はホストが登録する）
        services.AddSingleton<IFavoritesService, FavoritesService>();

        return services;
    }
}
