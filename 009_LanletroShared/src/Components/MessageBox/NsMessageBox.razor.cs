/*
 * Builds a MudBlazor message dialog by hand, all read from Options: a title row with a type-driven
 * icon, the message, an optional detail section with a copy button, and a row of action buttons.
 * Standard buttons appear only when their text is non-null and close the dialog with a
 * MessageBoxResult. Custom-type dialogs also render Options.CustomMudButtons, which close with the
 * clicked button's index. Every button gets an id built from a per-instance prefix, and after the
 * first render JavaScript uses that prefix for arrow-key navigation and default focus. The
 * cascading MudDialog instance is required, because every button handler closes through it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Models;
using System.Text.RegularExpressions;

namespace Lanletro.Shared.Components.MessageBox;

public class NsMessageBox : ComponentBase
{
    /// <summary>
    /// These SVG path fragments are given to MudIcon as its Icon markup. GetIcon picks among the
    /// first four, and CopyIcon is used for the detail copy button.
    /// </summary>
    private const string ErrorIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-2h2v2zm0-4h-2V7h2v6z\"/>";
    private const string WarningIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z\"/>";
    private static readonly string HelpIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 17h-2v-2h2v2zm2.07-7.75l-.9.92C13.45 12.9 13 13.5 13 15h-2v-.5c0-1.1.45-2.1 1.17-2.830l1.24-1.26c.37-.36.59-.86.59-1.41 0-1.1-.9-2-2-2s-2 .9-2 2H8c0-2.21 1.79-4 4-4s4 1.79 4 4c0 .88-.36 1.68-.93 2.25z\"/>".Replace("2.830l", "2.83l");
    private const string InfoIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>";
    private const string CopyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>";

    /// <summary>
    /// Eight hex characters from a hyphen-free GUID, so the button ids of several open message
    /// boxes do not collide. The value is fixed for the component's lifetime and is shared by the
    /// rendered ids and the JavaScript calls.
    /// </summary>
    private string _instanceId = Guid.NewGuid().ToString("N")[..8];

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Supplied when this component is shown as a MudBlazor dialog. Every button handler closes
    /// through it, so outside a dialog it stays at its null default.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter]
    public MessageBoxOptions Options { get; set; } = new MessageBoxOptions();

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudBlazor.MudDialog>(0);
        __builder.AddComponentParameter(1, "Style", "width: auto; border-radius: 10px; max-width: none");
        // The icon markup, its color and its size style all come from the helper methods below. To
        // change the icon rules, edit GetIcon, GetIconColor and GetIconSize rather than this
        // fragment.
        __builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenElement(3, "div");
            title.AddAttribute(4, "class", "ns-messageBox-dialog-title");
            title.OpenComponent<MudIcon>(6);
            title.AddComponentParameter(7, "Icon", GetIcon());
            title.AddComponentParameter(8, "Color", GetIconColor());
            title.AddComponentParameter(9, "Style", GetIconSize());
            title.AddComponentParameter(10, "Class", "ns-messageBox-dialog-icon");
            title.CloseComponent();
            title.AddMarkupContent(11, "\r\n            ");
            title.OpenComponent<MudText>(12);
            title.AddComponentParameter(13, "Typo", Typo.h6);
            title.AddComponentParameter(14, "Style", "font-weight: bold;");
            title.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, Options.Title)));
            title.CloseComponent();
            title.CloseElement();
        }));
        __builder.AddAttribute(17, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(18, "div");
            content.AddAttribute(19, "class", "ns-messageBox-message");
            content.OpenComponent<MudText>(21);
            content.AddComponentParameter(22, "Style", "text-align: left;");
            content.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, Options.Message)));
            content.CloseComponent();
            content.CloseElement();

            // MarkupString equality compares the wrapped text. The whole detail block, copy button
            // included, is therefore left out when Detail wraps empty markup.
            if (!Options.Detail.Equals(new MarkupString("")))
            {
                content.OpenElement(25, "div");
                content.AddAttribute(26, "class", "ns-messageBox-detail-wrapper");

                content.OpenElement(28, "div");
                content.AddAttribute(29, "class", "ns-messageBox-detail-header");
                content.OpenComponent<MudText>(31);
                content.AddComponentParameter(32, "Typo", Typo.body2);
                content.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(34, "メッセージの詳細")));
                content.CloseComponent();
                content.AddMarkupContent(35, "\r\n                    ");
                content.OpenComponent<MudButton>(36);
                content.AddComponentParameter(37, "Variant", Variant.Text);
                content.AddComponentParameter(38, "Size", Size.Small);
                content.AddComponentParameter(39, "StartIcon", CopyIcon);
                content.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyDetail));
                // Passed through to the rendered button so that Tab skips the copy button and
                // keyboard focus moves only among the action buttons.
                content.AddComponentParameter(41, "tabindex", "-1");
                content.AddComponentParameter(42, "Class", "ns-messageBox-detail-copy-btn");
                content.AddAttribute(43, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(44, "コピー")));
                content.CloseComponent();
                content.CloseElement();

                content.AddMarkupContent(45, "\r\n                ");
                content.OpenElement(46, "div");
                content.AddAttribute(47, "class", "ns-messageBox-detail-content");
                content.OpenComponent<MudText>(49);
                content.AddComponentParameter(50, "Typo", Typo.body2);
                // Detail is a MarkupString, so its HTML is rendered as written. CopyDetail strips
                // the tags again when it copies the text.
                content.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, Options.Detail)));
                content.CloseComponent();
                content.CloseElement();

                content.CloseElement();
            }
        }));
        __builder.AddAttribute(53, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenElement(54, "div");
            actions.AddAttribute(55, "class", "ns-messageBox-dialog-actions");
            // The padding is given in rem converted by NsRem.FromPx: 20 px top and bottom, 35 px
            // left and right.
            actions.AddAttribute(56, "style", $"padding: {NsRem.FromPx(20d)} {NsRem.FromPx(35d)};");

            // Buttons are emitted in the order Cancel, No, Yes, followed by any custom buttons. A
            // null text hides a button, while any non-null text, even an empty one, shows it.
            if (Options.CancelButtonText != null)
            {
                actions.OpenComponent<MudButton>(58);
                actions.AddComponentParameter(59, "Variant", Variant.Outlined);
                actions.AddComponentParameter(60, "Color", Color.Default);
                actions.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
                actions.AddComponentParameter(62, "id", GetButtonId(MessageBoxResult.Cancel));
                actions.AddComponentParameter(63, "Class", "ns-messageBox-dialog-buttons ns-messageBox-dialog-buttons-border-color-white");
                actions.AddAttribute(64, "ChildContent", (RenderFragment)(text => text.AddContent(65, Options.CancelButtonText)));
                actions.CloseComponent();
            }

            if (Options.NoButtonText != null)
            {
                actions.OpenComponent<MudButton>(66);
                actions.AddComponentParameter(67, "Variant", Variant.Outlined);
                actions.AddComponentParameter(68, "Color", Color.Default);
                actions.AddComponentParameter(69, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNo));
                actions.AddComponentParameter(70, "id", GetButtonId(MessageBoxResult.No));
                actions.AddComponentParameter(71, "Class", "ns-messageBox-dialog-buttons ns-messageBox-dialog-buttons-border-color-white");
                actions.AddAttribute(72, "ChildContent", (RenderFragment)(text => text.AddContent(73, Options.NoButtonText)));
                actions.CloseComponent();
            }

            if (Options.YesButtonText != null)
            {
                actions.OpenComponent<MudButton>(74);
                actions.AddComponentParameter(75, "Variant", Variant.Filled);
                actions.AddComponentParameter(76, "Color", Color.Primary);
                actions.AddComponentParameter(77, "Class", "ns-messageBox-dialog-buttons");
                actions.AddComponentParameter(78, "id", GetButtonId(MessageBoxResult.Yes));
                actions.AddComponentParameter(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnYes));
                actions.AddAttribute(80, "ChildContent", (RenderFragment)(text => text.AddContent(81, Options.YesButtonText)));
                actions.CloseComponent();
            }

            // Custom buttons are rendered only for MessageBoxType.Custom. For every other type,
            // CustomMudButtons is ignored.
            if (Options.Type == MessageBoxType.Custom)
            {
                for (int i = 0; i < Options.CustomMudButtons.Count; i++)
                {
                    // A for loop shares one i across all iterations, so the click lambda must
                    // capture this copy. Without it, every custom button would close with Count as
                    // its result.
                    int index = i;
                    var btn = Options.CustomMudButtons[index];
                    actions.OpenComponent<MudButton>(82);
                    actions.AddComponentParameter(83, "Variant", btn.Variant);
                    actions.AddComponentParameter(84, "Color", btn.Color);
                    actions.AddComponentParameter(85, "Class", "ns-messageBox-dialog-buttons");
                    actions.AddComponentParameter(86, "id", GetCustomButtonId(index));
                    actions.AddComponentParameter(87, "Style", "border-color: var(--mud-palette-primary)");
                    // The result data here is an int index into CustomMudButtons, not a
                    // MessageBoxResult. Callers of a Custom dialog must read the index; for
                    // example, the third button closes with 2.
                    actions.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCustom(index)));
                    actions.AddAttribute(89, "ChildContent", (RenderFragment)(text => text.AddContent(90, btn.Text)));
                    actions.CloseComponent();
                }
            }

            actions.CloseElement();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Produces ids such as ns-msgbox-1a2b3c4d-cancel from the lower-cased enum name. These are the
    /// ids the JavaScript focus call looks up.
    /// </summary>
    private string GetButtonId(MessageBoxResult result) =>
        $"ns-msgbox-{_instanceId}-{result.ToString().ToLower()}";

    /// <summary>
    /// Custom buttons use their list index instead of a result name, so their ids cannot clash with
    /// the standard ones, for example ns-msgbox-1a2b3c4d-custom-0.
    /// </summary>
    private string GetCustomButtonId(int index) =>
        $"ns-msgbox-{_instanceId}-custom-{index}";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // 親ウィンドウの CaptureFocus を解除してからフォーカスを移す
            try { await JS.InvokeVoidAsync("nsForm.releaseDialog"); } catch { }

            // Arrow navigation is set up before the default focus is applied. It needs the same
            // instance id that the button ids were built from.
            await JS.InvokeVoidAsync("nsMessageBox.initArrowNav", _instanceId);

            // Only the three standard buttons can receive default focus, because this id is built
            // from a MessageBoxResult. If that button was not rendered because its text is null,
            // the id matches no element.
            if (Options.DefaultFocusButton != null)
            {
                var buttonId = GetButtonId(Options.DefaultFocusButton.Value);
                await JS.InvokeVoidAsync("nsMessageBox.focusButton", buttonId);
            }
        }
    }

    /// <summary>
    /// Even Cancel closes with DialogResult.Ok carrying MessageBoxResult.Cancel. These buttons
    /// never mark the dialog result as canceled, so callers must read its data to tell the choices
    /// apart.
    /// </summary>
    private void OnYes() => MudDialog.Close(DialogResult.Ok(MessageBoxResult.Yes));
    private void OnNo() => MudDialog.Close(DialogResult.Ok(MessageBoxResult.No));
    private void OnCancel() => MudDialog.Close(DialogResult.Ok(MessageBoxResult.Cancel));
    private void OnCustom(int index) => MudDialog.Close(DialogResult.Ok(index));

    /// <summary>詳細テキストをクリップボードにコピー</summary>
    private async Task CopyDetail()
    {
        // Line breaks written as br are turned into newlines before all other tags are stripped.
        // For example, "a<br/>b<b>c</b>" is copied as "a", newline, "bc". Entities such as &amp;
        // are left as written.
        string rawText = Options.Detail.Value;
        /* HTML タグを除去してプレーンテキスト化 */
        string plainText = Regex.Replace(
            Regex.Replace(rawText, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase),
            @"<[^>]+>", "");
        // Awaits the browser's clipboard promise, so a refused clipboard write comes back from
        // InvokeVoidAsync as an exception in the click handler.
        await JS.InvokeVoidAsync("navigator.clipboard.writeText", plainText);
    }
    /// <summary>
    /// コントロールカラーを取得（IconColor 未指定時のフォールバック）
    /// </summary>
    private Color GetControlsColor() => Options.Type switch
    {
        MessageBoxType.Error => Color.Error,
        MessageBoxType.Warning => Color.Warning,
        MessageBoxType.Confirm => Color.Primary,
        MessageBoxType.ConfirmYesNoCancel => Color.Primary,
        _ => Color.Info,
    };

    /// <summary>
    /// アイコンカラーを取得（IconColor 優先、なければ GetControlsColor）
    /// </summary>
    private Color GetIconColor() => Options.IconColor ?? GetControlsColor();

    /// <summary>
    /// アイコンを取得
    /// </summary>
    private string GetIcon() => Options.IconType switch
    {
        MessageBoxIconType.Default => Options.Type switch
        {
            MessageBoxType.Error => ErrorIcon,
            MessageBoxType.Warning => WarningIcon,
            MessageBoxType.Confirm => HelpIcon,
            MessageBoxType.ConfirmYesNoCancel => HelpIcon,
            _ => InfoIcon,
        },
        MessageBoxIconType.Error => ErrorIcon,
        MessageBoxIconType.Warning => WarningIcon,
        MessageBoxIconType.Help => HelpIcon,
        MessageBoxIconType.Other => Options.CustomeIcon,
        _ => InfoIcon,
    };

    /// <summary>
    /// Custom dialogs whose CustomeIcon is empty get a zero font size, so the icon takes no space.
    /// Every other case returns no style and leaves MudIcon at its default size.
    /// </summary>
    private string GetIconSize()
    {
        if (Options.Type == MessageBoxType.Custom) { if (Options.CustomeIcon == "") { return "font-size: 0px;"; } }
        return "";
    }
}
