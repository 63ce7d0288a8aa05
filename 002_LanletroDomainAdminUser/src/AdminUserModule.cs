using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Domain.AdminUser.Extensions;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Enums;

namespace Lanletro.Domain.AdminUser;

/// <summary>
/// 管理者ツール ドメインモジュール。
/// 管理者ユーザー一覧の閲覧・管理者権限付与/剥奪・
/// 権限を持つユーザー数の閲覧・アカウント数/登録PCの取得を提供します。
/// </summary>
public class AdminUserModule : IDomainModule
{
    /// <inheritdoc/>
    public string DomainId => "AdminUser";

    /// <inheritdoc/>
    public string DisplayName => "管理者ツール";

    /// <inheritdoc/>
    public IconKey IconKey => IconKey.Person;

    /// <inheritdoc/>
    public string BaseRoute => "/adminuser";

    /// <inheritdoc/>
    public void RegisterServices(IServiceCollection services, IConfiguration config)
        => services.AddAdminUserDomainServices(config, useStubs: false);
}
