/*
 * Registers the two-factor coordinator and window service, binds the AzureAd and Auth sections,
 * and sets up typed HttpClients for the two-factor and mail OTP APIs. The bound AuthConfig is
 * registered as a singleton instance and also returned. A caller can therefore change it later,
 * for example SkipLogin, and DI still hands out that same changed object.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Notices;
using Lanletro.Shared.TwoFactor;

namespace Lanletro.Menu.Wpf.Hosting;

/// <summary>
/// 認証(2FA・メール OTP)系サービスと Microsoft 認証設定の登録を担う内部クラス。
/// </summary>
internal static class AuthServiceRegistration
{
    /// <summary>
    /// 2FA 連携コーディネーター・認証設定・
    /// 2FA 検証状態・Microsoft 認証サービス・BearerAuthHandler(セッショントークン/顧客DBトークン)・
    /// 2FA/メール OTP の HttpClient を DI へ登録する(AddWpfAuthServices)。
    /// </summary>
    internal static Auth.AuthConfig AddWpfAuthServices(this IServiceCollection services, Microsoft.Extensions.Configuration.IConfiguration configuration, HostApiEndpoints endpoints)
    {
        // 2FA Coordinator
        services.AddSingleton<TwoFactor.TwoFactorCoordinator>();

        // 2FAサブウィンドウ
        services.AddSingleton<TwoFactor.TwoFactorWindowService>();

        // 設定バインディング
        var azureAd = configuration.GetSection("AzureAd").Get<Auth.AzureAdConfig>() ?? new Auth.AzureAdConfig();
        // Falls back to a default-constructed AuthConfig when the section is missing, so the
        // return value is never null.
        var auth = configuration.GetSection("Auth").Get<Auth.AuthConfig>() ?? new Auth.AuthConfig();
        services.AddSingleton(azureAd);
        services.AddSingleton(auth);

        // 2FA 検証状態・認証サービス
        services.AddSingleton<TwoFactor.ITwoFactorVerificationState, TwoFactor.TwoFactorVerificationState>();
        // Registered as a singleton, so one auth service instance is shared by the whole app.
        services.AddSingleton<IAuthService, Auth.MsalAuthService>();
        // Bearer トークン付与ハンドラ(システムDB用/顧客DB用)
        services.AddTransient<BearerAuthHandler>();
        // The message handlers are registered as transient because AddHttpMessageHandler resolves
        // a fresh handler from DI for each handler chain it builds.
        services.AddTransient<Lanletro.Shared.Auth.CustomerDbBearerAuthHandler>();
        // セッショントークンサービスはモードごとのホーム用サービス(AddHomeServices / AddHomeApiServices)が登録する。
        // 2FA/メール OTP クライアント(ITwoFactorClient は顧客DB API、IMailOtpClient はメール OTP API)
        services.AddHttpClient<Lanletro.Shared.TwoFactor.ITwoFactorClient, TwoFactor.TwoFactorApiClient>((client) =>
            {
                // This runs when a client is created, not at registration. new Uri throws at that
                // point if endpoints.CustomerDb is not an absolute URI.
                client.BaseAddress = new Uri(endpoints.CustomerDb);
            })
            .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
        services.AddHttpClient<Lanletro.Shared.TwoFactor.IMailOtpClient, TwoFactor.MailOtpApiClient>((client) =>
        {
            // Unlike the two-factor client, no bearer handler is added to this client's pipeline.
            client.BaseAddress = new Uri(endpoints.MailOtp);
        });
        // 2FA 入力プロンプト(サブウィンドウ)
        services.AddSingleton<Lanletro.Shared.TwoFactor.ITwoFactorPrompt, TwoFactor.SubWindowTwoFactorPrompt>();

        // Handing back the instance lets later registrations read or change the same config that
        // DI serves.
        return auth;
    }
}
