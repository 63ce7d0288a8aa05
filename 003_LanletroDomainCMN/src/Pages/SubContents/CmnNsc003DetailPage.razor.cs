/*
 * Edits one fund organization master record and its list of dated rate cards, keeping all changes
 * in `_work` until the base page's save runs. Initialization loads the master and the cards, fills
 * `_employerRateCache` for every distinct start date, and then takes the `_snapshot` baseline.
 * That baseline drives the dirty markers, the unsaved-changes guard and the update request. Each
 * rate card is edited in a modal that receives `_edCard`, the edit flags and callbacks for
 * normalizing values and looking up rates; OK validates the card and writes it back, and deletions
 * are only buffered. Import and save both work on `_work`: import overwrites master fields, and
 * save sends the create, update or delete request built here.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using Lanletro.Domain.CMN.Components.MasterDetail;
using Lanletro.Domain.CMN.Fields;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Domain.CMN.Services.KikinOrg;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Help;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Export;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.SubWindows;
using Lanletro.Shared.ValueObjects;
using Microsoft.JSInterop;

namespace Lanletro.Domain.CMN.Pages.SubContents;

/// <summary>
/// 厚年処理_基金団体登録 — 詳細サブ画面。
/// 新規は空の編集画面から登録する。詳細は編集状態を画面内に保持し、
/// [保存]でDBへ反映する。取込は編集状態を上書きする。
/// </summary>
[SubWindowMinSize(1030, 525)]
public partial class CmnNsc003DetailPage : CmnRateCardDetailPageBase<KikinOrgField>, IDisposable
{
    /// <summary>
    /// Supplies every server call on this page: master and rate loading, employer rate lookup by
    /// date, create, update, delete and the existence check.
    /// </summary>
    [Inject] private IKikinOrgService Service { get; set; } = default!;

    // 料率カード共通本体
    internal readonly KikinOrgEditWork _work = new();

    // セクションの折りたたみ状態（既定＝全セクション展開）
    private bool _expBasic = true;
    private bool _expRate = true;

    // 適用開始日ごとの事業主側 厚生年金保険料率のキャッシュ
    private readonly Dictionary<string, decimal> _employerRateCache =
        new(StringComparer.Ordinal);

    // 料率モーダルで編集中のカード
    private KikinOrgRateDto _edCard = new();

    /// <summary>
    /// Built once per page instance; `_prefLabel` turns each code into its display label through
    /// `CmnFormat.Prefecture`.
    /// </summary>
    private readonly List<string> _prefCodes = CmnFormat.PrefectureCodes.ToList();
    private readonly Func<string, string> _prefLabel = c => CmnFormat.Prefecture(c);

    /// <summary>
    /// Static and shared by all instances; `ExportProcess` applies it to a one-row array built from
    /// the current master, and the prefecture column exports the label rather than the raw code.
    /// </summary>
    private static readonly ExportDefinition<KikinOrgDto> _exportDefinition = new ExportDefinition<KikinOrgDto>()
        .AddColumn("基金団体コード", x => x.基金団体コード)
        .AddColumn("基金団体名称", x => x.基金団体名称)
        .AddColumn("基金番号", x => x.基金番号)
        .AddColumn("郵便番号", x => x.郵便番号)
        .AddColumn("都道府県コード", x => CmnFormat.Prefecture(x.都道府県コード))
        .AddColumn("住所1", x => x.住所1)
        .AddColumn("住所2", x => x.住所2)
        .AddColumn("電話番号", x => x.電話番号)
        .AddColumn("FAX番号", x => x.FAX番号)
        .AddColumn("共済区分", x => x.共済区分);

    // --------------------------------------------------------------
    // SpyNav（左ナビ折りたたみ・アクティブ連動）
    // --------------------------------------------------------------
    private const string HelpPage = "NSC003";

    /// <summary>
    /// Tracks which section the left navigation highlights; `OnActiveSection` maps the key "Rate"
    /// to `Rate` and any other key to `Basic`.
    /// </summary>
    private enum Section { Basic, Rate }
    private Section _activeSection = Section.Basic;

    // CmnRateCardDetailPageBase 必須抽出点（KikinOrg）
    protected override string UsageMenuId => "CMN_NSC003";
    /// <summary>
    /// Always built from the `Code` parameter the page was opened with, so load, update and delete
    /// address the original record even after the user edits the code field; the request body
    /// carries the edited code.
    /// </summary>
    private KikinOrgCode TargetCode => KikinOrgCode.FromRaw(Code);
    protected override string ScrollSelector => ".cmn-nsc003-scroll";

    /// <summary>
    /// Created on the first render only and released in `Dispose`.
    /// </summary>
    private DotNetObjectReference<CmnNsc003DetailPage>? _selfRef;
    /// <summary>
    /// Stays null until `SnapshotBaseline` runs; while it is null, the dirty helpers report no
    /// changes.
    /// </summary>
    private KikinOrgEditSnapshot? _snapshot;
    /// <summary>
    /// These three flags hold the modal's switches: manual pension rate, age-65 setting and bonus
    /// setting; the last two are saved as "1"/"0" on the card.
    /// </summary>
    private bool _ed厚年設定;
    private bool _ed六五設定;
    private bool _ed賞与設定;
    private ElementReference _secBasic;
    private ElementReference _secRate;

    /// <summary>
    /// For an existing record, the name comes from `PinRecordIdentity` at load time, so it does not
    /// follow later edits to the name field.
    /// </summary>
    private string Title => _isNew
        ? "厚生年金基金団体 — 新規作成"
        : "厚生年金基金団体 — 編集 (" + PinnedRecordName + ")";

    // 共済区分 "1"＝共済組合
    private bool 共済設定
    {
        // Any stored value other than "1", including null, reads as false; writing stores "1" or
        // "0" only.
        get => _work.Master.共済区分 == "1";
        set => _work.Master.共済区分 = value ? "1" : "0";
    }

    // 基金番号は文字列で保持し、数値入力欄とは数値で受け渡す。
    private decimal? 基金番号
    {
        // An empty or unparsable string reads as null. The setter formats with no decimals, so
        // 12.6 is stored as "13" and null is stored as "".
        get => decimal.TryParse(_work.Master.基金番号, out var number) ? number : null;
        set => _work.Master.基金番号 = value?.ToString("F0") ?? "";
    }

    protected override bool ValidatesOnBlur(KikinOrgField field) =>
        KikinOrgValidation.ValidatesOnBlur(field);

    /// <summary>
    /// The code range rule is applied only when `EnforcesCodeRange` holds, so an unchanged existing
    /// code is not re-checked.
    /// </summary>
    protected override IEnumerable<string> ValidateFieldOnBlur(KikinOrgField field) =>
        KikinOrgValidation.ValidateField(field, _work.Master, EnforcesCodeRange);

    /// <summary>
    /// Sets `_loaded` in the finally block whether loading succeeds, finds nothing or throws.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        InitPageControllers();
        try
        {
            // A null or empty route code means a new record.
            _isNew = string.IsNullOrEmpty(Code);
            if (_isNew)
            {
                // The baseline is taken on the empty work state, so any later entry counts as a
                // change.
                SnapshotBaseline();
                RegisterGuards();
                return;
            }

            var dto = await Service.GetAsync(TargetCode);
            // When the record is not found, the method returns before the snapshot and the guards
            // are set up, so `HasChanges` stays false for this page.
            if (dto is null) { SnackbarPresets.NotFound(Snackbar, "基金団体"); return; }
            _work.LoadMaster(dto);
            // Pins the code and name used by `Title` and `WindowTitle`.
            PinRecordIdentity(_work.Master.基金団体コード.Value, _work.Master.基金団体名称);

            _work.Rates.Seed(await Service.GetRatesAsync(TargetCode));

            // 全カードの適用開始日分の事業主料率を取得
            // → カードのエラー判定で参照するキャッシュに使う
            var starts = _work.Rates.Cards
                .Select(c => c.適用開始日).Where(s => !string.IsNullOrEmpty(s))!.Distinct();
            // Fetches one date at a time; each call stores the employer rate in
            // `_employerRateCache` for `HasCardError`. A date shorter than 8 characters returns
            // (0,0) and adds no cache entry.
            foreach (var s in starts!)
                await ResolveKonenRateAsync(s!);

            // Runs after the cards and the cache are loaded, so the baseline matches the loaded
            // data; it also clears any buffered deletions.
            SnapshotBaseline();
            RegisterGuards();
        }
        finally { _loaded = true; }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs on every render, not only the first.
        await EnsureWindowKeysAsync();
        if (firstRender)
        {
            // `??=` keeps a single reference for the page's lifetime, even if the first-render
            // branch runs again.
            _selfRef ??= DotNetObjectReference.Create(this);
            await InitSectionSpyAsync(_selfRef);
        }
        // フォーカスは「表示順で最初のエラー項目」へ、セクションを自動展開して移す。
        await FocusFirstErrorIfRequestedAsync();
    }

    protected override KikinOrgField? FirstErrorFieldInDisplayOrder =>
        KikinOrgValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current);

    /// <summary>
    /// Called from JavaScript with a section key; it returns without re-rendering when the section
    /// has not changed.
    /// </summary>
    [JSInvokable]
    public Task OnActiveSection(string key)
    {
        var next = key == "Rate" ? Section.Rate : Section.Basic;
        if (_activeSection == next) return Task.CompletedTask;
        _activeSection = next;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// エラー項目の所属セクションを開く＝未展開ならそのセクションを展開する。
    /// 基本情報が対象で折りたたまれているときだけ展開して true を返す。
    /// ベースが true のときだけ短い描画待ちを挟んでフォーカスを移す。
    /// </summary>
    protected override bool ExpandSectionOfFirstError()
    {
        var err = KikinOrgValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current);
        if (err == null) return false;
        // Only the Basic section is expanded here. An error in the rate section returns false, so
        // the base skips the render delay.
        if (KikinOrgValidation.SectionOf(err.Value) == KikinOrgSection.Basic)
        {
            if (_expBasic) return false;
            _expBasic = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Expands the chosen section first and re-renders, so the scroll target has its full height
    /// before scrolling.
    /// </summary>
    private async Task GoToSection(Section section)
    {
        _activeSection = section;
        switch (section)
        {
            case Section.Basic: _expBasic = true; break;
            case Section.Rate: _expRate = true; break;
        }
        await InvokeAsync(StateHasChanged);

        // 折りたたみ展開の反映後にスクロールすることで、到達位置を確定させる。
        var target = section == Section.Basic ? _secBasic : _secRate;
        await ScrollIntoViewAsync(target);
    }
    /// <summary>
    /// A new record passes no entity part, so its title shows only the screen name.
    /// </summary>
    protected override string WindowTitle => SubWindowTitle.Detail(
        "厚生年金基金団体詳細", null, _isNew ? null : SubWindowTitle.Entity(PinnedRecordCode, PinnedRecordName));

    /// <summary>
    /// These overrides let the base page's address helpers read and write the master fields
    /// directly.
    /// </summary>
    protected override string? MasterPostalCode { get => _work.Master.郵便番号; set => _work.Master.郵便番号 = value; }
    protected override string? MasterPrefectureCode { get => _work.Master.都道府県コード; set => _work.Master.都道府県コード = value; }
    protected override string? MasterAddress1 { get => _work.Master.住所1; set => _work.Master.住所1 = value; }
    protected override string? MasterAddress2 { get => _work.Master.住所2; set => _work.Master.住所2 = value; }
    protected override KikinOrgField PostalCodeField => KikinOrgField.PostalCode;
    protected override KikinOrgField Address2Field => KikinOrgField.Address2;

    // 削除予定を含む表示行を、適用開始日の降順に並べる。
    private IEnumerable<(KikinOrgRateDto Card, bool Hidden)> OrderedCards() =>
        _work.Rates.DisplayRows().OrderByDescending(x => x.Card.適用開始日);

    /// <summary>カード描画の @key（未保存カードは適用開始日、保存済みは SEQ による一意キー）。</summary>
    private static string CardKey(KikinOrgRateDto card) =>
        card.基金団体料率SEQ.IsUnset() ? "n" + card.適用開始日 : "s" + card.基金団体料率SEQ.Value;

    /// <summary>
    /// A card with a null start date yields "", so callers always get a string.
    /// </summary>
    protected override IEnumerable<string> RateCardStarts =>
        _work.Rates.Cards.Select(c => c.適用開始日 ?? "");

    /// <summary>
    /// Prepares `_edCard` and the edit flags for a new card and opens the modal.
    /// </summary>
    private async Task OpenNewRate()
    {
        _editIsNew = true;
        _rateValidation.Reset();
        _edStart = NewCardDefaultStart();
        _ed厚年設定 = false; _ed六五設定 = false; _ed賞与設定 = false;
        _edCard = new KikinOrgRateDto { 適用開始日 = _edStart };
        // Example: an employer rate of 9.150 for the date sets both the insurance rate and the
        // fund rate to 9.150, and the individual rate becomes the male individual rate;
        // `Normalize` then gives exemption 9.150 − 9.150 = 0.
        var (k, x) = await ResolveKonenRateAsync(_edStart);   // 事業主 厚生年金料率
        _edCard.厚年保険料率 = k;                                    // 厚年保険料率 初期値＝事業主（厚年料率）
        _edCard.厚年基金_料率 = k;                                   // 基金料率 初期値＝厚年料率
        _edCard.厚年基金_個人男_料率 = x;
        // All flags are off, so `Normalize` clears the elderly fields and derives the bonus rates.
        Normalize(_edCard, _ed厚年設定, _ed六五設定, _ed賞与設定);
        // The signature is recorded after normalization, so cancelling a modal that was never
        // touched compares equal and does not ask to discard.
        _edBaselineSig = RateEditSig();
        await ShowRateModalAsync();
    }

    /// <summary>
    /// Rebuilds the edit flags from the saved card, then opens the modal on a `Clone()` of that
    /// card.
    /// </summary>
    private async Task OpenExistingRate(KikinOrgRateDto card)
    {
        _editIsNew = false;
        _rateValidation.Reset();
        _edStart = card.適用開始日 ?? "";
        _ed六五設定 = card.六五歳以上設定区分 == "1";
        _ed賞与設定 = card.賞与設定区分 == "1";
        // 保険料率 手動が必要か判定：保存済み 厚年保険料率 と 事業主 厚生年金料率 が異なるとき手動扱い
        var savedKonen = card.厚年保険料率;
        var (employerK, _) = await ResolveKonenRateAsync(card.適用開始日);
        // Example: a saved 9.150 with an employer rate of 9.150 means automatic, while a saved
        // 8.000 means manual. If the lookup fails, the employer rate is 0, so any nonzero saved
        // rate opens as manual.
        _ed厚年設定 = savedKonen != employerK;
        _edCard = card.Clone();
        Normalize(_edCard, _ed厚年設定, _ed六五設定, _ed賞与設定);
        _edBaselineSig = RateEditSig();
        await ShowRateModalAsync();
    }

    /// <summary>料率編集中の全入力スナップショット（キャンセル要否判定に使用）。</summary>
    protected override string RateEditSig() => string.Join("|",
        _edStart, _ed厚年設定, _ed六五設定, _ed賞与設定,
        R(_edCard.厚年保険料率), R(_edCard.厚年基金_免除_料率), R(_edCard.厚年基金_料率), R(_edCard.厚年基金_掛金率),
        R(_edCard.厚年基金_個人男_料率), R(_edCard.厚年基金_個人男_掛金率),
        R(_edCard.厚年基金_個人女_料率), R(_edCard.厚年基金_個人女_掛金率),
        R(_edCard.厚年基金_高齢者_掛金率_事業主), R(_edCard.厚年基金_高齢者_掛金率_個人),
        R(_edCard.厚年基金_賞与_料率_事業主), R(_edCard.厚年基金_賞与_料率_個人),
        R(_edCard.厚年基金_賞与_掛金率_事業主), R(_edCard.厚年基金_賞与_掛金率_個人),
        R(_edCard.厚年基金_賞与_高齢者_事業主), R(_edCard.厚年基金_賞与_高齢者_個人));
    /// <summary>
    /// Compares rates at three decimals, so 9.1504 and 9.150 give the same text and count as
    /// unchanged.
    /// </summary>
    private static string R(decimal v) => v.ToString("0.000");

    private async Task ShowRateModalAsync()
    {
        var options = new NsModalOptions
        {
            Title = _editIsNew ? "保険料率 ― 新規作成" : "保険料率 ― 詳細",
            TitleAccentColor = "#416DBF",
            Buttons = NsModalButtons.OkCancel,
            ConfirmText = "OK",
            ConfirmButtonWidth = "6rem",
            CancelText = "キャンセル",
            Width = "min(92vw, 50rem)",
            BackdropClick = true,
            EnterNav = true,
            OnCancel = ConfirmDiscardRateEditAsync,
            OnConfirmGuard = async () =>
            {
                // The modal stays open when a date-check delegate is present and it reports an
                // invalid date.
                if (_rateValidation.HasInvalidDatesAsync != null
                    && await _rateValidation.HasInvalidDatesAsync())
                {
                    SnackbarPresets.ErrorInputInvalid(Snackbar);
                    return false;
                }
                // A false result from `TrySaveRate` keeps the modal open with its messages.
                return TrySaveRate();
            },
        };
        // 左下＝削除（詳細のときのみ）
        if (!_editIsNew)
        {
            // Delete appears only for existing cards. It only buffers the deletion and returns
            // true, so the modal closes.
            options.LeftButtonText = "削除";
            options.LeftButtonColor = Color.Error;
            options.LeftButtonTabIndex = -1;
            options.OnLeftButton = () =>
            {
                BufferDelete(_edCard.基金団体料率SEQ, _edCard.適用開始日 ?? "");
                return Task.FromResult(true);
            };
        }
        // ホスト側で閉じる経路（OK/キャンセル/バツ/背景クリック）をブリッジで捕捉する。
        var bridge = new NsModalDelegationBridge();
        // The `*Changed` callbacks write the modal's edits back into the page's `_ed*` fields;
        // `RateEditSig` and `TrySaveRate` read those fields.
        var parameters = new Dictionary<string, object?>
        {
            ["Card"] = _edCard,
            ["Start"] = _edStart,
            ["StartChanged"] = EventCallback.Factory.Create<string>(this, s => _edStart = s),
            ["Konen"] = _ed厚年設定,
            ["KonenChanged"] = EventCallback.Factory.Create<bool>(this, v => _ed厚年設定 = v),
            ["Kbn65"] = _ed六五設定,
            ["Kbn65Changed"] = EventCallback.Factory.Create<bool>(this, v => _ed六五設定 = v),
            ["Shoyo"] = _ed賞与設定,
            ["ShoyoChanged"] = EventCallback.Factory.Create<bool>(this, v => _ed賞与設定 = v),
            ["NormalizeCard"] = new Action<KikinOrgRateDto, bool, bool, bool>(Normalize),
            ["ResolveKonenRate"] = new Func<string, Task<(decimal 厚年保険料率, decimal 厚年基金_個人男_料率)>>(ResolveKonenRateAsync),
            ["MonthLabelFn"] = new Func<string, string>(MonthLabel),
            ["Wareki"] = _wareki,
            ["Validation"] = _rateValidation,
            ["CloseBridge"] = bridge,
            ["OnRequestDiscard"] = ConfirmDiscardRateEditAsync,
        };
        // The bridge is exposed only while the modal is showing and is cleared in finally, even if
        // `ShowAsync` throws.
        _activeModalCloseBridge = bridge;
        try
        {
            await NsModal.ShowAsync<Nsc003RateModalBody>(options, parameters);
        }
        finally
        {
            _activeModalCloseBridge = null;
        }
        // モーダルを閉じた結果を画面へ反映する。
        StateHasChanged();

        // 閉じた後、画面内の最初の入力へフォーカスを戻す。
        try
        {
            // Any JS failure here is swallowed, so closing the modal never throws from this call.
            await JS.InvokeVoidAsync("nsForm.focusFirst", _pageRoot, ".ns-enter-nav-submit:not([disabled])");
        }
        catch { /* 画面離脱等は無視 */ }
    }

    /// <summary>指定日時点の厚生年金保険料率を取得する。
    /// 事業主（負担区分="2"）と 個人（負担区分="1"）の料率を返し、事業主分はキャッシュする。
    /// 日付が未指定・8桁未満のときは (0,0) を返す。取得失敗時は 0 扱い。</summary>
    private async Task<(decimal 厚年保険料率, decimal 厚年基金_個人男_料率)> ResolveKonenRateAsync(string? asOfDate)
    {
        // Example: "202404" has 6 characters, so the method returns (0,0) without calling the
        // service or touching the cache.
        if (string.IsNullOrEmpty(asOfDate) || asOfDate.Length < 8)
            return (0m, 0m);
        IReadOnlyList<KonenRateDto> rows;
        // On a failed call the row list is empty, so both rates are 0, and that 0 is still cached
        // for the date.
        try { rows = await Service.GetKonenRateAsync(asOfDate); }
        catch { rows = new List<KonenRateDto>(); }

        var employer = Pick("2", rows);   // 事業主
        var individual = Pick("1", rows); // 個人（被保険者）
        // Each call overwrites this date's cache entry with the latest employer rate.
        _employerRateCache[asOfDate] = employer;
        return (employer, individual);
    }

    /// <summary>
    /// Takes the first row with the given burden code; if none matches, the rate is 0.
    /// </summary>
    private static decimal Pick(string burden, IReadOnlyList<KonenRateDto> rows)
        => rows.FirstOrDefault(k => k.負担区分 == burden)?.厚年保険料率 ?? 0m;

    /// <summary>自動補完。
    /// - 個人料率は男女同値。
    /// - 免除料率 = 厚年保険料率 − 基金料率（負なら 0）。
    /// - 65歳以上設定 OFF で高齢者掛金率を 0 クリア、65歳以上・賞与のいずれかが OFF で賞与の高齢者欄を 0 クリア。
    /// - 賞与設定 OFF では 賞与料率※個人 = 個人料率、賞与料率※事業主 = 基金料率 − 賞与料率※個人（負なら 0）。
    /// - 合計 = 料率 + 掛金率（上限 999.999）。</summary>
    private void Normalize(KikinOrgRateDto c, bool konen, bool kbn65, bool shoyo)
    {
        // Runs in a fixed order: the female rate is copied from the male rate, and the exemption
        // and totals are then recomputed from the current values.
        c.厚年基金_個人女_料率 = c.厚年基金_個人男_料率;          // 個人料率 男女同値

        // 免除料率 = 厚年保険料率 − 料率（負の場合は 0 とする）。
        c.厚年基金_免除_料率 = Math.Max(0m, c.厚年保険料率 - c.厚年基金_料率);

        if (!kbn65)                                             // 65歳以上設定 OFF → 高齢者掛金率 クリア
        {
            c.厚年基金_高齢者_掛金率_事業主 = 0m;
            c.厚年基金_高齢者_掛金率_個人 = 0m;
        }
        if (!kbn65 || !shoyo)                                    // 賞与に対する高齢者掛金率
        {
            c.厚年基金_賞与_高齢者_事業主 = 0m;
            c.厚年基金_賞与_高齢者_個人 = 0m;
        }
        if (!shoyo)                                              // 賞与系 OFF
        {
            c.厚年基金_賞与_料率_個人 = c.厚年基金_個人男_料率;
            // Example: a fund rate of 9.150 and an individual rate of 4.575 give an employer bonus
            // rate of 4.575; an individual rate above the fund rate gives 0.
            c.厚年基金_賞与_料率_事業主 = Math.Max(0m, c.厚年基金_料率 - c.厚年基金_賞与_料率_個人);
        }

        // 合計＝料率＋掛金率（各行）。上限 999.999 で頭打ちにする。
        c.厚年基金_合計 = Math.Min(c.厚年基金_料率 + c.厚年基金_掛金率, 999.999m);
        // Example: a rate of 600 plus a contribution of 500 gives 1100, which is capped to
        // 999.999.
        c.厚年基金_個人男_合計 = Math.Min(c.厚年基金_個人男_料率 + c.厚年基金_個人男_掛金率, 999.999m);
        c.厚年基金_個人女_合計 = Math.Min(c.厚年基金_個人女_料率 + c.厚年基金_個人女_掛金率, 999.999m);
    }

    /// <summary>OK：入力検証＋日付重複検査。不正なら false（モーダル継続）。</summary>
    private bool TrySaveRate()
    {
        var tabErr = new List<string>();
        var dangerMsg = new List<string>();
        // Only the length is checked here; the content of the 8 characters is not.
        var dateValid = _edStart.Length == 8;
        string? duplicateMsg = null;
        // The duplicate check receives the new start date together with the card's SEQ and its
        // original start date.
        if (dateValid && _work.Rates.HasDuplicateStart(_edStart, _edCard.基金団体料率SEQ, _edCard.適用開始日))
            duplicateMsg = MsgText.AlreadyExists("適用開始月の料率");

        // 手動設定時：厚年保険料率 > 0 が必須（0 以下ならエラー表示）。
        if (_ed厚年設定 && _edCard.厚年保険料率 <= 0m)
        {
            tabErr.Add("KonenRate");
            dangerMsg.Add("厚生年金保険料率を手動設定する場合は 0 より大きい値を入力してください。");
        }

        // The manual-rate error and the duplicate message are reported together in one `Set` call.
        if (dangerMsg.Count > 0 || duplicateMsg != null)
        {
            _rateValidation.Set(tabErr, dangerMsg, duplicateMsg);
            SnackbarPresets.ErrorInputInvalid(Snackbar);
            return false;
        }
        _rateValidation.Set(Array.Empty<string>(), Array.Empty<string>(), null);
        // A date of the wrong length clears the field messages and shows only the snackbar.
        if (!dateValid) { SnackbarPresets.ErrorInputInvalid(Snackbar); return false; }

        // The old start date is captured before the write so the expanded state can be moved to
        // the new date.
        var prevStart = _edCard.適用開始日 ?? "";
        var row = _edCard.Clone();
        row.適用開始日 = _edStart;
        row.六五歳以上設定区分 = _ed六五設定 ? "1" : "0";
        row.賞与設定区分 = _ed賞与設定 ? "1" : "0";
        _work.Rates.AddOrReplace(row, _edCard.基金団体料率SEQ, _edCard.適用開始日);
        // 開閉状態は開始日単位で管理しているため、日付変更を伴う保存は
        // 開閉状態を新しい開始日に付け替える。
        if (prevStart != _edStart && _expanded.Remove(prevStart, out var wasOpen))
            _expanded[_edStart] = wasOpen;
        // Selects the card just saved under its new start date.
        _selectedStart = _edStart;
        return true;
    }

    private Task DeleteRateFromCardAsync(KikinOrgRateDto card)
    {
        BufferDelete(card.基金団体料率SEQ, card.適用開始日 ?? "");
        return Task.CompletedTask;
    }

    /// <summary>
    /// When `MarkDeleted` returns false, the expanded and selection state stay unchanged.
    /// </summary>
    private void BufferDelete(KikinOrgRateSeq seq, string start)
    {
        if (!_work.Rates.MarkDeleted(seq, start)) return;
        _expanded.Remove(start);
        if (_selectedStart == start) _selectedStart = null;
    }

    private void RestoreRate(KikinOrgRateDto card)
    {
        _work.Rates.Restore(card);
    }

    /// <summary>
    /// Also clears the deletion buffer, so deletions made before this point do not reach the next
    /// update.
    /// </summary>
    private void SnapshotBaseline()
    {
        _snapshot = KikinOrgEditSnapshot.Take(_work.Master, _work.Rates.Cards);
        _work.Rates.ClearDeleted();
    }

    /// <summary>
    /// With no snapshot, the page never reports unsaved changes.
    /// </summary>
    private bool HasChanges() => _snapshot?.HasChanges(_work.Master, _work.Rates.Cards) ?? false;

    public override bool HasUnsavedChanges => HasChanges();

    public void Dispose()
    {
        DisposeWindowKeys();
        DisposeSectionSpy();
        _selfRef?.Dispose();
        UnregisterGuards();
    }

    private bool IsDirtyCard(KikinOrgRateDto c) => _snapshot?.IsCardDirty(c) ?? false;

    /// <summary>
    /// Without a cache entry, the card's own rate is the default, so the card never shows an error.
    /// Example: a cache value of 9.150 with a card value of 0 is an error, while a card value of
    /// 9.150 is fine.
    /// </summary>
    private bool HasCardError(KikinOrgRateDto c)
    {
        // 手動設定（事業主料率と異なる値）で 厚年保険料率 が 0 以下ならエラー。
        var employerDefault = _employerRateCache.TryGetValue(c.適用開始日 ?? "", out var e) ? e : c.厚年保険料率;
        return c.厚年保険料率 != employerDefault && c.厚年保険料率 <= 0;
    }

    protected override bool HasAnyRateCardError =>
        _work.Rates.Cards.Any(HasCardError);

    /// <summary>
    /// Looks up the baseline card by SEQ. A card with no baseline, such as an unsaved one, marks
    /// every cell dirty.
    /// </summary>
    private string? CellDirty(KikinOrgRateDto card, Func<KikinOrgRateDto, decimal> select)
    {
        if (_snapshot is null) return null;
        var baseline = _snapshot.BaselineCardBySeq((int)card.基金団体料率SEQ);
        if (baseline is null) return "cmn-rate-cell-dirty";
        return select(card) != select(baseline) ? "cmn-rate-cell-dirty" : null;
    }

    /// <summary>保存済みカード行へのヘッダ編集は、行見出しにも色付けして変更を明示する。</summary>
    private bool StartTitleDirty(KikinOrgRateDto card)
    {
        // Marks the heading when the card is new or its start date differs from the baseline.
        if (_snapshot is null) return false;
        var baseline = _snapshot.BaselineCardBySeq((int)card.基金団体料率SEQ);
        return baseline is null || baseline.適用開始日 != card.適用開始日;
    }

    /// <summary>
    /// `is65` picks which setting chip to compare; a card with no baseline always counts as dirty.
    /// </summary>
    private bool ChipDirty(KikinOrgRateDto card, bool is65)
    {
        if (_snapshot is null) return false;
        var baseline = _snapshot.BaselineCardBySeq((int)card.基金団体料率SEQ);
        if (baseline is null) return true;
        return is65
            ? baseline.六五歳以上設定区分 != card.六五歳以上設定区分
            : baseline.賞与設定区分 != card.賞与設定区分;
    }

    // --------------------------------------------------------------
    // 料率カード共通本体のフック
    // --------------------------------------------------------------
    protected override int RateCardCount => _work.Rates.Cards.Count;

    /// <summary>
    /// A create sends the master and the full card list together in one call.
    /// </summary>
    protected override Task CreateCoreAsync() =>
        Service.CreateAsync(_work.Master.ToDto(), _work.Rates.Cards);

    /// <summary>
    /// Updates the record found under the original code; the request body holds the edited values.
    /// </summary>
    protected override Task UpdateCoreAsync() => Service.UpdateAsync(TargetCode, BuildUpdateRequest());
    protected override bool IsCodeDuplicateException(Exception ex) => ex is KikinOrgCodeDuplicateException;
    protected override string MasterChangedKey => "KikinOrg";
    protected override string DeleteTargetLabel => "基金団体";
    protected override Task DeleteCoreAsync() => Service.DeleteAsync(TargetCode);

    /// <summary>
    /// `ChangedFields` lists the edited master fields. `RateChanges` stays null when the cards
    /// match the baseline, so the rate data is then omitted.
    /// </summary>
    private UpdateKikinOrgRequest BuildUpdateRequest()
    {
        var master = _work.Master;
        var ratesChanged = _snapshot.RatesDirty(_work.Rates.Cards);
        return new UpdateKikinOrgRequest
        {
            ChangedFields = _snapshot.ChangedFields(master),
            基金団体コード = KikinOrgCode.FromInput(master.基金団体コード.Value),
            基金団体名称 = master.基金団体名称,
            基金番号 = master.基金番号,
            都道府県コード = master.都道府県コード,
            郵便番号 = master.郵便番号,
            住所1 = master.住所1,
            住所2 = master.住所2,
            住所3 = master.住所3,
            電話番号 = master.電話番号,
            FAX番号 = master.FAX番号,
            共済区分 = master.共済区分,
            RateChanges = ratesChanged ? BuildRateChanges() : null,
        };
    }

    /// <summary>
    /// A card without a SEQ is always an add, whether or not it is dirty. A saved card is an update
    /// only when its content differs from the baseline, and deletions come from the buffer.
    /// </summary>
    private SaveKikinOrgRateChanges BuildRateChanges()
    {
        var adds = new List<KikinOrgRateDto>();
        var updates = new List<KikinOrgRateDto>();
        foreach (var c in _work.Rates.Cards)
        {
            if (c.基金団体料率SEQ.IsUnset())
            {
                adds.Add(c);
                continue;
            }
            if (_snapshot.IsCardDirty(c))
                updates.Add(c);
        }
        return new SaveKikinOrgRateChanges
        {
            Adds = adds,
            Updates = updates,
            DeleteSeqs = _work.Rates.DeletedSeqs().ToList(),
        };
    }

    protected override KikinOrgField CodeField => KikinOrgField.Code;
    protected override string CodeDuplicateMessage => KikinOrgValidation.CodeDuplicateMessage;
    protected override string? CurrentCodeValue => _work.Master.基金団体コード.Value;
    /// <summary>
    /// Checks the code currently typed, not `TargetCode`, so a changed code is tested against the
    /// server.
    /// </summary>
    protected override async Task<bool> ExistsOnServerAsync()
        => await Service.GetAsync(_work.Master.基金団体コード) != null;

    /// <summary>
    /// Validates every master field at once and reports the errors through the base class.
    /// </summary>
    protected override bool Validate()
    {
        // 形式チェック。
        return ReportFieldErrors(KikinOrgValidation.ValidateAllDetailed(_work.Master, EnforcesCodeRange));
    }

    // 変更していないコードの再検証でメッセージが出ないよう、コード範囲
    // チェックは新規登録かコードを変更した場合に限って行う。
    private bool EnforcesCodeRange =>
        _isNew || !string.Equals(
            KikinOrgValidation.CanonicalizeCode(Code),
            KikinOrgValidation.CanonicalizeCode(_work.Master.基金団体コード.Value),
            StringComparison.Ordinal);

    /// <summary>
    /// Shows the completion snackbar only when the export call returns true.
    /// </summary>
    protected override async Task ExportProcess()
    {
        if (await ExportService.ExportWithFormatChoiceAsync(
                new[] { _work.Master.ToDto() }, _exportDefinition, "厚生年金基金団体詳細"))
            SnackbarPresets.ExportCompleted(Snackbar);
    }

    /// <summary>
    /// Returns quietly when no file is chosen or nothing is loaded. The chosen row only changes the
    /// edit state, and the database is updated later when the user saves.
    /// </summary>
    internal async Task HandleImportClick()
    {
        var import = new DetailImportController(FileOpen, Snackbar, MsgBox, ImportMapper);
        var opened = await import.OpenFileAsync();
        if (opened == null) return;
        // Each row's key is built through `KikinOrgCode.FromInput`, and matching uses `_isNew` and
        // the original code.
        var loaded = await import.LoadAsync<KikinOrgImportRowDto>(opened, KikinOrgImport.Fields,
            row => KikinOrgCode.FromInput(row.基金団体コード).Value,
            "基金団体コード", "基金団体コード", _isNew, TargetCode.Value);
        if (loaded == null) return;

        // 取込結果は編集状態に反映し、DBは[保存]押下時に更新する。
        var row = loaded.Row;
        // Example: "123-4567" becomes "1234567" before it is applied.
        row.郵便番号 = row.郵便番号?.Replace("-", "");
        row.都道府県コード = CmnFormat.NormalizePrefecture(row.都道府県コード);
        // A null column leaves the current value in place, while an empty string overwrites it.
        if (row.基金団体コード != null) _work.Master.基金団体コード = KikinOrgCode.FromInput(row.基金団体コード);
        if (row.基金団体名称 != null) _work.Master.基金団体名称 = row.基金団体名称;
        if (row.基金番号 != null) _work.Master.基金番号 = row.基金番号;
        if (row.都道府県コード != null) _work.Master.都道府県コード = row.都道府県コード;
        if (row.郵便番号 != null) _work.Master.郵便番号 = row.郵便番号;
        if (row.住所1 != null) _work.Master.住所1 = row.住所1;
        if (row.住所2 != null) _work.Master.住所2 = row.住所2;
        if (row.電話番号 != null) _work.Master.電話番号 = row.電話番号;
        if (row.FAX番号 != null) _work.Master.FAX番号 = row.FAX番号;
        if (row.共済区分 != null) _work.Master.共済区分 = row.共済区分;
        import.NotifyApplied(loaded.Match);
    }
}
