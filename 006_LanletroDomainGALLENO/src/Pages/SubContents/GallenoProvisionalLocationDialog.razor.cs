/*
 * Renders and drives a modal form for entering one business-location record. The fields bind to a
 * LocationEditWork copy built from Initial, and inline errors live in a FieldErrorState keyed by
 * LocationField; blur, input and confirm events update those errors. Postal-code lookup is handed
 * to a PostalAutoSearchController, which reads and writes the address fields through the nested
 * PostalHost and re-renders through a callback. When a delegation bridge is supplied, the host's
 * confirm, cancel and close requests are routed into ConfirmGuardAsync, CancelGuardAsync and
 * ExternalCloseAsync, and Dispose detaches them. OnInitialized must run before the first render,
 * because rendering dereferences the postal controller it creates.
 */
using System.Linq;
using Lanletro.Domain.GALLENO.Messages;
using Lanletro.Domain.GALLENO.Services.Geography;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Shared;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.AddressSearch;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>事業場登録ｻﾌﾞ(暫定新)。</summary>
public class GallenoProvisionalLocationDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// SubWindow and AddressSearch are only handed to the postal controller in OnInitialized;
    /// MsgBox and Snackbar are shared between that controller and the cancel and confirm paths
    /// here.
    /// </summary>
    [Inject] private ISubWindowService SubWindow { get; set; } = null!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = null!;
    [Inject] private IAddressSearchService AddressSearch { get; set; } = null!;

    /// <summary>郵便検索の連続実行を直列化する ｺﾝﾄﾛｰﾗ(仕様 ｦ.7.2.2)。</summary>
    private PostalAutoSearchController? _postalSearch;
    /// <summary>
    /// JS runs the focus helpers after a postal search and is also given to the first-error focus
    /// controller.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;

    [Inject] private ISnackbarService Snackbar { get; set; } = null!;

    /// <summary>
    /// Captured from the form's div during rendering and used as the root for every focus selector;
    /// until the first render captures it, it holds a default reference.
    /// </summary>
    private ElementReference _formRoot;
    /// <summary>
    /// Created in OnInitialized; OnAfterRenderAsync passes it the first erroneous field, and
    /// ConfirmGuardAsync is where a focus request is made.
    /// </summary>
    private FirstErrorFocusController? _errorFocus;

    /// <summary>
    /// Builds the form by hand with fixed sequence numbers, which Blazor's diffing uses to match
    /// frames between renders, so each number must stay unique and in place; give new frames fresh
    /// numbers rather than renumbering. The postal row's content comes from RenderPostalCodeInput,
    /// which owns numbers 73 to 82, so the form continues at 83.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "position:relative; display:flex; flex-direction:column; gap:0.6rem; width:100%;");
        builder.OpenComponent<NsLoading>(2);
        // The overlay is visible while the postal controller reports a search in progress;
        // re-renders during the search come through the callback given in OnInitialized. The
        // null-forgiving operator holds because OnInitialized sets the controller before the first
        // render.
        builder.AddComponentParameter(3, "Visible", _postalSearch!.IsSearching);
        builder.AddComponentParameter(4, "Message", "住所検索中...");
        builder.AddComponentParameter(5, "MessageColor", Color.Secondary);
        builder.AddComponentParameter(6, "ZIndex", (int?)10);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n    ");
        // Wraps the whole form so NsBlurValidateScope can report focus loss to OnFieldBlur with a
        // field name.
        builder.OpenComponent<NsInitialFocus>(8);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(focus =>
        {
            focus.OpenComponent<NsBlurValidateScope>(10);
            focus.AddComponentParameter(11, "OnFieldBlur", EventCallback.Factory.Create<string>(this, OnFieldBlur));
            focus.AddAttribute(12, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenElement(13, "div");
                form.AddAttribute(14, "style", "display:flex; flex-direction:column; gap:0.6rem;");
                // Stores the form's div as _formRoot, the element every focus helper searches
                // from.
                form.AddElementReferenceCapture(15, r => _formRoot = r);

                form.OpenComponent<NsFormRow>(16);
                form.AddComponentParameter(17, "Label", "事業場コード");
                form.AddComponentParameter(18, "LabelWidth", "9rem");
                form.AddComponentParameter(19, "Required", true);
                form.AddAttribute(20, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenElement(21, "span");
                    // The data-ns-field values are spelled like LocationField members, the same
                    // names OnFieldBlur parses and FirstErrorFocus selectors use; display:contents
                    // keeps the wrapper span out of the flex layout.
                    row.AddAttribute(22, "data-ns-field", "Code");
                    row.AddAttribute(23, "style", "display:contents");
                    row.OpenComponent<NsCodeBox<LocationCode>>(24);
                    // The code box clears its error on each input through OnInput, while its
                    // ValueChanged only stores the value; the other validated fields clear their
                    // errors in ValueChanged instead.
                    row.AddComponentParameter(25, "OnInput", EventCallback.Factory.Create(this, () => ClearFieldError(LocationField.Code)));
                    // Two digits, with a tooltip for the 0 to 99 zero-padded range;
                    // LocationCode.FromInput normalizes the typed text on load and again on
                    // confirm. Only the first code error is shown, as a single CustomErrorText.
                    row.AddComponentParameter(26, "MaxLength", 2);
                    row.AddComponentParameter(27, "ImeMode", ImeMode.Off);
                    row.AddComponentParameter(28, "DigitsOnly", true);
                    row.AddComponentParameter(29, "Required", true);
                    row.AddComponentParameter(30, "CollapseErrors", true);
                    row.AddComponentParameter(31, "Tooltip", UiText.DigitsRangeZeroPaddedTip(2, 0, 99));
                    row.AddComponentParameter(32, "CustomErrorText", FieldErrors(LocationField.Code)?.FirstOrDefault());
                    row.AddComponentParameter(33, "Value", _work.事業場コード);
                    row.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<LocationCode>(this, v => _work.事業場コード = v));
                    row.CloseComponent();
                    row.CloseElement();
                }));
                form.CloseComponent();
                form.AddMarkupContent(35, "\r\n        ");

                form.OpenComponent<NsFormRow>(36);
                form.AddComponentParameter(37, "Label", "事業場名称");
                form.AddComponentParameter(38, "LabelWidth", "9rem");
                form.AddComponentParameter(39, "Required", true);
                form.AddAttribute(40, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenElement(41, "span");
                    row.AddAttribute(42, "data-ns-field", "Name");
                    row.AddAttribute(43, "style", "display:contents");
                    row.OpenComponent<NsTextBox>(44);
                    row.AddComponentParameter(45, "MaxLength", 50);
                    row.AddComponentParameter(46, "LengthMode", NsTextLengthMode.Bytes);
                    row.AddComponentParameter(47, "Width", "100%");
                    row.AddComponentParameter(48, "ImeMode", ImeMode.Hiragana);
                    row.AddComponentParameter(49, "Required", true);
                    // Each kana segment the IME composes while typing the name is appended to the
                    // kana name, with 50 passed as the limit, the same as the kana box's
                    // MaxLength.
                    row.AddComponentParameter(50, "OnKanaSegmentComposed", EventCallback.Factory.Create<string>(this,
                        seg => _work.事業場カナ名 = KanaAutoFill.Append(_work.事業場カナ名, seg, 50)));
                    row.AddComponentParameter(51, "CustomErrorTexts", FieldErrors(LocationField.Name));
                    row.AddComponentParameter(52, "CollapseErrors", true);
                    row.AddComponentParameter(53, "Value", _work.事業場名称);
                    row.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.事業場名称 = v;
                        ClearFieldError(LocationField.Name);
                    }));
                    row.CloseComponent();
                    row.CloseElement();
                }));
                form.CloseComponent();
                form.AddMarkupContent(55, "\r\n        ");

                form.OpenComponent<NsFormRow>(56);
                form.AddComponentParameter(57, "Label", "事業場カナ名");
                form.AddComponentParameter(58, "LabelWidth", "9rem");
                form.AddAttribute(59, "ChildContent", (RenderFragment)(row =>
                {
                    // The kana fields have no data-ns-field wrapper and show no custom errors, and
                    // they are not passed to LocationValidation, so they take no part in blur or
                    // confirm validation.
                    row.OpenComponent<NsTextBox>(60);
                    row.AddComponentParameter(61, "MaxLength", 50);
                    row.AddComponentParameter(62, "LengthMode", NsTextLengthMode.Bytes);
                    row.AddComponentParameter(63, "Width", "100%");
                    row.AddComponentParameter(64, "ImeMode", ImeMode.KatakanaHalf);
                    row.AddComponentParameter(65, "HankakuOnly", true);
                    row.AddComponentParameter(66, "Value", _work.事業場カナ名);
                    row.AddComponentParameter(67, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _work.事業場カナ名 = v));
                    row.CloseComponent();
                }));
                form.CloseComponent();
                form.AddMarkupContent(68, "\r\n        ");

                form.OpenComponent<NsFormRow>(69);
                form.AddComponentParameter(70, "Label", "郵便番号");
                form.AddComponentParameter(71, "LabelWidth", "9rem");
                form.AddAttribute(72, "ChildContent", (RenderFragment)RenderPostalCodeInput);
                form.CloseComponent();
                form.AddMarkupContent(83, "\r\n        ");

                form.OpenComponent<NsFormRow>(84);
                form.AddComponentParameter(85, "Label", "都道府県");
                form.AddComponentParameter(86, "LabelWidth", "9rem");
                form.AddAttribute(87, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<NsDropDown<string>>(88);
                    // The drop-down holds prefecture codes and PrefLabel turns each into its
                    // display label; the work copy stores the code.
                    row.AddComponentParameter(89, "Items", _prefCodes);
                    row.AddComponentParameter(90, "ToLabel", (Func<string, string>)PrefLabel);
                    row.AddComponentParameter(91, "Width", "100%");
                    row.AddComponentParameter(92, "Clearable", true);
                    row.AddComponentParameter(93, "Value", _work.都道府県コード);
                    row.AddComponentParameter(94, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _work.都道府県コード = v));
                    row.CloseComponent();
                }));
                form.CloseComponent();
                form.AddMarkupContent(95, "\r\n        ");

                form.OpenComponent<NsFormRow>(96);
                form.AddComponentParameter(97, "Label", "住所1");
                form.AddComponentParameter(98, "LabelWidth", "9rem");
                form.AddAttribute(99, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<NsTextBox>(100);
                    row.AddComponentParameter(101, "MaxLength", 50);
                    row.AddComponentParameter(102, "LengthMode", NsTextLengthMode.Bytes);
                    row.AddComponentParameter(103, "Width", "100%");
                    row.AddComponentParameter(104, "ImeMode", ImeMode.Hiragana);
                    row.AddComponentParameter(105, "Value", _work.住所1);
                    row.AddComponentParameter(106, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _work.住所1 = v));
                    row.CloseComponent();
                }));
                form.CloseComponent();
                form.AddMarkupContent(107, "\r\n        ");

                form.OpenComponent<NsFormRow>(108);
                form.AddComponentParameter(109, "Label", "住所2");
                form.AddComponentParameter(110, "LabelWidth", "9rem");
                form.AddAttribute(111, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenElement(112, "span");
                    // Address2 is marked with data-ns-focus-target instead of data-ns-field;
                    // FocusAfterPostalSearchAsync selects this marker to put the caret at the end
                    // of the second address line after a lookup fills the address.
                    row.AddAttribute(113, "data-ns-focus-target", "Address2");
                    row.AddAttribute(114, "style", "display:contents");
                    row.OpenComponent<NsTextBox>(115);
                    row.AddComponentParameter(116, "MaxLength", 50);
                    row.AddComponentParameter(117, "LengthMode", NsTextLengthMode.Bytes);
                    row.AddComponentParameter(118, "Width", "100%");
                    row.AddComponentParameter(119, "ImeMode", ImeMode.Hiragana);
                    row.AddComponentParameter(120, "Value", _work.住所2);
                    row.AddComponentParameter(121, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _work.住所2 = v));
                    row.CloseComponent();
                    row.CloseElement();
                }));
                form.CloseComponent();
                form.AddMarkupContent(122, "\r\n        ");

                form.OpenComponent<NsFormRow>(123);
                form.AddComponentParameter(124, "Label", "電話番号");
                form.AddComponentParameter(125, "LabelWidth", "9rem");
                form.AddAttribute(126, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenElement(127, "span");
                    row.AddAttribute(128, "data-ns-field", "Tel");
                    row.AddAttribute(129, "style", "display:contents");
                    row.OpenComponent<NsTelBox>(130);
                    row.AddComponentParameter(131, "Width", "100%");
                    // Tel and Fax use the same box and tooltip and differ only in the bound value,
                    // the label and the LocationField whose errors they show and clear.
                    row.AddComponentParameter(132, "FieldName", "電話番号");
                    row.AddComponentParameter(133, "Tooltip", GallenoMsgText.TipPhoneFormat);
                    row.AddComponentParameter(134, "CustomErrorTexts", FieldErrors(LocationField.Tel));
                    row.AddComponentParameter(135, "CollapseErrors", true);
                    row.AddComponentParameter(136, "Value", _work.電話番号);
                    row.AddComponentParameter(137, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.電話番号 = v;
                        ClearFieldError(LocationField.Tel);
                    }));
                    row.CloseComponent();
                    row.CloseElement();
                }));
                form.CloseComponent();
                form.AddMarkupContent(138, "\r\n        ");

                form.OpenComponent<NsFormRow>(139);
                form.AddComponentParameter(140, "Label", "FAX番号");
                form.AddComponentParameter(141, "LabelWidth", "9rem");
                form.AddAttribute(142, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenElement(143, "span");
                    row.AddAttribute(144, "data-ns-field", "Fax");
                    row.AddAttribute(145, "style", "display:contents");
                    row.OpenComponent<NsTelBox>(146);
                    row.AddComponentParameter(147, "Width", "100%");
                    row.AddComponentParameter(148, "FieldName", "FAX番号");
                    row.AddComponentParameter(149, "Tooltip", GallenoMsgText.TipPhoneFormat);
                    row.AddComponentParameter(150, "CustomErrorTexts", FieldErrors(LocationField.Fax));
                    row.AddComponentParameter(151, "CollapseErrors", true);
                    row.AddComponentParameter(152, "Value", _work.FAX番号);
                    row.AddComponentParameter(153, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.FAX番号 = v;
                        ClearFieldError(LocationField.Fax);
                    }));
                    row.CloseComponent();
                    row.CloseElement();
                }));
                form.CloseComponent();
                form.AddMarkupContent(154, "\r\n        ");

                form.OpenComponent<NsFormRow>(155);
                form.AddComponentParameter(156, "Label", "代表者氏名");
                form.AddComponentParameter(157, "LabelWidth", "9rem");
                form.AddAttribute(158, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<NsTextBox>(159);
                    // The representative fields use a 20-byte limit, and kana segments composed in
                    // the name are appended to the kana field with 20 passed as the limit.
                    row.AddComponentParameter(160, "MaxLength", 20);
                    row.AddComponentParameter(161, "LengthMode", NsTextLengthMode.Bytes);
                    row.AddComponentParameter(162, "Width", "100%");
                    row.AddComponentParameter(163, "ImeMode", ImeMode.Hiragana);
                    row.AddComponentParameter(164, "OnKanaSegmentComposed", EventCallback.Factory.Create<string>(this,
                        seg => _work.代表者カナ氏名 = KanaAutoFill.Append(_work.代表者カナ氏名, seg, 20)));
                    row.AddComponentParameter(165, "Value", _work.代表者氏名);
                    row.AddComponentParameter(166, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _work.代表者氏名 = v));
                    row.CloseComponent();
                }));
                form.CloseComponent();
                form.AddMarkupContent(167, "\r\n        ");

                form.OpenComponent<NsFormRow>(168);
                form.AddComponentParameter(169, "Label", "代表者カナ名");
                form.AddComponentParameter(170, "LabelWidth", "9rem");
                form.AddAttribute(171, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<NsTextBox>(172);
                    row.AddComponentParameter(173, "MaxLength", 20);
                    row.AddComponentParameter(174, "LengthMode", NsTextLengthMode.Bytes);
                    row.AddComponentParameter(175, "Width", "100%");
                    row.AddComponentParameter(176, "ImeMode", ImeMode.KatakanaHalf);
                    row.AddComponentParameter(177, "HankakuOnly", true);
                    row.AddComponentParameter(178, "Value", _work.代表者カナ氏名);
                    row.AddComponentParameter(179, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _work.代表者カナ氏名 = v));
                    row.CloseComponent();
                }));
                form.CloseComponent();
                form.AddMarkupContent(180, "\r\n        ");

                form.OpenComponent<NsFormRow>(181);
                form.AddComponentParameter(182, "Label", "代表者職名");
                form.AddComponentParameter(183, "LabelWidth", "9rem");
                form.AddAttribute(184, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<NsTextBox>(185);
                    row.AddComponentParameter(186, "MaxLength", 20);
                    row.AddComponentParameter(187, "LengthMode", NsTextLengthMode.Bytes);
                    row.AddComponentParameter(188, "Width", "100%");
                    row.AddComponentParameter(189, "ImeMode", ImeMode.Hiragana);
                    row.AddComponentParameter(190, "Value", _work.代表者職名);
                    row.AddComponentParameter(191, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _work.代表者職名 = v));
                    row.CloseComponent();
                }));
                form.CloseComponent();
                form.CloseElement();
            }));
            focus.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>郵便番号入力欄(自動住所検索付き)。</summary>
    private void RenderPostalCodeInput(RenderTreeBuilder row)
    {
        // NsPostNo routes its search button, group focus entry and exit, and input completion
        // straight to the postal controller, which holds the lookup control logic.
        row.OpenComponent<NsPostNo>(73);
        row.AddComponentParameter(74, "FieldName", "PostalCode");
        row.AddComponentParameter(75, "OnSearch", EventCallback.Factory.Create(this, _postalSearch!.OpenAddressSearchAsync));
        row.AddComponentParameter(76, "OnGroupFocusIn", EventCallback.Factory.Create<FocusEventArgs>(this, _postalSearch.OnFocusIn));
        row.AddComponentParameter(77, "OnGroupFocusOut", EventCallback.Factory.Create<FocusEventArgs>(this, _postalSearch.OnFocusOut));
        row.AddComponentParameter(78, "OnInputCompleted", EventCallback.Factory.Create(this, _postalSearch.OnInputCompleted));
        row.AddComponentParameter(79, "CustomErrorTexts", FieldErrors(LocationField.PostalCode));
        row.AddComponentParameter(80, "CollapseErrors", true);
        row.AddComponentParameter(81, "Value", _work.郵便番号);
        // Typing a postal code stores it and clears any earlier error on that field, including a
        // no-match message set by PostalHost.
        row.AddComponentParameter(82, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
        {
            _work.郵便番号 = v;
            ClearFieldError(LocationField.PostalCode);
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// Validates one field when NsBlurValidateScope reports that it lost focus. Names that are not
    /// LocationField members, and fields LocationValidation does not check on blur, leave errors
    /// untouched; otherwise the field's error list is set from the fresh result.
    /// </summary>
    private void OnFieldBlur(string fieldName)
    {
        if (!Enum.TryParse<LocationField>(fieldName, out var f)) return;
        if (!LocationValidation.ValidatesOnBlur(f)) return;

        // ValidateField receives the field to check plus all five checked values, with the code
        // cast to string; only the entry for that field is set.
        _fieldErrors.Set(f, LocationValidation.ValidateField(
            f, (string)_work.事業場コード, _work.事業場名称,
            _work.郵便番号, _work.電話番号, _work.FAX番号).ToArray());
        // OnFieldBlur は NsBlurValidateScope 配下(webview2)からのみ発火する。
        // TextBox/SearchBox の差分 index 更新は何もしないため再描画されず、
        // FirstError が出ないと FirstErrorFocus が発動せず入力停止になる(ﾌﾘｰｽﾞ連鎖)。
        StateHasChanged();
    }
    /// <summary>ﾓｰﾀﾞﾙ開設時の初期値。</summary>
    [Parameter] public LocationDto? Initial { get; set; }

    /// <summary>
    /// Appears in the sub-window titles built by PostalHost, after the fixed prefix.
    /// </summary>
    [Parameter] public string ModalTitle { get; set; } = "事業場";

    /// <summary>[確認]押下で発火する。親 GallenoLocationSubDialog が受ける(受領 B1)。</summary>
    [Parameter] public EventCallback<LocationDto> OnConfirmed { get; set; }

    /// <summary>郵便検索の結果ﾓｰﾀﾞﾙ親 WindowId(受領 B4)。</summary>
    [Parameter] public Guid OwnerWindowId { get; set; }

    /// <summary>
    /// 暫定ﾓｰﾀﾞﾙハーネス委任 Bridge。[確認]/[解除]/[閉じる]要求をこの ｺﾝﾎﾟｰﾈﾝﾄへ委ねるために共有する。
    /// </summary>
    [Parameter] public NsModalDelegationBridge? ModalBridge { get; set; }

    /// <summary>Cancel 委任(取消し確認)から閉じるために取得する。</summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// Built once for the type from JapanPrefectures.All, keeping its order, so the drop-down lists
    /// prefectures in that order.
    /// </summary>
    private static readonly List<string> _prefCodes =
        JapanPrefectures.All.Select(p => p.Item1).ToList();

    /// <summary>
    /// Finds the label by a linear search over all entries; an unknown code falls back to the code
    /// itself, so a stored value missing from the table still shows instead of a blank.
    /// </summary>
    private static string PrefLabel(string code) =>
        JapanPrefectures.All.Where(p => p.Item1 == code).Select(p => p.Item2).FirstOrDefault() ?? code;
    /// <summary>
    /// The editable working copy every input binds to; Initial is only read, through FromDto.
    /// </summary>
    private LocationEditWork _work = new();
    private readonly FieldErrorState<LocationField> _fieldErrors = new();
    private LocationEditSnapshot _snapshot = LocationEditSnapshot.Take(new LocationEditWork()); // 初期化で作り直す
    /// <summary>
    /// Set while a confirm is running so that a second confirm press is rejected.
    /// </summary>
    private bool _busy;

    private IEnumerable<string> FieldErrors(LocationField f) => _fieldErrors.Errors(f);
    private void ClearFieldError(LocationField f) => _fieldErrors.Clear(f);

    /// <summary>
    /// Builds the working copy, normalizes the code and trims the name, and only then takes the
    /// snapshot, so that normalization alone never counts as an unsaved change when cancelling. A
    /// null Initial gives a blank record.
    /// </summary>
    protected override void OnInitialized()
    {
        _work = Initial is null ? new LocationEditWork() : LocationEditWork.FromDto(Initial);
        _work.事業場コード = LocationCode.FromInput((string)_work.事業場コード);   // 受領時正規化
        _work.事業場名称 = _work.事業場名称.Trim();
        _snapshot = LocationEditSnapshot.Take(_work);

        // Both controllers are created here, before the first render dereferences them. The postal
        // controller gets the services, the host adapter and a callback that re-renders through
        // InvokeAsync, so it can request a render from outside the renderer's context.
        _errorFocus = new FirstErrorFocusController(JS, 250);
        _postalSearch = new PostalAutoSearchController(
            AddressSearch, MsgBox, SubWindow, Snackbar, new PostalHost(this),
            () => InvokeAsync(StateHasChanged));

        // Without a bridge the form still renders, but host confirm, cancel and close requests
        // have nowhere to go; Dispose clears these delegates again.
        if (ModalBridge is not null)
        {
            ModalBridge.CloseRequested = ExternalCloseAsync;   // ﾎｽﾄ[閉じる]/[×]/主体×→取消し確認経由
            ModalBridge.ConfirmRequested = ConfirmGuardAsync;
            ModalBridge.CancelRequested = CancelGuardAsync;
        }
    }

    /// <summary>郵便検索の結果に応じてフォーカスを移す。</summary>
    private async Task FocusAfterPostalSearchAsync(bool addressApplied)
    {
        // After a lookup that filled the address, puts the caret at the end of Address2 so typing
        // can continue on the street line; otherwise focuses the postal field. Any JS failure,
        // such as one before _formRoot is captured, is swallowed, so the fire-and-forget callers
        // in PostalHost never see an exception.
        try
        {
            if (addressApplied)
            {
                await JS.InvokeVoidAsync("nsForm.focusEnd", _formRoot,
                    FirstErrorFocus.FocusTargetSelector("Address2"));
            }
            else
            {
                await JS.InvokeVoidAsync("nsForm.focusFirst", _formRoot,
                    FirstErrorFocus.Selector(nameof(LocationField.PostalCode)));
            }
        }
        catch { /* ﾚﾝﾀﾞｰ前等は何もしない(無害) */ }
    }

    // PostalAutoSearchController から使う受け皿。
    // 制御 ﾛｼﾞｯｸは PostalAutoSearchController 側(本体側抽出)にあり、本体は受け皿のみ提供する。
    private sealed class PostalHost : IPostalAutoSearchHost
    {
        /// <summary>
        /// PostalHost adapts this component to IPostalAutoSearchHost: it reads and writes the work
        /// copy's postal and address fields, reports errors and moves focus, so the controller
        /// never reaches into the component itself.
        /// </summary>
        private readonly GallenoProvisionalLocationDialog _p;
        public PostalHost(GallenoProvisionalLocationDialog p) => _p = p;
        public string PostalCode
        {
            get => _p._work.郵便番号;
            // Each setter turns null into an empty string, so values written by the controller
            // never leave a null in these work-copy fields.
            set => _p._work.郵便番号 = value ?? "";
        }
        public string PrefectureCode
        {
            get => _p._work.都道府県コード;
            set => _p._work.都道府県コード = value ?? "";
        }
        public string Address1
        {
            get => _p._work.住所1;
            set => _p._work.住所1 = value ?? "";
        }
        public string Address2
        {
            get => _p._work.住所2;
            set => _p._work.住所2 = value ?? "";
        }
        public Guid WindowId => _p.OwnerWindowId;
        /// <summary>
        /// Joins a fixed prefix, ModalTitle and any tail parts with " | "; for example the default
        /// title and a tail of "検索結果" give "事業場確認 | 事業場 | 検索結果", and a null tail element becomes
        /// empty text.
        /// </summary>
        public string BuildSubWindowTitle(params string?[] tail) =>
            string.Join(" | ", new[] { "事業場確認", _p.ModalTitle }.Concat(tail));
        /// <summary>
        /// A null code stays null; any other code goes through PrefLabel, so an unknown code comes
        /// back unchanged.
        /// </summary>
        public string? PrefectureName(string? code) => code is null ? null : PrefLabel(code);
        public void OnAutoSearchStarting()
            => _p.ClearFieldError(LocationField.PostalCode);
        /// <summary>
        /// A failed lookup sets a single no-match message on the postal field and sends focus back
        /// to it; the focus task is not awaited, and its exceptions are swallowed inside it.
        /// </summary>
        public void OnAddressNotFound()
        {
            _p._fieldErrors.Set(LocationField.PostalCode,
                new[] { MsgText.NoMatch("住所") });
            _ = _p.FocusAfterPostalSearchAsync(addressApplied: false);
        }
        public void OnAddressApplied(AddressDto a)
        {
            // The kana address lines have no host property, so they are copied from the lookup
            // result here, and any postal-code error is cleared.
            _p._work.住所カナ1 = a.住所カナ1;
            _p._work.住所カナ2 = a.住所カナ2;
            _p.ClearFieldError(LocationField.PostalCode);
        }
        public void OnPostalCodeApplied()
            => _p.ClearFieldError(LocationField.PostalCode);
        /// <summary>
        /// Moves focus according to whether the returned search applied an address, without
        /// awaiting the task.
        /// </summary>
        public void OnSearchReturned(bool addressApplied)
            => _ = _p.FocusAfterPostalSearchAsync(addressApplied);
    }

    /// <summary>
    /// Clears the bridge delegates so a later host request cannot call into this disposed
    /// component, then detaches the postal controller; the null-conditional call covers disposal
    /// before OnInitialized created it.
    /// </summary>
    public void Dispose()
    {
        if (ModalBridge is not null)
        {
            ModalBridge.CloseRequested = null;
            ModalBridge.ConfirmRequested = null;
            ModalBridge.CancelRequested = null;
        }
        _postalSearch?.Detach();   // 購読解除(主体×→内容 dispose 経路も含む)
    }

    /// <summary>
    /// Runs after every render, not just the first, passing the first erroneous field in display
    /// order as a name string, or null when there is none; the focus controller acts only when a
    /// focus has been requested.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await _errorFocus!.FocusIfRequestedAsync(
            _formRoot,
            LocationValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current)?.ToString());
    }

    /// <summary>
    /// [確認]の二重実行ｶﾞｰﾄ付きﾗｯﾊﾟｰ。FR-6/6.1 のとおり **親ﾓｰﾀﾞﾙは
    /// 開いたまま** 結果だけ返す。
    /// </summary>
    private async Task<bool> ConfirmGuardAsync()
    {
        // A second confirm while one is running returns false at once, so validation and
        // OnConfirmed never run twice concurrently.
        if (_busy) return false;
        _busy = true;
        try
        {
            // Normalizes again before validating, since the code or name may have been edited
            // after load; these normalized values are also what the DTO carries.
            _work.事業場コード = LocationCode.FromInput((string)_work.事業場コード);
            _work.事業場名称 = _work.事業場名称.Trim();

            // Replace sets the error state from a full validation of the five checked fields, not
            // only the ones that lost focus.
            _fieldErrors.Replace(LocationValidation.ValidateAllDetailed(
                (string)_work.事業場コード, _work.事業場名称, _work.郵便番号,
                _work.電話番号, _work.FAX番号));

            // With any error the parent is not notified: the snackbar reports invalid input, and a
            // focus request is queued for OnAfterRenderAsync to move to the first error.
            if (_fieldErrors.HasErrors)
            {
                SnackbarPresets.ErrorInputInvalid(Snackbar);  // FR-6.1: 親画面へは反映しない
                                                              // SPEC(.3): 入力不正エラー後はエラー箇所へフラグ(ユーザー操作起因)。
                _errorFocus!.Request(false);
                return false;
            }

            // The DTO made from the normalized work copy goes to the parent; true is returned only
            // after that callback completes, and the finally block releases _busy even if it
            // throws.
            await OnConfirmed.InvokeAsync(_work.ToDto());
            // 呼出し側(GallenoLocationSubDialog)が親 result の MainDialogSequence を確定後に保持し、
            // ﾓｰﾀﾞﾙ close は Hidden で停止/解除だけ行う(KB4A-2 順序契約)。本体は確定後に
            // 手続きの流れへ戻さない(親の result を再実行しない)。
            return true;
        }
        finally { _busy = false; }
    }

    // --- 取消し変更判定(ｽﾅｯﾌﾟｼｮｯﾄ比較 ｺﾝﾎﾟｰﾈﾝﾄの全フィールド。FR-6.3) ---
    private bool HasUnsavedChanges => _snapshot.HasChanges(_work);

    /// <summary>
    /// [取消し]/[閉じる]の確認表示中ｶﾞｰﾄ(警告文言と [はい]/[いいえ] 規定は FR-6.2)。
    /// </summary>
    private bool _cancelConfirming;

    /// <summary>
    /// Returns whether cancelling may go ahead: true at once when the work copy still matches the
    /// snapshot taken on load, otherwise the answer to the discard prompt; a press while that
    /// prompt is open returns false. The flag is reset in finally so that a failed prompt does not
    /// block later cancels.
    /// </summary>
    private async Task<bool> CancelGuardAsync()
    {
        if (_cancelConfirming) return false;   // 確認表示中の再押下を無視
        if (!HasUnsavedChanges) return true;   // 未変更なら確認なし
        _cancelConfirming = true;
        try
        {
            return await MsgBoxPresets.ConfirmDiscardChanges(MsgBox);
        }
        finally { _cancelConfirming = false; }
    }

    /// <summary>主ｳｨﾝﾄﾞｳ×/ﾎｽﾄ[閉じる] → 取消し確認を経由して閉じる(FR-6.4/KB4A-3)。</summary>
    private async Task ExternalCloseAsync()
    {
        // Closes the MudDialog only when the cancel guard agrees; with no cascaded dialog the
        // guard still runs, but nothing closes.
        if (await CancelGuardAsync()) MudDialog?.Cancel();
    }
}
