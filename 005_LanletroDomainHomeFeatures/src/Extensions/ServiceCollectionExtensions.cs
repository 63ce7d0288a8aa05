/*
 * Registers the Home page services in the DI container, in either a stub mode or an API mode.
 * AddHomeServices and AddHomeE2EServices share one core routine and differ only in the memo
 * implementation; the E2E variant also exposes that memo instance as a state resetter.
 * AddHomeApiServices binds typed and named HttpClients to two base URLs, each with a bearer
 * handler, then maps the interfaces to those clients with scoped lifetimes. Both modes build the
 * memo change notifier so that it forwards MemoChangedEvent from IAppEventBus, which must be
 * registered elsewhere, or GetRequiredService throws.
 */
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Domain.Home.Features.Memo;
using Lanletro.Domain.Home.Features.Memo.E2E;
using Lanletro.Domain.Home.Features.Menu;
using Lanletro.Domain.Home.Features.Notice;
using Lanletro.Domain.Home.Services;
using Lanletro.Domain.Home.Services.Api;
using Lanletro.Domain.Home.Services.Stubs;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Notices;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Startup;
using System.Net.Http;

namespace Lanletro.Domain.Home.Extensions;

/// <summary>
/// Homeドメインのサービス登録拡張メソッド
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Home（TOPページ）関連のスタブサービスをDIコンテナに登録します
    /// </summary>
    /// <param name="services">サービスコレクション</param>
    /// <returns>チェーン可能なサービスコレクション</returns>
    public static IServiceCollection AddHomeServices(this IServiceCollection services)
    {
        // The in-memory memo service becomes the IMemoService singleton, and the rest of the stub
        // set is shared with the E2E path.
        return AddHomeStubServicesCore<InMemoryMemoService>(services);
    }

    /// <summary>
    /// E2Eテスト用：Home（TOPページ）関連のサービスを登録
    /// </summary>
    public static IServiceCollection AddHomeE2EServices(this IServiceCollection services)
    {
        // The memo singleton is registered as E2EMemoService, so the resetter cast back to that
        // type returns the very instance the app uses. If a later registration replaced
        // IMemoService, that cast would throw.
        AddHomeStubServicesCore<E2EMemoService>(services);

        // E2Eサービスのリセット用
        services.AddSingleton<IE2EStateResetter>(sp => (E2EMemoService)sp.GetRequiredService<IMemoService>());

        return services;
    }

    /// <summary>
    /// The class constraint and the IMemoService constraint are what AddSingleton&lt;IMemoService,
    /// TMemoService&gt; needs to accept the type argument.
    /// </summary>
    private static IServiceCollection AddHomeStubServicesCore<TMemoService>(IServiceCollection services)
        where TMemoService : class, IMemoService
    {
        // お知らせ
        services.AddSingleton<INoticesService, NoticesService>();

        // 契約（スタブ実装：開発・テスト用）
        services.AddSingleton<IContractService, StubContractService>();
        services.AddSingleton<IMyMenuAvailabilityService, StubMyMenuAvailabilityService>();

        // TOPページメニュー
        services.AddSingleton<IHomeMenuService, HomeMenuService>();

        // メモ関連
        services.AddSingleton<IMemoService, TMemoService>();

        // 運用メンテナンス情報（スタブ）
        services.AddSingleton<IMaintenanceService, StubMaintenanceService>();

        // バージョン情報チェック（スタブ）
        services.AddSingleton<IVersionCheckService, StubVersionCheckService>();

        // セッショントークン（スタブ実装：開発・テスト用）
        services.AddSingleton<ISessionTokenService, StubSessionTokenService>();

        // メモ変更通知
        services.AddSingleton<IMemoChangeNotifier>(sp =>
        {
            // The factory runs when the notifier is first resolved, so MemoChangedEvent
            // publications before that point do not reach it. The lambda captures the single
            // notifier instance.
            var notifier = new MemoChangeNotifier();
            var eventBus = sp.GetRequiredService<IAppEventBus>();
            eventBus.Subscribe<MemoChangedEvent>(_ => notifier.NotifyChanged());
            return notifier;
        });

        // メモフィルタ変更通知
        services.AddSingleton<IMemoFilterChangeNotifier, MemoFilterChangeNotifier>();

        // メモスコープ実行
        services.AddSingleton<IMemoScopeExecutor, MemoScopeExecutor>();

        // お知らせ
        services.AddSingleton<NoticeHtmlRenderer>();
        services.AddSingleton<NoticeFileCleaner>();
        // NoticeOpener is scoped, unlike the other notice helpers, so each scope gets its own
        // instance.
        services.AddScoped<NoticeOpener>();

        return services;
    }

    /// <summary>
    /// HomeサービスをAPI経由で登録します
    /// </summary>
    public static IServiceCollection AddHomeApiServices(
        this IServiceCollection services,
        string systemDbApiBaseUrl,
        string customerDbApiBaseUrl)
    {
        // 認証ハンドラー（DIコンテナ管理）
        services.AddTransient<BearerAuthHandler>();
        // These handlers are transient because IHttpClientFactory needs a fresh DelegatingHandler
        // instance each time it builds a client pipeline.
        services.AddTransient<CustomerDbBearerAuthHandler>();

        // セッショントークン（Singleton）
        services.AddSingleton<ISessionTokenService, ApiSessionTokenService>();
        // Consumers fetch a named client through IHttpClientFactory with this exact string, so
        // renaming it breaks the lookup.
        services.AddHttpClient("SessionTokenClient", client =>
        {
            // This callback runs when a client is created, so an invalid or relative base URL
            // throws at that point, not at registration.
            client.BaseAddress = new Uri(systemDbApiBaseUrl);
        }).AddHttpMessageHandler<BearerAuthHandler>();

        // PC認証登録（認証済みHttpClient）
        services.AddHttpClient("PcRegistrationClient", client =>
        {
            client.BaseAddress = new Uri(systemDbApiBaseUrl);
        }).AddHttpMessageHandler<BearerAuthHandler>();

        // お知らせ
        services.AddSingleton<NoticesState>();

        // AddHttpClient<T> registers T as a transient typed client that receives the configured
        // HttpClient.
        services.AddHttpClient<ApiNoticesService>(client =>
        {
            client.BaseAddress = new Uri(systemDbApiBaseUrl);
        }).AddHttpMessageHandler<BearerAuthHandler>();

        // 契約情報
        services.AddHttpClient<ApiContractService>(client =>
        {
            client.BaseAddress = new Uri(systemDbApiBaseUrl);
        }).AddHttpMessageHandler<BearerAuthHandler>();

        // メモ
        services.AddHttpClient<ApiMemoService>(client =>
        {
            // Memo and read-state calls go to the customer DB API with its own auth handler. The
            // other services use the system DB API.
            client.BaseAddress = new Uri(customerDbApiBaseUrl);
        }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

        // 既読情報
        services.AddHttpClient<ApiNoticeReadService>(client =>
        {
            client.BaseAddress = new Uri(customerDbApiBaseUrl);
        }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

        // メンテナンス情報
        services.AddHttpClient<ApiMaintenanceService>(client =>
        {
            client.BaseAddress = new Uri(systemDbApiBaseUrl);
        }).AddHttpMessageHandler<BearerAuthHandler>();

        // バージョン情報チェック
        services.AddHttpClient<ApiVersionCheckService>(client =>
        {
            client.BaseAddress = new Uri(systemDbApiBaseUrl);
        }).AddHttpMessageHandler<BearerAuthHandler>();

        // -----------------------------------------------------------------
        // 以下はサービス登録（HTTPクライアント登録の後に実行）
        // -----------------------------------------------------------------
        services.AddScoped<INoticesService>(sp => sp.GetRequiredService<ApiNoticesService>());
        // Each interface resolves the transient typed client, so within one scope the interface
        // yields a single shared instance.
        services.AddScoped<IContractService>(sp => sp.GetRequiredService<ApiContractService>());
        services.AddScoped<IMemoService>(sp => sp.GetRequiredService<ApiMemoService>());
        services.AddScoped<IMyMenuAvailabilityService, LegacyMyMenuAvailabilityService>();
        services.AddScoped<IHomeMenuService, HomeMenuService>();
        services.AddScoped<IMaintenanceService>(sp => sp.GetRequiredService<ApiMaintenanceService>());
        services.AddScoped<IVersionCheckService>(sp => sp.GetRequiredService<ApiVersionCheckService>());

        // メモ変更通知
        services.AddSingleton<IMemoChangeNotifier>(sp =>
        {
            // This notifier bridges events exactly as in the stub path and stays a singleton while
            // the memo service is scoped.
            var notifier = new MemoChangeNotifier();
            var eventBus = sp.GetRequiredService<IAppEventBus>();
            eventBus.Subscribe<MemoChangedEvent>(_ => notifier.NotifyChanged());
            return notifier;
        });

        // メモフィルタ変更通知
        services.AddSingleton<IMemoFilterChangeNotifier, MemoFilterChangeNotifier>();

        // メモスコープ実行
        services.AddScoped<IMemoScopeExecutor, MemoScopeExecutor>();

        // お知らせ
        services.AddSingleton<NoticeHtmlRenderer>();
        services.AddSingleton<NoticeFileCleaner>();
        // The renderer and cleaner are shared singletons here too, while the opener is created per
        // scope.
        services.AddScoped<NoticeOpener>();

        return services;
    }
}
