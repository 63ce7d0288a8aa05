using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Enums;

namespace Lanletro.Domain.DomainMenuPage;

/// <summary>
/// 旧アプリケーションの業務ドメイン。画面はメニューのみで(<see cref="LegacyDomainMenuRoute"/>)、
/// メニュー項目は旧 exe を起動する。登録するサービスは無い。
/// </summary>
public abstract class LegacyDomainModule(string domainId, string displayName, IconKey iconKey) : IDomainModule
{
    /// <summary>
    /// BaseRoute joins LegacyDomainMenuRoute.Prefix and the id, so "OLDJGY" routes to Prefix +
    /// "OLDJGY".
    /// </summary>
    public string DomainId => domainId;
    public string DisplayName => displayName;
    public IconKey IconKey => iconKey;
    public string BaseRoute => LegacyDomainMenuRoute.Prefix + domainId;

    /// <summary>
    /// Legacy domains only show a menu that starts the old exe, so there is nothing to register.
    /// </summary>
    public void RegisterServices(IServiceCollection services, IConfiguration config) { }
}

/// <summary>
/// These ids must match the ids in SidebarLayout, or the sidebar skips the domain.
/// </summary>
public sealed class OLDJGYModule() : LegacyDomainModule("OLDJGY", "事業所", IconKey.Office);
public sealed class OLDKJNModule() : LegacyDomainModule("OLDKJN", "個人", IconKey.Person3);
public sealed class SYHKYHModule() : LegacyDomainModule("SYHKYH", "社保雇用", IconKey.Security);
public sealed class SUBMITModule() : LegacyDomainModule("SUBMIT", "電子申請", IconKey.SendOnline);
public sealed class WAGESModule() : LegacyDomainModule("WAGES", "賃金管理", IconKey.Wages);
public sealed class OLDPAYMENTModule() : LegacyDomainModule("OLDPAYMENT", "給与計算", IconKey.Payment);
public sealed class BONUSModule() : LegacyDomainModule("BONUS", "賞与計算", IconKey.Bonus);
public sealed class NENCHOModule() : LegacyDomainModule("NENCHO", "年末調整", IconKey.Book);
public sealed class ROUHOModule() : LegacyDomainModule("ROUHO", "労働保険", IconKey.OldAge);
public sealed class JIMUKUMIModule() : LegacyDomainModule("JIMUKUMI", "事務組合", IconKey.Office1);
/// <summary>
/// JIMUKUMI and JIMUNEN share the same icon, so only the name tells them apart.
/// </summary>
public sealed class JIMUNENModule() : LegacyDomainModule("JIMUNEN", "事務組合年度更新", IconKey.Office1);
public sealed class REWARDModule() : LegacyDomainModule("REWARD", "報酬請求", IconKey.AddInvoice);
public sealed class ROUROUModule() : LegacyDomainModule("ROUROU", "労使協定・労災申請", IconKey.Contents);
public sealed class OLDCMNModule() : LegacyDomainModule("OLDCMN", "共通情報", IconKey.Privacy);
public sealed class HOSHUModule() : LegacyDomainModule("HOSHU", "システム保守", IconKey.Manage);
