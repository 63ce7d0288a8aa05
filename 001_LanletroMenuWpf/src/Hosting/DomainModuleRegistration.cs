/*
 * Registers every domain module under the shared IDomainModule service type, plus the office
 * master change notifier, the copy hub client and coordinator, and the domain registry. Because
 * all modules share one service type, resolving IEnumerable<IDomainModule> yields them in the
 * order written here. Resolving a single IDomainModule returns the last one registered, CMNModule.
 * Everything registered here is a singleton.
 */
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Domain.AdminUser;
using Lanletro.Domain.CMN;
using Lanletro.Domain.DomainMenuPage;
using Lanletro.Domain.Home;
using Lanletro.Domain.GALLENO;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;
using Lanletro.Menu.Wpf.Hosting;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Navigation;

namespace Lanletro.Menu.Wpf.Hosting;

/// <summary>
/// ドメインモジュール登録を担う内部クラス。
/// </summary>
internal static class DomainModuleRegistration
{
    /// <summary>
    /// ドメインモジュール(IDomainModule)と
    /// GALLENO 変更通知・事業所コピー通知・ドメインレジストリ(IDomainRegistry)を DI へ登録する
    /// (AddWpfDomainModules)
    /// </summary>
    internal static IServiceCollection AddWpfDomainModules(this IServiceCollection services)
    {
        // ホーム
        services.AddSingleton<IDomainModule, HomeModule>();
        // 事業所選択
        services.AddSingleton<IDomainModule, OLDJGYModule>();
        // AddSingleton does not check for duplicates, so registering a module type twice would
        // produce two instances in the enumeration.
        services.AddSingleton<IDomainModule, OLDPAYMENTModule>();
        services.AddSingleton<IDomainModule, OLDKJNModule>();
        services.AddSingleton<IDomainModule, SYHKYHModule>();
        services.AddSingleton<IDomainModule, SUBMITModule>();
        services.AddSingleton<IDomainModule, WAGESModule>();
        // ボーナス
        services.AddSingleton<IDomainModule, BONUSModule>();
        services.AddSingleton<IDomainModule, NENCHOModule>();
        services.AddSingleton<IDomainModule, ROUHOModule>();
        services.AddSingleton<IDomainModule, JIMUKUMIModule>();
        services.AddSingleton<IDomainModule, JIMUNENModule>();
        services.AddSingleton<IDomainModule, REWARDModule>();
        services.AddSingleton<IDomainModule, ROUROUModule>();
        services.AddSingleton<IDomainModule, OLDCMNModule>();
        services.AddSingleton<IDomainModule, HOSHUModule>();
        // AdminUser ドメイン
        services.AddSingleton<IDomainModule, AdminUserModule>();
        // GALLENO ドメイン
        services.AddSingleton<IDomainModule, GALLENOModule>();
        // CMN ドメイン
        services.AddSingleton<IDomainModule, CMNModule>();

        // 事業所マスタの変更通知
        services.AddSingleton<IGallenoMasterChangeNotifier, GallenoMasterChangeNotifier>();

        // 事業所コピーの完了通知(SignalR クライアントと通知調整)
        services.AddSingleton<IGallenoCopyHubClient, GallenoCopyHubClient>();
        // Both are singletons, so the whole app shares one hub client and one coordinator.
        services.AddSingleton<IGallenoCopyNotificationCoordinator, GallenoCopyNotificationCoordinator>();

        // ドメインレジストリ
        services.AddSingleton<IDomainRegistry, DomainRegistry>();

        // Returns the same collection so calls can be chained.
        return services;
    }
}
