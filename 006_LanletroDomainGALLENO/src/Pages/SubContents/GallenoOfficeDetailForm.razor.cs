/*
 * Edits one office record held in the parent-owned OfficeDetailWork through six collapsible
 * sections, and reports save, delete, cancel and copy to the parent through callbacks.
 * OnInitializedAsync fills dropdown lists from the warmed static master cache and renders once. It
 * then fetches three candidate lists from OfficeService in parallel and canonicalises Work's
 * candidate references against them. A completed postal code triggers an address lookup that fills
 * the address block, shows a no-match error or opens a search sub-window. Script interop registers
 * window keys, scrolls to sections and runs a scroll spy that reports the visible section;
 * DisposeAsync undoes all of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.GALLENO.Pages.SubContents.Sections;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Components.ContextMenu;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Import;
using Lanletro.Shared.ManualMode;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.AddressSearch;
using Lanletro.Shared.Services.CodeMaster;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.PensionOfficeSearch;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Services.TaxOfficeSearch;
using Lanletro.Shared.ValueObjects;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Shared.Export;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>事業所の詳細入力フォーム。<see cref="IsNew"/> で新規/編集を切り替え、保存/削除/キャンセルは親へ通知する。
/// 6 セクションのアコーディオン構成。</summary>
public partial class GallenoOfficeDetailForm : ComponentBase, IAsyncDisposable
{
    /// <summary>ヘルプのページキー。</summary>
    private const string HelpPage = "NSJ100";

    /// <summary>
    /// Captured from the NsInlineEditScope that wraps all six sections. It is null until that scope
    /// first renders, so HasOpenInlineEdit reports false and FlushInlineEditsAsync completes with
    /// true, letting a save go ahead, before then.
    /// </summary>
    private Lanletro.Shared.Components.Grid.NsInlineEditScope? _inlineEditScope;
    /// <summary>
    /// Captured from the NsDateValidationScope around the accordion. Until capture,
    /// HasIncompleteDatesAsync reports false, so an early save check sees no incomplete dates.
    /// </summary>
    private NsDateValidationScope? _dateScope;
    /// <summary>
    /// Wrapper div of each section, captured while rendering. SectionElement maps an OfficeSection
    /// to one of these for scrolling and focusing. The wrapper sits outside the collapsible
    /// component, so the reference stays valid while the section is collapsed.
    /// </summary>
    private ElementReference _secBasic;
    private ElementReference _secSetting;
    private ElementReference _secPaid;
    private ElementReference _secShaho;
    private ElementReference _secRouho;
    private ElementReference _secContract;
    /// <summary>
    /// Snapshot of the InitialSection parameter taken once in OnInitializedAsync. Later changes to
    /// the parameter do not trigger another jump. While it is non-null, HasInitialSection keeps
    /// NsInitialFocus inactive so the jump's own focus wins.
    /// </summary>
    private OfficeSection? _initialSection;
    /// <summary>
    /// Guards the one-time jump in OnAfterRenderAsync. It is set before the awaits there, so a
    /// re-render that happens during the jump does not start a second one.
    /// </summary>
    private bool _initialSectionApplied;
    // 初期セクションへのジャンプが要求されているか（その間は初期フォーカスをジャンプに任せる）
    private bool HasInitialSection => _initialSection is not null;
    /// <summary>
    /// The scrolling div (class jgyof-scroll). It is the root passed to the focus helpers, so field
    /// selectors resolve inside the form. It is exposed to the parent as FormRoot.
    /// </summary>
    private ElementReference _formRoot;
    /// <summary>
    /// The outermost div. It is handed to nsForm.initWindowKeys and nsForm.disposeWindowKeys, and
    /// both calls must receive the same reference.
    /// </summary>
    private ElementReference _pageRoot;
    /// <summary>
    /// Child section components captured by the render tree. Each is null until its section has
    /// rendered, which is why every member that delegates to them uses ?. and a fallback value.
    /// </summary>
    private GallenoOfficeBasicSection? _basicSection;
    private GallenoOfficePaidLeaveSection? _paidLeaveSection;
    private GallenoOfficeLaborInsuranceSection? _rouhoSection;
    /// <summary>
    /// Era flags, one per date input in the child sections, each bound two-way. A single field can
    /// be flipped on its own, but initialisation and ToggleEra set all seven to _isJapanese
    /// together.
    /// </summary>
    private bool _jpRep;
    private bool _jpFounded;
    private bool _jpKenpo;
    private bool _jpKonen;
    private bool _jpKenkumi;
    private bool _jpKikin;
    private bool _jpContract;
    /// <summary>
    /// Becomes true only after nsForm.initWindowKeys succeeds. OnAfterRenderAsync retries the
    /// registration after every render until it succeeds, and DisposeAsync unregisters only when
    /// this is true.
    /// </summary>
    private bool _winKeysInited;
    /// <summary>
    /// Created on the first render and passed to the scroll spy so script can call OnActiveSection.
    /// DisposeAsync releases it after the spy is removed.
    /// </summary>
    private DotNetObjectReference<GallenoOfficeDetailForm>? _selfRef;
    /// <summary>
    /// Assigned by InitZipAutoFillTargets before the first await in OnInitializedAsync. The first
    /// render reads _officeZip.Searching and _repZip.Searching, so they must exist by then despite
    /// the default! placeholder.
    /// </summary>
    private ZipAutoFillTarget _officeZip = default!;
    private ZipAutoFillTarget _repZip = default!;

    /// <summary>
    /// When true, the delete button is not rendered, the copy button is disabled with its own
    /// tooltip, and the window title omits the office code and name.
    /// </summary>
    [Parameter] public bool IsNew { get; set; }
    /// <summary>
    /// Passed to every sub-window as its owner and built into the single-instance keys. Each owner
    /// window therefore gets its own address, pension office and tax office search windows.
    /// </summary>
    [Parameter] public Guid OwnerWindowId { get; set; }
    [Parameter] public EventCallback OnSave { get; set; }
    [Parameter] public EventCallback OnDelete { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }
    [Parameter] public EventCallback OnCopy { get; set; }
    [Parameter] public bool IsAdmin { get; set; }
    [Parameter] public bool HasPermissionStash { get; set; }
    [Parameter] public EventCallback OnOpenPermission { get; set; }
    [Parameter] public EventCallback<string> OnOpenGiveSetting { get; set; }
    [Parameter] public EventCallback<OfficeSection> OnActiveSectionChanged { get; set; }
    /// <summary>
    /// Read once into _initialSection during initialisation. Setting it on a later parameter update
    /// has no effect on this instance.
    /// </summary>
    [Parameter] public OfficeSection? InitialSection { get; set; }
    [Parameter] public EventCallback OnInitialSectionApplied { get; set; }

    /// <summary>
    /// Edited in place by this component and by every section it renders. The zip targets and
    /// dialog callbacks read the Work property at call time, so they follow a replaced instance.
    /// </summary>
    [Parameter, EditorRequired] public OfficeDetailWork Work { get; set; } = new();

    /// <summary>詳細の読み込み完了状態。false の間は初期フォーカスを行わない。</summary>
    [Parameter] public bool Loaded { get; set; } = true;

    /// <summary>
    /// Supplies the copy-in-progress flag and its change event. The subscription made in
    /// OnInitializedAsync is removed in DisposeAsync.
    /// </summary>
    [Inject] private IGallenoCopyNotificationCoordinator GallenoCopyNotifications { get; set; } = default!;
    [Inject] private IImportBindingMapper ImportMapper { get; set; } = default!;
    [Inject] private IFileOpenService FileOpen { get; set; } = default!;
    [Inject] private IManualDisplayMode ManualDisplay { get; set; } = default!;
    [Inject] private ISubWindowService SubWindow { get; set; } = default!;
    [Inject] private ILaunchService LaunchService { get; set; } = default!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
    [Inject] private IExportService ExportService { get; set; } = default!;
    [Inject] private ISnackbarService Snackbar { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IAddressSearchService AddressSearch { get; set; } = default!;
    [Inject] private IOfficeService OfficeService { get; set; } = default!;
    [Inject] private IStaticMasterCache MasterCache { get; set; } = default!;

    /// <summary>
    /// Each dropdown has a code list and a label function. The lists start empty and the labels
    /// echo the code, so the form can render before any master data loads. The load methods replace
    /// these fields with new instances rather than mutating them.
    /// </summary>
    private List<string> _bizTypeCodes = new();
    private Func<string, string> _bizTypeLabel = c => c;
    private List<string> _prefCodes = new();
    private Func<string, string> _prefLabel = c => c;
    private List<string> _kyCalcCodes = new();
    private Func<string, string> _kyCalcLabel = c => c;
    private List<string> _payInputCodes = new();
    private Func<string, string> _payInputLabel = c => c;
    private List<string> _deptUseCodes = new();
    private Func<string, string> _deptUseLabel = c => c;
    private List<string> _nenchoCodes = new();
    private Func<string, string> _nenchoLabel = c => c;
    private List<string> _incomeTaxCodes = new();
    private Func<string, string> _incomeTaxLabel = c => c;
    private List<string> _specGallenoCodes = new();
    private Func<string, string> _specGallenoLabel = c => c;
    private List<string> _rosaiCodes = new();
    private Func<string, string> _rosaiLabel = c => c;
    private List<string> _kenpoTekiyoCodes = new();
    private Func<string, string> _kenpoTekiyoLabel = c => c;
    private List<string> _konenTekiyoCodes = new();
    private Func<string, string> _konenTekiyoLabel = c => c;
    private List<string> _koushinWayCodes = new();
    private Func<string, string> _koushinWayLabel = c => c;
    private List<string> _fuyoDayCodes = new();
    private Func<string, string> _fuyoDayLabel = c => c;
    private List<string> _kijunbiCodes = new();
    private Func<string, string> _kijunbiLabel = c => c;
    private List<string> _hasuCodes = new();
    private Func<string, string> _hasuLabel = c => c;
    private List<string> _hasuSiteiCodes = new();
    private Func<string, string> _hasuSiteiLabel = c => c;
    private List<string> _kaigoCodes = new();
    private Func<string, string> _kaigoLabel = c => c;
    private List<string> _kojoMCodes = new();
    private Func<string, string> _kojoMLabel = c => c;
    private List<string> _koyoJigyoCodes = new();
    private Func<string, string> _koyoJigyoLabel = c => c;
    private List<string> _hasuKoyoCodes = new();
    private Func<string, string> _hasuKoyoLabel = c => c;
    /// <summary>
    /// Unlike the other lists, these two hold SEQ strings produced by ApplyOptions, not master
    /// codes. CandidateSeqCanonicalizer receives them to bring Work's stored references into the
    /// same form.
    /// </summary>
    private List<string> _kenpoUnionCodes = new();
    private Func<string, string> _kenpoUnionLabel = c => c;
    private List<string> _kikinOrgCodes = new();
    private Func<string, string> _kikinOrgLabel = c => c;
    /// <summary>
    /// Labour insurance office-union candidates, kept as option objects and passed unchanged to the
    /// labour insurance section. The list is empty until the candidate fetch finishes or fails.
    /// </summary>
    private IReadOnlyList<OfficeCodeOption<JimuUnionSeq>> _rouhoJimuUnions = Array.Empty<OfficeCodeOption<JimuUnionSeq>>();

    /// <summary>
    /// Every section starts expanded. GoToSectionAsync only ever sets these flags to true; a
    /// section is collapsed only through the two-way ExpandedChanged binding in the render tree.
    /// </summary>
    private bool _expBasic = true;
    private bool _expSetting = true;
    private bool _expPaid = true;
    private bool _expShaho = true;
    private bool _expRouho = true;
    private bool _expContract = true;

    /// <summary>
    /// Shared field error map handed to the basic, payroll, social insurance and labour insurance
    /// sections. Blur validation, the address lookup and the dialog callbacks write to it, and it
    /// is public so the parent can too.
    /// </summary>
    public FieldErrorState<OfficeDetailField> FieldErrors { get; } = new();

    /// <summary>
    /// Master era setting, read from Work.Setting.日付入力形式 during initialisation. ToggleEra writes it
    /// back as "1" for Japanese era and "2" for Western.
    /// </summary>
    private bool _isJapanese = true;
    /// <summary>
    /// Filled in OnInitializedAsync because the click handlers close over instance services.
    /// </summary>
    private List<NsContextMenuItemData> _printMenuItems = new();

    /// <summary>
    /// The two yes/no maps use opposite codes for the same label: here "0" is する, while
    /// _kurikoshiOpts stores する under "1". One map cannot stand in for the other without inverting
    /// stored values.
    /// </summary>
    private static readonly Dictionary<string, string> _suruShinaiOpts = new() { ["0"] = "する", ["1"] = "しない" };
    private static readonly Dictionary<string, string> _kurikoshiOpts = new() { ["1"] = "する", ["0"] = "しない" };
    private static readonly Dictionary<string, string> _kanriboOpts = new() { ["1"] = "作成する", ["2"] = "作成しない" };
    /// <summary>
    /// Keys are unpadded strings, "1" to "12", with labels such as "4月" for key "4".
    /// </summary>
    private static readonly Dictionary<string, string> _monthOpts = Enumerable.Range(1, 12).ToDictionary(i => i.ToString(), i => $"{i}月");
    private static readonly Dictionary<string, string> _seiritsuOpts = new() { ["0"] = "非加入", ["1"] = "個別", ["2"] = "事務組合" };
    private static readonly Dictionary<string, string> _rouhoTekiyoOpts = new() { ["1"] = "両保険成立", ["2"] = "労災のみ", ["3"] = "雇用保険のみ" };
    private static readonly Dictionary<string, string> _rouhoCalcOpts = new() { ["1"] = "賃金集計より算出", ["2"] = "請負金額より算出" };

    /// <summary>セクション一覧(セクション・見出し・1 文字略称)。</summary>
    public static readonly IReadOnlyList<(OfficeSection Section, string FullLabel, string IconGlyph)> Sections =
    [
        (OfficeSection.Basic, "基本情報", "基"),
        (OfficeSection.Setting, "給与情報", "給"),
        (OfficeSection.Paid, "有給情報", "有"),
        (OfficeSection.Shaho, "社会保険", "社"),
        (OfficeSection.Rouho, "労働保険", "労"),
        (OfficeSection.Contract, "契約情報", "契"),
    ];

    /// <summary>
    /// Shared by all five print menu items. Each item launches its target only when this dialog
    /// returns Yes. The message is raw markup so that the &lt;br&gt; produces a line break.
    /// </summary>
    private static readonly Lanletro.Shared.Models.MessageBoxOptions LegacyPrintConfirmOptions = new()
    {
        Type = MessageBoxType.Confirm,
        Title = "確認",
        Message = new MarkupString("この印刷メニューでは旧システムのデータを参照します。<br>Lunomaで登録・変更した内容は反映されませんので、ご注意ください。"),
        YesButtonText = "OK",
        CancelButtonText = "キャンセル",
    };

    /// <summary>インライン編集中で未確定の行があるか。</summary>
    public bool HasOpenInlineEdit => _inlineEditScope?.HasUnsavedEdit ?? false;

    /// <summary>保存開始前に開いているインライン編集を確定する。
    /// 戻り値 false は中止シグナル。</summary>
    public Task<bool> FlushInlineEditsAsync() => _inlineEditScope?.TryLeaveAllAsync() ?? Task.FromResult(true);

    /// <summary>未完成の日付入力があるか。</summary>
    public Task<bool> HasIncompleteDatesAsync() => _dateScope?.HasIncompleteAsync() ?? Task.FromResult(false);

    /// <summary>入力要素のフォーカス離脱(blur)で単項目検証する。fieldName は
    /// OfficeDetailField の名称。blur 検証の対象外の項目は何もしない。</summary>
    private void OnFieldBlur(string fieldName)
    {
        // Only names that parse as an OfficeDetailField take part. The parse is case-sensitive, so
        // "postalcode" does not match PostalCode and is ignored.
        if (!Enum.TryParse<OfficeDetailField>(fieldName, out var field)) return;
        // Fields not flagged for blur validation keep their current errors unchanged here; they
        // are checked elsewhere.
        if (!OfficeValidation.ValidatesOnBlur(field)) return;
        RevalidateField(field);
        StateHasChanged();
    }

    /// <summary>単項目を再検証して結果をエラーマップへ反映する。</summary>
    internal void RevalidateField(OfficeDetailField field)
    {
        // Replaces the field's errors with whatever ValidateField returns for the current Work. A
        // fresh context is built on each call so that IsHoujin and the round-up visibility follow
        // the latest input.
        FieldErrors.Set(field, OfficeValidation.ValidateField(field, Work, BuildValidationContext()).ToArray());
    }

    /// <summary>フォーム検証に使う条件集合を組み立てる。</summary>
    public OfficeDetailValidationContext BuildValidationContext() => new()
    {
        IsHoujin = IsHoujin,
        ShowSyahoInfo = OfficeValidation.ShowSyahoInfo(Work.Syaho),
        ShowRoundUpSenKenpo = OfficeVisibility.HasuKenkoSiteiKiriage(VisibilitySource),
        ShowRoundUpSenKonen = OfficeVisibility.HasuKonenSiteiKiriage(VisibilitySource),
        TaxMap = MasterCache.TaxMap,
        PensionMap = MasterCache.PensionMap,
        RosaiMap = MasterCache.RosaiMap,
    };

    /// <summary>スクロール領域のルート要素。</summary>
    public ElementReference FormRoot => _formRoot;

    /// <summary>
    /// Built anew on every read from the current list and label fields. Each render therefore
    /// passes up-to-date lists to the five sections that take Opts, even after the load methods
    /// have swapped the lists. Capturing one instance would keep the empty startup lists.
    /// </summary>
    private OfficeDetailOptions Opts => new()
    {
        BizTypeCodes = _bizTypeCodes,
        BizTypeLabel = _bizTypeLabel,
        PrefCodes = _prefCodes,
        PrefLabel = _prefLabel,
        DeptUseCodes = _deptUseCodes,
        DeptUseLabel = _deptUseLabel,
        KyCalcCodes = _kyCalcCodes,
        KyCalcLabel = _kyCalcLabel,
        PayInputCodes = _payInputCodes,
        PayInputLabel = _payInputLabel,
        NenchoCodes = _nenchoCodes,
        NenchoLabel = _nenchoLabel,
        IncomeTaxCodes = _incomeTaxCodes,
        IncomeTaxLabel = _incomeTaxLabel,
        KoushinWayCodes = _koushinWayCodes,
        KoushinWayLabel = _koushinWayLabel,
        FuyoDayCodes = _fuyoDayCodes,
        FuyoDayLabel = _fuyoDayLabel,
        KijunbiCodes = _kijunbiCodes,
        KijunbiLabel = _kijunbiLabel,
        KenpoTekiyoCodes = _kenpoTekiyoCodes,
        KenpoTekiyoLabel = _kenpoTekiyoLabel,
        KonenTekiyoCodes = _konenTekiyoCodes,
        KonenTekiyoLabel = _konenTekiyoLabel,
        KenpoUnionCodes = _kenpoUnionCodes,
        KenpoUnionLabel = _kenpoUnionLabel,
        KikinOrgCodes = _kikinOrgCodes,
        KikinOrgLabel = _kikinOrgLabel,
        HasuCodes = _hasuCodes,
        HasuLabel = _hasuLabel,
        HasuSiteiCodes = _hasuSiteiCodes,
        HasuSiteiLabel = _hasuSiteiLabel,
        KaigoCodes = _kaigoCodes,
        KaigoLabel = _kaigoLabel,
        KojoMCodes = _kojoMCodes,
        KojoMLabel = _kojoMLabel,
        RosaiCodes = _rosaiCodes,
        RosaiLabel = _rosaiLabel,
        KoyoJigyoCodes = _koyoJigyoCodes,
        KoyoJigyoLabel = _koyoJigyoLabel,
        HasuKoyoCodes = _hasuKoyoCodes,
        HasuKoyoLabel = _hasuKoyoLabel,
        MonthOpts = _monthOpts,
        SuruShinaiOpts = _suruShinaiOpts,
        KurikoshiOpts = _kurikoshiOpts,
        KanriboOpts = _kanriboOpts,
        SeiritsuOpts = _seiritsuOpts,
        RouhoTekiyoOpts = _rouhoTekiyoOpts,
        RouhoCalcOpts = _rouhoCalcOpts,
    };

    /// <summary>候補マスタ参照(健保組合/基金)と決算月を正規形へ揃える。</summary>
    public void CanonicalizeCandidateRefs(OfficeDetailWork work)
    {
        // Runs against whatever candidate lists are loaded at that moment. Before
        // LoadCandidateOptionsAsync completes those lists are empty, which is why
        // OnInitializedAsync calls this again once they arrive.
        CandidateSeqCanonicalizer.ApplySyaho(work.Syaho, _kenpoUnionCodes, _kikinOrgCodes);
        // The settlement month is normalised by OfficeDetailWorkMapper each time, so values coming
        // from the parent or from an import reach the month dropdown in one form.
        work.Basic.決算月 = OfficeDetailWorkMapper.CanonicalizeMonth(work.Basic.決算月);
    }

    private void CanonicalizeWorkCandidateRefs() => CanonicalizeCandidateRefs(Work);

    protected override void OnParametersSet()
    {
        // Blazor calls this after OnInitializedAsync has finished on the first pass, and again on
        // each later parameter update. A new Work from the parent is therefore canonicalised
        // before it renders.
        CanonicalizeWorkCandidateRefs();
    }

    /// <summary>
    /// Recomputed from the visibility source on every read. It feeds both the basic section
    /// parameter and the validation context, so both see the same answer for the current Work.
    /// </summary>
    public bool IsHoujin => OfficeVisibility.IsHoujin(VisibilitySource);

    /// <summary>
    /// Builds a new options object and derives visibility from it and the current Work on each
    /// access; the result is not cached.
    /// </summary>
    private OfficeVisibilitySource VisibilitySource => Opts.VisibilityFor(Work);

    public OfficeVisibilityLabels VisibilityLabels => Opts.VisibilityLabels;

    /// <summary>
    /// Invoked by the basic section through its callback. The re-render recomputes IsHoujin and the
    /// options passed to every section.
    /// </summary>
    private void OnBizTypeChanged() => StateHasChanged();

    /// <summary>
    /// Does nothing until the basic section has been captured.
    /// </summary>
    public void SyncRequiredDropdownHighlights() => _basicSection?.SyncRequiredDropdownHighlights();

    private void OnManualDisplayChanged()
    {
        // The display-mode event may fire outside the renderer's context, so the render is
        // marshalled through InvokeAsync. The task is discarded, so a render failure here is not
        // observed by the raiser. The permission button's disabled state reads ManualDisplay.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Set from the coordinator at initialisation, then by OnCopyInProgressChanged. Together with
    /// IsNew it disables the copy button.
    /// </summary>
    private bool CopyInProgress { get; set; }

    /// <summary>
    /// The in-progress message takes precedence. A new, unsaved form shown while another copy runs
    /// gets the in-progress text, not the save-first text.
    /// </summary>
    private string CopyButtonTooltip =>
        CopyInProgress
            ? "事業所複写を実行中です。完了してから複写できます。"
            : IsNew ? "事業所を保存してから複写できます。" : "複写";

    private void OnCopyInProgressChanged(bool inProgress)
    {
        // The flag update and the render both run on the renderer's context, so a render never
        // sees the flag change partway through.
        _ = InvokeAsync(() =>
        {
            CopyInProgress = inProgress;
            StateHasChanged();
        });
    }

    protected override async Task OnInitializedAsync()
    {
        // InitialSection is copied before anything awaits, so the jump target is fixed for this
        // instance.
        _initialSection = InitialSection;
        ManualDisplay.Changed += OnManualDisplayChanged;
        // 複写中フラグの初期値を取り、以降の変化を購読する。
        CopyInProgress = GallenoCopyNotifications.IsCopyInProgress;
        // Must be paired with the removal in DisposeAsync. Otherwise the coordinator keeps calling
        // into a disposed component.
        GallenoCopyNotifications.InProgressChanged += OnCopyInProgressChanged;
        // Runs synchronously before the first await so that the first render, which reads
        // Searching on both targets, finds them assigned.
        InitZipAutoFillTargets();
        _isJapanese = DateFormat.IsJapanese(Work.Setting.日付入力形式);
        // All per-field era flags start from the single stored date input setting.
        _jpRep = _jpFounded = _jpKenpo = _jpKonen = _jpKenkumi = _jpKikin = _jpContract = _isJapanese;
        _printMenuItems =
        [
            new NsContextMenuItemData { Text = "事業所台帳管理", OnClick = async () =>
            {
                // The launch target string is passed through as given. Closing or cancelling the
                // dialog returns here without launching anything.
                if (await MsgBox.ShowCustom(LegacyPrintConfirmOptions) != MessageBoxResult.Yes) return;
                await LaunchService.LaunchAsync(LaunchTarget.App("SHAA02"));
            } },
            new NsContextMenuItemData { Text = "事業所一覧表", OnClick = async () =>
            {
                if (await MsgBox.ShowCustom(LegacyPrintConfirmOptions) != MessageBoxResult.Yes) return;
                await LaunchService.LaunchAsync(LaunchTarget.App("SHAB01"));
            } },
            new NsContextMenuItemData { Text = "業務管理一覧表", OnClick = async () =>
            {
                if (await MsgBox.ShowCustom(LegacyPrintConfirmOptions) != MessageBoxResult.Yes) return;
                await LaunchService.LaunchAsync(LaunchTarget.App("SHAB02"));
            } },
            new NsContextMenuItemData { Text = "社保新規適用事業所調査票", OnClick = async () =>
            {
                if (await MsgBox.ShowCustom(LegacyPrintConfirmOptions) != MessageBoxResult.Yes) return;
                await LaunchService.LaunchAsync(LaunchTarget.App("SHAB03"));
            } },
            new NsContextMenuItemData { Text = "宛名ラベル印刷", OnClick = async () =>
            {
                if (await MsgBox.ShowCustom(LegacyPrintConfirmOptions) != MessageBoxResult.Yes) return;
                await LaunchService.LaunchAsync(LaunchTarget.App("SHAC01"));
            } },
        ];
        // まず静的コード表で描画し、候補マスタ(DB 経由)はその後に
        // 揃える — 候補の取得に失敗してもフォーム表示を止めない。
        await LoadCodeMasterOptionsAsync();
        // Requests a render once the static lists are assigned, so dropdowns show their options
        // before the database round trip below begins.
        StateHasChanged();
        // Fetch failures become empty lists inside OptionsOrEmptyAsync, so a failing service does
        // not stop initialisation here.
        await LoadCandidateOptionsAsync();
        // Runs again now that the union and fund lists exist, so references that could not be
        // matched against the empty lists are brought into canonical form.
        CanonicalizeWorkCandidateRefs();
    }

    /// <summary>労働保険セクションで仮登録した未保存の所在地。</summary>
    public IReadOnlyList<LocationDto> ProvisionalLocations =>
        _rouhoSection?.ProvisionalLocations ?? Array.Empty<LocationDto>();

    /// <summary>労働保険セクションで変更した保存済みの所在地。</summary>
    public IReadOnlyList<LocationDto> ExistingLocationUpdates =>
        _rouhoSection?.ExistingLocationUpdates ?? Array.Empty<LocationDto>();

    /// <summary>労働保険セクションで削除した保存済み所在地の Id。</summary>
    public IReadOnlyList<int> ExistingLocationDeletes =>
        _rouhoSection?.ExistingLocationDeletes ?? Array.Empty<int>();

    /// <summary>所在地に保存待ちの変更があるか。</summary>
    public bool HasStagedLocationChanges => _rouhoSection?.HasStagedLocationChanges ?? false;

    /// <summary>所在地の削除予定を検証する。戻り値 null は削除可、それ以外は保存できない理由。</summary>
    public string? ValidateStagedLocationDeletes() => _rouhoSection?.ValidateStagedLocationDeletes();

    /// <summary>重複しているコードを労働保険セクションへ渡す。</summary>
    public void SetDuplicateCodes(IReadOnlyList<string> rouhoCodes, IReadOnlyList<string> locationCodes)
        => _rouhoSection?.SetDuplicateCodes(rouhoCodes, locationCodes);

    /// <summary>指定コードを持つ有効な行の件数。</summary>
    public int CountActiveRouhoRowsWithCode(string code) =>
        _rouhoSection?.CountActiveRouhoRowsWithCode(code) ?? 0;

    /// <summary>
    /// Without a captured labour insurance section, this falls back to expanding and scrolling to
    /// that section's wrapper, so the caller still lands near the error.
    /// </summary>
    public Task ScrollToFirstRouhoErrorAsync() =>
        _rouhoSection?.ScrollToFirstRouhoErrorAsync() ?? GoToSectionAsync(OfficeSection.Rouho);

    /// <summary>
    /// Uses the same fallback as the error scroll above when the section is not yet available.
    /// </summary>
    public Task ScrollToRouhoSectionAsync() =>
        _rouhoSection?.ScrollToRouhoSectionAsync() ?? GoToSectionAsync(OfficeSection.Rouho);

    /// <summary>子モーダルが開いているか。</summary>
    public bool HasOpenModal => _rouhoSection?.HasOpenModal ?? false;

    /// <summary>開いている子モーダルを閉じる。</summary>
    public Task RequestCloseOpenModalAsync() => _rouhoSection?.RequestCloseOpenModalAsync() ?? Task.CompletedTask;

    /// <summary>コードマスタ(キャッシュ)から各選択肢を組み立てる。</summary>
    private async Task LoadCodeMasterOptionsAsync()
    {
        // The cache lookups below are synchronous reads, so warming must finish first. Each
        // dropdown pair then comes from Code or NumberedCode under the key string shown;
        // prefecture and rosai lists come from their own maps.
        await MasterCache.EnsureWarmedAsync();

        (_bizTypeCodes, _bizTypeLabel) = Code("business_type_id");
        (_kyCalcCodes, _kyCalcLabel) = Code("ky_calc_flg");
        (_payInputCodes, _payInputLabel) = Code("pay_input_id");
        (_deptUseCodes, _deptUseLabel) = Code("dept_use_flg");
        (_nenchoCodes, _nenchoLabel) = Code("nencyo_flg");
        (_incomeTaxCodes, _incomeTaxLabel) = Code("income_tax_calc_id");
        (_specGallenoCodes, _specGallenoLabel) = Code("spec_galleno_id");
        (_kenpoTekiyoCodes, _kenpoTekiyoLabel) = Code("galleno_kenpo_insurer_id");
        (_konenTekiyoCodes, _konenTekiyoLabel) = Code("galleno_konen_id");
        (_koushinWayCodes, _koushinWayLabel) = Code("paid_leave_grand_id");
        (_fuyoDayCodes, _fuyoDayLabel) = Code("paid_leave_grand_day_id");
        (_kijunbiCodes, _kijunbiLabel) = Code("paid_leave_std_date_id");
        (_hasuCodes, _hasuLabel) = Code("konen_round_leagal_id");
        (_hasuSiteiCodes, _hasuSiteiLabel) = Code("konen_round_id");
        (_kaigoCodes, _kaigoLabel) = NumberedCode("kaigo_adjust_method"); // 番号付きラベルで表示する
        (_kojoMCodes, _kojoMLabel) = Code("syaho_deduction_mm_id");
        (_koyoJigyoCodes, _koyoJigyoLabel) = Code("koho_id");
        (_hasuKoyoCodes, _hasuKoyoLabel) = Code("rouho_round_id");
        (_prefCodes, _prefLabel) = (MasterCache.PrefMap.Keys.ToList(), MasterCache.PrefName);
        (_rosaiCodes, _rosaiLabel) = (MasterCache.RosaiMap.Keys.ToList(), MasterCache.RosaiName);
    }

    /// <summary>
    /// The three fetches are independent and all start before any await, so they run concurrently.
    /// Each is wrapped so that its failure yields an empty list without affecting the other two.
    /// </summary>
    private async Task LoadCandidateOptionsAsync()
    {
        // 3 系統は独立 — 並列に取得する。
        var kenpoUnionsTask = OptionsOrEmptyAsync(OfficeService.GetKenpoUnionOptionsAsync);
        var kikinOrgsTask = OptionsOrEmptyAsync(OfficeService.GetKikinOrgOptionsAsync);
        var jimuUnionsTask = OptionsOrEmptyAsync(OfficeService.GetJimuUnionOptionsAsync);
        // OptionsOrEmptyAsync catches every exception, so WhenAll does not throw here. Awaiting
        // the finished tasks afterwards only reads their results.
        await Task.WhenAll(kenpoUnionsTask, kikinOrgsTask, jimuUnionsTask);
        // Passed by ref so ApplyOptions replaces the code list and label fields themselves; Opts
        // picks up the new instances on the next render.
        ApplyOptions(await kenpoUnionsTask, ref _kenpoUnionCodes, ref _kenpoUnionLabel);
        ApplyOptions(await kikinOrgsTask, ref _kikinOrgCodes, ref _kikinOrgLabel);
        // Office-union candidates are kept as full option objects because the labour insurance
        // section takes them unchanged.
        _rouhoJimuUnions = await jimuUnionsTask;
    }

    /// <summary>候補マスタの取得に失敗したときは「候補なし」とする。</summary>
    private static async Task<IReadOnlyList<OfficeCodeOption<TSeq>>> OptionsOrEmptyAsync<TSeq>(
        Func<Task<IReadOnlyList<OfficeCodeOption<TSeq>>>> fetch) where TSeq : struct, ISeqValue<TSeq>
    {
        // Catches every exception type. A failed fetch shows as "no candidates" rather than an
        // error, and the failure is not reported anywhere.
        try { return await fetch(); }
        catch { return Array.Empty<OfficeCodeOption<TSeq>>(); }
    }

    /// <summary>候補を SEQ をキーに「コード 名称」の表示へ整え、表示用の引き当てを作る。</summary>
    private static void ApplyOptions<TSeq>(
        IReadOnlyList<OfficeCodeOption<TSeq>> opts,
        ref List<string> codes,
        ref Func<string, string> label) where TSeq : struct, ISeqValue<TSeq>
    {
        // Key is the SEQ text and label is "code name", trimmed. For example, SEQ 7 with コード "A1"
        // and 名称 "Union" gives "7" → "A1 Union"; with an empty 名称 the label becomes "A1". SEQ
        // values must be distinct, because ToDictionary throws on a repeated key.
        var map = opts.ToDictionary(o => o.SEQ.ToString() ?? string.Empty, o => (o.コード + " " + o.名称).Trim());
        codes = [.. map.Keys];
        // A code not present in the map displays as itself. A stored SEQ missing from the fetched
        // list therefore shows as its raw number.
        label = c => map.TryGetValue(c, out var n) ? n : c;
    }

    /// <summary>
    /// The code list is a snapshot of the keys taken now. The label function calls CodeName each
    /// time a value is displayed.
    /// </summary>
    private (List<string> Codes, Func<string, string> Label) Code(string codeKey) =>
        (MasterCache.CodeMap(codeKey).Keys.ToList(), c => MasterCache.CodeName(codeKey, c));

    /// <summary>
    /// The map is fetched again on every label call and the label is built through
    /// NumberedCodeLabel; the list is the key snapshot, as in Code.
    /// </summary>
    private (List<string> Codes, Func<string, string> Label) NumberedCode(string codeKey) =>
        (MasterCache.CodeMap(codeKey).Keys.ToList(), c => NumberedCodeLabel.Resolve(MasterCache.CodeMap(codeKey), c));

    /// <summary>和暦・西暦を一括で切り替え、各セクションの表示と日付入力形式に反映する。</summary>
    private void ToggleEra()
    {
        // The toolbar buttons call this only when the state differs, so clicking the
        // already-selected button does nothing. Every per-field flag is overwritten, discarding
        // any single-field change.
        _isJapanese = !_isJapanese;
        _jpRep = _jpFounded = _jpKenpo = _jpKonen = _jpKenkumi = _jpKikin = _jpContract = _isJapanese;
        // Writes the choice back into Work so it is saved with the record. Japanese era is stored
        // as "1" and Western as "2".
        Work.Setting.日付入力形式 = _isJapanese ? "1" : "2";
    }

    /// <summary>項目が属するセクション(該当しない項目は基本情報)。</summary>
    public static OfficeSection SectionOf(OfficeDetailField field) => field switch
    {
        OfficeDetailField.TaxOffice => OfficeSection.Setting,
        OfficeDetailField.PensionOffice => OfficeSection.Shaho,
        OfficeDetailField.RosaiCode => OfficeSection.Rouho,
        _ => OfficeSection.Basic,
    };

    /// <summary>セクションの展開状態。</summary>
    public bool IsSectionExpanded(OfficeSection section) => section switch
    {
        OfficeSection.Basic => _expBasic,
        OfficeSection.Setting => _expSetting,
        OfficeSection.Paid => _expPaid,
        OfficeSection.Shaho => _expShaho,
        OfficeSection.Rouho => _expRouho,
        OfficeSection.Contract => _expContract,
        _ => true,
    };

    /// <summary>
    /// Any value outside the six sections falls back to the basic section's wrapper.
    /// </summary>
    private ElementReference SectionElement(OfficeSection section) => section switch
    {
        OfficeSection.Basic => _secBasic,
        OfficeSection.Setting => _secSetting,
        OfficeSection.Paid => _secPaid,
        OfficeSection.Shaho => _secShaho,
        OfficeSection.Rouho => _secRouho,
        OfficeSection.Contract => _secContract,
        _ => _secBasic,
    };

    /// <summary>指定セクションを展開してスクロールし、必要に応じて先頭項目へフォーカスする。
    /// フォーカスの失敗は無視する。</summary>
    public async Task GoToSectionAsync(OfficeSection section, bool focusFirstField = false)
    {
        // The wrapper reference is read before rendering; the wrapper is rendered regardless of
        // the collapsed state, so it does not change.
        var target = SectionElement(section);
        // Only the requested section is expanded. Other sections keep their current state, and an
        // unknown value expands nothing.
        switch (section)
        {
            case OfficeSection.Basic: _expBasic = true; break;
            case OfficeSection.Setting: _expSetting = true; break;
            case OfficeSection.Paid: _expPaid = true; break;
            case OfficeSection.Shaho: _expShaho = true; break;
            case OfficeSection.Rouho: _expRouho = true; break;
            case OfficeSection.Contract: _expContract = true; break;
        }
        // The render runs first so the expanded content exists before scrolling; otherwise the
        // scroll would target the collapsed height.
        await InvokeAsync(StateHasChanged);
        // This call is not guarded, so a script failure propagates to the caller. Only the
        // optional focus step below is guarded.
        await JS.InvokeVoidAsync("NsBlade.scrollIntoView", target);
        if (!focusFirstField) return;
        // The null and true arguments are passed to the script as given. Any failure is swallowed,
        // so a missing focusable field leaves only the scroll.
        try { await JS.InvokeVoidAsync("nsForm.focusFirst", target, null, true); } catch { }
    }

    /// <summary>ウィンドウキーの登録、初期セクションへの移動、初回描画後のセクション監視の開始。</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Registration is attempted after each render until it succeeds; a failure is swallowed
        // and retried on the next render.
        if (!_winKeysInited)
        {
            try
            {
                await JS.InvokeVoidAsync("nsForm.initWindowKeys", _pageRoot);
                _winKeysInited = true;
            }
            catch { }
        }

        // 初期セクションへの描画後スクロール。OnInitializedAsync の時点ではまだ
        // セクション要素が捕捉されていないため、描画後 (ここ) まで待つ。
        // 一度だけ行うので再レンダリングでも繰り返しスクロールしない。
        if (_initialSection is { } initial && !_initialSectionApplied)
        {
            // Set before the awaits below so a render triggered by GoToSectionAsync does not start
            // the jump again.
            _initialSectionApplied = true;
            await GoToSectionAsync(initial, focusFirstField: true);
            // Tells the parent the jump is done, after the scroll and focus attempt have finished.
            await OnInitialSectionApplied.InvokeAsync();
        }

        // The scroll spy is set up only once. Later renders only retry the window keys and the
        // initial jump.
        if (!firstRender) return;
        // ??= reuses an existing reference rather than creating a second one.
        _selfRef ??= DotNetObjectReference.Create(this);
        // The selector must match the scroll div's class and the one passed to disposeSectionSpy.
        // If setup fails, the parent simply gets no active-section notifications.
        try { await JS.InvokeVoidAsync("NsBlade.initSectionSpy", ".jgyof-scroll", _selfRef); } catch { }
    }

    /// <summary>セクション監視から現在表示中のセクションを受け取り、親へ通知する。</summary>
    [JSInvokable]
    public Task OnActiveSection(string key)
    {
        // Keys match the data-section attributes on the section wrappers. Matching is exact:
        // "Rouho" gives Rouho, while "rouho", "Basic" or an unknown key all give Basic.
        OfficeSection section = key switch
        {
            "Setting" => OfficeSection.Setting,
            "Paid" => OfficeSection.Paid,
            "Shaho" => OfficeSection.Shaho,
            "Rouho" => OfficeSection.Rouho,
            "Contract" => OfficeSection.Contract,
            _ => OfficeSection.Basic,
        };
        // Forwarded without deduplication; the parent receives every report the spy sends.
        return OnActiveSectionChanged.InvokeAsync(section);
    }

    public async ValueTask DisposeAsync()
    {
        // Both handlers are removed first, so the services' events no longer reach this component
        // after disposal.
        ManualDisplay.Changed -= OnManualDisplayChanged;
        GallenoCopyNotifications.InProgressChanged -= OnCopyInProgressChanged;
        if (_winKeysInited)
        {
            // Unregisters only if registration succeeded, using the same page root element. Script
            // errors during teardown are ignored.
            try { await JS.InvokeVoidAsync("nsForm.disposeWindowKeys", _pageRoot); } catch { }
        }
        // セクション監視を外す。
        try { await JS.InvokeVoidAsync("NsBlade.disposeSectionSpy", ".jgyof-scroll"); } catch { }
        // Released after the spy is removed, so script no longer holds the reference when it is
        // disposed.
        _selfRef?.Dispose();
    }

    /// <summary>サブウィンドウのタイトル(編集時は事業所コードと名称を付す)。</summary>
    private string WindowTitle => SubWindowTitle.Detail(
        "事業所詳細", null, IsNew
            ? null
            : SubWindowTitle.Entity(Work.Basic.事業所コード, Work.Basic.事業所名称));

    /// <summary>
    /// Search window titles are built from WindowTitle, so an edited office's code and name appear
    /// in them as well.
    /// </summary>
    private string OfficeSubWindowTitle(params string[] tail) =>
        SubWindowTitle.Search(WindowTitle, tail);

    private string AddressSearchTitle(string fieldLabel) =>
        OfficeSubWindowTitle(fieldLabel, "郵便番号検索");

    /// <summary>
    /// Each single-instance key includes OwnerWindowId. A second open from the same owner
    /// reactivates the existing window instead of creating another.
    /// </summary>
    private string OfficeAddressSearchKey => $"galleno-office-address-search-{OwnerWindowId}";

    private string RepAddressSearchKey => $"galleno-office-rep-address-search-{OwnerWindowId}";

    private string PensionOfficeSearchKey => $"galleno-office-pension-search-{OwnerWindowId}";

    private string TaxOfficeSearchKey => $"galleno-office-tax-search-{OwnerWindowId}";

    private Task OpenAddressSearch()
    {
        // While an automatic lookup for this block is in flight, the manual open is deferred.
        // TryAutoSearchZipAsync opens the window after the lookup resolves, so two address results
        // never race.
        if (_officeZip.Searching)
        {
            _officeZip.PendingManualOpen = true; // 自動検索の解決を待ってから開く
            return Task.CompletedTask;
        }
        // The window starts from the current postal code, or "" when it is null. A pick applies
        // with fromManualSearch true, which uses the manual-search confirmation and its different
        // cancel behaviour.
        var outcome = SubWindow.OpenWindow(
            typeof(Lanletro.Shared.Components.AddressSearch.NsAddressSearchWindowPage),
            null,
            parameters: new Dictionary<string, object?>
            {
                ["OwnerWindowId"] = OwnerWindowId,
                ["InitialKeyword"] = Work.Basic.郵便番号 ?? "",
                ["OnSelected"] = async (AddressDto a) => await ApplyPickedAddressAsync(_officeZip, a, fromManualSearch: true),
            },
            title: AddressSearchTitle("事業所住所"),
            null,
            singleInstanceKey: OfficeAddressSearchKey,
            null,
            null,
            false,
            ownerWindowId: OwnerWindowId,
            640,
            540);

        // Reactivating an already open window shows the already-open message instead of opening a
        // second window.
        if (outcome == SubWindowOpenOutcome.Reactivated) SnackbarPresets.AlreadyOpen(Snackbar);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Mirrors OpenAddressSearch for the representative's address block, using its own target,
    /// postal code and instance key.
    /// </summary>
    private Task OpenRepAddressSearch()
    {
        if (_repZip.Searching)
        {
            _repZip.PendingManualOpen = true; // 自動検索の解決を待ってから開く
            return Task.CompletedTask;
        }
        var outcome = SubWindow.OpenWindow(
            typeof(Lanletro.Shared.Components.AddressSearch.NsAddressSearchWindowPage),
            null,
            parameters: new Dictionary<string, object?>
            {
                ["OwnerWindowId"] = OwnerWindowId,
                ["InitialKeyword"] = Work.Basic.代表者郵便番号 ?? "",
                ["OnSelected"] = async (AddressDto a) => await ApplyPickedAddressAsync(_repZip, a, fromManualSearch: true),
            },
            title: AddressSearchTitle("代表者住所"),
            null,
            singleInstanceKey: RepAddressSearchKey,
            null,
            null,
            false,
            ownerWindowId: OwnerWindowId,
            640,
            540);

        if (outcome == SubWindowOpenOutcome.Reactivated) SnackbarPresets.AlreadyOpen(Snackbar);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Each target reads and writes Work.Basic through lambdas, so the address logic does not need
    /// to know which block it is filling.
    /// </summary>
    private void InitZipAutoFillTargets()
    {
        // The office block sets PrefField and Addr1Field, so applying an address can also clear
        // those fields' errors. HasExistingInput checks only the prefecture and the two address
        // lines, not the kana.
        _officeZip = new ZipAutoFillTarget
        {
            GetZip = () => Work.Basic.郵便番号,
            SetZip = value => Work.Basic.郵便番号 = value,
            SetPref = value => Work.Basic.都道府県コード = value,
            SetAddr1 = value => Work.Basic.住所1 = value,
            SetAddr2 = value => Work.Basic.住所2 = value,
            SetKana1 = value => Work.Basic.住所カナ1 = value,
            SetKana2 = value => Work.Basic.住所カナ2 = value,
            HasExistingInput = () =>
                !string.IsNullOrWhiteSpace(Work.Basic.都道府県コード) ||
                !string.IsNullOrWhiteSpace(Work.Basic.住所1) ||
                !string.IsNullOrWhiteSpace(Work.Basic.住所2),
            OpenSearch = OpenAddressSearch,
            ZipField = OfficeDetailField.PostalCode,
            PrefField = OfficeDetailField.Prefecture,
            Addr1Field = OfficeDetailField.Address1,
            Addr2Field = nameof(OfficeDetailField.Address2),
        };

        // The representative block leaves PrefField and Addr1Field unset. Applying an address here
        // clears only its postal code error.
        _repZip = new ZipAutoFillTarget
        {
            GetZip = () => Work.Basic.代表者郵便番号,
            SetZip = value => Work.Basic.代表者郵便番号 = value,
            SetPref = value => Work.Basic.代表者都道府県コード = value,
            SetAddr1 = value => Work.Basic.代表者住所1 = value,
            SetAddr2 = value => Work.Basic.代表者住所2 = value,
            SetKana1 = value => Work.Basic.代表者住所1カナ = value,
            SetKana2 = value => Work.Basic.代表者住所2カナ = value,
            HasExistingInput = () =>
                !string.IsNullOrWhiteSpace(Work.Basic.代表者都道府県コード) ||
                !string.IsNullOrWhiteSpace(Work.Basic.代表者住所1) ||
                !string.IsNullOrWhiteSpace(Work.Basic.代表者住所2),
            OpenSearch = OpenRepAddressSearch,
            ZipField = OfficeDetailField.RepPostalCode,
            Addr2Field = nameof(OfficeDetailField.RepAddress2),
        };
    }

    /// <summary>郵便番号が完成形になったとき、フォーカス移動の有無に関係なく自動検索する。
    /// 同じ値での重複検索と、完成前の値の検索を避ける。</summary>
    private async Task TryAutoSearchZipAsync(ZipAutoFillTarget target)
    {
        // Both values are reduced to digits before comparing. If the field held "123-4567" at
        // focus-in and still does, both sides are "1234567" and no lookup runs.
        var current = target.GetZip();
        var digits = Lanletro.Shared.ValueObjects.PostalCode.DigitsOnly(current);

        // Input completion and focus-out both call this method. After the first call sets
        // FocusValue, the second sees the same digits and returns, so one value is looked up once.
        if (digits == Lanletro.Shared.ValueObjects.PostalCode.DigitsOnly(target.FocusValue))
            return;

        // An incomplete postal code does nothing here, and any existing error on the field is left
        // as it is.
        if (!Lanletro.Shared.ValueObjects.PostalCode.IsCompleteFormat(current))
            return;

        // Recorded before the await so an overlapping call for the same value stops at the
        // comparison above.
        target.FocusValue = current;
        FieldErrors.Clear(target.ZipField);
        // Searching shows the loading overlay and makes the manual search button defer.
        target.Searching = true;
        IReadOnlyList<AddressDto>? results;
        try
        {
            // The "all" argument is passed as given.
            results = await AddressSearch.SearchAsync(digits, "all");
        }
        catch
        {
            results = null; // DB エラー等はサイレント(上部通知は出さない)
        }
        finally
        {
            target.Searching = false; // 解決。ロード表示を消す
        }
        var deferredOpen = target.PendingManualOpen; // (解決前に押されていたらこの解決後に開く)
        // The pending flag is consumed here, so a deferred manual open happens at most once per
        // lookup.
        target.PendingManualOpen = false;

        // On a failed lookup the input is kept as typed, and the search window opens only if the
        // user asked for it meanwhile.
        if (results is null)
        {
            if (deferredOpen)
                await target.OpenSearch();
            return;
        }

        // Only results whose own postal code has the same digits count. Looser matches the service
        // returns are dropped.
        var exact = results
            .Where(a => Lanletro.Shared.ValueObjects.PostalCode.DigitsOnly(a.郵便番号) == digits)
            .ToList();

        if (exact.Count == 0)
        {
            // 手動検索が保留されていた場合は、該当なしを検索画面で表示する
            if (deferredOpen)
            {
                await target.OpenSearch();
                return;
            }
            // 自動検索の一致なし: 郵便番号に「該当なし」のエラーを出してフォーカスを戻す。
            FieldErrors.Set(target.ZipField, [MsgText.NoMatch("住所")]);
            // Renders first so the error is visible before focus moves.
            await InvokeAsync(StateHasChanged);
            await FocusFormFieldAsync(target.ZipField.ToString());
            return;
        }

        // Several exact matches produce a warning, then the search window opens with the current
        // postal code so the user can choose one.
        if (exact.Count > 1)
        {
            // 警告メッセージボックスを出したうえで検索画面へ進む。
            await MsgBox.Warning("住所が複数件見つかりました。\n検索画面から適した住所を選択してください。");
            await target.OpenSearch();
            return;
        }

        // Exactly one match is applied as an automatic pick, so the automatic overwrite
        // confirmation is used.
        await ApplyPickedAddressAsync(target, exact[0]);
    }

    /// <summary>選択された住所を対象の住所ブロックへ反映する。
    /// 既存入力があれば上書きを確認し、反映後は住所2の末尾へフォーカスする。</summary>
    private async Task ApplyPickedAddressAsync(ZipAutoFillTarget target, AddressDto a, bool fromManualSearch = false)
    {
        // Overwriting asks for confirmation only when the prefecture or an address line already
        // has a value; empty blocks are filled directly.
        if (target.HasExistingInput())
        {
            // 県の短縮名称は MasterCache から解決する
            var pref = MasterCache.PrefName(a.都道府県コード) ?? "";
            // Blank parts are dropped. With prefecture "P", 住所1 "A" and an empty 住所2, the preview
            // is "P\nA".
            var addr = string.Join(" ", new[] { a.住所1, a.住所2 }
                .Where(s => !string.IsNullOrWhiteSpace(s)));
            var parts = string.Join("\n", new[] { pref, addr }
                .Where(s => !string.IsNullOrWhiteSpace(s)));

            var confirmed = fromManualSearch
                ? await MsgBoxPresets.ConfirmOverwriteAddressFromManualSearch(MsgBox, parts)
                : await MsgBoxPresets.ConfirmOverwriteAddress(MsgBox, parts);
            if (!confirmed)
            {
                // 手動検索のキャンセルでは郵便番号だけを正規化して反映し、住所2へフォーカスする。
                if (fromManualSearch)
                {
                    target.SetZip(Lanletro.Shared.ValueObjects.PostalCode.DigitsOnly(a.郵便番号));
                    target.FocusValue = target.GetZip();
                    FieldErrors.Clear(target.ZipField);

                    await InvokeAsync(StateHasChanged);
                    await FocusFieldEndAsync(target.Addr2Field);
                    return;
                }

                // Declining after an automatic lookup changes nothing, but records the current
                // code so the same value is not looked up again on the next blur.
                target.FocusValue = target.GetZip();
                return;
            }
        }

        // The postal code is always stored as digits only. FocusValue is updated to match, so a
        // later blur does not look it up again.
        target.SetZip(Lanletro.Shared.ValueObjects.PostalCode.DigitsOnly(a.郵便番号));
        target.FocusValue = target.GetZip();
        target.SetPref(a.都道府県コード);
        target.SetAddr1(a.住所1);
        target.SetAddr2(a.住所2);
        target.SetKana1(a.住所カナ1);
        target.SetKana2(a.住所カナ2);
        // 郵便番号のエラーを解除する。
        FieldErrors.Clear(target.ZipField);
        // 都道府県・住所1 は値が入った場合にエラーを解除する。
        if (target.PrefField is { } pref2 && !string.IsNullOrWhiteSpace(a.都道府県コード))
            FieldErrors.Clear(pref2);
        if (target.Addr1Field is { } addr1 && !string.IsNullOrWhiteSpace(a.住所1))
            FieldErrors.Clear(addr1);

        await InvokeAsync(StateHasChanged);
        await FocusFieldEndAsync(target.Addr2Field);
    }

    /// <summary>
    /// Focus failures are ignored; the address has already been applied by then.
    /// </summary>
    private async Task FocusFieldEndAsync(string field)
    {
        try
        {
            await JS.InvokeVoidAsync("nsForm.focusEnd",
                _formRoot, Lanletro.Shared.Components.Forms.FirstErrorFocus.Selector(field));
        }
        catch { }
    }

    // ── 管轄年金事務所検索ウィンドウ ───────────────────────────────────
    private Task OpenPensionOfficeSearch()
    {
        // A pick stores the pension office code, revalidates that field and moves focus to the
        // office number. Closing without a pick returns focus to the pension office field.
        var parameters = new Dictionary<string, object?>
        {
            ["OwnerWindowId"] = OwnerWindowId,
            ["OnSelected"] = async (PensionOfficeDto p) =>
            {
                Work.Syaho.管轄年金事務所コード = p.年金事務所コード;
                RevalidateField(OfficeDetailField.PensionOffice);
                await InvokeAsync(StateHasChanged);
                await FocusFormFieldAsync(nameof(OfficeDetailField.OfficeNumber));
            },
            ["OnClosedWithoutSelection"] = () => FocusFormFieldAsync(nameof(OfficeDetailField.PensionOffice)),
        };
        // The prefilled keyword comes from resolving the kenpo branch code through PrefName. If
        // that gives a blank result, no keyword is passed and the window opens empty.
        var kenpoPref = MasterCache.PrefName(Work.Syaho.健保_協会支部コード);
        if (!string.IsNullOrWhiteSpace(kenpoPref))
            parameters["InitialKeyword"] = kenpoPref;

        var outcome = SubWindow.OpenWindow(
            typeof(Lanletro.Shared.Components.PensionOfficeSearch.NsPensionOfficeSearchWindowPage),
            null,
            parameters: parameters,
            title: OfficeSubWindowTitle("管轄年金事務所検索"),
            null,
            singleInstanceKey: PensionOfficeSearchKey,
            null,
            null,
            false,
            ownerWindowId: OwnerWindowId,
            640,
            540);

        if (outcome == SubWindowOpenOutcome.Reactivated) SnackbarPresets.AlreadyOpen(Snackbar);

        return Task.CompletedTask;
    }

    // ── 管轄税務署検索ウィンドウ ───────────────────────────────────────
    private Task OpenTaxOfficeSearch()
    {
        // A pick stores the tax office code and revalidates that field. Focus then moves to the
        // paid leave dropdown, or stays where it is if the paid leave section has not been
        // captured.
        var parameters = new Dictionary<string, object?>
        {
            ["OwnerWindowId"] = OwnerWindowId,
            ["OnSelected"] = async (TaxOfficeDto t) =>
            {
                Work.Setting.所得税_税務署コード = t.税務署コード;
                RevalidateField(OfficeDetailField.TaxOffice);
                await InvokeAsync(StateHasChanged);
                // 選択後は有給情報のドロップダウンへフォーカスを移す。
                if (_paidLeaveSection != null)
                    await _paidLeaveSection.FocusManageDropDownAsync();
            },
            ["OnClosedWithoutSelection"] = () => FocusFormFieldAsync(nameof(OfficeDetailField.TaxOffice)),
        };
        // The office's own prefecture name prefills the search when it resolves to a non-blank
        // value.
        var pref = MasterCache.PrefName(Work.Basic.都道府県コード);
        if (!string.IsNullOrWhiteSpace(pref))
            parameters["InitialKeyword"] = pref;

        var outcome = SubWindow.OpenWindow(
            typeof(Lanletro.Shared.Components.TaxOfficeSearch.NsTaxOfficeSearchWindowPage),
            null,
            parameters: parameters,
            title: OfficeSubWindowTitle("管轄税務署検索"),
            null,
            singleInstanceKey: TaxOfficeSearchKey,
            null,
            null,
            false,
            ownerWindowId: OwnerWindowId,
            640,
            540);

        if (outcome == SubWindowOpenOutcome.Reactivated) SnackbarPresets.AlreadyOpen(Snackbar);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Focus failures are ignored. Callers use this only for convenience focus after a dialog
    /// closes or a lookup finds nothing.
    /// </summary>
    private async Task FocusFormFieldAsync(string field)
    {
        try
        {
            await JS.InvokeVoidAsync("nsForm.focusFirst",
                _formRoot, Lanletro.Shared.Components.Forms.FirstErrorFocus.Selector(field));
        }
        catch { }
    }

    private void OnImport() => Stub("インポート");
    private void OnExport() => ExportProcess();

    private void Stub(string label) =>
        Snackbar.Info(MsgText.NotImplemented(label));

    /// <summary>
    /// Exports the current Work as a single-row list. Prefecture codes go out as names, which
    /// import reverses with CodeNameReverse. The completion message appears only when the export
    /// service returns true.
    /// </summary>
    private async Task ExportProcess()
    {
        var dto = OfficeDetailWorkMapper.ToOfficeDto(Work);
        var exported = await ExportService.ExportWithFormatChoiceAsync(
            [dto], BuildExportDefinition(MasterCache.PrefName), "事業所詳細");
        if (exported)
            Lanletro.Shared.Messages.SnackbarPresets.ExportCompleted(Snackbar);
    }

    /// <summary>事業所詳細(単票)のエクスポート定義。都道府県は名称へ変換して出力する。</summary>
    internal static ExportDefinition<OfficeDto> BuildExportDefinition(Func<string, string> prefLabel) => new ExportDefinition<OfficeDto>()
        .AddColumn("事業所コード", x => x.事業所コード?.Trim())
        .AddColumn("事業所名称", x => x.事業所名称?.Trim())
        .AddColumn("事業所カナ名", x => x.事業所カナ名?.Trim())
        .AddColumn("事業所略称", x => x.事業所略称?.Trim())
        .AddColumn("事業所カナ略称", x => x.事業所カナ略称?.Trim())
        .AddColumn("事業形態区分", x => x.事業形態区分?.Trim())
        .AddColumn("法人番号", x => x.法人番号?.Trim())
        .AddColumn("郵便番号", x => x.郵便番号?.Trim())
        .AddColumn("都道府県コード", x => prefLabel(x.都道府県コード?.Trim()))
        .AddColumn("住所1", x => x.住所1?.Trim())
        .AddColumn("住所2", x => x.住所2?.Trim())
        .AddColumn("住所カナ1", x => x.住所カナ1?.Trim())
        .AddColumn("住所カナ2", x => x.住所カナ2?.Trim())
        .AddColumn("電話番号", x => x.電話番号?.Trim())
        .AddColumn("FAX番号", x => x.FAX番号?.Trim())
        .AddColumn("代表者氏名", x => x.代表者氏名?.Trim())
        .AddColumn("代表者カナ名", x => x.代表者カナ名?.Trim())
        .AddColumn("代表者職名", x => x.代表者職名?.Trim())
        .AddColumn("代表者生年月日", x => x.代表者生年月日)
        .AddColumn("代表者郵便番号", x => x.代表者郵便番号?.Trim())
        .AddColumn("代表者都道府県コード", x => prefLabel(x.代表者都道府県コード?.Trim()))
        .AddColumn("代表者住所1", x => x.代表者住所1?.Trim())
        .AddColumn("代表者住所2", x => x.代表者住所2?.Trim())
        .AddColumn("代表者住所1カナ", x => x.代表者住所1カナ?.Trim())
        .AddColumn("代表者住所2カナ", x => x.代表者住所2カナ?.Trim())
        .AddColumn("代表者電話番号", x => x.代表者電話番号?.Trim())
        .AddColumn("代表者FAX番号", x => x.代表者FAX番号?.Trim())
        .AddColumn("代表者携帯電話番号", x => x.代表者携帯電話番号?.Trim())
        .AddColumn("代表者メールアドレス", x => x.代表者メールアドレス?.Trim())
        .AddColumn("事業開始年月日", x => x.事業開始年月日?.Trim())
        .AddColumn("決算月", x => x.決算月?.Trim())
        .AddColumn("処理コード", x => x.処理コード?.Trim())
        .AddColumn("地区コード", x => x.地区コード?.Trim())
        .AddColumn("産業分類コード", x => x.産業分類コード?.Trim())
        .AddColumn("メモ", x => x.メモ?.Trim())
        .AddColumn("給与計算有無", x => x.給与計算有無?.Trim())
        .AddColumn("賃金入力方法区分", x => x.賃金入力方法区分?.Trim())
        .AddColumn("所得税_年末調整有無", x => x.所得税_年末調整有無?.Trim())
        .AddColumn("所得税_計算区分", x => x.所得税_計算区分?.Trim())
        .AddColumn("部門使用有無", x => x.部門使用有無?.Trim())
        .AddColumn("健保_保険者区分", x => x.健保_保険者区分?.Trim())
        .AddColumn("健保_適用年月日", x => x.健保_適用年月日?.Trim())
        .AddColumn("厚年_適用区分", x => x.厚年_適用区分?.Trim())
        .AddColumn("厚年_適用年月日", x => x.厚年_適用年月日?.Trim())
        .AddColumn("管轄年金事務所コード", x => x.管轄年金事務所コード?.Trim())
        .AddColumn("特定適用事業所区分", x => x.特定適用事業所区分?.Trim())
        .AddColumn("主となる労災業種", x => x.主となる労災業種?.Trim());

    /// <summary>
    /// Only an IOException while opening is turned into a warning. Other exceptions from the file
    /// dialog propagate.
    /// </summary>
    private async Task HandleImportClick()
    {
        FileOpenResult? result;
        try { result = await FileOpen.OpenAsync(); }
        catch (IOException)
        {
            await MsgBox.Warning("ファイルを開けませんでした。\n他のアプリで開かれている場合は閉じてから再度お試しください。");
            return;
        }
        // A null result ends the import with no message and no changes.
        if (result is null) return;

        // The file name is checked before parsing, so an unsupported file is rejected without
        // being read.
        if (!ImportFileParser.IsSupportedFileName(result.FileName))
        {
            Snackbar.Error("CSV または Excel ファイル (.csv, .xlsx, .xls) を選択してください。");
            return;
        }

        ImportFileData parsed;
        try
        {
            // The stream is disposed when this block ends, once parsing has finished. The header
            // mode and the 1 are passed through as given.
            using var stream = result.OpenStream();
            parsed = ImportFileParser.Parse(stream, result.FileName, ImportHeadMode.AsName, 1);
        }
        catch (ImportFileFormatException ex)
        {
            Snackbar.Error(ex.Message);
            return;
        }

        // The detail import accepts exactly one data row. For example, a file with a header and
        // two data rows is rejected with the count 2 in the message.
        if (parsed.Rows.Count == 0)
        {
            Snackbar.Warning("ファイルにデータ行がありません。");
            return;
        }
        if (parsed.Rows.Count > 1)
        {
            Snackbar.Error($"ファイルに複数行({parsed.Rows.Count}件)のデータが含まれています。詳細インポートは1件のみ対応しています。");
            return;
        }

        // Column values are mapped by name onto the single row DTO.
        var row = ImportMapper.MapFromFile<OfficeImportRowDto>(parsed)[0];

        // 都道府県はファイル上の名称をコードへ戻してから反映する。
        row.都道府県コード = CodeNameReverse.ToCode(row.都道府県コード, MasterCache.PrefMap);
        // The representative's prefecture is converted from name to code in the same way as the
        // office's.
        row.代表者都道府県コード = CodeNameReverse.ToCode(row.代表者都道府県コード, MasterCache.PrefMap);

        // A null column leaves the current value unchanged. An empty string is not null and does
        // overwrite. Only Work.Basic fields are written, and no validation runs.
        if (row.事業所コード is not null) Work.Basic.事業所コード = row.事業所コード;
        if (row.事業所名称 is not null) Work.Basic.事業所名称 = row.事業所名称;
        if (row.事業所カナ名 is not null) Work.Basic.事業所カナ名 = row.事業所カナ名;
        if (row.事業所略称 is not null) Work.Basic.事業所略称 = row.事業所略称;
        if (row.事業所カナ略称 is not null) Work.Basic.事業所カナ略称 = row.事業所カナ略称;
        if (row.事業開始年月日 is not null) Work.Basic.事業開始年月日 = row.事業開始年月日;
        if (row.事業形態区分 is not null) Work.Basic.事業形態区分 = row.事業形態区分;
        if (row.法人番号 is not null) Work.Basic.法人番号 = row.法人番号;
        if (row.郵便番号 is not null) Work.Basic.郵便番号 = row.郵便番号;
        if (row.都道府県コード is not null) Work.Basic.都道府県コード = row.都道府県コード;
        if (row.住所1 is not null) Work.Basic.住所1 = row.住所1;
        if (row.住所2 is not null) Work.Basic.住所2 = row.住所2;
        if (row.住所カナ1 is not null) Work.Basic.住所カナ1 = row.住所カナ1;
        if (row.住所カナ2 is not null) Work.Basic.住所カナ2 = row.住所カナ2;
        if (row.電話番号 is not null) Work.Basic.電話番号 = row.電話番号;
        if (row.FAX番号 is not null) Work.Basic.FAX番号 = row.FAX番号;
        if (row.代表者氏名 is not null) Work.Basic.代表者氏名 = row.代表者氏名;
        if (row.代表者カナ名 is not null) Work.Basic.代表者カナ名 = row.代表者カナ名;
        if (row.代表者職名 is not null) Work.Basic.代表者職名 = row.代表者職名;
        if (row.代表者生年月日 is not null) Work.Basic.代表者生年月日 = row.代表者生年月日;
        if (row.代表者郵便番号 is not null) Work.Basic.代表者郵便番号 = row.代表者郵便番号;
        if (row.代表者都道府県コード is not null) Work.Basic.代表者都道府県コード = row.代表者都道府県コード;
        if (row.代表者住所1 is not null) Work.Basic.代表者住所1 = row.代表者住所1;
        if (row.代表者住所2 is not null) Work.Basic.代表者住所2 = row.代表者住所2;
        if (row.代表者住所1カナ is not null) Work.Basic.代表者住所1カナ = row.代表者住所1カナ;
        if (row.代表者住所2カナ is not null) Work.Basic.代表者住所2カナ = row.代表者住所2カナ;
        if (row.代表者電話番号 is not null) Work.Basic.代表者電話番号 = row.代表者電話番号;
        if (row.代表者携帯電話番号 is not null) Work.Basic.代表者携帯電話番号 = row.代表者携帯電話番号;
        if (row.代表者FAX番号 is not null) Work.Basic.代表者FAX番号 = row.代表者FAX番号;
        if (row.代表者メールアドレス is not null) Work.Basic.代表者メールアドレス = row.代表者メールアドレス;
        if (row.処理コード is not null) Work.Basic.処理コード = row.処理コード;
        if (row.地区コード is not null) Work.Basic.地区コード = row.地区コード;
        if (row.産業分類コード is not null) Work.Basic.産業分類コード = row.産業分類コード;
        if (row.決算月 is not null) Work.Basic.決算月 = row.決算月;
        if (row.メモ is not null) Work.Basic.メモ = row.メモ;
        if (row.契約終了日 is not null) Work.Basic.契約終了日 = row.契約終了日;

        // The success message appears even when every column was null and nothing changed.
        Snackbar.Success("ファイルの内容を反映しました。");
    }

    /// <summary>
    /// Lays out a full-height flex column: the loading overlay, a toolbar with era switching and
    /// the permission, copy and print actions, the scrolling accordion of six sections inside
    /// focus, blur-validation, date and inline-edit scopes, a footer with delete, cancel and save,
    /// and a style block.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", "display:flex; flex-direction:column; height:100%; min-height:0; position:relative;");
        __builder.AddElementReferenceCapture(2, __value => { _pageRoot = __value; });
        __builder.OpenComponent<Lanletro.Shared.Components.Forms.NsEnterNavScope>(3);
        __builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 => {
            __builder2.OpenComponent<NsLoading>(5);
            // The overlay stays up while either address block is running a lookup.
            __builder2.AddComponentParameter(6, "Visible", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_officeZip.Searching || _repZip.Searching));
            __builder2.AddComponentParameter(7, "Message", "住所検索中...");
            __builder2.AddComponentParameter(8, "MessageColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Secondary));
            __builder2.AddComponentParameter(9, "ZIndex", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(10));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(10, "\r\n\r\n    ");
            __builder2.OpenElement(11, "div");
            __builder2.AddAttribute(12, "class", "jgyof-toolbar-row");
            __builder2.AddAttribute(13, "style", @"flex:0 0 auto; display:flex; justify-content:space-between; gap:0.5rem; align-items:center;
                padding:0.75rem 1.25rem 0.25rem 1.25rem;");
            __builder2.OpenElement(14, "div");
            __builder2.AddAttribute(15, "style", "display:flex; align-items:center; gap:0.5rem;");
            __builder2.OpenComponent<Lanletro.Shared.Components.Display.NsLabel>(16);
            __builder2.AddComponentParameter(17, "Text", "一括切替");
            __builder2.AddComponentParameter(18, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body2));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(19, "\r\n            ");
            __builder2.OpenComponent<Lanletro.Shared.Components.Forms.NsButtonGroup>(20);
            __builder2.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 => {
                __builder3.OpenComponent<Lanletro.Shared.Components.Forms.NsButton>(22);
                __builder3.AddComponentParameter(23, "Text", "西暦");
                // The filled variant marks the active era. The click handler toggles only from the
                // other state, so each button is idempotent.
                __builder3.AddComponentParameter(24, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(_isJapanese ? global::MudBlazor.Variant.Outlined : global::MudBlazor.Variant.Filled));
                __builder3.AddComponentParameter(25, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(_isJapanese ? global::MudBlazor.Color.Default : global::MudBlazor.Color.Primary));
                __builder3.AddComponentParameter(26, "Class", "ns-enter-nav-skip");
                __builder3.AddComponentParameter(27, "ButtonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.ButtonType>(global::MudBlazor.ButtonType.Button));
                __builder3.AddComponentParameter(28, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                                                        () => { if (_isJapanese) ToggleEra(); })));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(29, "\r\n                ");
                __builder3.OpenComponent<Lanletro.Shared.Components.Forms.NsButton>(30);
                __builder3.AddComponentParameter(31, "Text", "和暦");
                __builder3.AddComponentParameter(32, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(_isJapanese ? global::MudBlazor.Variant.Filled : global::MudBlazor.Variant.Outlined));
                __builder3.AddComponentParameter(33, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(_isJapanese ? global::MudBlazor.Color.Primary : global::MudBlazor.Color.Default));
                __builder3.AddComponentParameter(34, "Class", "ns-enter-nav-skip");
                __builder3.AddComponentParameter(35, "ButtonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.ButtonType>(global::MudBlazor.ButtonType.Button));
                __builder3.AddComponentParameter(36, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                                                        () => { if (!_isJapanese) ToggleEra(); })));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(37, "\r\n            ");
            __builder2.OpenComponent<Lanletro.Shared.Components.Help.HelpIcon>(38);
            __builder2.AddComponentParameter(39, "Key", "詳細画面_西暦和暦切替");
            __builder2.AddComponentParameter(40, "Page", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(HelpPage));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(41, "\r\n        ");
            __builder2.OpenElement(42, "div");
            __builder2.AddAttribute(43, "class", "jgyof-toolbar-actions");
            __builder2.AddAttribute(44, "style", "display:flex; gap:0.5rem; align-items:center;");
            __builder2.OpenComponent<global::MudBlazor.MudTooltip>(45);
            // The tooltip explains the disabled state to non-administrators. The style block lets
            // the wrapper span receive hover when the button is disabled.
            __builder2.AddComponentParameter(46, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(IsAdmin ? "事業所権限設定" : "管理者のみ起動可能"));
            __builder2.AddComponentParameter(47, "Placement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Placement>(global::MudBlazor.Placement.Start));
            __builder2.AddComponentParameter(48, "Arrow", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddAttribute(49, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 => {
                __builder3.OpenElement(50, "span");
                __builder3.AddAttribute(51, "class", "jgyof-perm-btn-wrap");
                __builder3.AddAttribute(52, "style", "position:relative; display:inline-flex;");
                __builder3.OpenComponent<Lanletro.Shared.Components.Forms.NsButton>(53);
                __builder3.AddComponentParameter(54, "Text", "事業所権限設定");
                __builder3.AddComponentParameter(55, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Filled));
                __builder3.AddComponentParameter(56, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Primary));
                __builder3.AddComponentParameter(57, "Glyph", "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><path d=\"M12,7V3H2v18h20V7H12z M6,19H4v-2h2V19z M6,15H4v-2h2V15z M6,11H4V9h2V11z M6,7H4V5h2V7z M10,19H8v-2h2V19z M10,15H8v-2h2 V15z M10,11H8V9h2V11z M10,7H8V5h2V7z M20,19h-8v-2h2v-2h-2v-2h2v-2h-2V9h8V19z M18,11h-2v2h2V11z M18,15h-2v2h2V15z\"/></g>");
                __builder3.AddComponentParameter(58, "IconColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("#FFFFFF"));
                __builder3.AddComponentParameter(59, "CollapsibleLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder3.AddComponentParameter(60, "ShowLabelTooltip", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder3.AddComponentParameter(61, "Class", "ns-enter-nav-skip");
                // Disabled for non-administrators and whenever the manual display mode turns off
                // office permissions.
                __builder3.AddComponentParameter(62, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!IsAdmin || ManualDisplay.DisableOfficePermission));
                __builder3.AddComponentParameter(63, "ButtonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.ButtonType>(global::MudBlazor.ButtonType.Button));
                __builder3.AddComponentParameter(64, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnOpenPermission.InvokeAsync())));
                __builder3.CloseComponent();
                // A small dot on the button signals the parent's HasPermissionStash flag.
                if (HasPermissionStash)
                {
                    __builder3.AddMarkupContent(65, "<span style=\"position:absolute; top:-0.2rem; right:-0.2rem; width:0.625rem; height:0.625rem; border-radius:50%; background:var(--mud-palette-error); pointer-events:none;\"></span>");
                }
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(66, "\r\n            ");
            __builder2.OpenComponent<global::MudBlazor.MudTooltip>(67);
            __builder2.AddComponentParameter(68, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(CopyButtonTooltip));
            __builder2.AddComponentParameter(69, "Placement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Placement>(global::MudBlazor.Placement.Start));
            __builder2.AddComponentParameter(70, "Arrow", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddAttribute(71, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 => {
                __builder3.OpenElement(72, "span");
                __builder3.AddAttribute(73, "class", "jgyof-copy-btn-wrap");
                __builder3.AddAttribute(74, "style", "display:inline-flex;");
                __builder3.OpenComponent<Lanletro.Shared.Components.Forms.NsButton>(75);
                __builder3.AddComponentParameter(76, "Text", "複写");
                __builder3.AddComponentParameter(77, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Outlined));
                __builder3.AddComponentParameter(78, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Default));
                __builder3.AddComponentParameter(79, "Glyph", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>");
                __builder3.AddComponentParameter(80, "IconColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("#416DBF"));
                __builder3.AddComponentParameter(81, "CollapsibleLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder3.AddComponentParameter(82, "ShowLabelTooltip", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder3.AddComponentParameter(83, "Class", "ns-enter-nav-skip");
                // Disabled for unsaved offices and while a copy is in progress; the tooltip above
                // gives the matching reason.
                __builder3.AddComponentParameter(84, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsNew || CopyInProgress));
                __builder3.AddComponentParameter(85, "ButtonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.ButtonType>(global::MudBlazor.ButtonType.Button));
                __builder3.AddComponentParameter(86, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnCopy.InvokeAsync())));
                __builder3.CloseComponent();
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(87, "\r\n            ");
            __builder2.OpenComponent<Lanletro.Shared.Components.ContextMenu.NsContextMenu>(88);
            __builder2.AddComponentParameter(89, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<Lanletro.Shared.Components.ContextMenu.NsContextMenuItemData>>(_printMenuItems));
            __builder2.AddComponentParameter(90, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddComponentParameter(91, "TriggerPivot", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Shared.Components.ContextMenu.ContextMenuTriggerPivot>(Lanletro.Shared.Components.ContextMenu.ContextMenuTriggerPivot.BottomLeft));
            __builder2.AddComponentParameter(92, "MenuAnchor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Shared.Components.ContextMenu.ContextMenuAnchor>(Lanletro.Shared.Components.ContextMenu.ContextMenuAnchor.Right));
            __builder2.AddAttribute(93, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 => {
                __builder3.OpenComponent<Lanletro.Shared.Components.Forms.NsButton>(94);
                __builder3.AddComponentParameter(95, "Text", "印刷");
                __builder3.AddComponentParameter(96, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Outlined));
                __builder3.AddComponentParameter(97, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Default));
                __builder3.AddComponentParameter(98, "IconKey", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Shared.Enums.IconKey>(Lanletro.Shared.Enums.IconKey.Print));
                __builder3.AddComponentParameter(99, "IconColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("#416DBF"));
                __builder3.AddComponentParameter(100, "CollapsibleLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder3.AddComponentParameter(101, "Class", "ns-enter-nav-skip");
                __builder3.AddComponentParameter(102, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder3.AddComponentParameter(103, "ButtonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.ButtonType>(global::MudBlazor.ButtonType.Button));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(104, "\r\n\r\n    ");
            __builder2.OpenElement(105, "div");
            // This class is the selector passed to initSectionSpy and disposeSectionSpy. Renaming
            // it requires changing both calls.
            __builder2.AddAttribute(106, "class", "jgyof-scroll");
            __builder2.AddAttribute(107, "style", "flex:1 1 auto; min-height:0; overflow:auto; padding:0 1.25rem 1rem 1.25rem;");
            __builder2.AddElementReferenceCapture(108, __value => { _formRoot = __value; });
            __builder2.OpenComponent<Lanletro.Shared.Components.Forms.NsInitialFocus>(109);
            // Automatic first-field focus runs only after the parent reports the detail loaded,
            // and only when no initial section jump will take focus.
            __builder2.AddComponentParameter(110, "Active", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Loaded && !HasInitialSection));
            __builder2.AddAttribute(111, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 => {
                __builder3.OpenComponent<Lanletro.Shared.Components.Forms.NsBlurValidateScope>(112);
                // Field blur events are routed to OnFieldBlur by field name.
                __builder3.AddComponentParameter(113, "OnFieldBlur", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnFieldBlur)));
                __builder3.AddAttribute(114, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 => {
                    __builder4.OpenComponent<Lanletro.Shared.Components.Forms.NsDateValidationScope>(115);
                    __builder4.AddAttribute(116, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder5 => {
                        // The spacer must be a sticky element, not margin or padding; the style
                        // block explains how a gap would let scrolled content show through.
                        __builder5.AddMarkupContent(117, "<div class=\"jgyof-acc-spacer\"></div>\r\n    ");
                        __builder5.OpenElement(118, "div");
                        __builder5.AddAttribute(119, "class", "jgyof-acc");
                        __builder5.OpenComponent<Lanletro.Shared.Components.Grid.NsInlineEditScope>(120);
                        __builder5.AddAttribute(121, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder6 => {
                            __builder6.OpenElement(122, "div");
                            __builder6.AddAttribute(123, "class", "jgyof-section");
                            // Each data-section value must match a key handled by OnActiveSection,
                            // or spy reports for that section map to Basic.
                            __builder6.AddAttribute(124, "data-section", "Basic");
                            __builder6.AddElementReferenceCapture(125, __value => { _secBasic = __value; });
                            __builder6.OpenComponent<Lanletro.Shared.Components.Display.NsCollapsibleSection>(126);
                            __builder6.AddComponentParameter(127, "Title", "基本情報");
                            __builder6.AddComponentParameter(128, "Expanded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_expBasic));
                            // Two-way binding: collapsing via the header writes _expBasic, and
                            // GoToSectionAsync can set it back to true.
                            __builder6.AddComponentParameter(129, "ExpandedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _expBasic = __value, _expBasic))));
                            __builder6.AddAttribute(130, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder7 => {
                                __builder7.OpenComponent<Lanletro.Shared.Components.Layout.NsErrorBoundary>(131);
                                __builder7.AddComponentParameter(132, "Title", "基本情報");
                                __builder7.AddComponentParameter(133, "Scope", "Galleno.Office.Detail.Basic");
                                __builder7.AddAttribute(134, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder8 => {
                                    __builder8.OpenComponent<Lanletro.Domain.GALLENO.Pages.SubContents.Sections.GallenoOfficeBasicSection>(135);
                                    __builder8.AddComponentParameter(136, "Work", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Domain.GALLENO.Services.Office.OfficeDetailWork>(Work));
                                    __builder8.AddComponentParameter(137, "Opts", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Domain.GALLENO.Pages.SubContents.Sections.OfficeDetailOptions>(Opts));
                                    __builder8.AddComponentParameter(138, "FieldErrors", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Shared.Components.Forms.FieldErrorState<Lanletro.Domain.GALLENO.Services.Office.OfficeDetailField>>(FieldErrors));
                                    __builder8.AddComponentParameter(139, "IsNew", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsNew));
                                    __builder8.AddComponentParameter(140, "IsHoujin", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsHoujin));
                                    __builder8.AddComponentParameter(141, "OnBizTypeChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnBizTypeChanged)));
                                    // Focus-in records the current postal code as the comparison
                                    // baseline for TryAutoSearchZipAsync.
                                    __builder8.AddComponentParameter(142, "OnOfficeZipFocusIn", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => _officeZip.FocusValue = _officeZip.GetZip())));
                                    __builder8.AddComponentParameter(143, "OnOfficeZipInputCompleted", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => TryAutoSearchZipAsync(_officeZip))));
                                    // Input completion and focus-out both trigger the lookup;
                                    // FocusValue keeps a value from being looked up twice.
                                    __builder8.AddComponentParameter(144, "OnOfficeZipFocusOut", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => TryAutoSearchZipAsync(_officeZip))));
                                    __builder8.AddComponentParameter(145, "OnOpenAddressSearch", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OpenAddressSearch)));
                                    __builder8.AddComponentParameter(146, "OnRepZipFocusIn", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => _repZip.FocusValue = _repZip.GetZip())));
                                    __builder8.AddComponentParameter(147, "OnRepZipInputCompleted", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => TryAutoSearchZipAsync(_repZip))));
                                    __builder8.AddComponentParameter(148, "OnRepZipFocusOut", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => TryAutoSearchZipAsync(_repZip))));
                                    __builder8.AddComponentParameter(149, "OnOpenRepAddressSearch", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OpenRepAddressSearch)));
                                    __builder8.AddComponentParameter(150, "JpRep", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_jpRep));
                                    __builder8.AddComponentParameter(151, "JpRepChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _jpRep = __value, _jpRep))));
                                    __builder8.AddComponentParameter(152, "JpFounded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_jpFounded));
                                    __builder8.AddComponentParameter(153, "JpFoundedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _jpFounded = __value, _jpFounded))));
                                    __builder8.AddComponentReferenceCapture(154, __value => { _basicSection = (Lanletro.Domain.GALLENO.Pages.SubContents.Sections.GallenoOfficeBasicSection)__value; });
                                    __builder8.CloseComponent();
                                }));
                                __builder7.CloseComponent();
                            }));
                            __builder6.CloseComponent();
                            __builder6.CloseElement();
                            __builder6.AddMarkupContent(155, "\r\n\r\n        ");
                            __builder6.OpenElement(156, "div");
                            __builder6.AddAttribute(157, "class", "jgyof-section");
                            __builder6.AddAttribute(158, "data-section", "Setting");
                            __builder6.AddElementReferenceCapture(159, __value => { _secSetting = __value; });
                            __builder6.OpenComponent<Lanletro.Shared.Components.Display.NsCollapsibleSection>(160);
                            __builder6.AddComponentParameter(161, "Title", "給与情報");
                            __builder6.AddComponentParameter(162, "Expanded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_expSetting));
                            __builder6.AddComponentParameter(163, "ExpandedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _expSetting = __value, _expSetting))));
                            __builder6.AddAttribute(164, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder7 => {
                                __builder7.OpenComponent<Lanletro.Shared.Components.Layout.NsErrorBoundary>(165);
                                __builder7.AddComponentParameter(166, "Title", "給与情報");
                                __builder7.AddComponentParameter(167, "Scope", "Galleno.Office.Detail.Payroll");
                                __builder7.AddAttribute(168, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder8 => {
                                    __builder8.OpenComponent<Lanletro.Domain.GALLENO.Pages.SubContents.Sections.GallenoOfficePayrollSection>(169);
                                    __builder8.AddComponentParameter(170, "Work", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Domain.GALLENO.Services.Office.OfficeDetailWork>(Work));
                                    __builder8.AddComponentParameter(171, "Opts", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Domain.GALLENO.Pages.SubContents.Sections.OfficeDetailOptions>(Opts));
                                    __builder8.AddComponentParameter(172, "IsNew", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsNew));
                                    __builder8.AddComponentParameter(173, "FieldErrors", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Shared.Components.Forms.FieldErrorState<Lanletro.Domain.GALLENO.Services.Office.OfficeDetailField>>(FieldErrors));
                                    // The payroll section's callback is forwarded straight to the
                                    // parent's OnOpenGiveSetting.
                                    __builder8.AddComponentParameter(174, "OnOpenGiveSetting", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnOpenGiveSetting)));
                                    __builder8.AddComponentParameter(175, "OnOpenTaxOfficeSearch", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OpenTaxOfficeSearch)));
                                    __builder8.CloseComponent();
                                }));
                                __builder7.CloseComponent();
                            }));
                            __builder6.CloseComponent();
                            __builder6.CloseElement();
                            __builder6.AddMarkupContent(176, "\r\n\r\n        ");
                            __builder6.OpenElement(177, "div");
                            __builder6.AddAttribute(178, "class", "jgyof-section");
                            __builder6.AddAttribute(179, "data-section", "Paid");
                            __builder6.AddElementReferenceCapture(180, __value => { _secPaid = __value; });
                            __builder6.OpenComponent<Lanletro.Shared.Components.Display.NsCollapsibleSection>(181);
                            __builder6.AddComponentParameter(182, "Title", "有給情報");
                            __builder6.AddComponentParameter(183, "Expanded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_expPaid));
                            __builder6.AddComponentParameter(184, "ExpandedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _expPaid = __value, _expPaid))));
                            __builder6.AddAttribute(185, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder7 => {
                                __builder7.OpenComponent<Lanletro.Shared.Components.Layout.NsErrorBoundary>(186);
                                __builder7.AddComponentParameter(187, "Title", "有給情報");
                                __builder7.AddComponentParameter(188, "Scope", "Galleno.Office.Detail.PaidLeave");
                                __builder7.AddAttribute(189, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder8 => {
                                    __builder8.OpenComponent<Lanletro.Domain.GALLENO.Pages.SubContents.Sections.GallenoOfficePaidLeaveSection>(190);
                                    __builder8.AddComponentParameter(191, "Work", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Domain.GALLENO.Services.Office.OfficeDetailWork>(Work));
                                    __builder8.AddComponentParameter(192, "Opts", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Domain.GALLENO.Pages.SubContents.Sections.OfficeDetailOptions>(Opts));
                                    // The capture is used after a tax office pick to move focus
                                    // into this section.
                                    __builder8.AddComponentReferenceCapture(193, __value => { _paidLeaveSection = (Lanletro.Domain.GALLENO.Pages.SubContents.Sections.GallenoOfficePaidLeaveSection)__value; });
                                    __builder8.CloseComponent();
                                }));
                                __builder7.CloseComponent();
                            }));
                            __builder6.CloseComponent();
                            __builder6.CloseElement();
                            __builder6.AddMarkupContent(194, "\r\n\r\n        ");
                            __builder6.OpenElement(195, "div");
                            __builder6.AddAttribute(196, "class", "jgyof-section");
                            __builder6.AddAttribute(197, "data-section", "Shaho");
                            __builder6.AddElementReferenceCapture(198, __value => { _secShaho = __value; });
                            __builder6.OpenComponent<Lanletro.Shared.Components.Display.NsCollapsibleSection>(199);
                            __builder6.AddComponentParameter(200, "Title", "社会保険情報");
                            __builder6.AddComponentParameter(201, "Expanded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_expShaho));
                            __builder6.AddComponentParameter(202, "ExpandedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _expShaho = __value, _expShaho))));
                            __builder6.AddAttribute(203, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder7 => {
                                __builder7.OpenComponent<Lanletro.Shared.Components.Layout.NsErrorBoundary>(204);
                                __builder7.AddComponentParameter(205, "Title", "社会保険情報");
                                __builder7.AddComponentParameter(206, "Scope", "Galleno.Office.Detail.SocialInsurance");
                                __builder7.AddAttribute(207, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder8 => {
                                    __builder8.OpenComponent<Lanletro.Domain.GALLENO.Pages.SubContents.Sections.GallenoOfficeSocialInsuranceSection>(208);
                                    __builder8.AddComponentParameter(209, "Work", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Domain.GALLENO.Services.Office.OfficeDetailWork>(Work));
                                    __builder8.AddComponentParameter(210, "Opts", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Domain.GALLENO.Pages.SubContents.Sections.OfficeDetailOptions>(Opts));
                                    __builder8.AddComponentParameter(211, "FieldErrors", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Shared.Components.Forms.FieldErrorState<Lanletro.Domain.GALLENO.Services.Office.OfficeDetailField>>(FieldErrors));
                                    __builder8.AddComponentParameter(212, "OnOpenPensionOfficeSearch", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OpenPensionOfficeSearch)));
                                    // The four social insurance date fields each bind their own
                                    // era flag two-way.
                                    __builder8.AddComponentParameter(213, "JpKenpo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_jpKenpo));
                                    __builder8.AddComponentParameter(214, "JpKenpoChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _jpKenpo = __value, _jpKenpo))));
                                    __builder8.AddComponentParameter(215, "JpKenkumi", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_jpKenkumi));
                                    __builder8.AddComponentParameter(216, "JpKenkumiChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _jpKenkumi = __value, _jpKenkumi))));
                                    __builder8.AddComponentParameter(217, "JpKonen", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_jpKonen));
                                    __builder8.AddComponentParameter(218, "JpKonenChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _jpKonen = __value, _jpKonen))));
                                    __builder8.AddComponentParameter(219, "JpKikin", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_jpKikin));
                                    __builder8.AddComponentParameter(220, "JpKikinChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _jpKikin = __value, _jpKikin))));
                                    __builder8.CloseComponent();
                                }));
                                __builder7.CloseComponent();
                            }));
                            __builder6.CloseComponent();
                            __builder6.CloseElement();
                            __builder6.AddMarkupContent(221, "\r\n\r\n        ");
                            __builder6.OpenElement(222, "div");
                            __builder6.AddAttribute(223, "class", "jgyof-section");
                            __builder6.AddAttribute(224, "data-section", "Rouho");
                            __builder6.AddElementReferenceCapture(225, __value => { _secRouho = __value; });
                            __builder6.OpenComponent<Lanletro.Shared.Components.Display.NsCollapsibleSection>(226);
                            __builder6.AddComponentParameter(227, "Title", "労働保険");
                            __builder6.AddComponentParameter(228, "Expanded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_expRouho));
                            __builder6.AddComponentParameter(229, "ExpandedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _expRouho = __value, _expRouho))));
                            __builder6.AddAttribute(230, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder7 => {
                                __builder7.OpenComponent<Lanletro.Shared.Components.Layout.NsErrorBoundary>(231);
                                __builder7.AddComponentParameter(232, "Title", "労働保険");
                                __builder7.AddComponentParameter(233, "Scope", "Galleno.Office.Detail.LaborInsurance");
                                __builder7.AddAttribute(234, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder8 => {
                                    __builder8.OpenComponent<Lanletro.Domain.GALLENO.Pages.SubContents.Sections.GallenoOfficeLaborInsuranceSection>(235);
                                    __builder8.AddComponentParameter(236, "Work", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Domain.GALLENO.Services.Office.OfficeDetailWork>(Work));
                                    __builder8.AddComponentParameter(237, "Opts", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Domain.GALLENO.Pages.SubContents.Sections.OfficeDetailOptions>(Opts));
                                    __builder8.AddComponentParameter(238, "IsNew", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsNew));
                                    __builder8.AddComponentParameter(239, "FieldErrors", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Shared.Components.Forms.FieldErrorState<Lanletro.Domain.GALLENO.Services.Office.OfficeDetailField>>(FieldErrors));
                                    // The labour insurance section receives the master _isJapanese
                                    // flag, not a per-field flag, so it changes only through
                                    // ToggleEra.
                                    __builder8.AddComponentParameter(240, "IsJapanese", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_isJapanese));
                                    __builder8.AddComponentParameter(241, "OwnerWindowId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Guid>(OwnerWindowId));
                                    __builder8.AddComponentParameter(242, "JimuUnions", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Lanletro.Domain.GALLENO.Services.Office.OfficeCodeOption<Lanletro.Shared.ValueObjects.JimuUnionSeq>>>(_rouhoJimuUnions));
                                    // Lets the labour insurance section ask this form to expand
                                    // and scroll to it.
                                    __builder8.AddComponentParameter(243, "OnScrollToSection", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => GoToSectionAsync(OfficeSection.Rouho))));
                                    __builder8.AddComponentReferenceCapture(244, __value => { _rouhoSection = (Lanletro.Domain.GALLENO.Pages.SubContents.Sections.GallenoOfficeLaborInsuranceSection)__value; });
                                    __builder8.CloseComponent();
                                }));
                                __builder7.CloseComponent();
                            }));
                            __builder6.CloseComponent();
                            __builder6.CloseElement();
                            __builder6.AddMarkupContent(245, "\r\n\r\n        ");
                            __builder6.OpenElement(246, "div");
                            __builder6.AddAttribute(247, "class", "jgyof-section");
                            __builder6.AddAttribute(248, "data-section", "Contract");
                            __builder6.AddElementReferenceCapture(249, __value => { _secContract = __value; });
                            __builder6.OpenComponent<Lanletro.Shared.Components.Display.NsCollapsibleSection>(250);
                            __builder6.AddComponentParameter(251, "Title", "契約情報");
                            __builder6.AddComponentParameter(252, "Expanded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_expContract));
                            __builder6.AddComponentParameter(253, "ExpandedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _expContract = __value, _expContract))));
                            __builder6.AddAttribute(254, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder7 => {
                                __builder7.OpenComponent<Lanletro.Shared.Components.Layout.NsErrorBoundary>(255);
                                __builder7.AddComponentParameter(256, "Title", "契約情報");
                                __builder7.AddComponentParameter(257, "Scope", "Galleno.Office.Detail.Contract");
                                __builder7.AddAttribute(258, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder8 => {
                                    __builder8.OpenComponent<Lanletro.Domain.GALLENO.Pages.SubContents.Sections.GallenoOfficeContractSection>(259);
                                    __builder8.AddComponentParameter(260, "Work", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Domain.GALLENO.Services.Office.OfficeDetailWork>(Work));
                                    // The contract section binds its era flag two-way, under the
                                    // parameter name IsJapanese.
                                    __builder8.AddComponentParameter(261, "IsJapanese", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_jpContract));
                                    __builder8.AddComponentParameter(262, "IsJapaneseChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _jpContract = __value, _jpContract))));
                                    __builder8.CloseComponent();
                                }));
                                __builder7.CloseComponent();
                            }));
                            __builder6.CloseComponent();
                            __builder6.CloseElement();
                        }));
                        // Captured here so the parent can ask about and flush open inline edits
                        // before saving.
                        __builder5.AddComponentReferenceCapture(263, __value => { _inlineEditScope = (Lanletro.Shared.Components.Grid.NsInlineEditScope)__value; });
                        __builder5.CloseComponent();
                        __builder5.CloseElement();
                    }));
                    // Captured here so the parent can check for incomplete dates before saving.
                    __builder4.AddComponentReferenceCapture(264, __value => { _dateScope = (Lanletro.Shared.Components.Forms.NsDateValidationScope)__value; });
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(265, "\r\n\r\n    ");
            __builder2.OpenElement(266, "div");
            __builder2.AddAttribute(267, "style", @"flex:0 0 auto; display:flex; gap:0.5rem; align-items:center; padding:0.75rem 1.25rem;
                border-top:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));");
            // An unsaved office has nothing to delete, so the delete button is left out entirely
            // rather than disabled.
            if (!IsNew)
            {
                __builder2.OpenComponent<Lanletro.Shared.Components.Forms.NsButton>(268);
                __builder2.AddComponentParameter(269, "Text", "削除");
                __builder2.AddComponentParameter(270, "Width", "5rem");
                __builder2.AddComponentParameter(271, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Outlined));
                __builder2.AddComponentParameter(272, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Error));
                __builder2.AddComponentParameter(273, "Class", "ns-enter-nav-skip");
                __builder2.AddComponentParameter(274, "ButtonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.ButtonType>(global::MudBlazor.ButtonType.Button));
                __builder2.AddComponentParameter(275, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnDelete.InvokeAsync())));
                __builder2.CloseComponent();
            }
            __builder2.AddMarkupContent(276, "<div style=\"flex:1 1 auto;\"></div>\r\n        ");
            __builder2.OpenComponent<Lanletro.Shared.Components.Forms.NsButton>(277);
            __builder2.AddComponentParameter(278, "Text", "キャンセル");
            __builder2.AddComponentParameter(279, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Outlined));
            __builder2.AddComponentParameter(280, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Default));
            __builder2.AddComponentParameter(281, "Class", "ns-enter-nav-skip ns-enter-nav-cancel");
            __builder2.AddComponentParameter(282, "ButtonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.ButtonType>(global::MudBlazor.ButtonType.Button));
            __builder2.AddComponentParameter(283, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnCancel.InvokeAsync())));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(284, "\r\n        ");
            __builder2.OpenComponent<Lanletro.Shared.Components.Forms.NsButton>(285);
            __builder2.AddComponentParameter(286, "Text", "保存");
            __builder2.AddComponentParameter(287, "Width", "5rem");
            __builder2.AddComponentParameter(288, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Filled));
            __builder2.AddComponentParameter(289, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Primary));
            __builder2.AddComponentParameter(290, "Class", "ns-enter-nav-submit");
            __builder2.AddComponentParameter(291, "ButtonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.ButtonType>(global::MudBlazor.ButtonType.Button));
            // Save, cancel and delete only raise the parent's callbacks; flushing edits and
            // validating are left to the parent.
            __builder2.AddComponentParameter(292, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnSave.InvokeAsync())));
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(293, "\r\n\r\n");
        // The container query hides the right-hand button labels once the toolbar row is narrower
        // than 44rem. Sticky rules pin the spacer and section headers. Pointer-events rules let
        // wrappers of disabled buttons show their tooltips.
        __builder.AddMarkupContent(294, @"<style>
    /* 上部ツールバー右側アクション (事業所権限設定/複写/印刷) のレスポンシブ折りたたみ。
       インポート/エクスポートも元はここに並んでいたが非表示にした (閾値は据え置き ——
       クエリの基準はボタンの本数ではなく行の幅なので、本数が減っても切替わる窓幅は変わらない)。
       クエリコンテナ = ツールバー行 (.jgyof-toolbar-row)。行の content-box 幅が 44rem を切ったら、右側 NsButton の
       ラベル (.ns-btn-label) を隠してアイコンのみにする (各ボタンはアイコン持ち + CollapsibleLabel のため
       firstchar は出ず icon-only になる。折りたたみ時はホバーで名称ツールチップ = NsButton 既定 ShowLabelTooltip)。
       閾値はコンテナ (行) 幅基準なので、サイドメニュー開閉の両方に 1 本で対応する。クロスドメイン事業所窓での目安:
         窓幅 = 行 content-box 44rem(704px) + 行 padding 40px + レール 69px + サイドメニュー(開 209 / 閉 45)px
              → サイドメニュー開 ≒ 1020px / 閉 ≒ 858px で切替わる。
       左側 (一括切替/西暦/和暦) は .jgyof-toolbar-actions 配下ではないため影響しない。 */
    .jgyof-toolbar-row { container: jgyof-toolbar / inline-size; }
    @container jgyof-toolbar (max-width: 44rem) {
        .jgyof-toolbar-actions .ns-btn-label { display: none; }
    }

    /* アコーディオン見出しをスクロール本文の上端にスティッキー固定。次の節に入ると次の見出しが押し上げる。
       見出しの色・枠線・開閉アニメは共有コンポーネント NsCollapsibleSection (健保組合等と同じ) に委ねており、
       ここでは sticky 配置だけをページ側で追加する。
       見出しの手前にも余白 (jgyof-acc-spacer) を sticky 固定で挟む。ここを margin/padding にすると、
       スクロール後にその隙間から下の本文が透けて見える (sticky の top 基準はスクロール祖先の padding edge な
       ため、margin/padding 分は覆われない)。余白自体も同じ top 位置に貼り付ける不透明な帯にすることで、
       透け・見出しの位置ジャンプの両方を防ぐ。 */
    .jgyof-acc-spacer {
        position: sticky; top: 0; z-index: 4;
        height: 0.25rem;
        background-color: var(--mud-palette-surface, #ffffff);
    }
    .jgyof-acc .ns-cs-header {
        position: sticky; top: 0.25rem; z-index: 3;
    }

    /* MudExpansionPanels の Outlined=""true"" 相当の外枠を素の div ラッパーで再現(下端のみ)。 */
    .jgyof-acc {
        border-bottom: 1px solid var(--mud-palette-lines-default, rgba(0,0,0,0.12));
    }

    /* 事業所権限設定: 非管理者では無効ボタンが HTML disabled でホバーを飲み、外側 MudTooltip (管理者のみ起動可能) が
       発火しない。無効時はボタンを pointer-events 透過にし、ラッパー span がホバーを受けてツールチップを出す。 */
    .jgyof-perm-btn-wrap { pointer-events: auto; }
    .jgyof-perm-btn-wrap button:disabled { pointer-events: none; }

    /* 複写ボタン: 他アカウントが複写中で無効のとき、無効ボタンが HTML disabled でホバーを飲み
       外側 MudTooltip (不活の理由) が発火しない。無効時はボタンを pointer-events 透過にし、ラッパーで受ける。 */
    .jgyof-copy-btn-wrap { pointer-events: auto; }
    .jgyof-copy-btn-wrap button:disabled { pointer-events: none; }

    /* 関連設定登録ボタン群: 新規(未保存)で無効のとき、無効ボタンが HTML disabled でホバーを飲み外側 MudTooltip
       (事業所マスタを保存後に利用可能) が発火しない。無効時はボタンを pointer-events 透過にし、ラッパーで受ける。 */
    .jgyof-related-wrap { pointer-events: auto; }
    .jgyof-related-wrap button:disabled { pointer-events: none; }

    /* ドロップダウン: 選択値が長文でも 1 行に固定し縦長化を防ぐ (社保の介護/控除月等)。
       対象は値テキストの div (.mud-input-slot) のみに絞る。.mud-select-input は矢印/クリアボタンを含む
       外枠にも付くクラスのため、これを含めると外枠ごと overflow:hidden され、MudBlazor が意図する
       矢印アイコンのはみ出し表示 (.mud-input-adornment の height:.01em トリック) まで切り詰めてしまう。 */
    .jgyof-acc .ns-dropdown-root .mud-input-slot { white-space: nowrap; overflow: hidden; text-overflow: ellipsis; }

    /* 法人番号セグメントの高さを他入力欄 (1.875rem) に合わせる。 */
    .ns-corpnum-seg .mud-input-slot,
    .ns-corpnum-seg input { min-height: 1.875rem; height: 1.875rem; }
</style>");
    }

    /// <summary>郵便番号から住所を自動反映する対象の住所ブロック。</summary>
    private sealed class ZipAutoFillTarget
    {
        /// <summary>
        /// Each getter and setter closes over Work.Basic. The same lookup, confirmation and apply
        /// logic serves both address blocks.
        /// </summary>
        public required Func<string?> GetZip { get; init; }
        public required Action<string?> SetZip { get; init; }
        public required Action<string?> SetPref { get; init; }
        public required Action<string?> SetAddr1 { get; init; }
        public required Action<string?> SetAddr2 { get; init; }
        public required Action<string?> SetKana1 { get; init; }
        public required Action<string?> SetKana2 { get; init; }
        /// <summary>
        /// Decides whether applying an address needs an overwrite confirmation first.
        /// </summary>
        public required Func<bool> HasExistingInput { get; init; }
        /// <summary>
        /// Opens this block's search window. It is used both for deferred manual opens and for the
        /// multiple-match case.
        /// </summary>
        public required Func<Task> OpenSearch { get; init; }
        public required OfficeDetailField ZipField { get; init; }
        /// <summary>
        /// Optional fields: when null, applying an address leaves that field's error state
        /// untouched.
        /// </summary>
        public OfficeDetailField? PrefField { get; init; }
        public OfficeDetailField? Addr1Field { get; init; }
        /// <summary>
        /// A field name string, not an enum value, because it is turned into a focus selector by
        /// FirstErrorFocus.Selector.
        /// </summary>
        public required string Addr2Field { get; init; }
        /// <summary>
        /// The postal code at focus-in or after the last lookup or apply. A value equal to it in
        /// digits is not looked up again.
        /// </summary>
        public string? FocusValue { get; set; }
        /// <summary>
        /// True only while a lookup is awaiting the service. It drives the overlay and the deferral
        /// of manual opens.
        /// </summary>
        public bool Searching { get; set; }
        /// <summary>
        /// Set when a manual open is requested during a lookup, then read and cleared once that
        /// lookup resolves.
        /// </summary>
        public bool PendingManualOpen { get; set; }
    }

    /// <summary>
    /// Member names match the data-section attribute strings and the keys handled in
    /// OnActiveSection. Renaming a member requires updating those strings as well.
    /// </summary>
    public enum OfficeSection
    {
        Basic,
        Setting,
        Paid,
        Shaho,
        Rouho,
        Contract,
    }
}
