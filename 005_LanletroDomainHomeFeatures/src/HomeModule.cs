/*
 * Describes the HOME domain to the host as an IDomainModule, giving its id, display name, icon and
 * base route; RegisterServices adds nothing to the collection.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Enums;

namespace Lanletro.Domain.Home;

/// <summary>
/// HOME（TOP ページ）ドメインモジュール。ページは <see cref="Features.HomePage"/>（/home、起動時の /）。
/// サービスはモードに応じてホストが AddHomeServices / AddHomeE2EServices / AddHomeApiServices で登録する。
/// </summary>
public class HomeModule : IDomainModule
{
    public string DomainId => "HOME";
    public string DisplayName => "ホーム";
    public IconKey IconKey => IconKey.Home;
    public string BaseRoute => "/home";

    public void RegisterServices(IServiceCollection services, IConfiguration config)
    {
    }
}
