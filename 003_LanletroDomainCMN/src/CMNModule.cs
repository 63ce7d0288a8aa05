/*
 * Registers the common-domain services, choosing per settings group between API-backed and
 * in-memory implementations. Each API-backed service is a typed HttpClient whose base address
 * comes from ApiEndpoints:CustomerDbApi or ApiEndpoints:SystemDbApi and whose requests pass
 * through a bearer auth handler. The interface registrations resolve those typed clients, so
 * callers get the configured HttpClient. When SystemDbApi is blank, in-memory singletons are used
 * instead, and import presets also fall back to in-memory when CustomerDbApi is blank. The three
 * union and org interfaces get no registration at all without CustomerDbApi.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Domain.CMN.Services.KenpoUnion;
using Lanletro.Domain.CMN.Services.KikinOrg;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Services.CodeMaster;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Services.PrefectureMaster;

namespace Lanletro.Domain.CMN;

/// <summary>
/// 共通領域(Common)モジュール
/// </summary>
public class CMNModule : IDomainModule
{
    public string DomainId => "CMN";
    public string DisplayName => "共通情報(β版)";
    public IconKey IconKey => IconKey.Common;
    public string BaseRoute => "/cmn";

    public void RegisterServices(IServiceCollection services, IConfiguration config)
    {
        // ---- 外部API連携 ----
        // 設定キー ApiEndpoints:CustomerDbApi。
        // 共通DBに置くマスタはCustomerDbApi 経由で取得し、
        // いずれのHttpClientにも CustomerDbBearerAuthHandler を付与する。
        var customerDbApiBaseUrl = config.GetSection("ApiEndpoints")["CustomerDbApi"];
        // A null, empty or whitespace value skips the whole block, so nothing for
        // IKenpoUnionService, IKikinOrgService or IJimuUnionService is registered.
        if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
        {
            // Delegating handlers are registered as transient because the HttpClient factory needs
            // a fresh handler instance for each handler pipeline it builds.
            services.AddTransient<CustomerDbBearerAuthHandler>();

            services.AddHttpClient<ApiKenpoUnionService>(client =>
            {
                // The Uri is built inside the configure callback, so a malformed or relative value
                // throws only when the client is first created, not during registration.
                client.BaseAddress = new Uri(customerDbApiBaseUrl);
            }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            // The interface resolves through the typed client registration, so the consumer
            // receives the HttpClient configured above, and the scoped lifetime keeps one instance
            // per scope.
            services.AddScoped<IKenpoUnionService>(sp => sp.GetRequiredService<ApiKenpoUnionService>());

            services.AddHttpClient<ApiKikinOrgService>(client =>
            {
                client.BaseAddress = new Uri(customerDbApiBaseUrl);
            }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<IKikinOrgService>(sp => sp.GetRequiredService<ApiKikinOrgService>());

            services.AddHttpClient<ApiJimuUnionService>(client =>
            {
                client.BaseAddress = new Uri(customerDbApiBaseUrl);
            }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<IJimuUnionService>(sp => sp.GetRequiredService<ApiJimuUnionService>());
        }

        var systemDbApiBaseUrl = config.GetSection("ApiEndpoints")["SystemDbApi"];
        if (!string.IsNullOrWhiteSpace(systemDbApiBaseUrl))
        {
            // 都道府県マスタ: API経由実装
            services.AddTransient<BearerAuthHandler>();
            services.AddHttpClient<ApiPrefectureMasterService>(client =>
            {
                client.BaseAddress = new Uri(systemDbApiBaseUrl);
            }).AddHttpMessageHandler<BearerAuthHandler>();
            services.AddScoped<IPrefectureMasterService>(sp => sp.GetRequiredService<ApiPrefectureMasterService>());

            // 区分ローダー用の名前付きHttpClient (SystemDbApi)
            services.AddHttpClient("SystemDbApi", client =>
            {
                // Consumers must request the client by exactly "SystemDbApi" to get this base
                // address and handler.
                client.BaseAddress = new Uri(systemDbApiBaseUrl);
            }).AddHttpMessageHandler<BearerAuthHandler>();
            services.AddScoped<ApiKubunLoader>();

            // 共通区分マスタをAPIから取得
            services.AddHttpClient<ApiCodeMasterService>(client =>
            {
                client.BaseAddress = new Uri(systemDbApiBaseUrl);
            }).AddHttpMessageHandler<BearerAuthHandler>();
            services.AddScoped<ICodeMasterService>(sp => sp.GetRequiredService<ApiCodeMasterService>());
            // IKubunLoader and ApiKubunLoader resolve to the same instance within a scope.
            services.AddScoped<IKubunLoader>(sp => sp.GetRequiredService<ApiKubunLoader>());
        }
        else
        {
            // インメモリ実装へのフォールバック
            services.AddSingleton<ICodeMasterService, InMemoryCodeMasterService>();
            // These fallbacks are singletons, so one instance serves the whole application, unlike
            // the scoped API versions.
            services.AddSingleton<IPrefectureMasterService, InMemoryPrefectureMasterService>();
            services.AddSingleton<IKubunLoader, InMemoryKubunLoader>();
        }

        // CSVインポート配置プリセットは共通DB(CustomerDb)管理
        if (!string.IsNullOrWhiteSpace(customerDbApiBaseUrl))
        {
            // The guard matches the first block, so CustomerDbBearerAuthHandler is always
            // registered whenever it is used here.
            services.AddHttpClient<ApiImportPresetService>(client =>
            {
                client.BaseAddress = new Uri(customerDbApiBaseUrl);
            }).AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
            services.AddScoped<IImportPresetService>(sp => sp.GetRequiredService<ApiImportPresetService>());
        }
        else
        {
            services.AddSingleton<IImportPresetService, InMemoryImportPresetService>();
        }
    }
}
