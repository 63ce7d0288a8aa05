/*
 * A dialog that collects a destination code and names for copying an existing office record,
 * checks them, and starts a copy job. The source values arrive as parameters, and the user's edits
 * live in private fields that the hand-built render tree binds to inputs. Those inputs are
 * disabled while _processing is set. Leaving a field goes through NsBlurValidateScope to
 * OnFieldBlur, which checks that one field. OnOk runs full validation, checks the code for
 * duplicates, calls StartCopyAsync, registers the job with the notification coordinator and closes
 * the dialog. Errors are kept in _fieldErrors, and after each render the focus controller can move
 * focus to the first failing field. Cancelling always goes through OnCancel, whether from the
 * footer button or through CloseBridge, which is hooked in OnInitialized and unhooked in Dispose.
 */
#pragma warning disable CS0108
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Lanletro.Domain.GALLENO.Messages;
using Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// 事業所データ複写用サブウィンドウ。
/// </summary>
public partial class GallenoOfficeCopyDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// JS is used only to build the FirstErrorFocusController in OnInitialized.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ISubWindowService SubWindow { get; set; } = default!;
    /// <summary>
    /// Receives RegisterOwnJob once StartCopyAsync has returned a job id, before the dialog closes.
    /// </summary>
    [Inject] private IGallenoCopyNotificationCoordinator Notifications { get; set; } = default!;
    [Inject] private ISnackbarService Snackbar { get; set; } = default!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
    /// <summary>
    /// Supplies the office list for the free-code search, the duplicate-code check and the start of
    /// the copy job.
    /// </summary>
    [Inject] private IOfficeService OfficeService { get; set; } = default!;

    // ---- 複写元 (Source) 情報 ----
    /// <summary>複写元事業所のSEQ。</summary>
    [Parameter] public GallenoSeq SourceSeq { get; set; } = default!;
    /// <summary>
    /// The source code and name are shown joined in the source row and form the label given to
    /// RegisterOwnJob. The four name variants are copied into the edit fields by
    /// SetNamesFromSource, which turns null into an empty string.
    /// </summary>
    [Parameter] public string? Source事業所コード { get; set; }
    [Parameter] public string? Source事業所名称 { get; set; }
    [Parameter] public string? Source事業所カナ名 { get; set; }
    [Parameter] public string? Source事業所略称 { get; set; }
    [Parameter] public string? Source事業所カナ略称 { get; set; }

    /// <summary>外部からの閉じる要求を本ダイアログのキャンセル処理へ中継するブリッジ。</summary>
    [Parameter] public NsModalDelegationBridge? CloseBridge { get; set; }

    /// <summary>
    /// Cascaded in by the dialog host; OnCancel ends the dialog with Cancel and OnOk ends it with
    /// Close.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// Null means no code has been entered, and IsDirty treats any non-null value as input. OnOk
    /// reads _code!.Value only after ValidateAllDetailed has reported no errors.
    /// </summary>
    private decimal? _code;
    /// <summary>
    /// The name fields start as empty strings, not null, so IsDirty, the validation calls and
    /// OfficeCopyRequest always get strings.
    /// </summary>
    private string _name = "";
    private string _kana = "";
    private string _ryaku = "";
    private string _kanaRyaku = "";

    /// <summary>
    /// Set in OnOk after validation passes and cleared in its finally block. While it is set,
    /// inputs and buttons are disabled, the fullscreen loading overlay shows, and a repeated OnOk
    /// returns at once.
    /// </summary>
    private bool _processing;
    /// <summary>[未使用コードをセット] で空きコードを探索している間 true（進捗表示＋多重実行防止）。</summary>
    private bool _findingCode;
    /// <summary>
    /// Captured in BuildForm and handed to the focus controller after every render, together with
    /// the name of the first error field.
    /// </summary>
    private ElementReference _formRoot;
    /// <summary>
    /// Created in OnInitialized; OnAfterRenderAsync does nothing while it is still null.
    /// </summary>
    private FirstErrorFocusController? _errorFocus;

    /// <summary>フィールド別エラー状態。</summary>
    private readonly FieldErrorState<OfficeCopyField> _fieldErrors = new();

    /// <summary>
    /// Static text, rendered in this order as bulleted lines by BuildNotes.
    /// </summary>
    private static readonly string[] CopyNotes =
    {
        "この複写処理を行っている間は、他のパソコンで保存やデータ取得ができなくなることがあります。複数のパソコンでシステムを使用していない時に行って下さい。",
        "銀行の口座名義などは自動で変換されません。",
        "複写処理中に複写元事業所のデータを保存された場合、複写の処理状況によっては、その内容が複写先に反映されないことがあります。",
    };

    /// <summary>
    /// The Name and Kana boxes take the whole list, while the code box shows only its first entry.
    /// </summary>
    private IEnumerable<string>? FieldErrors(OfficeCopyField f) => _fieldErrors.Errors(f);
    private void ClearFieldError(OfficeCopyField f) => _fieldErrors.Clear(f);

    /// <summary>
    /// The field name comes from NsBlurValidateScope, and names that don't parse to an
    /// OfficeCopyField are ignored. Only that field's errors are replaced, using ValidateField on
    /// the current code, name and kana. StateHasChanged then redraws the error texts.
    /// </summary>
    private void OnFieldBlur(string fieldName)
    {
        if (!Enum.TryParse<OfficeCopyField>(fieldName, out var f)) return;
        _fieldErrors.Set(f, OfficeCopyValidation.ValidateField(f, _code, _name, _kana).ToArray());
        StateHasChanged();
    }

    protected override void OnInitialized()
    {
        // Built here because injected properties such as JS are already set by the time
        // OnInitialized runs.
        _errorFocus = new FirstErrorFocusController(JS, 250);
        // The bridge is optional; when given, an outside close request runs OnCancel and gets the
        // same discard confirmation as the footer button.
        if (CloseBridge is not null)
        {
            CloseBridge.CloseRequested = OnCancel;
        }
    }

    /// <summary>
    /// Runs after every render, not only the first, and passes the first error field in display
    /// order, or null when there is none. OnOk arms the controller with Request(false) before
    /// returning, so the render that follows can move the focus.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_errorFocus is null) return;
        await _errorFocus.FocusIfRequestedAsync(
            _formRoot,
            OfficeCopyValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current)?.ToString());
    }

    /// <summary>
    /// Detaches the handler so that a later close request on the bridge no longer calls OnCancel on
    /// this disposed instance.
    /// </summary>
    public void Dispose()
    {
        if (CloseBridge is not null)
        {
            CloseBridge.CloseRequested = null;
        }
    }

    // ---- 画面レイアウト ----

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each call site has its own fixed sequence number so Blazor's diffing can match frames
        // between renders. The helpers use separate ranges inside the gaps left here: BuildForm
        // 9–206, BuildNotes 20–32 within the gap between 19 and 49, BuildCodeRow 66–110 within the
        // gap between 65 and 111, and BuildFooter 208–228.
        builder.OpenComponent<NsEnterNavScope>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(scope =>
        {
            scope.OpenElement(2, "div");
            scope.AddAttribute(3, "style", "display:flex; flex-direction:column; flex:1 1 auto; min-height:0; position:relative;");
            scope.OpenComponent<NsInitialFocus>(4);
            scope.AddAttribute(5, "ChildContent", (RenderFragment)(focus =>
            {
                focus.OpenComponent<NsBlurValidateScope>(6);
                // Created with this component as receiver, so the component renders again after
                // each blur callback.
                focus.AddComponentParameter(7, "OnFieldBlur", EventCallback.Factory.Create<string>(this, OnFieldBlur));
                focus.AddAttribute(8, "ChildContent", (RenderFragment)BuildForm);
                focus.CloseComponent();
            }));
            scope.CloseComponent();
            // The footer and the loading overlay sit outside NsInitialFocus and
            // NsBlurValidateScope but inside the same flex column as the form.
            scope.AddMarkupContent(207, "\r\n\r\n    ");
            BuildFooter(scope);
            scope.AddMarkupContent(229, "\r\n\r\n    ");
            scope.OpenComponent<NsLoading>(230);
            // Shown for as long as OnOk is inside its try block.
            scope.AddComponentParameter(231, "Visible", _processing);
            scope.AddComponentParameter(232, "Message", "複写処理中です。しばらくお待ちください。");
            scope.AddComponentParameter(233, "Appearance", NsLoadingAppearance.Fullscreen);
            scope.CloseComponent();
            scope.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void BuildForm(RenderTreeBuilder form)
    {
        form.OpenElement(9, "div");
        form.AddAttribute(10, "style", "flex:1 1 auto; min-height:0; overflow:auto; padding:0.9375rem 2.1875rem;");
        // Stores the form root so that OnAfterRenderAsync can pass it to the focus controller.
        form.AddElementReferenceCapture(11, value => _formRoot = value);
        form.OpenElement(12, "div");
        form.AddAttribute(13, "style", "display:flex; flex-direction:column; gap:0.5rem;");

        // 注意書き
        form.OpenComponent<MudAlert>(14);
        form.AddComponentParameter(15, "Severity", Severity.Warning);
        form.AddComponentParameter(16, "Variant", Variant.Outlined);
        form.AddComponentParameter(17, "Dense", true);
        form.AddComponentParameter(18, "NoIcon", true);
        form.AddAttribute(19, "ChildContent", (RenderFragment)BuildNotes);
        form.CloseComponent();
        form.AddMarkupContent(49, "\r\n\r\n            ");

        // 複写元事業所
        form.OpenComponent<NsFormRow>(50);
        form.AddComponentParameter(51, "Label", "複写元事業所");
        form.AddComponentParameter(52, "LabelWidth", "10rem");
        form.AddAttribute(53, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(54, "div");
            row.AddAttribute(55, "style", "display:flex; align-items:center; min-height:1.875rem;");
            row.OpenComponent<MudText>(56);
            row.AddComponentParameter(57, "Typo", Typo.body2);
            row.AddAttribute(58, "ChildContent", (RenderFragment)(text =>
                text.AddContent(59, Source事業所コード + "\u3000" + Source事業所名称)));
            row.CloseComponent();
            row.CloseElement();
        }));
        form.CloseComponent();
        form.AddMarkupContent(60, "\r\n\r\n            ");

        // 複写先事業所コード
        form.OpenComponent<NsFormRow>(61);
        form.AddComponentParameter(62, "Label", "複写先事業所コード");
        form.AddComponentParameter(63, "LabelWidth", "10rem");
        form.AddComponentParameter(64, "Required", true);
        form.AddAttribute(65, "ChildContent", (RenderFragment)BuildCodeRow);
        form.CloseComponent();
        form.AddMarkupContent(111, "\r\n\r\n            ");

        // 名称設定
        form.OpenElement(112, "div");
        form.AddAttribute(113, "style", "border-top:1px solid var(--mud-palette-divider, #E0E0E0); padding-top:0.75rem;");
        form.OpenComponent<NsFormRow>(114);
        form.AddComponentParameter(115, "Label", "名称設定");
        form.AddComponentParameter(116, "LabelWidth", "10rem");
        form.AddAttribute(117, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<NsButton>(118);
            row.AddComponentParameter(119, "Text", "複写元の名称をセット");
            row.AddComponentParameter(120, "Variant", Variant.Outlined);
            row.AddComponentParameter(121, "Color", Color.Default);
            row.AddComponentParameter(122, "Class", "ns-enter-nav-skip");
            row.AddComponentParameter(123, "Glyph", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>");
            row.AddComponentParameter(124, "ButtonType", ButtonType.Button);
            // The sync handlers are wrapped in Action, and the EventCallback renders again
            // afterwards so the four boxes show their new values. These buttons are disabled only
            // by _processing, not by _findingCode.
            row.AddComponentParameter(125, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(SetNamesFromSource)));
            row.AddComponentParameter(126, "Disabled", _processing);
            row.CloseComponent();
            row.AddMarkupContent(127, "\r\n                    ");
            row.OpenComponent<NsButton>(128);
            row.AddComponentParameter(129, "Text", "名称をクリア");
            row.AddComponentParameter(130, "Variant", Variant.Outlined);
            row.AddComponentParameter(131, "Color", Color.Default);
            row.AddComponentParameter(132, "Class", "ns-enter-nav-skip");
            row.AddComponentParameter(133, "Glyph", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
            row.AddComponentParameter(134, "ButtonType", ButtonType.Button);
            row.AddComponentParameter(135, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ClearNames)));
            row.AddComponentParameter(136, "Disabled", _processing);
            row.CloseComponent();
        }));
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(137, "\r\n            ");

        // 事業所名称
        form.OpenComponent<NsFormRow>(138);
        form.AddComponentParameter(139, "Label", "事業所名称");
        form.AddComponentParameter(140, "LabelWidth", "10rem");
        form.AddComponentParameter(141, "Required", true);
        form.AddAttribute(142, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(143, "span");
            row.AddAttribute(144, "data-ns-field", "Name");
            row.AddAttribute(145, "style", "display:contents");
            row.OpenComponent<NsTextBox>(146);
            row.AddComponentParameter(147, "MaxLength", 100);
            row.AddComponentParameter(148, "LengthMode", NsTextLengthMode.Bytes);
            row.AddComponentParameter(149, "Width", "100%");
            row.AddComponentParameter(150, "Required", true);
            row.AddComponentParameter(151, "ImeMode", ImeMode.Hiragana);
            row.AddComponentParameter(152, "Disabled", _processing);
            // Each composed kana segment of the name is appended to _kana by KanaAutoFill.Append
            // with limit 100, the same as the kana box's MaxLength.
            row.AddComponentParameter(153, "OnKanaSegmentComposed", EventCallback.Factory.Create<string>(this, (string seg) =>
            {
                _kana = KanaAutoFill.Append(_kana, seg, 100);
            }));
            // CustomErrorTexts gets the whole error list for Name, and CollapseErrors is set on
            // the box.
            row.AddComponentParameter(154, "CustomErrorTexts", FieldErrors(OfficeCopyField.Name));
            row.AddComponentParameter(155, "CollapseErrors", true);
            row.AddComponentParameter(156, "Value", _name);
            // Editing drops the field's old error at once; the field is checked again only on blur
            // or on OK.
            row.AddComponentParameter(157, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
            {
                _name = value;
                ClearFieldError(OfficeCopyField.Name);
            }));
            row.CloseComponent();
            row.CloseElement();
        }));
        form.CloseComponent();
        form.AddMarkupContent(158, "\r\n            ");

        // 名称カナ
        form.OpenComponent<NsFormRow>(159);
        form.AddComponentParameter(160, "Label", "名称カナ");
        form.AddComponentParameter(161, "LabelWidth", "10rem");
        form.AddComponentParameter(162, "Required", true);
        form.AddAttribute(163, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(164, "span");
            row.AddAttribute(165, "data-ns-field", "Kana");
            row.AddAttribute(166, "style", "display:contents");
            row.OpenComponent<NsTextBox>(167);
            row.AddComponentParameter(168, "MaxLength", 100);
            row.AddComponentParameter(169, "LengthMode", NsTextLengthMode.Bytes);
            row.AddComponentParameter(170, "Width", "100%");
            row.AddComponentParameter(171, "Required", true);
            // Takes half-width input only, with MaxLength 100 counted in bytes as in the name box.
            row.AddComponentParameter(172, "ImeMode", ImeMode.KatakanaHalf);
            row.AddComponentParameter(173, "HankakuOnly", true);
            row.AddComponentParameter(174, "Disabled", _processing);
            row.AddComponentParameter(175, "CustomErrorTexts", FieldErrors(OfficeCopyField.Kana));
            row.AddComponentParameter(176, "CollapseErrors", true);
            row.AddComponentParameter(177, "Value", _kana);
            row.AddComponentParameter(178, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
            {
                _kana = value;
                ClearFieldError(OfficeCopyField.Kana);
            }));
            row.CloseComponent();
            row.CloseElement();
        }));
        form.CloseComponent();
        form.AddMarkupContent(179, "\r\n            ");

        // 略称
        form.OpenComponent<NsFormRow>(180);
        form.AddComponentParameter(181, "Label", "略称");
        form.AddComponentParameter(182, "LabelWidth", "10rem");
        form.AddAttribute(183, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<NsTextBox>(184);
            row.AddComponentParameter(185, "MaxLength", 20);
            row.AddComponentParameter(186, "LengthMode", NsTextLengthMode.Bytes);
            row.AddComponentParameter(187, "Width", "12rem");
            row.AddComponentParameter(188, "ImeMode", ImeMode.Hiragana);
            row.AddComponentParameter(189, "Disabled", _processing);
            // Works like the name box but feeds _kanaRyaku with limit 20, the same as that box's
            // MaxLength.
            row.AddComponentParameter(190, "OnKanaSegmentComposed", EventCallback.Factory.Create<string>(this, (string seg) =>
            {
                _kanaRyaku = KanaAutoFill.Append(_kanaRyaku, seg, 20);
            }));
            // The 略称 and 略称カナ boxes have no error texts and no data-ns-field wrapper, and the
            // validation calls never receive their values.
            row.AddComponentParameter(191, "Value", _ryaku);
            row.AddComponentParameter(192, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
            {
                _ryaku = value;
            }));
            row.CloseComponent();
        }));
        form.CloseComponent();
        form.AddMarkupContent(193, "\r\n            ");

        // 略称カナ
        form.OpenComponent<NsFormRow>(194);
        form.AddComponentParameter(195, "Label", "略称カナ");
        form.AddComponentParameter(196, "LabelWidth", "10rem");
        form.AddAttribute(197, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<NsTextBox>(198);
            row.AddComponentParameter(199, "MaxLength", 20);
            row.AddComponentParameter(200, "LengthMode", NsTextLengthMode.Bytes);
            row.AddComponentParameter(201, "Width", "12rem");
            row.AddComponentParameter(202, "ImeMode", ImeMode.KatakanaHalf);
            row.AddComponentParameter(203, "HankakuOnly", true);
            row.AddComponentParameter(204, "Disabled", _processing);
            row.AddComponentParameter(205, "Value", _kanaRyaku);
            row.AddComponentParameter(206, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
            {
                _kanaRyaku = value;
            }));
            row.CloseComponent();
        }));
        form.CloseComponent();

        form.CloseElement();
        form.CloseElement();
    }

    private void BuildNotes(RenderTreeBuilder alert)
    {
        alert.OpenComponent<MudText>(20);
        alert.AddComponentParameter(21, "Typo", Typo.body2);
        alert.AddComponentParameter(22, "Style", "font-weight:500;");
        alert.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(24, "【注意】")));
        alert.CloseComponent();
        // Every note uses sequence numbers 25–32 again. The list is static, so the sibling frames
        // are the same on every render. Each lambda captures its own note, because a foreach
        // variable is a fresh variable on each pass.
        foreach (var note in CopyNotes)
        {
            alert.AddMarkupContent(25, "\r\n                ");
            alert.OpenElement(26, "div");
            alert.AddAttribute(27, "style", "display:flex; gap:0.4em;");
            alert.AddMarkupContent(28, "<span>・</span>\r\n                    ");
            alert.OpenComponent<MudText>(29);
            alert.AddComponentParameter(30, "Typo", Typo.body2);
            alert.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, note)));
            alert.CloseComponent();
            alert.CloseElement();
        }
    }

    private void BuildCodeRow(RenderTreeBuilder row)
    {
        row.OpenElement(66, "span");
        row.AddAttribute(67, "data-ns-field", "Code");
        row.AddAttribute(68, "style", "display:contents");
        row.OpenComponent<MudTooltip>(69);
        row.AddComponentParameter(70, "Text", GallenoMsgText.TipOfficeCode);
        row.AddComponentParameter(71, "Placement", Placement.Right);
        row.AddComponentParameter(72, "Arrow", true);
        row.AddComponentParameter(73, "ShowOnFocus", false);
        row.AddAttribute(74, "ChildContent", (RenderFragment)(tip =>
        {
            tip.OpenComponent<NsNumber>(75);
            // Limits the entry to whole numbers of up to six digits, with a minimum of 1 and no
            // digit grouping.
            tip.AddComponentParameter(76, "IntegerDigits", (int?)6);
            tip.AddComponentParameter(77, "DecimalPlaces", (int?)0);
            tip.AddComponentParameter(78, "Grouping", false);
            tip.AddComponentParameter(79, "MinValue", (decimal?)1m);
            tip.AddComponentParameter(80, "Required", false);
            tip.AddComponentParameter(81, "Disabled", _processing);
            tip.AddComponentParameter(82, "Style", "background-color:#E1E6F2;");
            // NsNumber takes a single error text, so only the first Code message is shown, or null
            // when there is none.
            tip.AddComponentParameter(83, "CustomErrorText", FieldErrors(OfficeCopyField.Code)?.FirstOrDefault());
            tip.AddComponentParameter(84, "Value", _code);
            tip.AddComponentParameter(85, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, (decimal? value) =>
            {
                _code = value;
                ClearFieldError(OfficeCopyField.Code);
            }));
            tip.CloseComponent();
        }));
        row.CloseComponent();
        row.CloseElement();
        row.AddMarkupContent(86, "\r\n                ");
        row.OpenElement(87, "div");
        row.AddAttribute(88, "style", "align-self:flex-start;");
        row.OpenComponent<NsButton>(89);
        row.AddComponentParameter(90, "Variant", Variant.Outlined);
        row.AddComponentParameter(91, "Color", Color.Default);
        row.AddComponentParameter(92, "Class", "ns-enter-nav-skip");
        row.AddComponentParameter(93, "ButtonType", ButtonType.Button);
        // Wrapped in Func<Task> so the EventCallback awaits the search and renders again
        // afterwards.
        row.AddComponentParameter(94, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(SetAvailableCode)));
        // Also disabled during the search, so the search cannot be started twice from the UI.
        row.AddComponentParameter(95, "Disabled", _processing || _findingCode);
        row.AddAttribute(96, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(97, "span");
            content.AddAttribute(98, "style", "display:inline-flex; align-items:center; gap:0.35rem;");
            // While the search runs, the button shows a spinner and a loading label in place of
            // the icon and its normal label.
            if (_findingCode)
            {
                content.OpenComponent<MudProgressCircular>(99);
                content.AddComponentParameter(100, "Color", Color.Default);
                content.AddComponentParameter(101, "Size", Size.Small);
                content.AddComponentParameter(102, "Indeterminate", true);
                content.CloseComponent();
                content.AddMarkupContent(103, "\r\n                                ");
                content.AddMarkupContent(104, "<span>取得中...</span>");
            }
            else
            {
                content.OpenComponent<NsIcon>(105);
                content.AddComponentParameter(106, "Glyph", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20.5,10L21,8h-4l1-4h-2l-1,4h-4l1-4h-2L9,8H5l-0.5,2h4l-1,4h-4L3,16h4l-1,4h2l1-4h4l-1,4h2l1-4h4l0.5-2h-4l1-4H20.5z M13.5,14h-4l1-4h4L13.5,14z\"/></g>");
                content.AddComponentParameter(107, "Color", "#416DBF");
                content.AddComponentParameter(108, "Size", "1.25rem");
                content.CloseComponent();
                content.AddMarkupContent(109, "\r\n                                ");
                content.AddMarkupContent(110, "<span>未使用コードをセット</span>");
            }
            content.CloseElement();
        }));
        row.CloseComponent();
        row.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder footer)
    {
        footer.OpenElement(208, "div");
        footer.AddAttribute(209, "style", "flex:0 0 auto; display:flex; gap:0.5rem; align-items:center; padding:0.75rem 1.25rem;\r\n                border-top:1px solid var(--mud-palette-divider, #E0E0E0);");
        footer.AddMarkupContent(210, "<div style=\"flex:1 1 auto;\"></div>\r\n        ");
        footer.OpenComponent<NsButton>(211);
        footer.AddComponentParameter(212, "Text", "キャンセル");
        footer.AddComponentParameter(213, "Variant", Variant.Outlined);
        footer.AddComponentParameter(214, "Color", Color.Default);
        footer.AddComponentParameter(215, "Class", "ns-enter-nav-skip");
        footer.AddComponentParameter(216, "ButtonType", ButtonType.Button);
        footer.AddComponentParameter(217, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnCancel)));
        footer.AddComponentParameter(218, "Disabled", _processing);
        footer.CloseComponent();
        footer.AddMarkupContent(219, "\r\n        ");
        footer.OpenComponent<NsButton>(220);
        footer.AddComponentParameter(221, "Text", "複写");
        footer.AddComponentParameter(222, "Width", "5rem");
        footer.AddComponentParameter(223, "Variant", Variant.Filled);
        footer.AddComponentParameter(224, "Color", Color.Primary);
        footer.AddComponentParameter(225, "Class", "ns-enter-nav-submit");
        footer.AddComponentParameter(226, "ButtonType", ButtonType.Button);
        footer.AddComponentParameter(227, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnOk)));
        footer.AddComponentParameter(228, "Disabled", _processing);
        footer.CloseComponent();
        footer.CloseElement();
    }

    /// <summary>コード・名称・カナ・略称 いずれかに入力（自動セット含む）があるか。</summary>
    private bool IsDirty() =>
        _code is not null
        || !string.IsNullOrWhiteSpace(_name)
        || !string.IsNullOrWhiteSpace(_kana)
        || !string.IsNullOrWhiteSpace(_ryaku)
        || !string.IsNullOrWhiteSpace(_kanaRyaku);

    // ---- 名称設定 ----

    private void SetNamesFromSource()
    {
        // Overwrites all four fields, including any text the user typed, and turns null source
        // values into empty strings.
        _name = Source事業所名称 ?? "";
        _kana = Source事業所カナ名 ?? "";
        _ryaku = Source事業所略称 ?? "";
        _kanaRyaku = Source事業所カナ略称 ?? "";
    }

    private void ClearNames()
    {
        // Leaves _code as it is, so IsDirty stays true if a code was entered.
        _name = "";
        _kana = "";
        _ryaku = "";
        _kanaRyaku = "";
    }

    /// <summary>
    /// 事業所一覧を取得し、未使用の事業所コードを複写先コードにセットする。
    /// </summary>
    private async Task SetAvailableCode()
    {
        // Guards against a second run even if the click arrives before the button is drawn as
        // disabled.
        if (_findingCode)
        {
            return;
        }

        // The flag is set and drawn before the await, so the spinner appears while the office list
        // loads.
        _findingCode = true;
        StateHasChanged();
        try
        {
            // Passes the codes of all offices to NextAvailableCode. A null result shows a warning
            // and leaves _code unchanged; the finally block still clears the flag. Exceptions from
            // GetListAsync are not caught here and pass through after the finally block runs.
            var offices = await OfficeService.GetListAsync();
            var next = OfficeValidation.NextAvailableCode(offices.Select(o => o.事業所コード));
            if (next is null)
            {
                Snackbar.Warning("空いている事業所コードが見つかりませんでした。");
                return;
            }

            // The code is set and any earlier Code error is dropped, since the value now comes
            // from the search.
            _code = next.Value;
            ClearFieldError(OfficeCopyField.Code);
        }
        finally
        {
            _findingCode = false;
            StateHasChanged();
        }
    }

    /// <summary>キャンセル（入力値が残っていれば破棄確認）。</summary>
    private async Task OnCancel()
    {
        // A form with no input closes at once; otherwise the user must confirm the warning, and
        // answering no keeps the dialog open.
        if (IsDirty())
        {
            var ok = await MsgBox.ConfirmWarning("入力内容を破棄してこの画面を閉じます。\n複写は行われません。よろしいですか？", "警告");
            if (!ok) return;
        }

        MudDialog.Cancel();
    }

    /// <summary>
    /// 複写（入力検証と複写先コードの重複確認のうえ複写ジョブを開始し、自分のジョブとして登録して閉じる）。
    /// </summary>
    private async Task OnOk()
    {
        // A second click while a copy is starting is ignored.
        if (_processing) return;
        // Full validation covers only code, name and kana, and its result replaces every earlier
        // field error.
        _fieldErrors.Replace(OfficeCopyValidation.ValidateAllDetailed(_code, _name, _kana));
        if (_fieldErrors.HasErrors)
        {
            Snackbar.ErrorInputInvalid();
            // Arms the focus controller. The re-render after this handler returns runs
            // OnAfterRenderAsync, which focuses the first error field in display order.
            _errorFocus?.Request(false);
            return;
        }

        // "F0" drops decimals and adds no group separators, so 123m becomes "123". NsNumber allows
        // no decimal places, so the value is a whole number.
        var code = _code!.Value.ToString("F0");
        // Set and drawn before the first await, so the overlay and the disabled controls show
        // during the duplicate check.
        _processing = true;
        StateHasChanged();
        try
        {
            // When the code is taken, the Code field gets the duplicate message and focus, and the
            // method returns; the finally block then clears _processing.
            if (await OfficeService.IsCodeDuplicateAsync(code, GallenoSeq.Unset))
            {
                _fieldErrors.Set(OfficeCopyField.Code, OfficeCopyValidation.CodeDuplicateMessage);
                Snackbar.ErrorInputInvalid();
                _errorFocus?.Request(false);
                return;
            }

            // StartCopyAsync returns only a job id, and the dialog does not wait for the copy to
            // finish.
            var jobId = await OfficeService.StartCopyAsync(SourceSeq, new OfficeCopyRequest
            {
                事業所コード = code,
                事業所名称 = _name,
                事業所カナ名 = _kana,
                事業所略称 = _ryaku,
                事業所カナ略称 = _kanaRyaku,
            });
            // 進捗ウィンドウと完了通知が「自分の複写」と判別できるよう、開始したジョブを登録する。
            Notifications.RegisterOwnJob(jobId, $"{Source事業所コード}　{Source事業所名称}", code, _name);
            // The dialog closes only after the job has been registered.
            MudDialog.Close();
        }
        catch (Exception ex)
        {
            Snackbar.Error(ex.Message);
        }
        finally
        {
            // Always cleared, including after a successful Close; the EventCallback's re-render
            // then enables the controls again if the dialog is still shown.
            _processing = false;
        }
    }
}
