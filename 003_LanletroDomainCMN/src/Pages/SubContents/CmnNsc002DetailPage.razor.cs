/*
 * Edits one master record and its list of rate cards, either creating a new record when the Code
 * parameter is empty or loading an existing one through the service. OnInitializedAsync first
 * loads the two calculation-method option lists, then loads the master and its rate cards into
 * _work, and then takes a snapshot baseline. All later edits change _work only, and the snapshot
 * compares against it to detect unsaved changes and to build an update request that carries
 * changed fields plus only added, changed or deleted cards. Rate cards are edited in a modal
 * dialog on working copies, and TrySaveRate validates them before writing back into _work.Rates. A
 * JS section spy calls OnActiveSection through a DotNetObjectReference that is created on first
 * render and released in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.CMN.Fields;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Domain.CMN.Components.MasterDetail;
using Lanletro.Domain.CMN.Components.RateGrid;
using Lanletro.Domain.CMN.Services.KenpoUnion;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Help;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Components.Layout;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.CodeMaster;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.SubWindows;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Pages.SubContents;

/// <summary>
/// CMN_NSC002 健康保険組合の詳細(新規作成・編集)。適用期間ごとの保険料率カードを一画面で編集する。
/// </summary>
[SubWindowMinSize(1030, 525)]
public partial class CmnNsc002DetailPage : CmnRateCardDetailPageBase<KenpoUnionErrorField>, IDisposable
{
    /// <summary>
    /// Used to load the record and its rates, to create, update and delete the record, and by
    /// ExistsOnServerAsync for the duplicate-code check.
    /// </summary>
    [Inject] private IKenpoUnionService Service { get; set; } = default!;
    /// <summary>
    /// Supplies the two option lists that LoadCalcMethodOptionsAsync reads.
    /// </summary>
    [Inject] private ICodeMasterService CodeMaster { get; set; } = default!;

    protected override string UsageMenuId => "CMN_NSC002";

    private const string HelpPage = "NSC002";

    /// <summary>本画面の編集状態(フォーム値・代表料率行・料率カード)。入力用フィールドはここへ集約している。</summary>
    internal readonly KenpoUnionEditWork _work = new();

    // 基本情報を一段開いた状態で開始(固有項目名称・保険料率も一段開けておく方針)。
    private bool _expBasic = true;
    private bool _expRate = true;
    private bool _expUnique = true;

    /// <summary>
    /// Dialog edit state for the rate card that is open. _edOriginalStart keeps the start date as
    /// it was when the dialog opened, so AddOrReplace and MarkDeleted can still find the card after
    /// the user changes its start date.
    /// </summary>
    private KenpoUnionRateSeq _edSeq = KenpoUnionRateSeq.Unset;
    private string _edOriginalStart = "";
    /// <summary>
    /// Working burden objects handed to the dialog. For existing cards they are clones, so
    /// cancelling leaves the card itself untouched.
    /// </summary>
    private SyahoRateBurden _edEmp = new();
    private SyahoRateBurden _edOwn = new();

    /// <summary>
    /// Created once on first render and passed to the section spy so JS can call OnActiveSection.
    /// It is released in Dispose.
    /// </summary>
    private DotNetObjectReference<CmnNsc002DetailPage>? _selfRef;
    /// <summary>
    /// Null until SnapshotBaseline runs. While it is null, HasChanges, IsDirtyCard and CellDirty
    /// all report no change.
    /// </summary>
    private KenpoUnionEditSnapshot? _snapshot;

    /// <summary>
    /// Assigned in OnInitializedAsync. The lambdas read _kaigoNames and _choseiNames when they are
    /// called, so they see the dictionaries that LoadCalcMethodOptionsAsync assigns later.
    /// </summary>
    private Func<string, string>? _kaigoLabel;
    private Func<string, string>? _choseiLabel;
    /// <summary>
    /// These lists keep the order the code master returns. The first entry becomes the default for
    /// a new record.
    /// </summary>
    private List<string> _kaigoCodes = new();
    private List<string> _choseiCodes = new();
    private Dictionary<string, string> _kaigoNames = new();
    private Dictionary<string, string> _choseiNames = new();

    /// <summary>
    /// Copied once per page instance and shared by the prefecture dropdown together with
    /// _prefLabel.
    /// </summary>
    private readonly List<string> _prefCodes = CmnFormat.PrefectureCodes.ToList();
    private readonly Func<string, string> _prefLabel = c => CmnFormat.Prefecture(c);

    /// <summary>
    /// Scroll targets that GoToSection picks by section.
    /// </summary>
    private ElementReference _secBasic;
    private ElementReference _secRate;
    private ElementReference _secUnique;

    private enum Section
    {
        Basic,
        Rate,
        Unique,
    }

    /// <summary>
    /// Built from the Code parameter the page was opened with, not from the edited code field, so
    /// update, delete and rate loading always address the record as it was opened.
    /// </summary>
    private KenpoUnionCode TargetCode => KenpoUnionCode.FromRaw(Code);

    // 必須・最大長の blur 検証は正本 KenpoUnionValidation.ValidatesOnBlur / ValidateField に一本化する。
    protected override bool ValidatesOnBlur(KenpoUnionErrorField field) => KenpoUnionValidation.ValidatesOnBlur(field);
    /// <summary>
    /// Blur checks pass EnforcesCodeRange so the code-range rule matches what Validate applies on
    /// save.
    /// </summary>
    protected override IEnumerable<string> ValidateFieldOnBlur(KenpoUnionErrorField field)
        => KenpoUnionValidation.ValidateField(field, _work.Master, EnforcesCodeRange);

    /// <summary>
    /// The range rule applies to a new record, or when the edited code differs from the opened Code
    /// after both are canonicalized. An existing record whose code is unchanged is not checked
    /// against the range.
    /// </summary>
    private bool EnforcesCodeRange => _isNew
        || !string.Equals(KenpoUnionValidation.CanonicalizeCode(Code), KenpoUnionValidation.CanonicalizeCode(_work.Master.健保組合コード.Value), StringComparison.Ordinal);

    // 料率カードは NsCollapsibleSection(MainContent 外)に描かれ、展開ごとに高さが変わるため、
    // 末尾固定バーへの被り判定も明細一覧と同じサイズ差異検知(NsSizeAwareMainContent 流儀)へ委ねる。
    protected override string ScrollSelector => ".cmn-nsc002-scroll";

    /// <summary>
    /// PinnedRecordName is filled by PinRecordIdentity after a successful load.
    /// </summary>
    private string Title => _isNew ? "健康保険組合 — 新規作成" : $"健康保険組合 — 編集 ({PinnedRecordName})";

    /// <summary>
    /// InitPageControllers runs before anything else. The finally block sets _loaded even on the
    /// not-found return or when an exception is thrown.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        InitPageControllers();
        try
        {
            _kaigoLabel = c => NumberedCodeLabel.Resolve(_kaigoNames, c);
            _choseiLabel = c => NumberedCodeLabel.Resolve(_choseiNames, c);

            // A null or empty Code selects create mode.
            _isNew = string.IsNullOrEmpty(Code);
            // Options must load before the new-record defaults below, because those defaults take
            // the first code from each list.
            await LoadCalcMethodOptionsAsync();

            // 新規の計算方法の命名既定は「なし」(コードマスタの default 行に依存せず、選択肢先頭に寄せる)。
            if (_isNew)
            {
                // For example, if the option codes are ["A","B"] and the field is empty, the field
                // becomes "A". If loading failed and the list is empty, the field becomes "".
                if (string.IsNullOrEmpty(_work.Master.健組介護保険料調整方法))
                    _work.Master.健組介護保険料調整方法 = _kaigoCodes.FirstOrDefault() ?? "";
                if (string.IsNullOrEmpty(_work.Master.健組調整保険料調整方法))
                    _work.Master.健組調整保険料調整方法 = _choseiCodes.FirstOrDefault() ?? "";
                // The baseline is taken after the defaults are set, so the defaults do not count
                // as unsaved changes.
                SnapshotBaseline();
                RegisterGuards();
                return;
            }

            // When the record is missing, only a snackbar is shown. No snapshot is taken and no
            // guards are registered, so HasChanges stays false.
            var dto = await Service.GetAsync(TargetCode);
            if (dto is null)
            {
                SnackbarPresets.NotFound(Snackbar, "健保組合");
                return;
            }
            _work.LoadMaster(dto);

            // コード・名称基準でピン & 明細一覧の選択復元へ通知(系統②)。
            PinRecordIdentity(_work.Master.健保組合コード.Value, _work.Master.健保組合名称);

            // Rates are seeded after the master is loaded, and the baseline is taken only after
            // both.
            _work.Rates.Seed(await Service.GetRatesAsync(TargetCode));
            SnapshotBaseline();
            RegisterGuards();
        }
        finally
        {
            _loaded = true;
        }
    }

    /// <summary>
    /// Window keys are ensured and a pending error focus is handled on every render. The section
    /// spy is initialized only on the first render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await EnsureWindowKeysAsync();
        if (firstRender)
        {
            _selfRef ??= DotNetObjectReference.Create(this);
            await InitSectionSpyAsync(_selfRef);
        }
        await FocusFirstErrorIfRequestedAsync();
    }

    // ── セクション表示順序付きのエラーフィールド(正本 KenpoUnionValidation。FocusFirstError / エラーありで保存 の起点) ──
    protected override KenpoUnionErrorField? FirstErrorFieldInDisplayOrder =>
        KenpoUnionValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current);

    private Section _activeSection = Section.Basic;

    /// <summary>SubSectionSpy(共通JSの汎用コールバック経路)からのアクティブセクション通知。</summary>
    [JSInvokable]
    public Task OnActiveSection(string key)
    {
        // Any key other than "Rate" or "Unique" maps to Basic.
        var section = key switch
        {
            "Rate" => Section.Rate,
            "Unique" => Section.Unique,
            _ => Section.Basic,
        };
        // An unchanged section returns without re-rendering. InvokeAsync is needed because this
        // method is called from JS, outside the renderer's context.
        if (_activeSection == section) return Task.CompletedTask;
        _activeSection = section;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>先頭エラー項目(<see cref="FirstErrorFieldInDisplayOrder"/>)の所属セクションだけを展開して再描画で反映する。</summary>
    protected override bool ExpandSectionOfFirstError()
    {
        // Returns true only when it actually expanded a collapsed section. Any other section
        // value, or a section that is already open, returns false.
        var firstError = KenpoUnionValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current);
        if (firstError is null) return false;
        switch (KenpoUnionValidation.SectionOf(firstError.Value))
        {
            case KenpoUnionSection.Basic: if (_expBasic) return false; _expBasic = true; return true;
            case KenpoUnionSection.Unique: if (_expUnique) return false; _expUnique = true; return true;
            default: return false;
        }
    }

    /// <summary>
    /// Any exception is caught and shown as an info snackbar, including a duplicate code that makes
    /// ToDictionary throw. Fields assigned before the failure keep their new values, and the rest
    /// keep their previous ones.
    /// </summary>
    private async Task LoadCalcMethodOptionsAsync()
    {
        try
        {
            var kaigo = await CodeMaster.GetOptionsAsync("kaigo_adjust_method");
            var chosei = await CodeMaster.GetOptionsAsync("kenpo_union_adjust_method");
            _kaigoCodes = kaigo.Select(o => o.Code).ToList();
            _choseiCodes = chosei.Select(o => o.Code).ToList();
            _kaigoNames = kaigo.ToDictionary(o => o.Code, o => o.Name);
            _choseiNames = chosei.ToDictionary(o => o.Code, o => o.Name);
        }
        catch
        {
            Snackbar.Info("計算方法の選択肢取得に失敗しました。");
        }
    }

    /// <summary>左メニュークリック: セクションを展開してスクロールインビューする。</summary>
    private async Task GoToSection(Section section)
    {
        // The section is expanded and rendered before scrolling, so the target element is open
        // when ScrollIntoViewAsync runs.
        _activeSection = section;
        switch (section)
        {
            case Section.Basic: _expBasic = true; break;
            case Section.Rate: _expRate = true; break;
            case Section.Unique: _expUnique = true; break;
        }
        await InvokeAsync(StateHasChanged);
        // The default arm covers Unique.
        ElementReference target = section switch
        {
            Section.Basic => _secBasic,
            Section.Rate => _secRate,
            _ => _secUnique,
        };
        await ScrollIntoViewAsync(target);
    }

    // ── 基本情報 郵便番号→住所 の入力域 ──
    protected override string WindowTitle => SubWindowTitle.Detail("健康保険組合詳細", null,
        _isNew ? null : SubWindowTitle.Entity(PinnedRecordCode, PinnedRecordName));

    /// <summary>
    /// These overrides connect the base class's postal-code and address input logic to the fields
    /// of _work.Master.
    /// </summary>
    protected override string MasterPostalCode { get => _work.Master.郵便番号; set => _work.Master.郵便番号 = value; }
    protected override string MasterPrefectureCode { get => _work.Master.都道府県コード; set => _work.Master.都道府県コード = value; }
    protected override string MasterAddress1 { get => _work.Master.住所1; set => _work.Master.住所1 = value; }
    protected override string MasterAddress2 { get => _work.Master.住所2; set => _work.Master.住所2 = value; }
    protected override KenpoUnionErrorField PostalCodeField => KenpoUnionErrorField.PostalCode;
    protected override KenpoUnionErrorField Address2Field => KenpoUnionErrorField.Address2;

    // ── 料率カード(折りたたみセクション内)。表示は適用開始日の降順 ──
    private IEnumerable<(SyahoRateViewDto Card, bool Deleted)> OrderedCards()
        => _work.Rates.DisplayRows().OrderByDescending(x => x.Card.適用開始日);

    /// <summary>
    /// Unsaved cards are keyed by "n" plus the start date, and saved ones by "s" plus the sequence,
    /// so seq 5 gives "s5". The prefixes keep the two key spaces from colliding.
    /// </summary>
    private static string CardKey(SyahoRateViewDto card)
        => card.健保組合料率SEQ.IsUnset() ? "n" + card.適用開始日 : "s" + card.健保組合料率SEQ!.Value;

    /// <summary>
    /// A card with a null start date is reported as "".
    /// </summary>
    protected override IEnumerable<string> RateCardStarts => _work.Rates.Cards.Select(c => c.適用開始日 ?? "");

    /// <summary>
    /// The baseline signature is taken after the subtotals are recalculated, so that recalculation
    /// does not count as an edit.
    /// </summary>
    private async Task OpenNewRate()
    {
        _editIsNew = true;
        _rateValidation.Reset();
        _edStart = NewCardDefaultStart();
        _edSeq = KenpoUnionRateSeq.Unset;
        _edOriginalStart = _edStart;
        _edEmp = new SyahoRateBurden();
        _edOwn = new SyahoRateBurden();
        _edEmp.RecalcSubtotal();
        _edOwn.RecalcSubtotal();
        _edBaselineSig = RateEditSig();
        await ShowRateModalAsync();
    }

    /// <summary>
    /// The burdens are cloned, so dialog edits reach the card only through TrySaveRate.
    /// </summary>
    private async Task OpenExistingRate(SyahoRateViewDto card)
    {
        _editIsNew = false;
        _rateValidation.Reset();
        _edStart = card.適用開始日 ?? "";
        _edSeq = card.健保組合料率SEQ;
        _edOriginalStart = _edStart;
        _edEmp = card.従業員.Clone();
        _edOwn = card.事業主.Clone();
        _edEmp.RecalcSubtotal();
        _edOwn.RecalcSubtotal();
        _edBaselineSig = RateEditSig();
        await ShowRateModalAsync();
    }

    /// <summary>料率ダイアログ編集状態の署名(クライアント専用。業務parity対象外)。基準シグネチャは開く直後に取る。</summary>
    protected override string RateEditSig() => string.Join("|", _edStart, _edEmp.Sig(), _edOwn.Sig());

    /// <summary>
    /// Opens the rate dialog and waits until it closes, whatever the route. The dialog's OK, delete
    /// and discard paths decide whether the card list changes.
    /// </summary>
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
            Width = KenpoUnionRateGrid.ModalWidth,
            BackdropClick = true,
            EnterNav = true,
            OnCancel = ConfirmDiscardRateEditAsync,
            // OK は検証を通ったときだけ閉じる。重複期間は blur が来ていなくても入力元に事前検査で止める。
            OnConfirmGuard = async () =>
            {
                // HasInvalidDatesAsync may be null. When it is set and reports invalid dates, the
                // dialog stays open before TrySaveRate runs.
                var check = _rateValidation.HasInvalidDatesAsync;
                if (check is not null && await check())
                {
                    SnackbarPresets.ErrorInputInvalid(Snackbar);
                    return false;
                }
                // TrySaveRate's result decides whether OK closes the dialog.
                return TrySaveRate();
            },
        };
        // The delete button appears only for existing cards. It buffers the deletion under the
        // original start date and returns true so the dialog closes.
        if (!_editIsNew)
        {
            options.LeftButtonText = "削除";
            options.LeftButtonColor = Color.Error;
            // A tab index of -1 keeps the delete button out of keyboard tab order.
            options.LeftButtonTabIndex = -1;
            options.OnLeftButton = () =>
            {
                BufferDelete(_edSeq, _edOriginalStart);
                return Task.FromResult(true);
            };
        }

        // 表示中のダイアログとの受け渡し口。閉じる経路を問わず親ページから参照できるよう保持する。
        var bridge = new NsModalDelegationBridge();
        // The dialog receives the same _edEmp and _edOwn objects and edits them in place. The
        // start date flows back through StartChanged.
        var modalParams = new Dictionary<string, object?>
        {
            ["Emp"] = _edEmp,
            ["Own"] = _edOwn,
            ["IsNew"] = _editIsNew,
            ["Start"] = _edStart,
            ["StartChanged"] = EventCallback.Factory.Create<string>(this, s => _edStart = s),
            ["Wareki"] = _wareki,
            ["Validation"] = _rateValidation,
            ["CloseBridge"] = bridge,
            // 却下(ESC/背景クリック/キャンセル)時の確認。
            ["OnRequestDiscard"] = ConfirmDiscardRateEditAsync,
        };

        // The bridge is exposed only while the dialog is open. The finally block clears it even if
        // ShowAsync throws.
        _activeModalCloseBridge = bridge;
        try
        {
            await NsModal.ShowAsync<Nsc002RateModalBody>(options, modalParams);
        }
        finally
        {
            _activeModalCloseBridge = null;
        }
        // Re-renders after close so card changes appear, then moves focus back near the add
        // button. Any JS failure is ignored.
        StateHasChanged();
        try
        {
            await JS.InvokeVoidAsync("nsForm.focusNavAfterSelector", _pageRoot, ".cmn-rate-add-btn");
        }
        catch { }
    }

    /// <summary>料率ダイアログの OK。依存項目込みの整合検査 → カードへ反映(整合NG・期間未入力は閉じない)。</summary>
    private bool TrySaveRate()
    {
        // Checks run in this order: date format, then duplicate start, then rate values, then
        // empty date. The card is written only when every check passes.
        var warnings = new List<string>();
        string? dateError = null;

        // (1) 適用開始日(書式・当月末超過 → 重複)。空は未入力扱い。
        var dateEmpty = string.IsNullOrWhiteSpace(_edStart);
        // An empty date skips the date checks, but the rates are still validated.
        if (!dateEmpty)
        {
            dateError = KenpoUnionValidation.ValidateApplyStartDate(_edStart);
            // The duplicate check excludes the card being edited, identified by its seq and its
            // original start date.
            if (dateError is null && _work.Rates.HasDuplicateStart(_edStart, _edSeq, _edOriginalStart))
                dateError = SyahoRateHistory.DuplicatePeriodMessage;
        }

        // (2) 数値域外 / ルール違反は保存せず赤警告の対象
        var rateProblem = KenpoUnionValidation.ValidateRates(KenpoUnionValidation.BurdenRates(_edEmp).Concat(KenpoUnionValidation.BurdenRates(_edOwn)));
        if (rateProblem is not null) warnings.Add(rateProblem);

        // Any rate warning or date error keeps the dialog open with the messages shown.
        if (warnings.Count > 0 || dateError is not null)
        {
            _rateValidation.Set([], warnings, dateError);
            SnackbarPresets.ErrorInputInvalid(Snackbar);
            return false; // ダイアログは閉じない(赤警告を出して入力元で直させる)
        }
        // Earlier warnings are cleared before the empty-date check, so an empty date is reported
        // only by the snackbar.
        _rateValidation.Set([], [], null);

        // 期間未確定は保存しない(OK で閉じない。明細一覧と同じく未入力は保存させない)。
        if (dateEmpty)
        {
            SnackbarPresets.ErrorInputInvalid(Snackbar);
            return false;
        }

        // Fresh clones keep the stored card from sharing burden objects with the dialog's working
        // copies.
        var card = new SyahoRateViewDto
        {
            健保組合料率SEQ = _edSeq,
            適用開始日 = _edStart,
            従業員 = _edEmp.Clone(),
            事業主 = _edOwn.Clone(),
        };
        _work.Rates.AddOrReplace(card, _edSeq, _edOriginalStart);
        // When the start date changed, the expansion entry kept under the old start is removed.
        if (_edOriginalStart != _edStart)
            _expanded.Remove(_edOriginalStart);
        // Selects the card under its new start date.
        _selectedStart = _edStart;
        return true;
    }

    private void DeleteRateFromCard(SyahoRateViewDto card)
        => BufferDelete(card.健保組合料率SEQ, card.適用開始日 ?? "");

    /// <summary>
    /// When MarkDeleted reports false, nothing changes. Otherwise the card's expansion entry is
    /// dropped, and the selection is cleared if it pointed at this card.
    /// </summary>
    private void BufferDelete(KenpoUnionRateSeq seq, string start)
    {
        if (!_work.Rates.MarkDeleted(seq, start)) return;
        _expanded.Remove(start);
        if (_selectedStart == start) _selectedStart = null;
    }

    /// <summary>
    /// Undoes a buffered deletion for the card.
    /// </summary>
    private void RestoreRate(SyahoRateViewDto card) => _work.Rates.Restore(card);

    /// <summary>
    /// Clearing the deleted list makes the new baseline start with no pending deletions.
    /// </summary>
    private void SnapshotBaseline()
    {
        _snapshot = KenpoUnionEditSnapshot.Take(_work.Master, _work.Rates.Cards);
        _work.Rates.ClearDeleted();
    }

    /// <summary>行うべき更新の有無(直接編集・料率カードの追加/変更/削除のいずれか)。保存可否と未保存判定に使う。</summary>
    private bool HasChanges() => _snapshot?.HasChanges(_work.Master, _work.Rates.Cards) == true;

    /// <summary>
    /// Uses the same snapshot comparison as the save check, so both agree on what counts as a
    /// change.
    /// </summary>
    public override bool HasUnsavedChanges => HasChanges();

    /// <summary>
    /// Releases the window keys, the section spy and the JS reference, then unregisters the guards.
    /// </summary>
    public void Dispose()
    {
        DisposeWindowKeys();
        DisposeSectionSpy();
        _selfRef?.Dispose();
        UnregisterGuards();
    }

    // ── カード単位の編集痕跡 / 料率行→カード列の対応 ──
    private bool IsDirtyCard(SyahoRateViewDto c) => _snapshot?.IsCardDirty(c) == true;

    /// <summary>
    /// Returns the "kr-dirty" CSS class or null. A card that has no baseline under its seq, such as
    /// a newly added one, is dirty in every cell.
    /// </summary>
    private string? CellDirty(SyahoRateViewDto card, Func<SyahoRateViewDto, decimal> select)
    {
        if (_snapshot is null) return null;
        var baseline = _snapshot.BaselineCard(card.健保組合料率SEQ);
        if (baseline is null) return "kr-dirty";
        return select(card) != select(baseline) ? "kr-dirty" : null;
    }

    /// <summary>
    /// Owner and employee rows read their own burden. Any other row sums both, so 4.5 for the
    /// employee plus 4.5 for the owner gives 9.0.
    /// </summary>
    private static Func<SyahoRateViewDto, decimal> RateSelector(KenpoUnionRateCell cell) => cell.Row switch
    {
        KenpoUnionRateRow.事業主 => card => KenpoUnionRateGrid.ValueOf(card.事業主, cell.Item),
        KenpoUnionRateRow.従業員 => card => KenpoUnionRateGrid.ValueOf(card.従業員, cell.Item),
        _ => card => KenpoUnionRateGrid.ValueOf(card.従業員, cell.Item) + KenpoUnionRateGrid.ValueOf(card.事業主, cell.Item),
    };

    // ── 保存 ──
    protected override bool HasAnyRateCardError => _work.Rates.HasAnyCardError;
    protected override int RateCardCount => _work.Rates.Cards.Count;

    /// <summary>カードの適用開始日が基準時点から変わっているか(タイトルの変更表示に使う)。</summary>
    private bool StartTitleDirty(SyahoRateViewDto card) => _snapshot is not null && _snapshot.IsStartDirty(card);

    /// <summary>
    /// Create sends the master DTO together with every current card.
    /// </summary>
    protected override Task CreateCoreAsync() => Service.CreateAsync(_work.Master.ToDto(), _work.Rates.Cards);
    /// <summary>
    /// Update targets the opened code (TargetCode), while the request itself carries the edited
    /// code.
    /// </summary>
    protected override Task UpdateCoreAsync() => Service.UpdateAsync(TargetCode, BuildUpdateRequest());
    protected override bool IsCodeDuplicateException(Exception ex) => ex is KenpoUnionCodeDuplicateException;
    protected override string MasterChangedKey => "KenpoUnion";
    protected override string DeleteTargetLabel => "健保組合";
    protected override Task DeleteCoreAsync() => Service.DeleteAsync(TargetCode);

    /// <summary>
    /// Assumes the snapshot has been taken. RateChanges is null when no card differs from the
    /// baseline, so rates are sent only when something changed.
    /// </summary>
    private UpdateKenpoUnionRequest BuildUpdateRequest()
    {
        var ratesDirty = _snapshot!.RatesDirty(_work.Rates.Cards);
        return new UpdateKenpoUnionRequest
        {
            ChangedFields = _snapshot!.ChangedFields(_work.Master),
            健保組合コード = KenpoUnionCode.FromInput(_work.Master.健保組合コード.Value),
            健保組合名称 = _work.Master.健保組合名称,
            保険者番号 = _work.Master.保険者番号,
            都道府県コード = _work.Master.都道府県コード,
            郵便番号 = _work.Master.郵便番号,
            住所1 = _work.Master.住所1,
            住所2 = _work.Master.住所2,
            電話番号 = _work.Master.電話番号,
            FAX番号 = _work.Master.FAX番号,
            健組介護保険料調整方法 = _work.Master.健組介護保険料調整方法,
            健組調整保険料調整方法 = _work.Master.健組調整保険料調整方法,
            メモ = _work.Master.メモ,
            資格取得届名称 = _work.Master.資格取得届名称,
            資格喪失届名称 = _work.Master.資格喪失届名称,
            算定基礎届名称 = _work.Master.算定基礎届名称,
            月額変更届名称 = _work.Master.月額変更届名称,
            賞与支払届名称 = _work.Master.賞与支払届名称,
            被扶養者異動届名称 = _work.Master.被扶養者異動届名称,
            RateChanges = ratesDirty ? BuildRateChanges() : null,
        };
    }

    /// <summary>追加カード・変更カード・削除予定 SEQ のみを送る(無変更カードは送らない)。</summary>
    private SaveSyahoRateChanges BuildRateChanges()
    {
        // A card with an unset seq is an add. A saved card is sent as an update only if it is
        // dirty, and unchanged saved cards are skipped. Deletions come from the buffered deleted
        // seqs.
        var adds = new List<SaveSyahoRateRequest>();
        var updates = new List<SaveSyahoRateRequest>();
        foreach (var c in _work.Rates.Cards)
        {
            if (c.健保組合料率SEQ.IsUnset()) adds.Add(ToRateRequest(c));
            else if (_snapshot!.IsCardDirty(c)) updates.Add(ToRateRequest(c));
        }
        return new SaveSyahoRateChanges
        {
            Adds = adds,
            Updates = updates,
            DeleteSeqs = _work.Rates.DeletedSeqs().ToList(),
        };
    }

    /// <summary>
    /// The request reuses the card's burden objects rather than copying them.
    /// </summary>
    private static SaveSyahoRateRequest ToRateRequest(SyahoRateViewDto c) => new()
    {
        健保組合料率SEQ = c.健保組合料率SEQ,
        適用開始日 = c.適用開始日,
        従業員 = c.従業員,
        事業主 = c.事業主,
    };

    // ── KenpoUnionCode の正本検査に乗せる土台(ICodeDetailValidatablePage 実装) ──
    protected override KenpoUnionErrorField CodeField => KenpoUnionErrorField.Code;
    protected override string CodeDuplicateMessage => KenpoUnionValidation.CodeDuplicateMessage;
    protected override string CurrentCodeValue => _work.Master.健保組合コード.Value;
    /// <summary>
    /// Checks the edited code, not TargetCode.
    /// </summary>
    protected override async Task<bool> ExistsOnServerAsync() => await Service.GetAsync(_work.Master.健保組合コード) is not null;
    /// <summary>
    /// Full validation applies the same code-range rule as the blur checks.
    /// </summary>
    protected override bool Validate() => ReportFieldErrors(KenpoUnionValidation.ValidateAllDetailed(_work.Master, EnforcesCodeRange));

    // ── ファイル出力(形式選択 I/O + 失敗導線) ──
    protected override async Task ExportProcess()
    {
        // Exports only the record being edited. The completion snackbar appears only when the
        // export reports success.
        if (await ExportService.ExportWithFormatChoiceAsync([_work.Master.ToDto()], KenpoUnionExport.Definition, "健康保険組合詳細"))
            SnackbarPresets.ExportCompleted(Snackbar);
    }

    /// <summary>ファイル取込(1行モード): 列定義 <see cref="KenpoUnionImport.Fields"/> で 1 行を読み込み、
    /// <see cref="DetailImportController"/> の照合を経て、値のある項目だけを編集中のマスタへ反映する。</summary>
    internal async Task HandleImportClick()
    {
        // The controller handles the file dialog, messages and mapping. A null result at either
        // step means nothing is applied.
        var importController = new DetailImportController(FileOpen, Snackbar, MsgBox, ImportMapper);
        var opened = await importController.OpenFileAsync();
        if (opened is null) return;

        // Row codes are canonicalized with FromInput before they are compared with TargetCode, and
        // create versus edit mode is passed in for matching.
        var result = await importController.LoadAsync<KenpoUnionImportRowDto>(opened, KenpoUnionImport.Fields,
            row => KenpoUnionCode.FromInput(row.健保組合コード).Value,
            "健保組合コード", KenpoUnionFields.Code.Display, _isNew, TargetCode.Value);
        if (result is null) return;

        var patch = result.Row;
        // 郵便番号のハイフン除去・都道府県の正規化。CSV側が空欄(null)の項目は上書きしない。
        patch.郵便番号 = patch.郵便番号?.Replace("-", "");
        patch.都道府県コード = CmnFormat.NormalizePrefecture(patch.都道府県コード);
        if (patch.健保組合コード is not null) _work.Master.健保組合コード = KenpoUnionCode.FromInput(patch.健保組合コード);
        if (patch.健保組合名称 is not null) _work.Master.健保組合名称 = patch.健保組合名称;
        if (patch.保険者番号 is not null) _work.Master.保険者番号 = patch.保険者番号;
        if (patch.都道府県コード is not null) _work.Master.都道府県コード = patch.都道府県コード;
        if (patch.郵便番号 is not null) _work.Master.郵便番号 = patch.郵便番号;
        if (patch.住所1 is not null) _work.Master.住所1 = patch.住所1;
        if (patch.住所2 is not null) _work.Master.住所2 = patch.住所2;
        if (patch.電話番号 is not null) _work.Master.電話番号 = patch.電話番号;
        if (patch.FAX番号 is not null) _work.Master.FAX番号 = patch.FAX番号;
        if (patch.健組介護保険料調整方法 is not null) _work.Master.健組介護保険料調整方法 = patch.健組介護保険料調整方法;
        if (patch.健組調整保険料調整方法 is not null) _work.Master.健組調整保険料調整方法 = patch.健組調整保険料調整方法;
        // Imported columns 01 to 06 map in order to the six notification-name fields.
        if (patch.健組固有項目01 is not null) _work.Master.資格取得届名称 = patch.健組固有項目01;
        if (patch.健組固有項目02 is not null) _work.Master.資格喪失届名称 = patch.健組固有項目02;
        if (patch.健組固有項目03 is not null) _work.Master.算定基礎届名称 = patch.健組固有項目03;
        if (patch.健組固有項目04 is not null) _work.Master.月額変更届名称 = patch.健組固有項目04;
        if (patch.健組固有項目05 is not null) _work.Master.賞与支払届名称 = patch.健組固有項目05;
        if (patch.健組固有項目06 is not null) _work.Master.被扶養者異動届名称 = patch.健組固有項目06;
        if (patch.メモ is not null) _work.Master.メモ = patch.メモ;

        // Notifies the controller only after every non-null field has been applied.
        importController.NotifyApplied(result.Match);
    }
}
