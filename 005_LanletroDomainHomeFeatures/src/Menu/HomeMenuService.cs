/*
 * Builds the home screen's domain list from a fixed table of domain definitions, with each domain
 * carrying its menu categories built from the layout rows fetched for it. GetMenuDomainsAsync is
 * the main path: it checks login state, loads the activated contract domain IDs and MYMENU
 * availability once, then walks the table to set each domain's Visible flag.
 * GetAllDomainDefinitions and BuildAllDisabledDomains run the same per-domain build but force
 * Visible to true or false. GetVisibleDomainIdsAsync reduces the main result to a set of IDs. The
 * output keeps the table's order, and DisplayNumber is only carried along.
 */
using Lanletro.Domain.Home.Services;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.Settings;
using System.Linq;
using MenuItemModel = Lanletro.Shared.Models.MenuItem;

namespace Lanletro.Domain.Home.Features.Menu;

/// <summary>
/// ホーム画面のドメイン・カテゴリ・メニュー情報取得サービス。
///   未ログイン時: 全ドメインを無効で返す。
///   ログイン時:   ContractEscapeList のドメインは常に有効;
///                 他ドメインは契約済みドメイン集合で判定 (契約情報が空なら全ドメイン有効)。
/// </summary>
public class HomeMenuService : IHomeMenuService
{
    // 契約にかかわらず常に有効とするドメイン。
    private static readonly HashSet<string> ContractEscapeList = new(StringComparer.OrdinalIgnoreCase)
    {
        "ESIA", "MYNUMBER", "MYMENU", "HOSHU"
    };

    // ドメイン ID / 表示名 / アイコン / 表示形式 / 表示順
    private static readonly List<DomainDef> DomainDefinitions = new()
    {
        new("OLDJGY",     "事業所",                   IconKey.Office,     HomeMenuDisplayType.Accordion, 1),
        new("OLDKJN",     "個人",                     IconKey.Person3,    HomeMenuDisplayType.Accordion, 2),
        new("SYHKYH",     "社保雇用",                 IconKey.Security,   HomeMenuDisplayType.Accordion, 3),
        new("SUBMIT",     "電子申請",                 IconKey.SendOnline, HomeMenuDisplayType.Accordion, 4),
        new("WAGES",      "賃金管理",                 IconKey.Wages,      HomeMenuDisplayType.Accordion, 5),
        new("OLDPAYMENT", "給与計算",                 IconKey.Payment,    HomeMenuDisplayType.Accordion, 6),
        new("BONUS",      "賞与計算",                 IconKey.Bonus,      HomeMenuDisplayType.Accordion, 7),
        new("NENCHO",     "年末調整",                 IconKey.Book,       HomeMenuDisplayType.Accordion, 8),
        new("ROUHO",      "労働保険",                 IconKey.OldAge,     HomeMenuDisplayType.Accordion, 9),
        new("JIMUKUMI",   "事務組合",                 IconKey.Office1,    HomeMenuDisplayType.Accordion, 10),
        new("JIMUNEN",    "事務組合年度更新",          IconKey.Office1,    HomeMenuDisplayType.Accordion, 11),
        new("REWARD",     "報酬請求",                 IconKey.AddInvoice, HomeMenuDisplayType.Accordion, 12),
        new("ROUROU",     "労使協定・労災申請",       IconKey.Contents,   HomeMenuDisplayType.Accordion, 13),
        new("OLDCMN",     "共通情報",                 IconKey.Privacy,    HomeMenuDisplayType.Accordion, 14),
        new("HOSHU",      "システム保守",              IconKey.Manage,     HomeMenuDisplayType.Accordion, 15),
        new("MYMENU",     "ユーザー専用メニュー",      IconKey.MyLogo,     HomeMenuDisplayType.Tile,      0),
        new("ESIA",       "イージアZero",             IconKey.EsiaMenu,   HomeMenuDisplayType.Tile,      0),
        new("MYNUMBER",   "マイナンバーConnect",      IconKey.MyNumber,   HomeMenuDisplayType.Tile,      0),
    };

    /// <summary>
    /// One table row. DisplayNumber is 0 for the tile domains and 1 to 15 for the accordion
    /// domains, and it is copied into the result without being used for sorting here.
    /// </summary>
    private record DomainDef(string DomainId, string Title, IconKey IconKey, HomeMenuDisplayType DisplayType, int DisplayNumber);

    /// <summary>
    /// Supplies each domain's layout rows and each category's title. A fresh layout is fetched on
    /// every build.
    /// </summary>
    private readonly IDomainMenuService _domainMenuService;
    private readonly IContractService _contractService;
    private readonly IMyMenuAvailabilityService _myMenuAvailability;
    private readonly IAppSettingsService _appSettings;

    public HomeMenuService(
        IDomainMenuService domainMenuService,
        IContractService contractService,
        IMyMenuAvailabilityService myMenuAvailability,
        IAppSettingsService appSettings)
    {
        _domainMenuService = domainMenuService;
        _contractService = contractService;
        _myMenuAvailability = myMenuAvailability;
        _appSettings = appSettings;
    }

    /// <summary>全ドメイン定義を、契約・ログイン状態を問わず有効として返す。</summary>
    public IReadOnlyList<HomeMenuDomain> GetAllDomainDefinitions()
    {
        var domains = new List<HomeMenuDomain>();
        foreach (var def in DomainDefinitions)
        {
            // ToList reads the layout once, so the count check and the grouping below see the same
            // rows.
            var rows = _domainMenuService.GetDomainMenuLayout(def.DomainId).ToList();
            // An accordion with no rows is dropped, while a tile domain such as ESIA is kept even
            // with zero rows and gets an empty category list.
            if (def.DisplayType == HomeMenuDisplayType.Accordion && rows.Count == 0)
            {
                continue;
            }

            // GroupBy keeps categories in the order their first row appears and keeps rows in
            // layout order within a category, so the layout decides display order.
            var categories = rows
                .GroupBy(mi => mi.CategoryId)
                .Select(g => new HomeMenuCategory(
                    CategoryId: g.Key,
                    Title: _domainMenuService.GetMenuCategory(g.Key),
                    Items: g.ToList().AsReadOnly()))
                .ToList()
                .AsReadOnly();

            domains.Add(new HomeMenuDomain(
                DomainId: def.DomainId,
                Title: def.Title,
                IconKey: def.IconKey,
                Visible: true,
                DisplayType: def.DisplayType,
                Categories: categories,
                DisplayNumber: def.DisplayNumber));
        }

        // All domains come back as Visible=true here, with no login, contract or MYMENU
        // availability check.
        return domains.AsReadOnly();
    }

    public async Task<IReadOnlyList<HomeMenuDomain>> GetMenuDomainsAsync()
    {
        // Logged-out users still get the full domain list with every domain disabled, and no
        // contract or MYMENU lookup is made.
        if (!_appSettings.IsLoggedIn)
        {
            return BuildAllDisabledDomains();
        }

        // Both lookups run once per call, before the loop, and every domain shares their results.
        var activatedIds = await _contractService.GetActivatedDomainIdsAsync();
        var isMyMenuAvailable = await _myMenuAvailability.IsAvailableAsync();

        var domains = new List<HomeMenuDomain>();
        foreach (var def in DomainDefinitions)
        {
            // MYMENU は顧客専用メニューが利用可能な場合のみ表示する。
            if (string.Equals(def.DomainId, "MYMENU", StringComparison.OrdinalIgnoreCase) && !isMyMenuAvailable)
            {
                // Unlike the other checks, this removes MYMENU from the list entirely even though
                // it is in ContractEscapeList.
                continue;
            }

            var rows = _domainMenuService.GetDomainMenuLayout(def.DomainId).ToList();
            if (def.DisplayType == HomeMenuDisplayType.Accordion && rows.Count == 0)
            {
                continue;
            }

            var categories = rows
                .GroupBy(mi => mi.CategoryId)
                .Select(g => new HomeMenuCategory(
                    CategoryId: g.Key,
                    Title: _domainMenuService.GetMenuCategory(g.Key),
                    Items: g.ToList().AsReadOnly()))
                .ToList()
                .AsReadOnly();

            // ContractEscapeList is checked first, then an empty activation list enables
            // everything, and otherwise membership decides. For example, with activated IDs
            // {"WAGES"}, WAGES and ESIA are enabled and BONUS is disabled; with no activated IDs,
            // all three are enabled.
            bool enabled = ContractEscapeList.Contains(def.DomainId)
                || !activatedIds.Any()
                || activatedIds.Contains(def.DomainId);

            // A disabled domain is still added with its categories; only its Visible flag differs.
            domains.Add(new HomeMenuDomain(
                DomainId: def.DomainId,
                Title: def.Title,
                IconKey: def.IconKey,
                Visible: enabled,
                DisplayType: def.DisplayType,
                Categories: categories,
                DisplayNumber: def.DisplayNumber));
        }

        return domains.AsReadOnly();
    }

    public async Task<IReadOnlySet<string>> GetVisibleDomainIdsAsync()
    {
        // This rebuilds the whole menu on every call. Visibility comes from HomeMenuDomain.Visible.
        var domains = await GetMenuDomainsAsync();
        // The set compares case-insensitively. It is empty when logged out, because every domain
        // then has Visible=false. It also omits dropped domains such as empty accordions or an
        // unavailable MYMENU.
        return domains.Where(d => d.Visible).Select(d => d.DomainId).ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    // 未ログイン状態: 全定義ドメインを Visible=false で返す
    private IReadOnlyList<HomeMenuDomain> BuildAllDisabledDomains()
    {
        var domains = new List<HomeMenuDomain>();
        foreach (var def in DomainDefinitions)
        {
            var rows = _domainMenuService.GetDomainMenuLayout(def.DomainId).ToList();
            if (def.DisplayType == HomeMenuDisplayType.Accordion && rows.Count == 0)
            {
                continue;
            }

            var categories = rows
                .GroupBy(mi => mi.CategoryId)
                .Select(g => new HomeMenuCategory(
                    CategoryId: g.Key,
                    Title: _domainMenuService.GetMenuCategory(g.Key),
                    Items: g.ToList().AsReadOnly()))
                .ToList()
                .AsReadOnly();

            // MYMENU is not filtered here, so it appears as a disabled tile whatever its
            // availability.
            domains.Add(new HomeMenuDomain(
                DomainId: def.DomainId,
                Title: def.Title,
                IconKey: def.IconKey,
                Visible: false,
                DisplayType: def.DisplayType,
                Categories: categories,
                DisplayNumber: def.DisplayNumber));
        }

        return domains.AsReadOnly();
    }
}
