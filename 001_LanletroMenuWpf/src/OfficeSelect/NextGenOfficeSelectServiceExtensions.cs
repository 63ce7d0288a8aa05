/*
 * Registers the migration-office selection service and the typed CustomerDb HTTP client it uses,
 * stopping registration with an exception when the CustomerDb endpoint is not configured.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.OfficeSelect;

namespace Lanletro.Menu.Wpf.OfficeSelect;

// NextGen オフィス選択サービスの DI 登録（移行オフィス向け・β版）
public static class NextGenOfficeSelectServiceExtensions
{
    // β版は CustomerDb を参照元とするため、型付き CustomerDb クライアント
    // （Bearer 認証ハンドラ付き）を登録してから INextGenOfficeSelectService を登録する。
    // 依存関係:
    //   INextGenOfficeSelectService
    //     ├─ IDialogService（ダイアログ表示）
    //     └─ ICustomerDbGallenoClient（事業所一覧の取得）
    //     └─ IAuthService（oid claim を取得）
    //     └─ ISelectedGallenoSeqService（選択事業所Seq の保持）
    //     └─ IMessageBoxService（エラー表示）
    //     └─ IOfficeCreateIntent（新規作成の意図）
    //     └─ ILaunchService（新規作成のための遷移起動）
    //     └─ IArgumentResolver（新規作成遷移の引数解決）
    //     └─ INextGenOfficeSelectRequest（ダイアログのクローズ要求）
    public static IServiceCollection AddNextGenOfficeSelect(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // A missing ApiEndpoints section or an empty CustomerDbApi throws
        // InvalidOperationException here. A malformed or relative URL throws instead from new Uri,
        // when the typed client is first created.
        var endpoints = configuration.GetSection("ApiEndpoints").Get<ApiEndpointsConfig>()
            ?? throw new InvalidOperationException("ApiEndpoints セクションが未設定です");
        if (string.IsNullOrEmpty(endpoints.CustomerDbApi))
            throw new InvalidOperationException("ApiEndpoints:CustomerDbApi が未設定です");

        // AddHttpMessageHandler resolves the handler from the container, so it has to be
        // registered; transient gives each built handler pipeline its own instance.
        services.AddTransient<CustomerDbBearerAuthHandler>();
        services
            .AddHttpClient<ICustomerDbGallenoClient, CustomerDbGallenoClient>(client =>
            {
                client.BaseAddress = new Uri(endpoints.CustomerDbApi);
            })
            .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();

        // Scoped lifetime gives one service per DI scope. Only the client and this service are
        // added here, so the other constructor dependencies must already be in the container for
        // resolution to succeed.
        services.AddScoped<INextGenOfficeSelectService, NextGenOfficeSelectService>();

        return services;
    }
}
