/*
 * Lets the user view, create, update or delete one trading-bank record for an office in a
 * sub-window. The record holds a code, a zengin bank and branch, a deposit type, an account
 * number, the holder name and kana, and an FB corporate code. The form is built by hand with
 * RenderTreeBuilder. OnInitializedAsync fills pairs of current and baseline fields, either with
 * the next free code or with the stored row. Those pairs drive HasUnsavedChanges, the save button,
 * cancel and the close guard. Blur validation and OnSave write into one per-field error state.
 * OnSave then checks format, bank and branch existence and code duplicates, asks for confirmation,
 * and creates or sends a diff update. Bank and branch search windows report back through callbacks
 * run on the component with InvokeAsync. Dispose undoes every registration that OnInitializedAsync
 * made.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.TransBank;
using Lanletro.Shared;
using Lanletro.Shared.Components.FinanceInst;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Context;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Dirty;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Export;
using Lanletro.Shared.Import;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.FinanceInst;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.SubWindows;
using Lanletro.Shared.ValueObjects;
using MessageBoxOptions = Lanletro.Shared.Models.MessageBoxOptions;
using NsText = Lanletro.Shared.Messages.UiText;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>取引銀行詳細（NSJ006 相当）。全銀（金融機関コード／支店コード）は <c>FinanceInst</c> サービスで解決。</summary>
[SubWindowMinSize(640, 360)]
public class GallenoNsj006DetailPage : ComponentBase, IDirtyAware, ISubWindowCloseHandler, IDisposable
{
    /// <summary>
    /// Passed with each row's HelpKey as the help page identifier, so all help lookups on this form
    /// share one page.
    /// </summary>
    const string HelpPage = "NSJ006";

    /// <summary>項目間の区切り線。</summary>
    const string Divider = "<div style=\"width:100%; border-top:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));\"></div>";

    /// <summary>本ページの帳票定義（一覧と同じ列構成。出力はこの画面に表示中の1件）。</summary>
    static readonly ExportDefinition<TransBankDto> _exportDefinition = new ExportDefinition<TransBankDto>()
        .AddColumn("取引銀行コード", x => x.取引銀行コード)
        .AddColumn("全銀コード", x => x.全銀コード)
        .AddColumn("銀行名", x => x.銀行名)
        .AddColumn("全銀支店コード", x => x.全銀支店コード)
        .AddColumn("支店名", x => x.支店名)
        .AddColumn("預金種別", x => x.預金種別)
        .AddColumn("口座番号", x => x.口座番号)
        .AddColumn("口座名義", x => x.口座名義)
        .AddColumn("口座名義カナ", x => x.口座名義カナ)
        .AddColumn("FB会社コード", x => x.FB会社コード);

    /// <summary>
    /// Raw record sequence. OnInitializedAsync treats 0 as a new record; any other value is looked
    /// up in the office's list.
    /// </summary>
    [Parameter] public int Seq { get; set; }
    /// <summary>
    /// Rebuilt on every access. It is used only to find the matching row among the list loaded in
    /// OnInitializedAsync.
    /// </summary>
    TransBankSeq TargetSeq => TransBankSeq.FromRaw(Seq);
    /// <summary>使用マスタ設定行（全体情報｜事業所設定）からの起動時のみ指定。事業所一覧（GALLENO005）の設定初期表示では未指定 → 選択事業所。</summary>
    [Parameter] public int? OfficeSeqOverride { get; set; }
    /// <summary>ダイアログ題目に使う「事業所生SEQ：事業所コード 事業所名」。指定時は選択事業所の切替で題目を変えない。</summary>
    [Parameter] public string? OfficeTitleSegment { get; set; }
    /// <summary>
    /// Window identity that keys the dirty-registry entry, the close handler, title updates, the
    /// single-instance keys of the search windows and CloseSelf.
    /// </summary>
    [CascadingParameter] Guid WindowId { get; set; }

    /// <summary>更新・削除の事業所スコープ（<see cref="OfficeSeqOverride"/> 優先、なければ共通の選択事業所）。</summary>
    GallenoSeq? EffectiveSeq => OfficeSeqOverride.HasValue
        ? GallenoSeq.FromRaw(OfficeSeqOverride.Value)
        : SelectedGalleno.SelectedGallenoSeq is { } raw ? GallenoSeq.FromRaw(raw) : null;

    /// <summary>
    /// Starts true so the overlay shows and CanSaveNow stays false until the finally block in
    /// OnInitializedAsync clears it, even when loading returns early or throws.
    /// </summary>
    bool _loading = true;
    bool _isNew;
    /// <summary>
    /// Keeps its default value for a new record. It is the identity passed to UpdateAsync and
    /// DeleteAsync. IsCodeDuplicateAsync uses it to leave the record's own row out of the
    /// comparison.
    /// </summary>
    TransBankSeq _seq;
    /// <summary>
    /// _busy is a re-entry guard shared by OnSave and OnDelete. _processing shows the overlay and
    /// blocks input while a service call or check is pending.
    /// </summary>
    bool _busy;
    bool _processing;

    /// <summary>
    /// The overlay appears both during the initial load and during save, check or delete
    /// processing.
    /// </summary>
    bool LoadingVisible => _loading || _processing;

    /// <summary>
    /// Loading takes priority. For example, with _loading false and _processing true after
    /// _processingMessage was set to "確認中...", that text is shown; with both false the message is
    /// empty.
    /// </summary>
    string LoadingMessage => _loading ? "読み込み中..." : _processing ? _processingMessage : "";
    string _processingMessage = "保存中...";

    /// <summary>
    /// _originalBankCode holds the code exactly as stored, before canonicalization.
    /// NeedsCodeMigrationNow and IsCodeDuplicateAsync compare against it, and SyncBaseline resets
    /// it to the current code.
    /// </summary>
    string _bankCode = "", _originalBankCode = "", _zenginCode = "", _branchCode = "", _depositType = "", _accountNo = "", _accountName = "", _accountKana = "", _fbCorpCode = "";

    // 変更検知の基準値（読込・保存時点の値）
    string _baseBankCode = "", _baseZengin = "", _baseBranch = "", _baseDeposit = "", _baseAccNo = "", _baseAccName = "", _baseAccKana = "", _baseFb = "";

    /// <summary>
    /// The dropdown items are the raw codes, taken as the first element of each DepositType.All
    /// entry. Their labels come from DepositLabel at render time.
    /// </summary>
    readonly List<string> _depositCodes = DepositType.All.Select(d => d.Item1).ToList();

    /// <summary>預金種別は素コードを返し表示ラベルは NsDropDown の ToLabel で描画する。</summary>
    string DepositLabel(string code) => DepositType.Label(code);

    /// <summary>
    /// Captured by the reference capture in RenderFields and null before the first render.
    /// OnBranchPickedAsync focuses it after a branch is picked.
    /// </summary>
    NsDropDown<string>? _depositDropDown;

    // 全銀で解決した金融機関・支店名（フィールド外の参考表示）
    string _bankName = "";
    /// <summary>
    /// Together with _bankName, this feeds the header, the window title and the export. It is
    /// filled by the pickers' ResolvedNameChanged, by OnSave's existence checks and by
    /// ExportProcess.
    /// </summary>
    string _branchName = "";

    // フィールド単位エラー。
    readonly FieldErrorState<TransBankField> _fieldErrors = new();

    /// <summary>
    /// Returns the current messages for one field, possibly null. The code box shows only the
    /// first; the other inputs receive the whole list.
    /// </summary>
    IEnumerable<string>? FieldErrors(TransBankField f) => _fieldErrors.Errors(f);

    /// <summary>
    /// Called from every ValueChanged handler. An edit removes the stale message at once, and the
    /// field is validated again on blur or save.
    /// </summary>
    void ClearFieldError(TransBankField f) => _fieldErrors.Clear(f);
    /// <summary>
    /// Built in the synchronous start of OnInitializedAsync, which runs before any render, so
    /// OnAfterRenderAsync always finds it assigned.
    /// </summary>
    FirstErrorFocusController _errorFocus = null!;

    /// <summary>
    /// Scope element for the focus calls (nsForm.focusFirst and the error focus controller);
    /// captured from the scrolling field container.
    /// </summary>
    ElementReference _formRoot;
    /// <summary>NsWindowKeys の対象領域（ページのルート要素）。</summary>
    ElementReference _pageRoot;

    /// <summary>NsWindowKeys をこのページで 1 回だけ初期化するためのフラグ。</summary>
    bool _winKeysInited;

    /// <summary>
    /// Nesting order: loading overlay, header, Enter-navigation scope, initial focus,
    /// blur-validation scope around the fields, then the footer. Sequence numbers are fixed
    /// literals shared with RenderHeader (9–20), RenderFields (30–208) and RenderFooter (210–231).
    /// Any change must keep them constant and distinct.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display:flex; flex-direction:column; height:100vh; overflow:hidden; position:relative;");
        // _pageRoot is the element handed to nsForm.initWindowKeys and nsForm.disposeWindowKeys.
        builder.AddElementReferenceCapture(2, r => _pageRoot = r);
        builder.OpenComponent<NsLoading>(3);
        builder.AddComponentParameter(4, "Visible", LoadingVisible);
        builder.AddComponentParameter(5, "Message", LoadingMessage);
        // Input is blocked only while _processing. During the initial load the overlay shows
        // without this flag.
        builder.AddComponentParameter(6, "BlockInput", _processing);
        builder.AddComponentParameter(7, "ContentStyle", "flex:1 1 auto; display:flex; flex-direction:column; min-height:0;");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
        {
            RenderHeader(content);
            content.OpenComponent<NsEnterNavScope>(22);
            content.AddAttribute(23, "ChildContent", (RenderFragment)(nav =>
            {
                nav.OpenComponent<NsInitialFocus>(24);
                // Initial focus becomes active only once loading has finished, so it runs against
                // populated fields rather than the empty first render.
                nav.AddComponentParameter(25, "Active", !_loading);
                nav.AddAttribute(26, "ChildContent", (RenderFragment)(focus =>
                {
                    focus.OpenComponent<NsBlurValidateScope>(27);
                    // The scope reports a field name string, which OnFieldBlur parses as a
                    // TransBankField.
                    focus.AddComponentParameter(28, "OnFieldBlur", EventCallback.Factory.Create<string>(this, OnFieldBlur));
                    focus.AddAttribute(29, "ChildContent", (RenderFragment)RenderFields);
                    focus.CloseComponent();
                    // The footer sits inside the initial-focus scope but outside
                    // NsBlurValidateScope, so its buttons are not among the blur-validated fields.
                    RenderFooter(focus);
                }));
                nav.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    // ---- 見出し（アイコン＋「新規作成」またはコード・銀行名・支店名）----
    void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "style", "flex:0 0 auto; display:flex; align-items:center; gap:0.75rem; padding:0.75rem 1rem; border-bottom:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "style", "flex:0 0 auto; width:2.5rem; height:2.5rem; border-radius:50%; display:flex; align-items:center; justify-content:center; background-color:#E1E6F2;");
        builder.OpenComponent<NsIcon>(13);
        builder.AddComponentParameter(14, "IconKey", IconKey.Bank);
        builder.AddComponentParameter(15, "Color", "#416DBF");
        builder.AddComponentParameter(16, "Size", "1.5rem");
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "style", "flex:1; font-weight:bold; font-size:1.125rem; white-space:nowrap; overflow:hidden; text-overflow:ellipsis;");
        // A new record shows 新規作成. Otherwise it shows the code, bank name and branch name joined
        // by spaces; the names stay empty until they are resolved.
        builder.AddContent(20, _isNew ? "新規作成" : $"{_bankCode} {_bankName} {_branchName}");
        builder.CloseElement();
        builder.CloseElement();
    }

    // ---- 入力項目 ----
    void RenderFields(RenderTreeBuilder builder)
    {
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "style", "flex:1 1 auto; min-height:0; overflow:auto; display:flex; flex-direction:column; align-items:flex-start; gap:0.75rem; padding:1.25rem;");
        builder.AddElementReferenceCapture(32, r => _formRoot = r);

        // 取引銀行コード
        builder.OpenComponent<NsFormRow>(33);
        builder.AddComponentParameter(34, "Label", "取引銀行コード");
        builder.AddComponentParameter(35, "Required", true);
        builder.AddComponentParameter(36, "HelpKey", "取引銀行_取引銀行コード");
        builder.AddComponentParameter(37, "HelpPage", HelpPage);
        builder.AddComponentParameter(38, "HelpPlacement", NsHelpPlacement.Right);
        builder.AddAttribute(39, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<MudTooltip>(40);
            // The tooltip text describes a number from 1 to 99, matching the box's two-digit,
            // digits-only limit.
            row.AddComponentParameter(41, "Text", NsText.NumberRangeTip(1, 99));
            row.AddComponentParameter(42, "Placement", Placement.Top);
            row.AddComponentParameter(43, "Arrow", true);
            row.AddComponentParameter(44, "Inline", false);
            row.AddComponentParameter(45, "ShowOnFocus", false);
            row.AddAttribute(46, "ChildContent", (RenderFragment)(tip =>
            {
                tip.OpenElement(47, "span");
                // The data-ns-field values are spelled as TransBankField members. These are the
                // same names OnFieldBlur parses and FirstErrorFocus.Selector receives through
                // nameof.
                tip.AddAttribute(48, "data-ns-field", "Code");
                // display:contents keeps the wrapper span out of layout, so the span only carries
                // the field marker.
                tip.AddAttribute(49, "style", "display:contents");
                tip.OpenComponent<NsTextBox>(50);
                tip.AddComponentParameter(51, "MaxLength", 2);
                tip.AddComponentParameter(52, "ImeMode", ImeMode.Disabled);
                tip.AddComponentParameter(53, "DigitsOnly", true);
                tip.AddComponentParameter(54, "Required", true);
                tip.AddComponentParameter(55, "CollapseErrors", true);
                // Only the first Code message is shown here, whereas the other fields pass all
                // their messages through CustomErrorTexts.
                tip.AddComponentParameter(56, "CustomErrorText", FieldErrors(TransBankField.Code)?.FirstOrDefault());
                tip.AddComponentParameter(57, "Value", _bankCode);
                tip.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                {
                    _bankCode = v;
                    ClearFieldError(TransBankField.Code);
                }));
                tip.CloseComponent();
                tip.CloseElement();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(59, Divider);

        // 銀行コード（全銀）
        builder.OpenComponent<NsFormRow>(60);
        builder.AddComponentParameter(61, "Label", "銀行コード");
        builder.AddComponentParameter(62, "Required", true);
        builder.AddComponentParameter(63, "HelpKey", "取引銀行_全銀コード");
        builder.AddComponentParameter(64, "HelpPage", HelpPage);
        builder.AddComponentParameter(65, "HelpPlacement", NsHelpPlacement.Right);
        builder.AddAttribute(66, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(67, "span");
            row.AddAttribute(68, "data-ns-field", "Zengin");
            row.AddAttribute(69, "style", "display:contents");
            // The key handler sits on the wrapper span, so Alt+F inside the picker opens the bank
            // search window.
            row.AddAttribute(70, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnZenginKeyDown));
            row.OpenComponent<NsCodeNamePickerBox>(71);
            row.AddComponentParameter(72, "Value", _zenginCode);
            row.AddComponentParameter(73, "ValueChanged", EventCallback.Factory.Create<string>(this, OnZenginChanged));
            // The picker resolves the bank name itself. The result reaches _bankName through
            // ResolvedNameChanged (OnBankNameResolved).
            row.AddComponentParameter(74, "NameOfAsync", (Func<string, Task<string?>>)(c => FinanceInst.GetBankNameAsync(c)));
            row.AddComponentParameter(75, "ResolvedNameChanged", EventCallback.Factory.Create<string>(this, OnBankNameResolved));
            row.AddComponentParameter(76, "OnSearch", EventCallback.Factory.Create(this, OpenBankSearch));
            row.AddComponentParameter(77, "CodeMaxLength", 4);
            row.AddComponentParameter(78, "DigitsOnly", true);
            row.AddComponentParameter(79, "CodeAlign", "right");
            row.AddComponentParameter(80, "NameWidth", "13rem");
            row.AddComponentParameter(81, "ShowNameTooltip", true);
            row.AddComponentParameter(82, "CodeTooltip", NsText.DigitsTip(4));
            row.AddComponentParameter(83, "Required", true);
            // This is the same message OnSave sets when its own bank existence check fails.
            row.AddComponentParameter(84, "NoMatchErrorText", MsgText.NotExists("銀行コード"));
            row.AddComponentParameter(85, "CustomErrorTexts", FieldErrors(TransBankField.Zengin));
            row.AddComponentParameter(86, "CollapseErrors", true);
            row.CloseComponent();
            row.CloseElement();
        }));
        builder.CloseComponent();

        // 支店コード
        builder.OpenComponent<NsFormRow>(88);
        builder.AddComponentParameter(89, "Label", "支店コード");
        builder.AddComponentParameter(90, "Required", true);
        builder.AddComponentParameter(91, "HelpKey", "取引銀行_支店コード");
        builder.AddComponentParameter(92, "HelpPage", HelpPage);
        builder.AddComponentParameter(93, "HelpPlacement", NsHelpPlacement.Right);
        builder.AddAttribute(94, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(95, "span");
            row.AddAttribute(96, "data-ns-field", "Branch");
            row.AddAttribute(97, "style", "display:contents");
            // Alt+F here opens the branch search, which OpenBranchSearch refuses while no bank
            // code is set.
            row.AddAttribute(98, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnBranchKeyDown));
            row.OpenComponent<NsCodeNamePickerBox>(99);
            row.AddComponentParameter(100, "Value", _branchCode);
            row.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<string>(this, OnBranchChanged));
            // The closure reads _zenginCode at lookup time, so branch names always resolve against
            // the bank currently entered.
            row.AddComponentParameter(102, "NameOfAsync", (Func<string, Task<string?>>)(c => FinanceInst.GetBranchNameAsync(_zenginCode, c)));
            row.AddComponentParameter(103, "ResolvedNameChanged", EventCallback.Factory.Create<string>(this, OnBranchNameResolved));
            row.AddComponentParameter(104, "OnSearch", EventCallback.Factory.Create(this, OpenBranchSearch));
            row.AddComponentParameter(105, "CodeMaxLength", 3);
            row.AddComponentParameter(106, "DigitsOnly", true);
            row.AddComponentParameter(107, "CodeAlign", "right");
            row.AddComponentParameter(108, "CodeWidthDigits", (int?)4);
            row.AddComponentParameter(109, "NameWidth", "13rem");
            row.AddComponentParameter(110, "ShowNameTooltip", true);
            row.AddComponentParameter(111, "CodeTooltip", NsText.DigitsTip(3));
            row.AddComponentParameter(112, "Required", true);
            row.AddComponentParameter(113, "NoMatchErrorText", MsgText.NotExists("支店コード"));
            row.AddComponentParameter(114, "CustomErrorTexts", FieldErrors(TransBankField.Branch));
            row.AddComponentParameter(115, "CollapseErrors", true);
            row.CloseComponent();
            row.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(116, Divider);

        // 預金種別
        builder.OpenComponent<NsFormRow>(117);
        builder.AddComponentParameter(118, "Label", "預金種別");
        builder.AddComponentParameter(119, "Required", true);
        builder.AddAttribute(120, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(121, "span");
            row.AddAttribute(122, "data-ns-field", "Deposit");
            row.AddAttribute(123, "style", "display:contents");
            row.OpenComponent<NsDropDown<string>>(124);
            row.AddComponentParameter(125, "Items", _depositCodes);
            // Labels are computed per item through DepositLabel, while Value and ValueChanged
            // carry raw deposit codes.
            row.AddComponentParameter(126, "ToLabel", (Func<string, string>)DepositLabel);
            row.AddComponentParameter(127, "Width", "12rem");
            row.AddComponentParameter(128, "Required", true);
            row.AddComponentParameter(129, "CustomErrorTexts", FieldErrors(TransBankField.Deposit));
            row.AddComponentParameter(130, "CollapseErrors", true);
            row.AddComponentParameter(131, "Value", _depositType);
            row.AddComponentParameter(132, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                _depositType = v;
                ClearFieldError(TransBankField.Deposit);
            }));
            // Stores the dropdown instance so that OnBranchPickedAsync can move focus here.
            row.AddComponentReferenceCapture(133, r => _depositDropDown = (NsDropDown<string>)r);
            row.CloseComponent();
            row.CloseElement();
        }));
        builder.CloseComponent();

        // 口座番号
        builder.OpenComponent<NsFormRow>(135);
        builder.AddComponentParameter(136, "Label", "口座番号");
        builder.AddComponentParameter(137, "Required", true);
        builder.AddAttribute(138, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(139, "span");
            row.AddAttribute(140, "data-ns-field", "AccountNo");
            row.AddAttribute(141, "style", "display:contents");
            row.OpenComponent<NsTextBox>(142);
            // Account number: digits only, up to 7 characters.
            row.AddComponentParameter(143, "MaxLength", 7);
            row.AddComponentParameter(144, "ImeMode", ImeMode.Disabled);
            row.AddComponentParameter(145, "DigitsOnly", true);
            row.AddComponentParameter(146, "Tooltip", NsText.DigitsMaxTip(7));
            row.AddComponentParameter(147, "Required", true);
            row.AddComponentParameter(148, "CustomErrorTexts", FieldErrors(TransBankField.AccountNo));
            row.AddComponentParameter(149, "CollapseErrors", true);
            row.AddComponentParameter(150, "Value", _accountNo);
            row.AddComponentParameter(151, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                _accountNo = v;
                ClearFieldError(TransBankField.AccountNo);
            }));
            row.CloseComponent();
            row.CloseElement();
        }));
        builder.CloseComponent();

        // 口座名義
        builder.OpenComponent<NsFormRow>(153);
        builder.AddComponentParameter(154, "Label", "口座名義");
        builder.AddComponentParameter(155, "Required", true);
        builder.AddAttribute(156, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(157, "span");
            row.AddAttribute(158, "data-ns-field", "AccountName");
            row.AddAttribute(159, "style", "display:contents");
            row.OpenComponent<NsTextBox>(160);
            row.AddComponentParameter(161, "MaxLength", 60);
            // The 60 limit counts bytes rather than characters because of NsTextLengthMode.Bytes.
            row.AddComponentParameter(162, "LengthMode", NsTextLengthMode.Bytes);
            row.AddComponentParameter(163, "Width", "33rem");
            row.AddComponentParameter(164, "ImeMode", ImeMode.Hiragana);
            row.AddComponentParameter(165, "Required", true);
            // Kana segments confirmed while typing the holder name are passed to
            // OnAccountKanaComposed, which fills the kana field automatically.
            row.AddComponentParameter(166, "OnKanaSegmentComposed", EventCallback.Factory.Create<string>(this, OnAccountKanaComposed));
            row.AddComponentParameter(167, "CustomErrorTexts", FieldErrors(TransBankField.AccountName));
            row.AddComponentParameter(168, "CollapseErrors", true);
            row.AddComponentParameter(169, "Value", _accountName);
            row.AddComponentParameter(170, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                _accountName = v;
                ClearFieldError(TransBankField.AccountName);
            }));
            row.CloseComponent();
            row.CloseElement();
        }));
        builder.CloseComponent();

        // 口座名義カナ
        builder.OpenComponent<NsFormRow>(172);
        builder.AddComponentParameter(173, "Label", "口座名義カナ");
        builder.AddComponentParameter(174, "Required", true);
        builder.AddAttribute(175, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(176, "span");
            row.AddAttribute(177, "data-ns-field", "AccountKana");
            row.AddAttribute(178, "style", "display:contents");
            row.OpenComponent<NsTextBox>(179);
            // Kana: up to 30 bytes, half-width only, with half-width katakana input mode.
            row.AddComponentParameter(180, "MaxLength", 30);
            row.AddComponentParameter(181, "LengthMode", NsTextLengthMode.Bytes);
            row.AddComponentParameter(182, "Width", "22rem");
            row.AddComponentParameter(183, "ImeMode", ImeMode.KatakanaHalf);
            row.AddComponentParameter(184, "HankakuOnly", true);
            row.AddComponentParameter(185, "Required", true);
            row.AddComponentParameter(186, "CustomErrorTexts", FieldErrors(TransBankField.AccountKana));
            row.AddComponentParameter(187, "CollapseErrors", true);
            row.AddComponentParameter(188, "Value", _accountKana);
            row.AddComponentParameter(189, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                _accountKana = v;
                ClearFieldError(TransBankField.AccountKana);
            }));
            row.CloseComponent();
            row.CloseElement();
        }));
        builder.CloseComponent();

        // FB会社コード
        builder.OpenComponent<NsFormRow>(191);
        // This is the only row without Required. Its error list still comes from the same
        // validation paths.
        builder.AddComponentParameter(192, "Label", "FB会社コード");
        builder.AddComponentParameter(193, "HelpKey", "取引銀行_FB会社コード");
        builder.AddComponentParameter(194, "HelpPage", HelpPage);
        builder.AddComponentParameter(195, "HelpPlacement", NsHelpPlacement.Right);
        builder.AddAttribute(196, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(197, "span");
            row.AddAttribute(198, "data-ns-field", "FbCorpCode");
            row.AddAttribute(199, "style", "display:contents");
            row.OpenComponent<NsTextBox>(200);
            row.AddComponentParameter(201, "MaxLength", 10);
            row.AddComponentParameter(202, "ImeMode", ImeMode.Disabled);
            row.AddComponentParameter(203, "DigitsOnly", true);
            row.AddComponentParameter(204, "Tooltip", NsText.DigitsMaxTip(10));
            row.AddComponentParameter(205, "CustomErrorTexts", FieldErrors(TransBankField.FbCorpCode));
            row.AddComponentParameter(206, "CollapseErrors", true);
            row.AddComponentParameter(207, "Value", _fbCorpCode);
            row.AddComponentParameter(208, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                _fbCorpCode = v;
                ClearFieldError(TransBankField.FbCorpCode);
            }));
            row.CloseComponent();
            row.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    // ---- 下部ボタン（削除 / キャンセル / 保存）----
    void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(210, "div");
        builder.AddAttribute(211, "style", "flex:0 0 auto; display:flex; gap:0.5rem; align-items:center; padding:0.75rem 1.25rem; border-top:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));");
        // Delete is offered only for an existing record, because a new one has no _seq to delete.
        if (!_isNew)
        {
            builder.OpenComponent<NsButton>(212);
            builder.AddComponentParameter(213, "Text", "削除");
            builder.AddComponentParameter(214, "Width", "5rem");
            builder.AddComponentParameter(215, "Variant", Variant.Outlined);
            builder.AddComponentParameter(216, "Color", Color.Error);
            builder.AddComponentParameter(217, "Class", "ns-enter-nav-skip");
            builder.AddComponentParameter(218, "ButtonType", ButtonType.Button);
            builder.AddComponentParameter(219, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDelete));
            builder.CloseComponent();
        }
        // Flexible spacer that pushes Cancel and Save to the right edge.
        builder.AddMarkupContent(220, "<div style=\"flex:1 1 auto;\"></div>");
        builder.OpenComponent<NsButton>(221);
        builder.AddComponentParameter(222, "Text", "キャンセル");
        builder.AddComponentParameter(223, "Variant", Variant.Outlined);
        builder.AddComponentParameter(224, "Color", Color.Default);
        // Both skip classes keep Enter-navigation off the button; the second class additionally
        // marks it as the cancel target.
        builder.AddComponentParameter(225, "Class", "ns-enter-nav-skip ns-enter-nav-cancel");
        builder.AddComponentParameter(226, "ButtonType", ButtonType.Button);
        builder.AddComponentParameter(227, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.CloseComponent();
        builder.OpenComponent<NsSaveButton>(229);
        // CanSaveNow is evaluated on every render, so the button follows edits and the end of
        // loading.
        builder.AddComponentParameter(230, "CanSave", CanSaveNow);
        builder.AddComponentParameter(231, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Registrations come before the try so they exist even if loading throws, and Dispose removes
    /// them in every case. Any return inside the try still runs the finally that clears _loading.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Created here, before the first await, so it already exists when the first
        // OnAfterRenderAsync runs.
        _errorFocus = new FirstErrorFocusController(JS);
        // Registering lets the registry query HasUnsavedChanges for this window.
        DirtyRegistry.Register(this, WindowId);
        // アプリ閉じ (SubWindowContainer) からも未保存確認を呼べるように登録。
        SubWindow.RegisterCloseHandler(WindowId, this);
        // 題目の事業所セグメントが渡されていない時のみ、選択事業所の表示変更に追従して題目を更新する。
        if (OfficeTitleSegment == null)
            SelectedGalleno.PropertyChanged += OnSelectedOfficeDisplayChanged;

        try
        {
            // Only Seq == 0 means create; every other value is treated as an edit.
            _isNew = Seq == 0;
            if (_isNew)
            {
                if (EffectiveSeq is { } seq0)
                {
                    // For a new record, the office's existing codes are read to suggest the next
                    // free one. Without an office scope, the code stays empty.
                    var existing0 = await TransBank.GetListAsync(seq0);
                    var next = TransBankValidation.NextAvailableCode(existing0.Select(r => r.取引銀行コード));
                    // Writing to both the current and the baseline field makes the suggested code
                    // count as unchanged, so it alone does not enable Save or a discard prompt.
                    _baseBankCode = _bankCode = next is { } n
                        ? TransBankValidation.CanonicalizeCode(n.ToString())
                        : "";
                }
                return;
            }
            // Without an office scope, the edit form stays blank.
            if (EffectiveSeq is not { } seq) return;

            var existing = await TransBank.GetListAsync(seq);
            var b = existing.FirstOrDefault(x => x.取引銀行SEQ == TargetSeq);
            // If no row matches, every field stays empty while _isNew remains false.
            if (b == null) return;
            _seq = b.取引銀行SEQ;
            // The stored form is kept verbatim, while the baseline and current code are canonical.
            // When the two differ, HasUnsavedChanges is false but NeedsCodeMigrationNow is true,
            // so Save is still enabled.
            _originalBankCode = b.取引銀行コード;
            _bankCode = _baseBankCode = TransBankValidation.CanonicalizeCode(b.取引銀行コード);
            _zenginCode = _baseZengin = b.全銀コード;
            _branchCode = _baseBranch = b.全銀支店コード;
            _depositType = _baseDeposit = b.預金種別;
            _accountNo = _baseAccNo = b.口座番号;
            _accountName = _baseAccName = b.口座名義;
            _accountKana = _baseAccKana = b.口座名義カナ;
            _fbCorpCode = _baseFb = b.FB会社コード;
        }
        finally { _loading = false; }
    }

    /// <summary>
    /// Runs after every render. Window-key setup and pending error focus are both retried until
    /// they succeed.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // NsWindowKeys はページ単位で 1 回だけ初期化する（失敗時は次回のレンダーで再試行）。
        if (!_winKeysInited)
        {
            // The flag is set only after a successful call. A failure is swallowed and tried again
            // on the next render.
            try { await JS.InvokeVoidAsync("nsForm.initWindowKeys", _pageRoot); _winKeysInited = true; } catch { }
        }

        // Focuses the first field with an error, in display order, but only if a focus was
        // requested through Request in OnSave or ShowCodeDuplicateError.
        await _errorFocus.FocusIfRequestedAsync(_formRoot, TransBankValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current)?.ToString());
    }

    /// <summary>
    /// Undoes every registration from OnInitializedAsync. Removing an event handler that was never
    /// added has no effect, so the unsubscribe runs even when OfficeTitleSegment was supplied.
    /// </summary>
    public void Dispose()
    {
        if (_winKeysInited)
            try { _ = JS.InvokeVoidAsync("nsForm.disposeWindowKeys", _pageRoot); } catch { }
        DirtyRegistry.Unregister(this, WindowId);
        SubWindow.UnregisterCloseHandler(WindowId);
        SelectedGalleno.PropertyChanged -= OnSelectedOfficeDisplayChanged;
    }

    /// <summary>
    /// Reacts only to changes of the selected office's name or code, since those are the only
    /// office values that appear in WindowTitle.
    /// </summary>
    void OnSelectedOfficeDisplayChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is not (nameof(SelectedGalleno.SelectedGallenoName) or nameof(SelectedGalleno.SelectedGallenoCode)))
            return;
        // PropertyChanged は呼び出し元スレッドで来うるため、コンポーネント上で再計算する。
        _ = InvokeAsync(() => SubWindow.UpdateWindowTitle(WindowId, WindowTitle));
    }

    /// <summary>
    /// Compares all eight edited values with their baselines using ordinary string equality.
    /// Resolved names are not part of the comparison.
    /// </summary>
    public bool HasUnsavedChanges => _bankCode != _baseBankCode || _zenginCode != _baseZengin || _branchCode != _baseBranch
        || _depositType != _baseDeposit || _accountNo != _baseAccNo || _accountName != _baseAccName || _accountKana != _baseAccKana || _fbCorpCode != _baseFb;

    /// <summary>正規化後のコードが保存済みの表記と異なる＝保存でコード移行する。</summary>
    bool NeedsCodeMigrationNow => !_isNew && TransBankValidation.NeedsCodeMigration(_originalBankCode, _bankCode);

    // 保存は「フィールド変更 or コード移行あり」で可能
    bool CanSaveNow => !_loading && (HasUnsavedChanges || NeedsCodeMigrationNow);

    /// <summary>口座名義の入力で確定したカナを口座名義カナへ追記する（最大 30 文字）。</summary>
    void OnAccountKanaComposed(string seg)
    {
        // Appends the segment to the existing kana, with 30 as the limit passed to Append. The
        // error is cleared only if the result is not empty.
        _accountKana = KanaAutoFill.Append(_accountKana, seg, 30);
        if (!string.IsNullOrEmpty(_accountKana))
            ClearFieldError(TransBankField.AccountKana);
    }

    /// <summary>
    /// Unknown field names are ignored. The code is canonicalized on blur so that the box shows the
    /// stored form, and ValidateField receives every current value, not only the blurred one. Only
    /// that field's errors are replaced.
    /// </summary>
    void OnFieldBlur(string fieldName)
    {
        if (!Enum.TryParse<TransBankField>(fieldName, out var field)) return;
        if (field == TransBankField.Code)
            _bankCode = TransBankValidation.CanonicalizeCode(_bankCode);
        _fieldErrors.Set(field, TransBankValidation.ValidateField(field, _bankCode, _zenginCode, _branchCode, _depositType,
            _accountNo, _accountName, _accountKana, _fbCorpCode).ToArray());
        StateHasChanged();
    }

    /// <summary>
    /// Returns false for an empty code, and also for an existing record whose code still equals its
    /// stored code after canonicalization, in which case nothing is fetched. Otherwise, any other
    /// row whose canonical code equals _bankCode counts as a duplicate; rows with the record's own
    /// _seq are skipped.
    /// </summary>
    async Task<bool> IsCodeDuplicateAsync(GallenoSeq seq)
    {
        var code = _bankCode;
        if (string.IsNullOrEmpty(code)) return false;
        if (!_isNew && code == TransBankValidation.CanonicalizeCode(_originalBankCode)) return false;
        var existing = await TransBank.GetListAsync(seq);
        return existing.Any(r => TransBankValidation.CanonicalizeCode(r.取引銀行コード) == code && r.取引銀行SEQ != _seq);
    }

    /// <summary>
    /// Hides the overlay before showing the error. All field errors are replaced by the single
    /// code-duplicate message, so other messages disappear, and focus is requested for it.
    /// </summary>
    void ShowCodeDuplicateError()
    {
        _processing = false;
        _fieldErrors.Replace(new Dictionary<TransBankField, IReadOnlyList<string>>
        {
            [TransBankField.Code] = new List<string> { TransBankValidation.CodeDuplicateMessage }
        });
        _errorFocus.Request(false);
        Snackbar.ErrorInputInvalid();
        StateHasChanged();
    }

    /// <summary>
    /// Order: normalize, check for changes, validate formats, check bank and branch existence,
    /// check the office, check duplicates, confirm, save, reset the baseline, notify, close. An
    /// early return before the try leaves _busy untouched.
    /// </summary>
    async Task OnSave()
    {
        if (_busy) return;
        if (_loading) return;

        // 保存時に入力値を正規化
        _bankCode = TransBankValidation.CanonicalizeCode(_bankCode);
        // Normalization changes the bound fields in place even if the save is later aborted.
        // HasUnsavedChanges then compares the normalized values, and these are also the values
        // that are validated and saved.
        _zenginCode = TransBankValidation.CanonicalizeZenginCode(_zenginCode);
        _branchCode = TransBankValidation.CanonicalizeBranchCode(_branchCode);
        _accountNo = TransBankValidation.CanonicalizeAccountNo(_accountNo);
        _accountName = _accountName.Trim();
        _accountKana = _accountKana.Trim();
        _fbCorpCode = _fbCorpCode.Trim();

        // Captured before saving, because SyncBaseline later resets _originalBankCode and would
        // turn the flag off.
        var needMigration = NeedsCodeMigrationNow;
        // A normalized form identical to the baseline, with no code migration pending, ends here
        // with a no-changes notice.
        if (!HasUnsavedChanges && !needMigration)
        {
            Snackbar.NoInputChanges();
            return;
        }

        // --- バリデーション（フィールド単位で保持）---
        var errors = new Dictionary<TransBankField, IReadOnlyList<string>>(
            TransBankValidation.ValidateAllDetailed(_bankCode, _zenginCode, _branchCode, _depositType,
                _accountNo, _accountName, _accountKana, _fbCorpCode));

        // 全銀存在チェック（銀行 → 支店）
        if (!errors.ContainsKey(TransBankField.Zengin) && !string.IsNullOrEmpty(_zenginCode))
        {
            // The bank lookup runs only if the bank code passed format validation and is not
            // empty. A successful lookup also refreshes _bankName for the header.
            var bankName = await FinanceInst.GetBankNameAsync(_zenginCode);
            if (string.IsNullOrEmpty(bankName))
                errors[TransBankField.Zengin] = new List<string> { MsgText.NotExists("銀行コード") };
            else
                _bankName = bankName;
        }
        // The branch lookup needs both codes and a branch that passed format validation. It runs
        // whether or not the bank check succeeded.
        if (!errors.ContainsKey(TransBankField.Branch) && !string.IsNullOrEmpty(_zenginCode) && !string.IsNullOrEmpty(_branchCode))
        {
            var branchName = await FinanceInst.GetBranchNameAsync(_zenginCode, _branchCode);
            if (string.IsNullOrEmpty(branchName))
                errors[TransBankField.Branch] = new List<string> { MsgText.NotExists("支店コード") };
            else
                _branchName = branchName;
        }

        // Replace drops any earlier blur errors, so the displayed errors are exactly the result of
        // this save attempt.
        _fieldErrors.Replace(errors);
        if (_fieldErrors.HasErrors)
        {
            Snackbar.ErrorInputInvalid();
            _errorFocus.Request(false);
            return;
        }

        // The office scope is checked only after validation. A missing office produces a warning,
        // not a field error.
        var seq = EffectiveSeq;
        if (seq is null)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }

        // --- コード重複チェック ---
        _busy = true;
        try
        {
            // The overlay shows 確認中... while the duplicate check reads the office list.
            _processing = true;
            _processingMessage = "確認中...";
            StateHasChanged();

            // The duplicate check runs inside the try, so the finally still resets _busy and
            // _processing.
            if (await IsCodeDuplicateAsync(seq.Value))
            {
                ShowCodeDuplicateError();
                return;
            }

            // 確認ダイアログはオーバーレイ表示中のままだと押せないので一旦外す
            _processing = false;
            // The overlay is hidden so the confirmation dialog can be clicked.
            StateHasChanged();

            // Declining returns through the finally, so no save happens and the form stays open
            // with its normalized values.
            if (!await MsgBox.Confirm("保存します。よろしいですか？"))
                return;

            _processing = true;
            _processingMessage = "保存中...";
            StateHasChanged();

            // --- 保存 ---
            var edit = new TransBankEdit(_bankCode, _zenginCode, _branchCode, _depositType,
                _accountNo, _accountName, _accountKana, _fbCorpCode);
            if (_isNew)
            {
                // A new record sends the full input.
                await TransBank.CreateAsync(seq.Value, CreateTransBankRequest.FromInput(edit));
            }
            else
            {
                // An update sends only the differences against the baseline. migrateBaseline
                // carries the code migration flag. When Diff returns null, no update call is made,
                // but the baseline is still synced and the window closes.
                var request = UpdateTransBankRequest.Diff(
                    new TransBankEdit(_baseBankCode, _baseZengin, _baseBranch, _baseDeposit,
                        _baseAccNo, _baseAccName, _baseAccKana, _baseFb),
                    edit, migrateBaseline: needMigration);
                if (request != null)
                    await TransBank.UpdateAsync(seq.Value, _seq, request);
            }
            // Syncing before CloseSelf leaves HasUnsavedChanges false by the time the window is
            // closed.
            SyncBaseline();
            ChangeNotifier.NotifyChanged(_isNew ? "登録しました。" : "更新しました。");
            CloseSelf();
        }
        catch (TransBankCodeDuplicateException)
        {
            // A duplicate reported by the service is shown the same way as one found by the
            // pre-check.
            ShowCodeDuplicateError();
        }
        catch (Exception)
        {
            // Any other failure leaves the window open with its values and shows a generic save
            // error.
            Snackbar.ErrorSaveFailed();
        }
        finally { _processing = false; _busy = false; }
    }

    /// <summary>
    /// No office scope makes delete return silently. The confirmation dialog focuses No by default,
    /// and only an explicit Yes continues.
    /// </summary>
    async Task OnDelete()
    {
        if (_busy) return;
        var seq = EffectiveSeq;
        if (seq is null) return;
        _busy = true;
        try
        {
            if (await MsgBox.ShowCustom(new MessageBoxOptions
            {
                Type = MessageBoxType.Confirm,
                Title = "削除確認",
                Message = (MarkupString)MsgText.ConfirmDelete("取引銀行"),
                YesButtonText = "削除",
                NoButtonText = "キャンセル",
                DefaultFocusButton = MessageBoxResult.No
            }) != MessageBoxResult.Yes)
                return;

            _processing = true;
            _processingMessage = "削除中...";
            StateHasChanged();

            // Deletes by office and record sequence, then syncs the baseline so closing raises no
            // unsaved-changes prompt.
            await TransBank.DeleteAsync(seq.Value, _seq);
            SyncBaseline();
            ChangeNotifier.NotifyChanged("削除しました。");
            CloseSelf();
        }
        catch (Exception)
        {
            // On failure the window stays open and _busy is released in the finally block.
            Snackbar.ErrorDeleteFailedFor("取引銀行");
        }
        finally { _processing = false; _busy = false; }
    }

    /// <summary>
    /// Asks only when there are unsaved changes. Declining keeps the window open; otherwise the
    /// baseline is synced before closing.
    /// </summary>
    async Task OnCancel()
    {
        if (HasUnsavedChanges && !await MsgBoxPresets.ConfirmDiscardChanges(MsgBox))
            return;
        SyncBaseline();
        CloseSelf();
    }

    /// <summary>
    /// Makes every current value the new baseline and the current code the stored code, so both
    /// HasUnsavedChanges and NeedsCodeMigrationNow become false.
    /// </summary>
    void SyncBaseline()
    {
        _baseBankCode = _bankCode; _baseZengin = _zenginCode; _baseBranch = _branchCode;
        _baseDeposit = _depositType; _baseAccNo = _accountNo; _baseAccName = _accountName;
        _baseAccKana = _accountKana; _baseFb = _fbCorpCode;
        _originalBankCode = _bankCode;
    }

    void CloseSelf() => SubWindow.CloseWindow(WindowId);

    /// <summary>ダイアログ右上の × による閉じる時の未保存確認。
    /// <see cref="ISubWindowCloseHandler"/> 実装。</summary>
    public async Task<bool> CanCloseAsync()
    {
        // While loading, closing is allowed without asking, because the fields are not yet
        // meaningful.
        if (NsCloseGuard.SkipConfirmWhileLoading(_loading))
            return true;   // ローディング中は変更あり扱いにしない

        bool close = true;

        // Only real edits prompt here. A pending code migration alone does not block closing.
        if (HasUnsavedChanges)
            close = await MsgBoxPresets.ConfirmDiscardChanges(MsgBox);

        if (!close)
            return false;      // ダイアログを保留（閉じない）
        return true;
    }

    /// <summary>
    /// A null code becomes empty and the code is trimmed. The branch belongs to the bank, so it is
    /// cleared, and an open branch search is refreshed with the new bank code.
    /// </summary>
    void OnZenginChanged(string code)
    {
        ClearFieldError(TransBankField.Zengin);
        _zenginCode = (code ?? "").Trim();
        // 銀行を変えたら支店は選び直し（支店クリア）
        _branchCode = "";
        RefreshOpenBranchSearch();
    }

    void OnBranchChanged(string code)
    {
        ClearFieldError(TransBankField.Branch);
        // A null branch code becomes empty and the code is trimmed.
        _branchCode = (code ?? "").Trim();
    }

    // 参考表示（フィールド外）の解決名。
    void OnBankNameResolved(string name) => _bankName = name ?? "";
    /// <summary>
    /// A null resolved name is stored as empty.
    /// </summary>
    void OnBranchNameResolved(string name) => _branchName = name ?? "";

    /// <summary>Alt+F → 銀行コード検索。</summary>
    void OnZenginKeyDown(KeyboardEventArgs e)
    {
        if (IsAltF(e)) OpenBankSearch();
    }

    /// <summary>Alt+F → 支店コード検索。</summary>
    void OnBranchKeyDown(KeyboardEventArgs e)
    {
        if (IsAltF(e)) OpenBranchSearch();
    }

    /// <summary>
    /// Alt+F without Ctrl or Meta. The physical key code or either letter case matches, so keyboard
    /// layout and Shift do not matter.
    /// </summary>
    static bool IsAltF(KeyboardEventArgs e) =>
        e.AltKey && !e.CtrlKey && !e.MetaKey && (e.Code == "KeyF" || e.Key is "f" or "F");

    // ---- ダイアログ題目（詳細: 取引銀行詳細 [｜ 事業所 ｜ 取引銀行]）----
    string WindowTitle => SubWindowTitle.Detail("取引銀行詳細", OfficeTitleSegment ?? SubWindowTitle.Entity(SelectedGalleno.SelectedGallenoCode, SelectedGalleno.SelectedGallenoName), _isNew ? null : SubWindowTitle.Entity(_bankCode, _bankName, _branchName));
    /// <summary>
    /// Builds a search window title that nests the tail under this window's title.
    /// </summary>
    string BankSubWindowTitle(params string[] tail) => SubWindowTitle.Search(WindowTitle, tail);

    /// <summary>銀行コード検索。</summary>
    void OpenBankSearch()
    {
        // The key is unique per owner window, so a second request brings back the existing search
        // window instead of opening another.
        var response = SubWindow.OpenWindow(
            pageType: typeof(NsBankSearchPage),
            title: BankSubWindowTitle("銀行コード検索"),
            width: 640, height: 540,
            parameters: BankSearchParameters(),
            singleInstanceKey: $"galleno-nsj006-bank-search-{WindowId}",
            ownerWindowId: WindowId);

        if (response == SubWindowOpenOutcome.Reactivated)
            Snackbar.AlreadyOpen();
    }

    /// <summary>支店コード検索。</summary>
    void OpenBranchSearch()
    {
        // A branch search needs a bank code; without one, it warns and opens nothing.
        if (string.IsNullOrEmpty(_zenginCode))
        {
            Snackbar.Warning("先に金融機関(銀行コード)を選択してください。");
            return;
        }
        var response = SubWindow.OpenWindow(
            pageType: typeof(NsBranchSearchPage),
            title: BankSubWindowTitle("支店コード検索"),
            width: 640, height: 540,
            parameters: BranchSearchParameters(),
            singleInstanceKey: BranchSearchKey,
            ownerWindowId: WindowId);

        // Reactivating an existing branch search only shows a notice; parameter updates for it go
        // through RefreshOpenBranchSearch.
        if (response == SubWindowOpenOutcome.Reactivated)
            Snackbar.AlreadyOpen();
    }

    /// <summary>このウィンドウから開く支店コード検索のキー（開いている検索のパラメータ更新にも使う）。</summary>
    string BranchSearchKey => $"galleno-nsj006-branch-search-{WindowId}";

    /// <summary>
    /// The callbacks are passed as delegates so the search window can call back into this page.
    /// </summary>
    Dictionary<string, object?> BankSearchParameters() => new()
    {
        ["OwnerWindowId"] = WindowId,
        ["OnSelected"] = (Func<BankOptionDto, Task>)OnBankPickedAsync,
        ["OnClosedWithoutSelection"] = (Func<Task>)OnBankSearchCancelledAsync
    };

    /// <summary>
    /// ZenginCode is captured when the dictionary is built. RefreshOpenBranchSearch rebuilds it
    /// whenever the bank changes.
    /// </summary>
    Dictionary<string, object?> BranchSearchParameters() => new()
    {
        ["ZenginCode"] = _zenginCode,
        ["OwnerWindowId"] = WindowId,
        ["OnSelected"] = (Func<BranchOptionDto, Task>)OnBranchPickedAsync,
        ["OnClosedWithoutSelection"] = (Func<Task>)OnBranchSearchCancelledAsync
    };

    /// <summary>
    /// Pushes fresh parameters, including the current bank code, to a branch search opened under
    /// BranchSearchKey.
    /// </summary>
    void RefreshOpenBranchSearch() => SubWindow.RefreshWindowParameters(BranchSearchKey, BranchSearchParameters());

    /// <summary>
    /// The callback comes from another window, so the state change runs through InvokeAsync.
    /// Picking a bank clears the branch and refreshes an open branch search, then moves focus to
    /// the branch field. JS focus failures are ignored.
    /// </summary>
    Task OnBankPickedAsync(BankOptionDto bank)
    {
        return InvokeAsync(async () =>
        {
            _zenginCode = bank.全銀コード;
            _branchCode = "";
            ClearFieldError(TransBankField.Zengin);
            RefreshOpenBranchSearch();
            StateHasChanged();
            try { await JS.InvokeVoidAsync("nsForm.focusFirst", _formRoot, FirstErrorFocus.Selector(nameof(TransBankField.Branch))); } catch { }
        });
    }

    /// <summary>
    /// Sets the branch and clears its error. After the rerender, focus moves to the deposit
    /// dropdown if it has been captured.
    /// </summary>
    Task OnBranchPickedAsync(BranchOptionDto branch)
    {
        return InvokeAsync(async () =>
        {
            _branchCode = branch.全銀支店コード;
            ClearFieldError(TransBankField.Branch);
            StateHasChanged();
            // 次入力項目（預金種別）へフォーカスを移す
            if (_depositDropDown is not null) await _depositDropDown.FocusAsync();
        });
    }

    /// <summary>
    /// Closing a search without a choice returns focus to the field that opened it, or to the
    /// branch field for the branch search.
    /// </summary>
    Task OnBankSearchCancelledAsync() => InvokeAsync(async () =>
    {
        try { await JS.InvokeVoidAsync("nsForm.focusFirst", _formRoot, FirstErrorFocus.Selector(nameof(TransBankField.Zengin))); } catch { }
    });

    Task OnBranchSearchCancelledAsync() => InvokeAsync(async () =>
    {
        try { await JS.InvokeVoidAsync("nsForm.focusFirst", _formRoot, FirstErrorFocus.Selector(nameof(TransBankField.Branch))); } catch { }
    });

    /// <summary>
    /// Fills the form from a one-row CSV or Excel file. Unsupported names, parse errors, empty
    /// files and files with more than one row each stop with a message.
    /// </summary>
    async Task HandleImportClick()
    {
        var picked = await FileOpen.OpenAsync();
        if (picked is null) return;

        if (!ImportFileParser.IsSupportedFileName(picked.FileName))
        {
            Snackbar.Error("CSV または Excel ファイル (.csv, .xlsx, .xls) を選択してください。");
            return;
        }

        ImportFileData data;
        try
        {
            // The stream is disposed when the try block ends. Only ImportFileFormatException is
            // caught here.
            using var stream = picked.OpenStream();
            data = ImportFileParser.Parse(stream, picked.FileName, ImportHeadMode.AsName);
        }
        catch (ImportFileFormatException ex)
        {
            Snackbar.Error(ex.Message);
            return;
        }

        // Exactly one data row is accepted: zero rows give a warning, two or more give an error.
        if (data.Rows.Count == 0)
        {
            Snackbar.Warning("ファイルにデータ行がありません。");
            return;
        }
        if (data.Rows.Count > 1)
        {
            Snackbar.Error($"ファイルに複数行({data.Rows.Count}件)のデータが含まれています。詳細インポートは1件のみ対応しています。");
            return;
        }

        var rows = ImportMapper.MapFromFile<TransBankImportRowDto>(data);
        var dto = rows[0];

        // 非 null のフィールドを画面に反映（DB から逆引きせず、取り込んだ値をそのまま表示）
        if (dto.取引銀行コード != null) _bankCode = TransBankValidation.CanonicalizeCode(dto.取引銀行コード);
        // Only non-null columns overwrite the form, and only the code is canonicalized. The
        // baseline is untouched, so imported values count as unsaved changes.
        if (dto.全銀コード != null) _zenginCode = dto.全銀コード;
        if (dto.全銀支店コード != null) _branchCode = dto.全銀支店コード;
        if (dto.預金種別 != null) _depositType = dto.預金種別;
        if (dto.口座番号 != null) _accountNo = dto.口座番号;
        if (dto.口座名義 != null) _accountName = dto.口座名義;
        if (dto.口座名義カナ != null) _accountKana = dto.口座名義カナ;
        if (dto.FB会社コード != null) _fbCorpCode = dto.FB会社コード;

        // Field errors and resolved names are not refreshed here; they update on the next blur,
        // lookup or save.
        Snackbar.Success("ファイルの内容を反映しました。");
    }

    [Inject] IExportService ExportService { get; set; } = null!;
    [Inject] IImportBindingMapper ImportMapper { get; set; } = null!;
    [Inject] IFileOpenService FileOpen { get; set; } = null!;
    [Inject] IJSRuntime JS { get; set; } = null!;
    [Inject] ISnackbarService Snackbar { get; set; } = null!;
    [Inject] IMessageBoxService MsgBox { get; set; } = null!;
    [Inject] IDirtyTrackerRegistry DirtyRegistry { get; set; } = null!;
    [Inject] ISubWindowService SubWindow { get; set; } = null!;
    [Inject] IGallenoMasterChangeNotifier ChangeNotifier { get; set; } = null!;
    [Inject] ISelectedGallenoSeqService SelectedGalleno { get; set; } = null!;
    [Inject] IFinanceInstService FinanceInst { get; set; } = null!;
    [Inject] ITransBankService TransBank { get; set; } = null!;

    Task OnExport() => ExportProcess();
    /// <summary>
    /// Exports the values currently on screen, saved or not, as one row using _exportDefinition.
    /// Missing bank or branch names are looked up and cached into the name fields first.
    /// </summary>
    async Task ExportProcess()
    {
        // 画面に表示中の1件を出力する。銀行名・支店名は取得済みならそれを採用、
        // なければ全銀マスタから解決
        if (string.IsNullOrEmpty(_bankName) && !string.IsNullOrEmpty(_zenginCode))
            _bankName = await FinanceInst.GetBankNameAsync(_zenginCode) ?? "";
        if (string.IsNullOrEmpty(_branchName) && !string.IsNullOrEmpty(_zenginCode) && !string.IsNullOrEmpty(_branchCode))
            _branchName = await FinanceInst.GetBranchNameAsync(_zenginCode, _branchCode) ?? "";

        var dto = new TransBankDto
        {
            取引銀行コード = TransBankValidation.CanonicalizeCode(_bankCode),
            全銀コード = _zenginCode,
            銀行名 = _bankName,
            全銀支店コード = _branchCode,
            支店名 = _branchName,
            預金種別 = _depositType,
            口座番号 = _accountNo,
            口座名義 = _accountName,
            口座名義カナ = _accountKana,
            FB会社コード = _fbCorpCode
        };

        // The success notice appears only when the export service reports true.
        if (await ExportService.ExportWithFormatChoiceAsync(new[] { dto }, _exportDefinition, "取引銀行詳細"))
            Snackbar.ExportCompleted();
    }
}
