/*
 * Registers the GALLENO domain with the host through constant identity values (id, menu name,
 * icon, route, default page) and a RegisterServices method that fills the DI container.
 * Notification services go in first as process-wide singletons. Each API-backed service is then
 * added as a typed HttpClient with a base address taken from configuration and a token handler in
 * its pipeline. Its interface is registered as a scoped alias of that client. Customer DB services
 * use CustomerDbBearerAuthHandler and System DB services use BearerAuthHandler; when an endpoint
 * key is missing or blank, that whole group is skipped and its interfaces cannot be resolved.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Startup;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.Geography;
using Lanletro.Domain.GALLENO.Services.Housing;
using Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;
using Lanletro.Shared.Services.AddressSearch;
using Lanletro.Domain.GALLENO.Services.Department;
using Lanletro.Domain.GALLENO.Services.JobPost;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Domain.GALLENO.Services.LocalGovOrg;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.MasterLookup;
using Lanletro.Shared.Services.HelloWorkOfficeSearch;
using Lanletro.Shared.Services.PensionOfficeSearch;
using Lanletro.Domain.GALLENO.Services.Qualification;
using Lanletro.Shared.Services.CodeMaster;
using Lanletro.Shared.Services.FinanceInst;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;
using Lanletro.Domain.GALLENO.Services.Syotei;
using Lanletro.Domain.GALLENO.Services.TransBank;
using Lanletro.Shared.Services.TaxOfficeSearch;
using Lanletro.Shared.Services.LaborStandardsOfficeSearch;

namespace Lanletro.Domain.GALLENO
{
    public class GALLENOModule : IDomainModule
    {
        public string DomainId => "GALLENO";
        public string DisplayName => "事業所(β版)";
        public IconKey IconKey => IconKey.Galleno;
        public string BaseRoute => "/galleno";
        public string DefaultPageKey => "nsj100";

        /// <summary>
        /// Only adds registrations and makes no network calls here; each URL is read once and
        /// captured by the configure lambdas, which run later when clients are created.
        /// </summary>
        public void RegisterServices(IServiceCollection services, IConfiguration config)
        {
            // 顧客DB マスタ保守 通知（プロセス内単一インスタンス）
            services.AddSingleton<IGallenoMasterChangeNotifier, GallenoMasterChangeNotifier>();

            // 事業所コピー 通知受信クライアント
            services.AddSingleton<IGallenoCopyHubClient, GallenoCopyHubClient>();

            // 事業所コピー 通知調停
            services.AddSingleton<IGallenoCopyNotificationCoordinator, GallenoCopyNotificationCoordinator>();

            // Reads ApiEndpoints:CustomerDbApi; an absent key gives null, which the
            // IsNullOrWhiteSpace guards treat like blank, so null, "" or "  " all skip every
            // Customer DB block below.
            var customerDbApiBaseUrl = config.GetSection("ApiEndpoints")["CustomerDbApi"];
            // Every Customer DB block below repeats this same test, so they all register together
            // or none do.
            if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
            {
                // 料金改定算定資料サービスの API クライアント（DBサーバー顧客用API）
                // CustomerDbBearerAuthHandler で顧客用トークンを付与
                services.AddTransient<CustomerDbBearerAuthHandler>();
                // The handler is registered only in this block, yet every later Customer DB block
                // adds it to its pipeline; that works only because they share this condition, so
                // moving or removing this block means moving the AddTransient too.
                // AddHttpClient<T> registers the typed client as transient.
                services.AddHttpClient<ApiHousingService>(client =>
                {
                    // Runs when a client is created, not at startup, so a URL that is not absolute
                    // throws UriFormatException on first resolve rather than here; by Uri rules a
                    // base without a trailing slash loses its last segment when a relative request
                    // path is combined with it.
                    client.BaseAddress = new Uri(customerDbApiBaseUrl);
                }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

                // Binds the interface to the typed client; because the alias is scoped, one client
                // instance is reused for the whole scope even though the typed client itself is
                // transient.
                services.AddScoped<IHousingService>(sp =>
                    sp.GetRequiredService<ApiHousingService>());

            }

            // Same pattern as above, relying on the handler registered in the first block.
            if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
            {
                // 事業所マスタ保守JGY030の API クライアント
                // CustomerDbBearerAuthHandler で顧客用トークンを付与
                services.AddHttpClient<ApiJobPostService>(client =>
                {
                    client.BaseAddress = new Uri(customerDbApiBaseUrl);
                }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

                services.AddScoped<IJobPostService>(sp =>
                    sp.GetRequiredService<ApiJobPostService>());

            }

            if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
            {
                // 届出状況一覧JGY140の API クライアント
                // CustomerDbBearerAuthHandler で顧客用トークンを付与
                services.AddHttpClient<ApiQualificationService>(client =>
                {
                    client.BaseAddress = new Uri(customerDbApiBaseUrl);
                }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

                services.AddScoped<IQualificationService>(sp =>
                    sp.GetRequiredService<ApiQualificationService>());

            }

            if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
            {
                // 部門マスタ保守JGY130の API クライアント
                // CustomerDbBearerAuthHandler で顧客用トークンを付与
                services.AddHttpClient<ApiDepartmentService>(client =>
                {
                    client.BaseAddress = new Uri(customerDbApiBaseUrl);
                }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

                services.AddScoped<IDepartmentService>(sp =>
                    sp.GetRequiredService<ApiDepartmentService>());

            }

            if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
            {
                // 翌年度情報登録JGY120 / 事業所一覧Master のための HTTP 設定
                // CustomerDbBearerAuthHandler で顧客用トークンを付与
                services.AddHttpClient("CustomerDbApi", client =>
                {
                    client.BaseAddress = new Uri(customerDbApiBaseUrl);
                }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

                // 給与システムグループマスタ保守のための HTTP 設定
                // CustomerDbBearerAuthHandler で顧客用トークンを付与
                services.AddHttpClient<ApiPayrollSystemGroupService>(client =>
                {
                    client.BaseAddress = new Uri(customerDbApiBaseUrl);
                }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
                // Scoped alias for the payroll system group client, built the same way as the
                // others.
                services.AddScoped<IPayrollSystemGroupService>(sp =>
                    sp.GetRequiredService<ApiPayrollSystemGroupService>());
            }

            // Unlike its neighbours this block has no token comment, but its pipeline still adds
            // CustomerDbBearerAuthHandler.
            if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
            {
                // 事務規模認定情報登録JGY050のための HTTP 設定
                services.AddHttpClient<ApiLocalGovOrgService>(client =>
                {
                    client.BaseAddress = new Uri(customerDbApiBaseUrl);
                }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
                services.AddScoped<ILocalGovOrgService>(sp =>
                    sp.GetRequiredService<ApiLocalGovOrgService>());
            }

            if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
            {
                // 事業所登録保守JGY020の API クライアント
                // CustomerDbBearerAuthHandler で顧客用トークンを付与
                services.AddHttpClient<ApiOfficeService>(client =>
                {
                    client.BaseAddress = new Uri(customerDbApiBaseUrl);
                }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

                services.AddScoped<IOfficeService>(sp =>
                    sp.GetRequiredService<ApiOfficeService>());

            }

            // 賦課所属コードの検索JGY110の API クライアント
            // CustomerDbBearerAuthHandler で顧客用トークンを付与
            if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
            {
                // ApiSyoteiService and ApiSyoteiWorkService below are separate typed clients, each
                // bound to its own interface, though both use the same base address and handler.
                services.AddHttpClient<ApiSyoteiService>(client =>
                {
                    client.BaseAddress = new Uri(customerDbApiBaseUrl);
                }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

                services.AddScoped<ISyoteiService>(sp =>
                    sp.GetRequiredService<ApiSyoteiService>());
            }

            // 処理制御情報登録JGY910の API クライアント
            // CustomerDbBearerAuthHandler で顧客用トークンを付与
            if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
            {
                services.AddHttpClient<ApiSyoteiWorkService>(client =>
                {
                    client.BaseAddress = new Uri(customerDbApiBaseUrl);
                }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

                services.AddScoped<ISyoteiWorkService>(sp =>
                    sp.GetRequiredService<ApiSyoteiWorkService>());
            }

            // 事業所所在地変更JGY080の API クライアント
            // CustomerDbBearerAuthHandler で顧客用トークンを付与
            if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
            {
                services.AddHttpClient<ApiLocationService>(client =>
                {
                    client.BaseAddress = new Uri(customerDbApiBaseUrl);
                }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
                services.AddScoped<ILocationService>(sp =>
                    sp.GetRequiredService<ApiLocationService>());
            }

            // GALLENO001の API クライアント
            // CustomerDbBearerAuthHandler で顧客用トークンを付与
            if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
            {
                // Last Customer DB registration; it follows the same
                // typed-client-plus-scoped-alias pattern.
                services.AddHttpClient<ApiTransBankService>(client =>
                {
                    client.BaseAddress = new Uri(customerDbApiBaseUrl);
                }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

                services.AddScoped<ITransBankService>(sp =>
                    sp.GetRequiredService<ApiTransBankService>());
            }

            // --- SystemDB API への接続設定 ---
            var systemDbApiBaseUrl = config.GetSection("ApiEndpoints")["SystemDbApi"];
            // ApiEndpoints:SystemDbApi is checked on its own, so either endpoint can be configured
            // without the other; when this one is blank, all nine System DB interfaces below stay
            // unregistered while the Customer DB ones still work.
            if (!string.IsNullOrWhiteSpace(systemDbApiBaseUrl))
            {
                // 共通ヘルパーと同じトークン管理（Bearer自動付与）を使うためハンドラを登録
                services.AddTransient<BearerAuthHandler>();

                // 地理階層リポジトリ関連のサービス
                services.AddHttpClient<ApiGeographyService>(client =>
                {
                    // Uses BearerAuthHandler rather than the Customer DB handler, so each service
                    // group gets the handler registered for its own endpoint.
                    client.BaseAddress = new Uri(systemDbApiBaseUrl);
                }).AddHttpMessageHandler<BearerAuthHandler>();
                services.AddScoped<IGeographyService>(sp =>
                    sp.GetRequiredService<ApiGeographyService>());

                // 共通コードリポジトリ関連のサービス
                services.AddHttpClient<ApiCodeMasterService>(client =>
                {
                    client.BaseAddress = new Uri(systemDbApiBaseUrl);
                }).AddHttpMessageHandler<BearerAuthHandler>();
                services.AddScoped<ICodeMasterService>(sp =>
                    sp.GetRequiredService<ApiCodeMasterService>());

                // MasterLookup has no label but follows the same typed client and scoped alias
                // pattern as the rest of this block.
                services.AddHttpClient<ApiMasterLookupService>(client =>
                {
                    client.BaseAddress = new Uri(systemDbApiBaseUrl);
                }).AddHttpMessageHandler<BearerAuthHandler>();
                services.AddScoped<IMasterLookupService>(sp =>
                    sp.GetRequiredService<ApiMasterLookupService>());

                // 金融機関リポジトリ関連のサービス
                services.AddHttpClient<ApiFinanceInstService>(client =>
                {
                    client.BaseAddress = new Uri(systemDbApiBaseUrl);
                }).AddHttpMessageHandler<BearerAuthHandler>();
                services.AddScoped<IFinanceInstService>(sp =>
                    sp.GetRequiredService<ApiFinanceInstService>());

                // 郵便番号から住所を取得する検索サービス
                services.AddHttpClient<ApiAddressSearchService>(client =>
                {
                    client.BaseAddress = new Uri(systemDbApiBaseUrl);
                }).AddHttpMessageHandler<BearerAuthHandler>();
                services.AddScoped<IAddressSearchService>(sp =>
                    sp.GetRequiredService<ApiAddressSearchService>());

                // 年金事務所マスタから検索するサービス
                services.AddHttpClient<ApiPensionOfficeSearchService>(client =>
                {
                    client.BaseAddress = new Uri(systemDbApiBaseUrl);
                }).AddHttpMessageHandler<BearerAuthHandler>();
                services.AddScoped<IPensionOfficeSearchService>(sp =>
                    sp.GetRequiredService<ApiPensionOfficeSearchService>());

                // 税務署検索リポジトリ関連のサービス
                services.AddHttpClient<ApiTaxOfficeSearchService>(client =>
                {
                    client.BaseAddress = new Uri(systemDbApiBaseUrl);
                }).AddHttpMessageHandler<BearerAuthHandler>();
                services.AddScoped<ITaxOfficeSearchService>(sp =>
                    sp.GetRequiredService<ApiTaxOfficeSearchService>());

                // 労働基準監督署マスタへ検索リポジトリ関連のサービス
                services.AddHttpClient<ApiLaborStandardsOfficeSearchService>(client =>
                {
                    client.BaseAddress = new Uri(systemDbApiBaseUrl);
                }).AddHttpMessageHandler<BearerAuthHandler>();
                services.AddScoped<ILaborStandardsOfficeSearchService>(sp =>
                    sp.GetRequiredService<ApiLaborStandardsOfficeSearchService>());

                // ハローワークマスタへ検索リポジトリ関連のサービス
                services.AddHttpClient<ApiHelloWorkOfficeSearchService>(client =>
                {
                    client.BaseAddress = new Uri(systemDbApiBaseUrl);
                }).AddHttpMessageHandler<BearerAuthHandler>();
                services.AddScoped<IHelloWorkOfficeSearchService>(sp =>
                    sp.GetRequiredService<ApiHelloWorkOfficeSearchService>());
            }

            // --- 静的マスタキャッシュ ---
            // 1 つの共有キャッシュをシングルトンとして登録し、起動時ウォームアップでロードする。
            services.AddSingleton<StaticMasterCache>();
            // Factory lambdas forward both interfaces to the one StaticMasterCache singleton, so
            // the data the warmup loads is the data readers see; AddSingleton<IStaticMasterCache,
            // StaticMasterCache>() would instead build a separate instance that is never warmed.
            services.AddSingleton<IStaticMasterCache>(sp => sp.GetRequiredService<StaticMasterCache>());
            // Registered outside both URL checks, so the cache and its warmup exist even when no
            // endpoints are configured.
            services.AddSingleton<IStartupWarmup>(sp => sp.GetRequiredService<StaticMasterCache>());
        }
    }
}
