/*
 * Registers the data migration plugin in dependency injection from the ApiEndpoints configuration.
 * It checks the required customer DB endpoint first, then sets up two typed HTTP clients, each
 * with its own bearer-token handler. It also registers the Access reader, the whole set of table
 * exporters, the upload pause, the column audit log, the orchestrator and verifier, and the
 * SignalR hub client and coordinator. Call it once at startup, after configuration is loaded,
 * because an endpoint problem throws here rather than on the first request.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Domain.DataMigration.Exporters;
using Lanletro.Domain.DataMigration.Services;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Domain.DataMigration.Services.Api;
using Lanletro.Domain.DataMigration.Services.SystemDb;
using Lanletro.Domain.DataMigration.Shaping;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Auth;

namespace Lanletro.Domain.DataMigration.Extensions;

public static class ServiceCollectionExtensions
{
    /// <param name="configureHubTransport">
    /// MigrationHub 接続時のトランスポート。末端帯域が細い場合は
    /// <c>t =&gt; t.Transports = HttpTransportType.LongPolling</c> などで SSE を避ける。
    /// </param>
    public static IServiceCollection AddDataMigrationPlugin(
        this IServiceCollection services,
        IConfiguration config,
        Action<Microsoft.AspNetCore.Http.Connections.Client.HttpConnectionOptions>? configureHubTransport = null)
    {
        // Section keys bind to ApiEndpointsConfig properties by name, so
        // ApiEndpoints:CustomerDbApi fills CustomerDbApi.
        var section = config.GetSection("ApiEndpoints");
        // Get returns null when the section is absent. That case is turned into an explicit
        // startup error.
        var endpoints = section.Get<ApiEndpointsConfig>()
            ?? throw new InvalidOperationException("ApiEndpoints セクションが未設定です");
        // IsNullOrEmpty rejects both a missing key and an empty value. Only whitespace gets past
        // this check and then fails when the Uri is built.
        if (string.IsNullOrEmpty(endpoints.CustomerDbApi))
        {
            throw new InvalidOperationException("ApiEndpoints:CustomerDbApi が未設定です");
        }

        // AddHttpMessageHandler resolves the handler from the container, so it must be registered.
        // Transient gives each built client pipeline a fresh handler instance.
        services.AddTransient<CustomerDbBearerAuthHandler>();

        services.AddHttpClient<IMigrationApiClient, MigrationApiClient>(client =>
        {
            // new Uri(string) needs an absolute URI. A relative value such as "api/" throws
            // UriFormatException during client creation.
            client.BaseAddress = new Uri(endpoints.CustomerDbApi);
            // Ten minutes replaces HttpClient's default 100-second timeout. This lets long
            // migration calls run without being cancelled.
            client.Timeout = TimeSpan.FromMinutes(10);
        })
        .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

        // 給与項目マスタ（システムDB API、参照のみ）。SystemDbApi 未設定なら BaseAddress を置かず、LoadAsync が知らせる。
        services.AddTransient<BearerAuthHandler>();
        // Unlike the customer DB client, this endpoint is optional. A relative request on a client
        // without BaseAddress fails when it is sent, not here.
        services.AddHttpClient<ISalaryItemMasterClient, SalaryItemMasterClient>(client =>
        {
            if (!string.IsNullOrEmpty(endpoints.SystemDbApi))
            {
                client.BaseAddress = new Uri(endpoints.SystemDbApi);
            }
        })
        .AddHttpMessageHandler<BearerAuthHandler>();

        // Access 読み取り
        services.AddScoped<IMigrationAccessReader, AccessMigrationReader>();

        // Exporter 登録
        services.AddSingleton<ITableExporter, GallenoMasterExporter>();
        // Every exporter is registered against the same ITableExporter interface. Resolving
        // IEnumerable<ITableExporter> yields all of them in this registration order. Resolving a
        // single ITableExporter yields only the last one, UnemployedExporter.
        services.AddSingleton<ITableExporter, HousingExporter>();       // 住宅情報(GALLENO_KOYO_OBJ_LIST)
        services.AddSingleton<ITableExporter, JobPostExporter>();       // 求人情報(GALLENO_KIKAKU)
        services.AddSingleton<ITableExporter, QualificationExporter>();
        services.AddSingleton<ITableExporter, DepartmentExporter>();    // 部店
        services.AddSingleton<ITableExporter, LocationExporter>();      // 勤務先地(JGG_BASIWK_LIST)
        // Exporters are singletons that live for the whole process. They must not take the scoped
        // reader, orchestrator or verifier as constructor dependencies, because scope validation
        // rejects a singleton that holds a scoped service.
        services.AddSingleton<ITableExporter, TransBankExporter>();     // 外部送り出し支店銀行
        services.AddSingleton<ITableExporter, SyoteiExporter>();        // 所定時間
        services.AddSingleton<ITableExporter, LocalGovOrgExporter>();   // 地公災団体
        services.AddSingleton<ITableExporter, GallenoRouhoSetExporter>();   // 労保算定
        services.AddSingleton<ITableExporter, GallenoBasicSetExporter>();     // 基本設定ファイル(GALLENO_BASICSET)
        services.AddSingleton<ITableExporter, SyoteiWorkTableExporter>(); // 所定時間台帳_年間(JGG_HJ_DATA)
        services.AddSingleton<ITableExporter, SyoteiWorkMonthExporter>(); // 所定時間台帳_月別(JGG_HJ_MONTH)
        services.AddSingleton<ITableExporter, TaikeiGroupExporter>();    // 組合組織(JGM_TAIKEI_O)
        services.AddSingleton<ITableExporter, JimuUnionExporter>();      // 事務組合(JMG_UNION)
        services.AddSingleton<ITableExporter, JimuUnionBankExporter>(); // 事務組合振込先銀行(JMG_MASTER_SHIHARAI_SUIXSHI)
        services.AddSingleton<ITableExporter, JimuUnionRohoExporter>(); // 事務組合イレギュラー事項(JMG_IREGULAR)
        services.AddSingleton<ITableExporter, GallenoRouhoExporter>();       // 労保算定保険料率等(JGM_KEISANR)
        services.AddSingleton<ITableExporter, KjnMasterExporter>();      // 従業員マスタ(KJG_HEADER)
        services.AddSingleton<ITableExporter, KjnEntHistExporter>();     // 入退社履歴(KJN_KYUSYOKU_RIREKI)
        services.AddSingleton<ITableExporter, KjnKySetExporter>();       // 給与基本設定(KJG_KYUSYO_KIHONSET)
        services.AddSingleton<ITableExporter, KjnFreeFieldExporter>();   // 給与統計情報(OUTFREE_O)
        services.AddSingleton<ITableExporter, KjnResidenceExporter>();   // 住所届(KJN_JUSHO_O)
        services.AddSingleton<ITableExporter, KjnPaidLeaveExporter>();   // 有給管理台帳(KJN_YUKYU_O)
        services.AddSingleton<ITableExporter, KjnKohoInfoExporter>();    // 給与控除情報(KJN_KOHO_INFO)
        services.AddSingleton<ITableExporter, KjnKohoInsInfoExporter>(); // 給与控除関連情報(KJG_TIME_CHG)
        services.AddSingleton<ITableExporter, KjnInTaxInfoExporter>();   // 所得税情報(KJN_GENG_INFO)
        services.AddSingleton<ITableExporter, KjnResTaxInfoExporter>(); // 住民税情報(KJN_GENG_JUMIN_INFO)
        services.AddSingleton<ITableExporter, KjnResTaxDtlExporter>(); // 住民税明細情報(KJN_GENG_JUMIN_DTL)
        services.AddSingleton<ITableExporter, KjnRouhoInfoExporter>(); // 労保関連情報(KJG_ROHOR)
        services.AddSingleton<ITableExporter, KjnFamilyInfoExporter>(); // 家族情報(KJN_KAZOKU_INFO)
        services.AddSingleton<ITableExporter, KjnFamilyInTaxInfoExporter>(); // 家族特定Key付加情報(KJG_KAZOKU_INFO)
        services.AddSingleton<ITableExporter, KjnRomajiInfoExporter>(); // ローマ字名(KJN_JINJI_INFO)
        services.AddSingleton<ITableExporter, KjnTsukinAllowExporter>(); // 月勤設定(IOT_TUKIN_SET)
        services.AddSingleton<ITableExporter, KjnReEmplHistExporter>(); // 再雇用者歴(KJN_HAKEN_INFO)
        services.AddSingleton<ITableExporter, KenpoUnionExporter>(); // 健康保険組合
        services.AddSingleton<ITableExporter, KenpoUnionRateExporter>(); // 健康保険組合料率情報
        services.AddSingleton<ITableExporter, KikinOrgExporter>(); // 基金(JGG_KIKIN)
        services.AddSingleton<ITableExporter, KikinOrgRateExporter>(); // 基金算定料率情報(JGG_KIKIN_R)
        services.AddSingleton<ITableExporter, GallenoSyahoMstExporter>(); // 社保加入状況(JGG_SYAHO_MST)
        services.AddSingleton<ITableExporter, KjnSyahoCommonInfoExporter>(); // 社保共通情報(SYAHO_INFO)
        services.AddSingleton<ITableExporter, KjnKenpoInfoExporter>(); // 健保情報(KENPO_INFO)
        services.AddSingleton<ITableExporter, KjnKonenInfoExporter>(); // 厚年情報(KONEN_INFO)
        services.AddSingleton<ITableExporter, KjnKonenOldInfoExporter>(); // 厚年旧制度(KONEN_INFO_OLD)
        services.AddSingleton<ITableExporter, KjnSyahoInsInfoExporter>(); // 社会保険関連情報(KJN_INS_INFO)
        services.AddSingleton<ITableExporter, KjnFamilySyahoInfoExporter>(); // 家族社保情報(KJN_SYAHO_INFO)
        services.AddSingleton<ITableExporter, KyItemExporter>(); // 給与項目(給与項目・諸手当諸控除名称＋給与項目マスタ)
        services.AddSingleton<ITableExporter, FmAllowanceExporter>(); // 家族手当マスタ(家族手当テーブル)
        // Add a new exporter as one more ITableExporter line. Moving a line changes where that
        // exporter appears in the enumerated order.
        services.AddSingleton<ITableExporter, UnemployedExporter>(); // 不就労マスタ(不就労テーブル)

        // アップロード一時停止調整
        services.AddSingleton<IMigrationUploadPause, MigrationUploadPause>();

        // 列別統計ロガー
        services.AddSingleton<IMigrationColumnAuditLog, MigrationColumnAuditLog>();

        // Orchestrator / Verifier
        services.AddScoped<IMigrationOrchestrator, MigrationOrchestrator>();
        // Scoped services need a scope created by the caller. Resolving them from the root
        // provider with scope validation on throws.
        services.AddScoped<IMigrationVerifier, MigrationVerifier>();

        // SignalR 接続オプション
        services.AddSingleton(new MigrationHubTransportOptions { Configure = configureHubTransport });

        // SignalR Hub クライアント
        services.AddSingleton<IMigrationHubClient, MigrationHubClient>();
        // The hub client and coordinator are singletons, so one instance of each is shared across
        // all scopes for the process lifetime.
        services.AddSingleton<IMigrationCoordinator, MigrationCoordinator>();

        // Returning the same collection lets callers chain further registrations.
        return services;
    }
}
