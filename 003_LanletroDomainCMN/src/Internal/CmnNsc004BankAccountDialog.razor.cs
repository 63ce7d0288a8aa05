/*
 * A Blazor dialog component, built in code with RenderTreeBuilder, that edits one bank account row
 * and hands the result to its parent through OnConfirmed rather than saving it. OnInitialized
 * copies the Item parameter into working fields and a matching set of base fields, and
 * HasUnsavedChanges compares the two for the dirty registry under OwnerWindowId. Input reaches
 * those fields from the text boxes, the code pickers and the bank and branch search sub-windows,
 * while per-field errors live in _fieldErrors, set on blur and replaced on OK. OK either returns a
 * deletion without validating, or validates, checks that the bank and branch exist, normalizes the
 * values and closes. Cancel and external close requests pass through a discard confirmation, and
 * Dispose undoes what initialization registered and closes any search windows keyed to this owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.FinanceInst;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Dirty;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.FinanceInst;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Internal
{
    /// <summary>
    /// 事務組合の銀行口座の登録・更新・削除ダイアログ。
    /// </summary>
    public class CmnNsc004BankAccountDialog : ComponentBase, IDirtyAware, IDisposable
    {
        /// <summary>
        /// Help page id passed to every form row that gets a help key, so only the bank and branch
        /// rows carry it.
        /// </summary>
        private const string HelpPage = "NSC004";

        /// <summary>一覧上の行 Id。null のとき新規を表す。</summary>
        [Parameter] public int? RowId { get; set; }
        /// <summary>編集対象の行スナップショット(新規時 null)。</summary>
        [Parameter] public JimuUnionBankAccountDto? Item { get; set; }
        /// <summary>削除マークの初期状態。</summary>
        [Parameter] public bool InitiallyDeleted { get; set; }
        /// <summary>親ウィンドウの Id。変更追跡の登録と検索サブ画面の所有者に使う。</summary>
        [Parameter] public System.Guid OwnerWindowId { get; set; }
        /// <summary>親画面のタイトル文字列。検索サブ画面のタイトル合成に使う。</summary>
        [Parameter] public string? ParentWindowTitle { get; set; }
        /// <summary>外部からの「閉じる」要求を確認付きキャンセルに委譲するためのブリッジ。</summary>
        [Parameter] public NsModalDelegationBridge? CloseBridge { get; set; }
        /// <summary>OK 時の編集結果通知。</summary>
        [Parameter] public EventCallback<CmnBankEditResult> OnConfirmed { get; set; }

        /// <summary>
        /// Supplied by the enclosing MudBlazor dialog; Close ends the dialog after OK and Cancel
        /// ends it on discard.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private IDirtyTrackerRegistry DirtyRegistry { get; set; } = default!;
        [Inject] private ISnackbarService Snackbar { get; set; } = default!;
        [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
        [Inject] private ISubWindowService SubWindow { get; set; } = default!;
        [Inject] private IFinanceInstService FinanceInst { get; set; } = default!;

        /// <summary>項目別のエラー表示状態。</summary>
        private readonly FieldErrorState<JimuUnionBankField> _fieldErrors = new();

        // ---------------- フォーム状態 ----------------
        private string _accountCode = "";
        /// <summary>
        /// Working values bound to the inputs; bank and branch codes are trimmed when typed, and
        /// all values are normalized only after a successful OK.
        /// </summary>
        private string _bankCode = "";
        private string _branchCode = "";
        private string _depositType = "";
        private string _accountNo = "";
        private string _accountName = "";
        // 銀行名/支店名は名称解決の結果を保持し、DTO へ渡す。
        private string _bankName = "";
        private string _branchName = "";
        // 変更判定用の初期値。
        private string _baseAccountCode = "";
        private string _baseBank = "";
        private string _baseBranch = "";
        private string _baseDeposit = "";
        private string _baseAccNo = "";
        private string _baseAccName = "";
        /// <summary>
        /// Derived once from RowId in OnInitialized; when true the delete/restore button is not
        /// rendered at all.
        /// </summary>
        private bool _isNew;
        /// <summary>
        /// Current delete mark; while true every input is disabled, blur validation and Alt+F are
        /// skipped, and OK returns a deletion.
        /// </summary>
        private bool _deleteMarked;
        /// <summary>
        /// Delete state at open, so marking and then restoring leaves HasUnsavedChanges false.
        /// </summary>
        private bool _baseDeleted;
        /// <summary>破棄確認の表示中に重ねてキャンセルが走るのを防ぐフラグ。</summary>
        private bool _confirmingDiscard;
        /// <summary>
        /// Built once from DepositType.All; the dropdown shows these codes and maps each to its
        /// text through DepositLabel.
        /// </summary>
        private readonly List<string> _depositCodes =
            DepositType.All.Select(d => d.Code).ToList();

        /// <summary>
        /// Root of the scrolling form; error focus and the post-search focus both search for fields
        /// inside it.
        /// </summary>
        private ElementReference _formRoot;
        /// <summary>
        /// Outer element handed to the JS window-key setup on first render and to its teardown in
        /// Dispose.
        /// </summary>
        private ElementReference _modalRoot;
        /// <summary>
        /// Created in OnInitialized because it needs the injected JS runtime.
        /// </summary>
        private FirstErrorFocusController _errorFocus = default!;
        /// <summary>
        /// Captured component reference, used to focus the dropdown after a branch pick and to run
        /// its own validation on OK.
        /// </summary>
        private NsDropDown<string>? _depositDrop;
        /// <summary>
        /// Field to focus on the next render after a search sub-window returns; consumed and
        /// cleared in OnAfterRenderAsync.
        /// </summary>
        private JimuUnionBankField? _pendingPickFocus;

        /// <summary>
        /// Bank and branch names are not compared, since they only follow the codes; a new row
        /// counts as changed once any input differs from empty.
        /// </summary>
        public bool HasUnsavedChanges =>
            _accountCode != _baseAccountCode || _bankCode != _baseBank ||
            _branchCode != _baseBranch || _depositType != _baseDeposit ||
            _accountNo != _baseAccNo || _accountName != _baseAccName ||
            _deleteMarked != _baseDeleted;

        /// <summary>
        /// Errors shown under a field; FieldSlot names must match JimuUnionBankField members so
        /// blur validation and focus can find them.
        /// </summary>
        private IEnumerable<string> FieldErrors(JimuUnionBankField f) => _fieldErrors.Errors(f);

        private void ClearFieldError(JimuUnionBankField f) => _fieldErrors.Clear(f);

        private string DepositLabel(string code) => DepositType.Label(code);

        // ---------------- 画面構成 ----------------

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Everything is wrapped in the enter-navigation scope, and the footer buttons carry
            // ns-enter-nav-* classes for it.
            builder.OpenComponent<NsEnterNavScope>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderWindow);
            builder.CloseComponent();
        }

        private void RenderWindow(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; flex-direction:column; flex:1 1 auto; min-height:0;");
            // Captures the outer element so OnAfterRenderAsync and Dispose can pass it to the JS
            // key helpers.
            builder.AddElementReferenceCapture(2, element => _modalRoot = element);

            builder.OpenComponent<NsInitialFocus>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderBody);
            builder.CloseComponent();

            // フッター: 削除/復元、キャンセル、OK
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "style", "flex:0 0 auto; display:flex; gap:0.5rem; align-items:center; padding:0.75rem 2.1875rem; border-top:1px solid var(--mud-palette-divider, #E0E0E0);");
            // New rows have nothing to delete, so the footer shows only Cancel and OK.
            if (!_isNew)
            {
                if (_deleteMarked)
                {
                    // Restore and delete use different sequence numbers, so toggling swaps one
                    // button component for another.
                    AddButton(builder, 7, "復元", "5rem", Variant.Outlined, Color.Primary, "ns-enter-nav-skip",
                        EventCallback.Factory.Create<MouseEventArgs>(this, OnRestoreToggle));
                }
                else
                {
                    AddButton(builder, 8, "削除", "5rem", Variant.Outlined, Color.Error, "ns-enter-nav-skip",
                        EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteToggle));
                }
            }
            // Flexible spacer that pushes Cancel and OK to the right edge, leaving delete or
            // restore on the left.
            builder.AddMarkupContent(9, "<div style=\"flex:1 1 auto;\"></div>");
            AddButton(builder, 10, "キャンセル", null, Variant.Outlined, Color.Default, "ns-enter-nav-skip ns-enter-nav-cancel",
                EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            AddButton(builder, 11, "OK", "6rem", Variant.Filled, Color.Primary, "ns-enter-nav-submit",
                EventCallback.Factory.Create<MouseEventArgs>(this, OnOk));
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "position:relative; flex:1 1 auto; min-height:0; display:flex; flex-direction:column;");

            builder.OpenComponent<NsBlurValidateScope>(2);
            // The scope reports the data-ns-field name of the field that lost focus, which
            // OnFieldBlur parses back into the enum.
            builder.AddComponentParameter(3, "OnFieldBlur", EventCallback.Factory.Create<string>(this, OnFieldBlur));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderForm);
            builder.CloseComponent();

            // The overlay is shown only while delete is marked, on top of the form whose inputs
            // are then disabled.
            builder.OpenComponent<NsDeleteMarkOverlay>(5);
            builder.AddComponentParameter(6, "Visible", _deleteMarked);
            builder.AddComponentParameter(7, "SaveScopeName", "事務組合");
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "flex:1 1 auto; min-height:0; overflow-y:auto; display:flex; flex-direction:column; gap:0.75rem; padding:0.9375rem 2.1875rem;");
            builder.AddElementReferenceCapture(2, element => _formRoot = element);
            // The slot names passed here must stay equal to the JimuUnionBankField member names; a
            // mismatch makes Enum.TryParse fail and blur validation quietly skip that field.
            AddFormRow(builder, 3, "口座コード", FieldSlot("AccountCode", RenderAccountCodeBox));
            // Only the bank and branch slots get a keydown handler, which opens their search
            // window on Alt+F.
            AddFormRow(builder, 4, "銀行コード", FieldSlot("BankCode", RenderBankCodePicker, OnBankCodeKeyDown), "取引銀行_全銀コード");
            AddFormRow(builder, 5, "支店コード", FieldSlot("BranchCode", RenderBranchCodePicker, OnBranchCodeKeyDown), "取引銀行_支店コード");
            AddFormRow(builder, 6, "種別", FieldSlot("DepositType", RenderDepositTypeDropDown));
            AddFormRow(builder, 7, "口座番号", FieldSlot("AccountNumber", RenderAccountNumberBox));
            AddFormRow(builder, 8, "口座名義", FieldSlot("AccountHolder", RenderAccountHolderBox));
            builder.CloseElement();
        }

        /// <summary>必須ラベル付きの入力行。ヘルプキー指定時はヘルプを付ける。</summary>
        private static void AddFormRow(RenderTreeBuilder builder, int sequence, string label, RenderFragment content, string? helpKey = null)
        {
            // A region gives each row its own sequence space, so the inner numbers 0 to 7 can
            // repeat in every row without confusing the diff.
            builder.OpenRegion(sequence);
            builder.OpenComponent<NsFormRow>(0);
            builder.AddComponentParameter(1, "Label", label);
            builder.AddComponentParameter(2, "LabelWidth", "8rem");
            builder.AddComponentParameter(3, "Required", true);
            // Without a help key the row gets only label, width, required mark and content.
            if (helpKey is not null)
            {
                builder.AddComponentParameter(4, "HelpKey", helpKey);
                builder.AddComponentParameter(5, "HelpPage", HelpPage);
                builder.AddComponentParameter(6, "HelpPlacement", NsHelpPlacement.Right);
            }
            builder.AddAttribute(7, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>blur 検証とエラーフォーカスが項目を特定するための data-ns-field 付きラッパー。</summary>
        private RenderFragment FieldSlot(string fieldName, RenderFragment content, Action<KeyboardEventArgs>? onKeyDown = null) => builder =>
        {
            builder.OpenElement(0, "span");
            // display:contents keeps the wrapper span out of layout, so it only carries the field
            // name and key handler.
            builder.AddAttribute(1, "data-ns-field", fieldName);
            builder.AddAttribute(2, "style", "display:contents");
            if (onKeyDown is not null)
            {
                // The callback is bound to this component, so the handler runs with its state and
                // triggers a re-render.
                builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
            }
            builder.AddContent(4, content);
            builder.CloseElement();
        };

        private static void AddButton(RenderTreeBuilder builder, int sequence, string text, string? width,
            Variant variant, Color color, string cssClass, EventCallback<MouseEventArgs> onClick)
        {
            // Same region technique as AddFormRow, so every button reuses sequences 0 to 7.
            builder.OpenRegion(sequence);
            builder.OpenComponent<NsButton>(0);
            builder.AddComponentParameter(1, "Text", text);
            // Without a width, as for Cancel, the button keeps the size NsButton gives it.
            if (width is not null)
            {
                builder.AddComponentParameter(2, "Width", width);
            }
            builder.AddComponentParameter(3, "Variant", variant);
            builder.AddComponentParameter(4, "Color", color);
            builder.AddComponentParameter(5, "Class", cssClass);
            // A plain button type, so clicking never submits an HTML form; OK runs only through
            // OnClick.
            builder.AddComponentParameter(6, "ButtonType", ButtonType.Button);
            builder.AddComponentParameter(7, "OnClick", onClick);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderAccountCodeBox(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NsTextBox>(0);
            // Maximum length comes from the shared validation constant, so the input limit and the
            // OK check use the same digit count.
            builder.AddComponentParameter(1, "MaxLength", JimuUnionValidation.BankAccountCodeDigits);
            builder.AddComponentParameter(2, "ImeMode", ImeMode.Off);
            builder.AddComponentParameter(3, "DigitsOnly", true);
            builder.AddComponentParameter(4, "Tooltip", UiText.DigitsRangeTip(JimuUnionValidation.BankAccountCodeDigits, 1, 20));
            builder.AddComponentParameter(5, "Required", true);
            builder.AddComponentParameter(6, "Disabled", _deleteMarked);
            builder.AddComponentParameter(7, "CustomErrorTexts", FieldErrors(JimuUnionBankField.AccountCode));
            builder.AddComponentParameter(8, "CollapseErrors", true);
            builder.AddComponentParameter(9, "Value", _accountCode);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
            {
                _accountCode = value;
                // Typing into a field clears only that field's errors; they come back on the next
                // blur or OK.
                ClearFieldError(JimuUnionBankField.AccountCode);
            }));
            builder.CloseComponent();
        }

        private void RenderBankCodePicker(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NsCodeNamePickerBox>(0);
            builder.AddComponentParameter(1, "Value", _bankCode);
            builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, OnBankCodeChanged));
            // The picker looks up the display name itself; the resolved name comes back through
            // ResolvedNameChanged into _bankName.
            builder.AddComponentParameter(3, "NameOfAsync", new Func<string, Task<string>>(c => FinanceInst.GetBankNameAsync(c)));
            builder.AddComponentParameter(4, "ResolvedNameChanged", EventCallback.Factory.Create<string>(this, OnBankNameResolved));
            // The search button uses the same OpenBankSearch path as Alt+F.
            builder.AddComponentParameter(5, "OnSearch", EventCallback.Factory.Create(this, OpenBankSearch));
            builder.AddComponentParameter(6, "CodeMaxLength", 4);
            builder.AddComponentParameter(7, "DigitsOnly", true);
            builder.AddComponentParameter(8, "CodeAlign", "right");
            builder.AddComponentParameter(9, "NameWidth", "13rem");
            builder.AddComponentParameter(10, "ShowNameTooltip", true);
            builder.AddComponentParameter(11, "CodeTooltip", UiText.DigitsTip(4));
            builder.AddComponentParameter(12, "Required", true);
            builder.AddComponentParameter(13, "Disabled", _deleteMarked);
            builder.AddComponentParameter(14, "NoMatchErrorText", MsgText.NotExists("銀行コード"));
            builder.AddComponentParameter(15, "CustomErrorTexts", FieldErrors(JimuUnionBankField.BankCode));
            builder.AddComponentParameter(16, "CollapseErrors", true);
            builder.CloseComponent();
        }

        private void RenderBranchCodePicker(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NsCodeNamePickerBox>(0);
            builder.AddComponentParameter(1, "Value", _branchCode);
            builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, OnBranchCodeChanged));
            // The lambda reads _bankCode when called, so branch names are always looked up under
            // the bank currently entered.
            builder.AddComponentParameter(3, "NameOfAsync", new Func<string, Task<string>>(c => FinanceInst.GetBranchNameAsync(_bankCode, c)));
            builder.AddComponentParameter(4, "ResolvedNameChanged", EventCallback.Factory.Create<string>(this, OnBranchNameResolved));
            builder.AddComponentParameter(5, "OnSearch", EventCallback.Factory.Create(this, OpenBranchSearch));
            builder.AddComponentParameter(6, "CodeMaxLength", 3);
            builder.AddComponentParameter(7, "DigitsOnly", true);
            builder.AddComponentParameter(8, "CodeAlign", "right");
            // The code box is sized for four digits while accepting three, which lines it up with
            // the bank code box above.
            builder.AddComponentParameter(9, "CodeWidthDigits", (int?)4);
            builder.AddComponentParameter(10, "NameWidth", "13rem");
            builder.AddComponentParameter(11, "ShowNameTooltip", true);
            builder.AddComponentParameter(12, "CodeTooltip", UiText.DigitsTip(3));
            builder.AddComponentParameter(13, "Required", true);
            builder.AddComponentParameter(14, "Disabled", _deleteMarked);
            builder.AddComponentParameter(15, "NoMatchErrorText", MsgText.NotExists("支店コード"));
            builder.AddComponentParameter(16, "CustomErrorTexts", FieldErrors(JimuUnionBankField.BranchCode));
            builder.AddComponentParameter(17, "CollapseErrors", true);
            builder.CloseComponent();
        }

        private void RenderDepositTypeDropDown(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NsDropDown<string>>(0);
            builder.AddComponentParameter(1, "Items", (IEnumerable<string>)_depositCodes);
            builder.AddComponentParameter(2, "ToLabel", new Func<string, string>(DepositLabel));
            builder.AddComponentParameter(3, "Width", "10rem");
            builder.AddComponentParameter(4, "Required", true);
            builder.AddComponentParameter(5, "Disabled", _deleteMarked);
            builder.AddComponentParameter(6, "Value", _depositType);
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
            {
                _depositType = value;
                ClearFieldError(JimuUnionBankField.DepositType);
            }));
            // Captured on every render; the cast is needed because the capture hands back an
            // object.
            builder.AddComponentReferenceCapture(8, component => _depositDrop = (NsDropDown<string>)component);
            builder.CloseComponent();
        }

        private void RenderAccountNumberBox(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NsTextBox>(0);
            builder.AddComponentParameter(1, "MaxLength", 7);
            builder.AddComponentParameter(2, "ImeMode", ImeMode.Off);
            builder.AddComponentParameter(3, "DigitsOnly", true);
            builder.AddComponentParameter(4, "Tooltip", UiText.DigitsTip(7));
            builder.AddComponentParameter(5, "Required", true);
            builder.AddComponentParameter(6, "Disabled", _deleteMarked);
            builder.AddComponentParameter(7, "CustomErrorTexts", FieldErrors(JimuUnionBankField.AccountNumber));
            builder.AddComponentParameter(8, "CollapseErrors", true);
            builder.AddComponentParameter(9, "Value", _accountNo);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
            {
                _accountNo = value;
                ClearFieldError(JimuUnionBankField.AccountNumber);
            }));
            builder.CloseComponent();
        }

        private void RenderAccountHolderBox(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NsTextBox>(0);
            builder.AddComponentParameter(1, "MaxLength", 72);
            // The 72 limit is counted in bytes, so multi-byte characters use up more of it than
            // single-byte ones.
            builder.AddComponentParameter(2, "LengthMode", NsTextLengthMode.Bytes);
            builder.AddComponentParameter(3, "Width", "100%");
            // IME on for the name, while every numeric field turns it off.
            builder.AddComponentParameter(4, "ImeMode", ImeMode.On);
            builder.AddComponentParameter(5, "Required", true);
            builder.AddComponentParameter(6, "Disabled", _deleteMarked);
            builder.AddComponentParameter(7, "CustomErrorTexts", FieldErrors(JimuUnionBankField.AccountHolder));
            builder.AddComponentParameter(8, "CollapseErrors", true);
            builder.AddComponentParameter(9, "Value", _accountName);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
            {
                _accountName = value;
                ClearFieldError(JimuUnionBankField.AccountHolder);
            }));
            builder.CloseComponent();
        }

        // ---------------- ライフサイクル ----------------

        protected override void OnInitialized()
        {
            // Created first because OnAfterRenderAsync uses it on every render, including the
            // first.
            _errorFocus = new FirstErrorFocusController(JS, 250);
            // Registering here and unregistering in Dispose lets the owner window query
            // HasUnsavedChanges while the dialog is open.
            DirtyRegistry.Register(this, OwnerWindowId);
            if (CloseBridge is not null)
            {
                // Close requests from outside go through the same confirmation as the Cancel
                // button.
                CloseBridge.CloseRequested = OnCancel;
            }
            // New versus edit depends on RowId alone, not on whether Item is present.
            _isNew = RowId is null;
            // Working and base values are set together, so a freshly opened dialog never reports
            // unsaved changes.
            _deleteMarked = _baseDeleted = InitiallyDeleted;
            // Missing Item or null members become empty strings, keeping every comparison and
            // check free of null.
            _accountCode = _baseAccountCode = Item?.事務組合口座コード ?? "";
            _bankCode = _baseBank = Item?.全銀銀行コード ?? "";
            _branchCode = _baseBranch = Item?.全銀支店コード ?? "";
            _depositType = _baseDeposit = Item?.預金種別 ?? "";
            _accountNo = _baseAccNo = Item?.口座番号 ?? "";
            _accountName = _baseAccName = Item?.口座名義 ?? "";
        }

        /// <summary>
        /// Runs after each render, because focus requests and search returns can arrive at any
        /// time.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Window key handling is attached once, to the element captured during the first
                // render.
                await JS.InvokeVoidAsync("nsForm.initWindowKeys", _modalRoot);
            }
            // 要求があれば表示順で最初のエラー欄にフォーカスする。
            await _errorFocus.FocusIfRequestedAsync(_formRoot, JimuUnionValidation.FirstBankErrorFieldInDisplayOrder(_fieldErrors.Current)?.ToString());
            // 検索サブ画面から戻った後のフォーカス先を確定させる。
            if (_pendingPickFocus is { } field)
            {
                // Cleared before the JS call so a re-render during the await does not focus the
                // same field twice.
                _pendingPickFocus = null;
                // Focuses the first element matching the field's selector inside the form, such as
                // the branch code box after a bank pick.
                await JS.InvokeVoidAsync("nsForm.focusFirst", _formRoot, FirstErrorFocus.Selector(field.ToString()));
            }
        }

        /// <summary>
        /// Each registration made in OnInitialized or by opening a search window is undone here.
        /// </summary>
        public void Dispose()
        {
            // The JS call is not awaited because Dispose is synchronous; its task is discarded.
            _ = JS.InvokeVoidAsync("nsForm.disposeWindowKeys", _modalRoot);
            DirtyRegistry.Unregister(this, OwnerWindowId);
            if (CloseBridge is not null)
            {
                CloseBridge.CloseRequested = null;
            }
            // Closes the search windows by their owner-specific keys so none outlive the dialog.
            SubWindow.CloseWindowByKey(BankSearchKey);
            SubWindow.CloseWindowByKey(BranchSearchKey);
        }

        // ---------------- ボタンアクション ----------------

        /// <summary>削除マークをセットする (入力欄を無効化し削除表示を重ねる)。確定は OK 押下時。</summary>
        private void OnDeleteToggle() => _deleteMarked = true;
        /// <summary>
        /// Restoring only clears the mark; the values typed before marking are still in place.
        /// </summary>
        private void OnRestoreToggle() => _deleteMarked = false;

        /// <summary>支店コードは銀行コードに紐づくため、銀行コード差し替え時は支店コードをクリアする。</summary>
        private void OnBankCodeChanged(string code)
        {
            // A null code becomes empty; trimming means codes with stray spaces still compare
            // against the base.
            _bankCode = (code ?? "").Trim();
            // Clearing the branch also counts as a change if the original had one, so cancel will
            // then ask for confirmation.
            _branchCode = "";
            ClearFieldError(JimuUnionBankField.BankCode);
            ClearFieldError(JimuUnionBankField.BranchCode);
            // An open branch search window gets the new bank code as its filter; with none open
            // the refresh targets only its key.
            RefreshOpenBranchSearch();
        }

        private void OnBranchCodeChanged(string code)
        {
            _branchCode = (code ?? "").Trim();
            ClearFieldError(JimuUnionBankField.BranchCode);
        }

        /// <summary>
        /// Null names are stored as empty strings; OK replaces them with names it looks up again.
        /// </summary>
        private void OnBankNameResolved(string name) => _bankName = name ?? "";
        private void OnBranchNameResolved(string name) => _branchName = name ?? "";

        /// <summary>親画面タイトル・「銀行口座登録」・検索名を連結した検索サブ画面のタイトルを返す。</summary>
        private string SearchWindowTitle(string searchName) =>
            SubWindowTitle.Join(ParentWindowTitle, "銀行口座登録", searchName);

        /// <summary>
        /// With the same key the window manager reopens the existing window instead of a second
        /// one, and the snackbar reports that.
        /// </summary>
        private void OpenBankSearch()
        {
            var outcome = SubWindow.OpenWindow(
                typeof(NsBankSearchPage),
                null,
                BankSearchParameters(),
                SearchWindowTitle("銀行コード検索"),
                singleInstanceKey: BankSearchKey,
                ownerWindowId: OwnerWindowId,
                width: 640,
                height: 540);
            // Reactivated means the window was already open and only brought forward; its
            // parameters are not passed again here.
            if (outcome == SubWindowOpenOutcome.Reactivated)
            {
                SnackbarPresets.AlreadyOpen(Snackbar);
            }
        }

        private void OpenBranchSearch()
        {
            // Branch search needs a bank to filter on, so with no bank code it warns and opens
            // nothing.
            if (string.IsNullOrEmpty(_bankCode))
            {
                Snackbar.Warning("先に金融機関(銀行コード)を選択してください。");
                return;
            }
            var outcome = SubWindow.OpenWindow(
                typeof(NsBranchSearchPage),
                null,
                BranchSearchParameters(),
                SearchWindowTitle("支店コード検索"),
                singleInstanceKey: BranchSearchKey,
                ownerWindowId: OwnerWindowId,
                width: 640,
                height: 540);
            if (outcome == SubWindowOpenOutcome.Reactivated)
            {
                SnackbarPresets.AlreadyOpen(Snackbar);
            }
        }

        // 検索サブ画面の UI キー。
        // 複数インスタンス対応のため OwnerWindowId で区別する。
        private string BankSearchKey => $"cmn-nsc004-bank-search-{OwnerWindowId}";
        /// <summary>
        /// Including OwnerWindowId lets dialogs opened from different owners keep separate search
        /// windows, while a second open from the same owner hits the existing one.
        /// </summary>
        private string BranchSearchKey => $"cmn-nsc004-branch-search-{OwnerWindowId}";

        // 検索サブ画面へ渡すパラメータ。
        private Dictionary<string, object?> BankSearchParameters() =>
            new()
            {
                ["OwnerWindowId"] = OwnerWindowId,
                ["OnSelected"] = new System.Func<BankOptionDto, Task>(OnBankPickedAsync),
                ["OnClosedWithoutSelection"] = new System.Func<Task>(OnBankSearchCancelledAsync),
            };

        /// <summary>
        /// Built fresh on each call so the window always receives the bank code entered at that
        /// moment.
        /// </summary>
        private Dictionary<string, object?> BranchSearchParameters() =>
            new()
            {
                ["ZenginCode"] = _bankCode,
                ["OwnerWindowId"] = OwnerWindowId,
                ["OnSelected"] = new System.Func<BranchOptionDto, Task>(OnBranchPickedAsync),
                ["OnClosedWithoutSelection"] = new System.Func<Task>(OnBranchSearchCancelledAsync),
            };

        // 開いている支店検索に現在の銀行コードを反映 (銀行差し替え時の絞込追随)。
        private void RefreshOpenBranchSearch() =>
            SubWindow.RefreshWindowParameters(BranchSearchKey, BranchSearchParameters());

        /// <summary>
        /// Search windows call back from outside this component's render cycle, so InvokeAsync
        /// moves the update onto its dispatcher before calling StateHasChanged.
        /// </summary>
        private Task OnBankPickedAsync(BankOptionDto bank) => InvokeAsync(() =>
        {
            // The code is taken from the picked option as is, without trimming, and the picker
            // then resolves its name.
            _bankCode = bank.全銀コード;
            _branchCode = "";
            ClearFieldError(JimuUnionBankField.BankCode);
            ClearFieldError(JimuUnionBankField.BranchCode);
            // After a bank pick the next render moves focus to the branch code, the next field to
            // fill.
            _pendingPickFocus = JimuUnionBankField.BranchCode;
            RefreshOpenBranchSearch();
            StateHasChanged();
        });

        // 支店選択後はフォーカスを種別ドロップダウンへ送る。
        private Task OnBranchPickedAsync(BranchOptionDto branch) => InvokeAsync(async () =>
        {
            // A branch is picked within the bank already chosen, so the bank code is left alone.
            _branchCode = branch.全銀支店コード;
            ClearFieldError(JimuUnionBankField.BranchCode);
            // The state change is queued before the dropdown receives focus, so the new branch
            // code appears while focus moves on.
            StateHasChanged();
            if (_depositDrop is not null)
            {
                await _depositDrop.FocusAsync();
            }
        });

        private Task OnBankSearchCancelledAsync() => InvokeAsync(() =>
        {
            // 選択せずに閉じたときは銀行コード欄へフォーカスを戻す。
            _pendingPickFocus = JimuUnionBankField.BankCode;
            StateHasChanged();
        });

        private Task OnBranchSearchCancelledAsync() => InvokeAsync(() =>
        {
            // Returns focus to the branch code box when branch search closes without a pick.
            _pendingPickFocus = JimuUnionBankField.BranchCode;
            StateHasChanged();
        });

        /// <summary>項目 blur 時の単項目検証。削除マーク中は行わない。</summary>
        private void OnFieldBlur(string fieldName)
        {
            // Inputs are disabled while marked, so no errors are shown or recorded.
            if (_deleteMarked)
            {
                return;
            }
            // Names that do not parse into the enum are ignored, so blur from any unrecognized
            // element is harmless.
            if (!System.Enum.TryParse<JimuUnionBankField>(fieldName, out var field))
            {
                return;
            }
            if (!JimuUnionValidation.ValidatesBankFieldOnBlur(field))
            {
                return;
            }
            // All current values are passed, so checks on one field can use the others; the result
            // replaces only that field's errors, and an empty result clears them.
            _fieldErrors.Set(field, JimuUnionValidation
                .ValidateBankField(field, _accountCode, _bankCode, _branchCode, _depositType, _accountNo, _accountName)
                .ToArray());
            StateHasChanged();
        }

        /// <summary>銀行コード欄での ALT+F で銀行コード検索を開く。</summary>
        private void OnBankCodeKeyDown(KeyboardEventArgs e)
        {
            // Alt+F is ignored while delete is marked, matching the disabled inputs.
            if (!_deleteMarked && IsAltF(e))
            {
                OpenBankSearch();
            }
        }

        /// <summary>支店コード欄での ALT+F で支店コード検索を開く。</summary>
        private void OnBranchCodeKeyDown(KeyboardEventArgs e)
        {
            if (!_deleteMarked && IsAltF(e))
            {
                OpenBranchSearch();
            }
        }

        /// <summary>ALT+F 押下の判定 (Ctrl/Meta 同時押しは除く)。
        /// F キー判定は Code(入力モード非依存)を優先し Key にフォールバックする。</summary>
        private static bool IsAltF(KeyboardEventArgs e) =>
            e.AltKey && !e.CtrlKey && !e.MetaKey
            && (e.Code == "KeyF" || e.Key is "f" or "F");

        /// <summary>
        /// Flow: deletion shortcut, format checks, existence lookups, error display or
        /// normalization, then the OnConfirmed callback followed by closing.
        /// </summary>
        private async Task OnOk()
        {
            if (_deleteMarked)
            {
                // 削除マーク時は検証せず、削除として結果を返して閉じる。
                await OnConfirmed.InvokeAsync(new CmnBankEditResult { RowId = RowId, Account = BuildDto(), Deleted = true });
                // The parent callback finishes before the dialog closes, so it can still read the
                // result while the dialog exists.
                MudDialog.Close();
                return;
            }
            // Values become IReadOnlyList so lookup failures can add new List entries to the same
            // dictionary below.
            var errors = JimuUnionValidation.ValidateBankAccountDetailed(_accountCode, _bankCode, _branchCode, _depositType, _accountNo, _accountName)
                .ToDictionary(kv => kv.Key, kv => (IReadOnlyList<string>)kv.Value);
            // 単項目検証を通った銀行・支店コードは実在を確認し、名称を取得する。
            if (!errors.ContainsKey(JimuUnionBankField.BankCode) && !string.IsNullOrWhiteSpace(_bankCode))
            {
                // Example: a bank code that passes the format check but has no match returns an
                // empty name, which adds the not-exists error and leaves _bankName as it was.
                var name = await FinanceInst.GetBankNameAsync(_bankCode.Trim());
                if (string.IsNullOrEmpty(name))
                {
                    errors[JimuUnionBankField.BankCode] = new List<string> { MsgText.NotExists("銀行コード") };
                }
                else
                {
                    _bankName = name;
                }
            }
            // The branch is checked only if the bank passed both format and existence, since
            // branch lookup needs a valid bank; a bank error therefore suppresses any branch
            // lookup error.
            if (!errors.ContainsKey(JimuUnionBankField.BankCode) && !errors.ContainsKey(JimuUnionBankField.BranchCode)
                && !string.IsNullOrWhiteSpace(_branchCode) && !string.IsNullOrWhiteSpace(_bankCode))
            {
                var name = await FinanceInst.GetBranchNameAsync(_bankCode.Trim(), _branchCode.Trim());
                if (string.IsNullOrEmpty(name))
                {
                    errors[JimuUnionBankField.BranchCode] = new List<string> { MsgText.NotExists("支店コード") };
                }
                else
                {
                    _branchName = name;
                }
            }
            // Replaces all field errors at once, so errors from earlier blurs that now pass are
            // removed.
            _fieldErrors.Replace(errors);
            // The dropdown keeps its own required-state display, which is refreshed separately
            // from _fieldErrors.
            _depositDrop?.Validate();
            if (errors.Count > 0)
            {
                SnackbarPresets.ErrorInputInvalid(Snackbar);
                // The request is picked up by FocusIfRequestedAsync in OnAfterRenderAsync, which
                // focuses the first field with an error in display order.
                _errorFocus.Request(false);
                return;
            }
            // 検証後、値オブジェクトで入力値を正規化してから結果を返す。
            _accountCode = JimuUnionBankCode.FromInput(_accountCode).Value ?? "";
            _bankCode = ZenginBankCode.Parse(_bankCode).Value;
            _branchCode = ZenginBranchCode.Parse(_branchCode).Value;
            _accountNo = BankAccountNumber.Parse(_accountNo).Value;
            // The name is only trimmed, since it has no value object.
            _accountName = _accountName.Trim();
            await OnConfirmed.InvokeAsync(new CmnBankEditResult { RowId = RowId, Account = BuildDto(), Deleted = false });
            MudDialog.Close();
        }

        /// <summary>
        /// Used by both OK paths; on deletion it carries the values as typed, without
        /// normalization.
        /// </summary>
        private JimuUnionBankAccountDto BuildDto() => new()
        {
            事務組合口座SEQ = Item?.事務組合口座SEQ ?? JimuUnionBankSeq.Unset,
            事務組合口座コード = _accountCode,
            全銀銀行コード = _bankCode,
            全銀支店コード = _branchCode,
            銀行名称 = _bankName,
            支店名称 = _branchName,
            預金種別 = _depositType,
            口座番号 = _accountNo,
            口座名義 = _accountName,
        };

        private async Task OnCancel()
        {
            // Cancel and an external close arriving while the prompt is open would otherwise show
            // a second prompt.
            if (_confirmingDiscard)
            {
                return;
            }
            // Example: marking delete and then restoring leaves every value equal to its base, so
            // the dialog cancels with no prompt.
            if (HasUnsavedChanges)
            {
                _confirmingDiscard = true;
                bool discard;
                try { discard = await MsgBoxPresets.ConfirmDiscardChanges(MsgBox); }
                finally { _confirmingDiscard = false; }
                if (!discard) return;
            }
            // Cancel closes with no result, and OnConfirmed is never invoked on this path.
            MudDialog.Cancel();
        }
    }
}
