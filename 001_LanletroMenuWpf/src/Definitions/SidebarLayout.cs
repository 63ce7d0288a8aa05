using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.Definitions;

/// <summary>
/// サイドバーのドメインボタンの並び(ホームメニューと同じ順)と略称。
/// 画面ドメインはドメインレジストリから、外部ドメイン(別 exe)は <see cref="ExternalDomainLaunchTargets"/> から起動先を得る。
/// </summary>
public static class SidebarLayout
{
    /// <summary>
    /// The order matches the home menu. Each id must be a module DomainId or a key of External.
    /// </summary>
    private static readonly (string Id, string Abbreviation)[] Layout =
    {
        ("OLDJGY", "事業所"), ("OLDKJN", "個人"), ("SYHKYH", "社保雇用"), ("SUBMIT", "電子申請"),
        ("WAGES", "賃金"), ("OLDPAYMENT", "給与"), ("BONUS", "賞与"), ("NENCHO", "年調"),
        ("ROUHO", "労保"), ("JIMUKUMI", "事務組合"), ("JIMUNEN", "年度更新"), ("REWARD", "報酬"),
        ("ROUROU", "労使"), ("OLDCMN", "共通"), ("HOSHU", "保守"),
        ("MYMENU", "専用"), ("ESIA", "イージア"), ("MYNUMBER", "マイナンバー"),
    };

    /// <summary>
    /// External ids are launched through ExternalDomainLaunchTargets and never looked up in the
    /// registry.
    /// </summary>
    private static readonly Dictionary<string, (string DisplayName, Lanletro.Shared.Enums.IconKey IconKey)> External = new()
    {
        ["MYMENU"] = ("ユーザー専用メニュー", Lanletro.Shared.Enums.IconKey.MyLogo),
        ["ESIA"] = ("イージアZero", Lanletro.Shared.Enums.IconKey.EsiaMenu),
        ["MYNUMBER"] = ("マイナンバーConnect", Lanletro.Shared.Enums.IconKey.MyNumber),
    };

    /// <summary>
    /// 表示するエントリを並び順に返す。登録されていない画面ドメインと、起動先の無い外部ドメイン
    /// (顧客別メニューの無い MYMENU)は含めない。
    /// </summary>
    public static IEnumerable<SidebarEntry> BuildEntries(IDomainRegistry registry, ILegacySystemService legacy, CustomerId customerId)
    {
        // Evaluated lazily, so registry and launch targets are read again on each enumeration.
        foreach (var (id, abbreviation) in Layout)
        {
            if (External.TryGetValue(id, out var ext))
            {
                var target = ExternalDomainLaunchTargets.TryBuild(id, legacy, customerId);
                // A null target, such as MYMENU for a customer without their own menu, leaves the
                // button out.
                if (target != null)
                    yield return new SidebarEntry(id, ext.DisplayName, abbreviation, ext.IconKey, target);
                continue;
            }

            var module = registry.GetDomain(id);
            // Domains missing from the registry are left out without error.
            if (module != null)
                yield return new SidebarEntry(id, module.DisplayName, abbreviation, module.IconKey, LaunchTarget.Page(id));
        }
    }
}
