/*
 * Chooses, from one flag, which implementation each master-data service interface of the menu host
 * resolves to: seeded in-memory singletons when login is skipped, or typed HttpClient services
 * bound to the CustomerDb or SystemDb endpoint otherwise. Both branches register the same set of
 * interfaces, so a page that injects one of them resolves it in either mode, and a service added
 * to one branch has to be added to the other. In the HTTP branch each concrete client is
 * registered by AddHttpClient and its interface is forwarded to it by a scoped factory. The static
 * master cache is one concrete singleton exposed under two interfaces in both branches.
 */
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Domain.CMN.Services.KenpoUnion;
using Lanletro.Domain.CMN.Services.KikinOrg;
using Lanletro.Domain.GALLENO.Services.Department;
using Lanletro.Domain.GALLENO.Services.Geography;
using Lanletro.Domain.GALLENO.Services.Housing;
using Lanletro.Domain.GALLENO.Services.JobPost;
using Lanletro.Domain.GALLENO.Services.LocalGovOrg;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.MasterLookup;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;
using Lanletro.Domain.GALLENO.Services.Qualification;
using Lanletro.Domain.GALLENO.Services.Syotei;
using Lanletro.Domain.GALLENO.Services.TransBank;
using Lanletro.Menu.Wpf.Auth;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Services.AddressSearch;
using Lanletro.Shared.Services.CodeMaster;
using Lanletro.Shared.Services.FinanceInst;
using Lanletro.Shared.Services.HelloWorkOfficeSearch;
using Lanletro.Shared.Services.LaborStandardsOfficeSearch;
using Lanletro.Shared.Services.PensionOfficeSearch;
using Lanletro.Shared.Services.PrefectureMaster;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Services.SpreadItem;
using Lanletro.Shared.Services.TaxOfficeSearch;
using Lanletro.Shared.Startup;

namespace Lanletro.Menu.Wpf.Hosting;

/// <summary>
/// 選択的 Services 登録。
///
/// 目的: Menu.Wpf が参照している全 Domain/Wpf/Shared.Wpf の HttpClient Service を
/// host 共通側に集約する。これにより各 Domain/Wpf/Shared から service registration
/// エントリーポイントを削除できるようになる。
///
/// 設計原則:
/// - <paramref name="endpoints"/> はアプリ全体で共有する HostApiEndpoints。
/// - <paramref name="authConfig"/>.SkipLogin が true の場合は InMemory service を登録する
///   (InMemory service は E2E 互換の seed を持つ)。
/// - 通常時 (SkipLogin=false) は HttpClient service を登録する。
///
/// 重複登録について: InMemory service は AddSingleton、Api service は AddScoped で登録しているため、
/// 複数回呼ばれても最後の登録で上書きされるだけで事故は起こさない。
/// </summary>
internal static class MasterServiceRegistration
{
    /// <summary>
    /// Meant to be called while the host fills its service collection, before the provider is
    /// built; registrations added after BuildServiceProvider do not reach that provider. isE2EMode
    /// is read only in the SkipLogin branch, where it changes only the office service. endpoints is
    /// read only in the HTTP branch, and only inside client-configuration lambdas.
    /// </summary>
    internal static IServiceCollection AddGallenoCmnMasterServices(
        this IServiceCollection services,
        HostApiEndpoints endpoints,
        AuthConfig authConfig,
        bool isE2EMode)
    {
        // The branch is fixed at registration time, so changing SkipLogin later needs a rebuilt
        // provider. In-memory services are singletons, so any state one of them keeps is shared by
        // every consumer for the life of the provider, while the HTTP versions below are scoped.
        if (authConfig.SkipLogin)
        {
            // ===== SkipLogin モード(InMemory) =====
            // 各 InMemory service は DevSkipLogin.cs から移設した seed データを保持し、Singleton で登録する。

            services.AddSingleton<IHousingService, InMemoryHousingService>();
            services.AddSingleton<IJobPostService, InMemoryJobPostService>();
            services.AddSingleton<IQualificationService, InMemoryQualificationService>();

            // ISpreadItemSettingService は InMemorySpreadItemSettingService が concrete 型のみ提供しているため、
            // concrete 型を Singleton 登録 → ISpreadItemSettingService に転送する factory を使う。
            services.AddSingleton<InMemorySpreadItemSettingService>();
            // The factory hands back the very object resolved as InMemorySpreadItemSettingService,
            // so the interface and the concrete type share one singleton; registering the
            // interface with its own implementation type would create a second, separate instance.
            services.AddSingleton<ISpreadItemSettingService>(sp => sp.GetRequiredService<InMemorySpreadItemSettingService>());

            // SkipLogin 経路（Services/Patterns/Master/DevSkipLogin.cs）から
            // services.AddScoped<I*Service, InMemory*Service>() を削除したが、Wpf の master/list ページが
            // [Inject] I*Service でリゾルブを失敗するケースを再発防止のため SkipLogin=true 限定で補完する。
            // HttpClient 系と異なり BaseAddress 解決が不要なので IHttpClientFactory 呼出は不要。
            services.AddSingleton<IDepartmentService, InMemoryDepartmentService>();
            services.AddSingleton<IPayrollSystemGroupService, InMemoryPayrollSystemGroupService>();
            services.AddSingleton<ILocalGovOrgService, InMemoryLocalGovOrgService>();
            // E2E mode wraps the in-memory offices with the scenario offices whose first detail read fails.
            if (isE2EMode) services.AddSingleton<InMemoryOfficeService>().AddSingleton<IOfficeService, E2EOfficeService>();
            else services.AddSingleton<IOfficeService, InMemoryOfficeService>();
            // In the office registration just above, E2E mode registers InMemoryOfficeService by
            // its concrete type only, so it can be resolved as a dependency while IOfficeService
            // resolves to E2EOfficeService; outside E2E mode the in-memory office service is
            // reachable only through IOfficeService.
            services.AddSingleton<IGeographyService, InMemoryGeographyService>();
            services.AddSingleton<ISyoteiService, InMemorySyoteiService>();
            services.AddSingleton<ISyoteiWorkService, InMemorySyoteiWorkService>();
            services.AddSingleton<ILocationService, InMemoryLocationService>();
            services.AddSingleton<ICodeMasterService, InMemoryCodeMasterService>();

            // Wpf Import/Constants/Import 配下のサービス群 (KubunAutoMatch*)
            // が [Inject] IKubunLoader / IImportPresetService でリゾルブを要求する。
            services.AddSingleton<IKubunLoader, InMemoryKubunLoader>();
            services.AddSingleton<IImportPresetService, InMemoryImportPresetService>();

            // Wpf Basic ページ（EmployeeMasterFormPage / EmployeeDfMe /
            // DepartmentMasterListPage / LocationMasterSearchPanel）が [Inject] で必要とする
            // Shared.Wpf 側サービスを InMemory で補完。
            services.AddSingleton<IMasterLookupService, InMemoryMasterLookupService>();
            services.AddSingleton<IAddressSearchService, InMemoryAddressSearchService>();
            services.AddSingleton<IPrefectureMasterService, InMemoryPrefectureMasterService>();
            services.AddSingleton<IPensionOfficeSearchService, InMemoryPensionOfficeSearchService>();
            services.AddSingleton<ITaxOfficeSearchService, InMemoryTaxOfficeSearchService>();
            services.AddSingleton<ILaborStandardsOfficeSearchService, InMemoryLaborStandardsOfficeSearchService>();
            services.AddSingleton<IHelloWorkOfficeSearchService, InMemoryHelloWorkOfficeSearchService>();

            // Wpf の MenuContainerPage は IStaticMasterCache を直接 inject する
            // ため、Concrete StaticMasterCache を Singleton で登録し、IStaticMasterCache (= 同インスタンス) と
            // IStartupWarmup (= 同インスタンス、起動時 Warmup 経路) を factory で転送する。
            services.AddSingleton<StaticMasterCache>();
            // Both factories ask the provider for the StaticMasterCache singleton, so warm-up run
            // through IStartupWarmup acts on the same object pages read through
            // IStaticMasterCache. With AddSingleton<IStartupWarmup, StaticMasterCache>() instead,
            // each interface would get its own instance and state set through one would not be
            // seen through the other.
            services.AddSingleton<IStaticMasterCache>(sp => sp.GetRequiredService<StaticMasterCache>());
            services.AddSingleton<IStartupWarmup>(sp => sp.GetRequiredService<StaticMasterCache>());

            services.AddSingleton<ITransBankService, InMemoryTransBankService>();

            // Module C (非接続版人間ドック/Form4/毎月把握帳票) の
            // 全 OK/Tup 系 Page が [Inject] IFinanceInstService + [Inject] IKenpoUnionService を
            // 抱えるため、SkipLogin=true では本 InMemory 登録が必須。
            services.AddSingleton<IFinanceInstService, InMemoryFinanceInstService>();
            // Module 指令 (HumanDock 現位置選択/差込/追加) と Form4 Upload
            // の [Inject] 依存解決のため、SkipLogin=true 限定で InMemory service を補完。
            services.AddSingleton<IKenpoUnionService, InMemoryKenpoUnionService>();
            // Module J (共済加入者/組合員 マスタメンテナンス Home View 群) の
            // [Inject] KikinOrg/JimuUnion 依存を SkipLogin=true 経路で補完。
            services.AddSingleton<IKikinOrgService, InMemoryKikinOrgService>();
            services.AddSingleton<IJimuUnionService, InMemoryJimuUnionService>();
        }
        else
        {
            // ===== 通常モード(HttpClient) =====
            //
            // 認証付き (BearerAuthHandler / CustomerDbBearerAuthHandler) 系はホスト側 DI に
            // 登録済みのハンドラを利用する。lambda で毎回 new しない。
            // 静的キャッシュ系 (StaticMasterCache / IStaticMasterCache / IStartupWarmup) は
            // SkipLogin パス同様、AddSingleton として登録しておく。

            // 認証付き HttpClient（CustomerDb）
            services
                .AddHttpClient<ApiHousingService>(client =>
                {
                    // The configure lambda runs when the factory creates a client, not during this
                    // registration, so a CustomerDb value that is null or not an absolute URI
                    // throws on the first resolution of ApiHousingService rather than at startup.
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            // AddHttpClient<T> registers T as a transient typed client; this scoped factory
            // resolves it once per scope, so within a scope IHousingService returns the same
            // instance each time, while resolving ApiHousingService directly returns a new one
            // each time. The same pairing repeats for each typed client below.
            services.AddScoped<IHousingService>(sp => sp.GetRequiredService<ApiHousingService>());

            // AddHttpMessageHandler resolves the handler type from the container each time a
            // handler pipeline is built, so CustomerDbBearerAuthHandler has to be registered
            // elsewhere in the host; if it is absent, creating the client throws.
            services
                .AddHttpClient<ApiJobPostService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<IJobPostService>(sp => sp.GetRequiredService<ApiJobPostService>());

            services
                .AddHttpClient<ApiQualificationService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<IQualificationService>(sp => sp.GetRequiredService<ApiQualificationService>());

            services
                .AddHttpClient<ApiSpreadItemSettingService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            // Under SkipLogin this interface shares its instance with the concrete in-memory type;
            // here it forwards to a scoped resolution of a transient typed client, so
            // ApiSpreadItemSettingService resolved directly is a different object from the
            // interface.
            services.AddScoped<ISpreadItemSettingService>(sp => sp.GetRequiredService<ApiSpreadItemSettingService>());

            // 以下の認証付き API service は本来 Domain.GALLENO から登録されていたが
            // (Department / PayrollSystemGroup / LocalGovOrg / Office / Housing / JobPost / Qualification)、
            // Host 側で一元登録する。
            services
                .AddHttpClient<ApiDepartmentService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<IDepartmentService>(sp => sp.GetRequiredService<ApiDepartmentService>());

            // 名前付き HttpClient「CustomerDbApi」（CustomerDb 向け・認証付き）。
            services
                .AddHttpClient("CustomerDbApi", client =>
                {
                    // A named client is fetched by IHttpClientFactory.CreateClient with this exact
                    // name; no typed service in this method is bound to it. A misspelt name at the
                    // call site yields a client with no base address and no auth handler instead
                    // of an error.
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

            services
                .AddHttpClient<ApiPayrollSystemGroupService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<IPayrollSystemGroupService>(sp => sp.GetRequiredService<ApiPayrollSystemGroupService>());

            services
                .AddHttpClient<ApiLocalGovOrgService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<ILocalGovOrgService>(sp => sp.GetRequiredService<ApiLocalGovOrgService>());

            services
                .AddHttpClient<ApiOfficeService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            // isE2EMode has no effect in this branch: IOfficeService resolves to the HTTP client
            // whether or not E2E mode is on.
            services.AddScoped<IOfficeService>(sp => sp.GetRequiredService<ApiOfficeService>());

            // Module A/H 「所定」HomeView 群が [Inject] で要求する
            // ISyoteiService / ISyoteiWorkService の通常経路登録 (CustomerDbBearerAuthHandler 経由)。
            services.AddHttpClient<ApiSyoteiService>(client =>
            {
                client.BaseAddress = new Uri(endpoints.CustomerDb);
            })
            .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<ISyoteiService>(sp => sp.GetRequiredService<ApiSyoteiService>());

            services.AddHttpClient<ApiSyoteiWorkService>(client =>
            {
                client.BaseAddress = new Uri(endpoints.CustomerDb);
            })
            .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<ISyoteiWorkService>(sp => sp.GetRequiredService<ApiSyoteiWorkService>());

            services
                .AddHttpClient<ApiLocationService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<ILocationService>(sp => sp.GetRequiredService<ApiLocationService>());

            // Geography は System_DB(3020) 側のシードマスタ（都道府県/市区町村）を参照する API。
            services
                .AddHttpClient<ApiGeographyService>(client =>
                {
                    // Each client in this method pairs SystemDb with BearerAuthHandler and
                    // CustomerDb with CustomerDbBearerAuthHandler; a new client should keep the
                    // handler that matches its endpoint, since the two handlers are distinct
                    // types.
                    client.BaseAddress = new Uri(endpoints.SystemDb);
                })
                .AddHttpMessageHandler<BearerAuthHandler>();
            services.AddScoped<IGeographyService>(sp => sp.GetRequiredService<ApiGeographyService>());

            // System_DB 向けは BearerAuthHandler を経由させる。
            services
                .AddHttpClient<ApiCodeMasterService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.SystemDb);
                })
                .AddHttpMessageHandler<BearerAuthHandler>();
            services.AddScoped<ICodeMasterService>(sp => sp.GetRequiredService<ApiCodeMasterService>());

            services
                .AddHttpClient<ApiMasterLookupService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.SystemDb);
                })
                .AddHttpMessageHandler<BearerAuthHandler>();
            services.AddScoped<IMasterLookupService>(sp => sp.GetRequiredService<ApiMasterLookupService>());

            services
                .AddHttpClient<ApiAddressSearchService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.SystemDb);
                })
                .AddHttpMessageHandler<BearerAuthHandler>();
            services.AddScoped<IAddressSearchService>(sp => sp.GetRequiredService<ApiAddressSearchService>());

            // 都道府県マスタ(PrefectureMasterService)は System_DB(3020) のマスタを利用する。
            services
                .AddHttpClient<ApiPrefectureMasterService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.SystemDb);
                })
                .AddHttpMessageHandler<BearerAuthHandler>();
            services.AddScoped<IPrefectureMasterService>(sp => sp.GetRequiredService<ApiPrefectureMasterService>());

            services
                .AddHttpClient<ApiPensionOfficeSearchService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.SystemDb);
                })
                .AddHttpMessageHandler<BearerAuthHandler>();
            services.AddScoped<IPensionOfficeSearchService>(sp => sp.GetRequiredService<ApiPensionOfficeSearchService>());

            services
                .AddHttpClient<ApiTaxOfficeSearchService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.SystemDb);
                })
                .AddHttpMessageHandler<BearerAuthHandler>();
            services.AddScoped<ITaxOfficeSearchService>(sp => sp.GetRequiredService<ApiTaxOfficeSearchService>());

            services
                .AddHttpClient<ApiLaborStandardsOfficeSearchService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.SystemDb);
                })
                .AddHttpMessageHandler<BearerAuthHandler>();
            services.AddScoped<ILaborStandardsOfficeSearchService>(sp =>
                sp.GetRequiredService<ApiLaborStandardsOfficeSearchService>());

            services
                .AddHttpClient<ApiHelloWorkOfficeSearchService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.SystemDb);
                })
                .AddHttpMessageHandler<BearerAuthHandler>();
            services.AddScoped<IHelloWorkOfficeSearchService>(sp => sp.GetRequiredService<ApiHelloWorkOfficeSearchService>());

            // StaticMasterCache の Singleton 登録を SkipLogin と通常経路で共通化する。
            services.AddSingleton<StaticMasterCache>();
            // Registered exactly as in the SkipLogin branch, so the cache and its warm-up hook are
            // singletons in both modes even though the services around them are scoped here.
            services.AddSingleton<IStaticMasterCache>(sp => sp.GetRequiredService<StaticMasterCache>());
            services.AddSingleton<IStartupWarmup>(sp => sp.GetRequiredService<StaticMasterCache>());

            services
                .AddHttpClient<ApiTransBankService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<ITransBankService>(sp => sp.GetRequiredService<ApiTransBankService>());

            // Module C OK/Tup 系ページが [Inject] する IFinanceInstService
            // の通常経路登録 (BearerAuthHandler 経由の System_DB 金融機関検索 API)。
            services
                .AddHttpClient<ApiFinanceInstService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.SystemDb);
                })
                .AddHttpMessageHandler<BearerAuthHandler>();
            // Financial institution search targets SystemDb and therefore uses BearerAuthHandler,
            // although TransBank just above goes to CustomerDb with the CustomerDb handler.
            services.AddScoped<IFinanceInstService>(sp => sp.GetRequiredService<ApiFinanceInstService>());

            // Module 指令 (HumanDock 現位置選択/差込/追加) が [Inject] で要求する
            // IKenpoUnionService の通常経路登録。KenpoUnion は CustomerDb 経由の認証付き API。
            services
                .AddHttpClient<ApiKenpoUnionService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<IKenpoUnionService>(sp => sp.GetRequiredService<ApiKenpoUnionService>());

            // Module J のうち共済加入者が要求する IKikinOrgService の通常経路登録。
            // CustomerDb 配下の認証付き API を CustomerDbBearerAuthHandler 経由で叩く。
            services
                .AddHttpClient<ApiKikinOrgService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<IKikinOrgService>(sp => sp.GetRequiredService<ApiKikinOrgService>());

            // Module J のうち組合員が要求する IJimuUnionService の通常経路登録。
            // CustomerDb 配下の認証付き API を CustomerDbBearerAuthHandler 経由で叩く。
            services
                .AddHttpClient<ApiJimuUnionService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<IJimuUnionService>(sp => sp.GetRequiredService<ApiJimuUnionService>());

            // KubunAuto 区分自動取得: 通常経路では区分一覧を System_DB(3020) から取得する
            // ApiKubunLoader を [Inject] 解決用に登録。名前付き HttpClient「SystemDbApi」を
            // BearerAuthHandler 付きで登録する。
            // （SkipLogin=true 経路では InMemoryKubunLoader を登録済みのため本ブロックは通常経路のみ）
            services
                .AddHttpClient("SystemDbApi", client =>
                {
                    // Same name-based lookup as CustomerDbApi, but bound to SystemDb with
                    // BearerAuthHandler. The two names need to stay distinct: a second
                    // AddHttpClient call under an existing name adds its configuration to the same
                    // client, and the later BaseAddress assignment would win.
                    client.BaseAddress = new Uri(endpoints.SystemDb);
                })
                .AddHttpMessageHandler<BearerAuthHandler>();
            // ApiKubunLoader is a plain scoped service, not a typed client, so nothing in this
            // method hands it a configured HttpClient by type.
            services.AddScoped<ApiKubunLoader>();
            // Forwarding within the scope makes IKubunLoader and ApiKubunLoader resolve to one
            // shared instance per scope, unlike the typed-client pairs above, where the concrete
            // type itself is transient.
            services.AddScoped<IKubunLoader>(sp => sp.GetRequiredService<ApiKubunLoader>());

            // 飛ばしパターンを取得する ApiImportPresetService を
            // [Inject] 解決用に登録。
            // （SkipLogin=true 経路では InMemoryImportPresetService を登録済みのため本ブロックは通常経路のみ）
            // 飛ばしパターン API は CustomerDb 配下で JWT 認可のため、CustomerDbBearerAuthHandler を経由させる。
            services
                .AddHttpClient<ApiImportPresetService>(client =>
                {
                    client.BaseAddress = new Uri(endpoints.CustomerDb);
                })
                .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            // Last typed-client pair; with it, this branch covers the same interfaces as the
            // SkipLogin branch, with the two import-related services registered over HTTP here.
            services.AddScoped<IImportPresetService>(sp => sp.GetRequiredService<ApiImportPresetService>());
        }

        // The same collection is returned so further registrations can be chained after this call.
        return services;
    }
}
