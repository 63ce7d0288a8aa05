/*
 * Combines a digits-only code text box and a clearable drop-down that share one string Value, and
 * shows a single error list under both. Either input stores the new value in Value and forwards it
 * through ValueChanged, so the parent binding keeps the two in step on the next render. When
 * CodeTooltip has text, a tooltip wraps the code box. Focus leaving the group, or a call to
 * Validate, marks the group as touched. After that, ErrorMessages may report the required error.
 * Any non-empty custom error texts take priority over it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Definitions;

namespace Lanletro.Shared.Components.Forms
{
    /// <summary>
    /// コードTextBox（NsTextBox）＋DropDown（NsDropDown）の連結セル部品。
    /// <para>コード欄と DropDown は同じ Value を共有し、どちらの変更も ValueChanged で親へ通知する。
    /// エラー表示はグループ下部の NsErrorText にまとめる。</para>
    /// </summary>
    public class NsCodeLinkedDropDown : ComponentBase
    {
        /// <summary>
        /// Set by a group blur or by Validate and never reset afterwards, so once touched the
        /// required error keeps showing whenever Value is blank.
        /// </summary>
        private bool _groupTouched;

        /// <summary>
        /// Filled by the reference capture during rendering and null before the first render, which
        /// is why it is always called with the null-conditional operator.
        /// </summary>
        private NsDropDown<string>? _dropDown;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:0.25rem; width:100%;");
            builder.AddAttribute(2, "b-c3ibjc27ta");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "ns-cld-group");
            builder.AddAttribute(5, "style", "display:inline-flex; align-items:flex-start; width:100%;");
            // The DOM focusout event bubbles, so this fires whenever either inner input loses
            // focus, including when focus moves from the code box to the drop-down.
            builder.AddAttribute(6, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnGroupBlur));
            builder.AddAttribute(7, "b-c3ibjc27ta");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "ns-cld-code");
            builder.AddAttribute(10, "b-c3ibjc27ta");
            // Each branch renders CodeInput under its own sequence numbers: inside the tooltip's
            // child content when CodeTooltip has text, directly otherwise.
            if (!string.IsNullOrEmpty(CodeTooltip))
            {
                builder.OpenComponent<MudTooltip>(11);
                builder.AddComponentParameter(12, "Text", CodeTooltip);
                builder.AddComponentParameter(13, "Placement", Placement.Start);
                builder.AddComponentParameter(14, "Inline", false);
                builder.AddComponentParameter(15, "ShowOnFocus", false);
                builder.AddAttribute(16, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.AddContent(17, CodeInput);
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(18, CodeInput);
            }
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n        ");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "ns-cld-dd");
            builder.AddAttribute(22, "b-c3ibjc27ta");
            builder.OpenComponent<NsDropDown<string>>(23);
            // A null Value reaches the drop-down as an empty string, while the code box receives
            // Value unchanged.
            builder.AddComponentParameter(24, "Value", Value ?? string.Empty);
            builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, OnDropDownChanged));
            builder.AddComponentParameter(26, "Items", Items);
            builder.AddComponentParameter(27, "ToLabel", ToLabel);
            builder.AddComponentParameter(28, "ToPrefix", ToPrefix);
            builder.AddComponentParameter(29, "Width", DropDownWidth);
            builder.AddComponentParameter(30, "Clearable", true);
            builder.AddComponentParameter(31, "Required", Required);
            // Both children hide their own error text, so messages appear only once, in the
            // NsErrorText below the group.
            builder.AddComponentParameter(32, "HideErrorText", true);
            builder.AddComponentParameter(33, "Disabled", Disabled);
            builder.AddComponentParameter(34, "ReadOnly", ReadOnly);
            builder.AddComponentReferenceCapture(35, value => _dropDown = (NsDropDown<string>)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n    ");
            builder.OpenComponent<NsErrorText>(37);
            // Re-evaluated on every render, so the list follows the current Value and touched
            // flag.
            builder.AddComponentParameter(38, "Messages", ErrorMessages());
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void OnGroupBlur(FocusEventArgs e)
        {
            _groupTouched = true;
            // No explicit StateHasChanged here: the event callback was created with this component
            // as receiver, so the component re-renders after the handler and the touched flag
            // reaches ErrorMessages.
            _dropDown?.Validate();
        }

        /// <summary>グループ全体を検証済みにし、エラー表示を更新する。</summary>
        public void Validate()
        {
            _groupTouched = true;
            _dropDown?.Validate();
            // Validate can be called from outside event handling, so it has to request the
            // re-render itself for the error to appear.
            StateHasChanged();
        }

        /// <summary>コード欄＝NsTextBox。数字のみ・IME OFF固定。エラーテキストはグループ側で表示する。</summary>
        private RenderFragment CodeInput => builder =>
        {
            builder.OpenComponent<NsTextBox>(39);
            builder.AddComponentParameter(40, "Value", Value);
            builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, OnCodeChanged));
            builder.AddComponentParameter(42, "MaxLength", CodeMaxLength);
            builder.AddComponentParameter(43, "Width", CodeWidth);
            builder.AddComponentParameter(44, "ImeMode", Enums.ImeMode.Off);
            builder.AddComponentParameter(45, "DigitsOnly", true);
            builder.AddComponentParameter(46, "Required", Required);
            builder.AddComponentParameter(47, "HideErrorText", true);
            // The code box receives the same resolved list that the group shows below it.
            builder.AddComponentParameter(48, "CustomErrorTexts", ErrorMessages());
            builder.AddComponentParameter(49, "Disabled", Disabled);
            builder.AddComponentParameter(50, "ReadOnly", ReadOnly);
            builder.CloseComponent();
        };

        /// <summary>コード欄に付けるTooltip（任意）。</summary>
        [Parameter]
        public string? CodeTooltip { get; set; }

        /// <summary>CustomErrorTexts を優先し、なければ必須エラー（フォーカスアウト・検証後のみ）を返す。</summary>
        private IEnumerable<string> ErrorMessages()
        {
            // Blank entries are dropped. For example, {"", "Bad"} yields {"Bad"}, which is
            // returned even for a required empty value. {"", null} yields nothing and falls
            // through to the required check.
            var resolved = (CustomErrorTexts ?? Enumerable.Empty<string>())
                .Where(e => !string.IsNullOrEmpty(e))
                .ToArray();
            if (resolved.Length > 0) return resolved;

            // Whitespace-only values count as empty, and the required error only appears once the
            // group has been touched.
            if (Required && _groupTouched && string.IsNullOrWhiteSpace(Value))
            {
                return new[] { NsValidationMessages.Required };
            }

            return Array.Empty<string>();
        }

        [Parameter]
        public IEnumerable<string>? CustomErrorTexts { get; set; }

        [Parameter]
        public string? Value { get; set; }

        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        [Parameter]
        public IEnumerable<string> Items { get; set; } = Array.Empty<string>();

        /// <summary>
        /// By default each drop-down item is labelled with its code.
        /// </summary>
        [Parameter]
        public Func<string, string> ToLabel { get; set; } = c => c;

        /// <summary>DropDown 項目の前置表示（任意）。</summary>
        [Parameter]
        public Func<string, string>? ToPrefix { get; set; }

        /// <summary>
        /// By default the code box accepts up to 5 characters.
        /// </summary>
        [Parameter]
        public int CodeMaxLength { get; set; } = 5;

        [Parameter]
        public string? CodeWidth { get; set; }

        [Parameter]
        public string? DropDownWidth { get; set; } = "16rem";

        [Parameter]
        public bool Required { get; set; }

        [Parameter]
        public bool Disabled { get; set; }

        [Parameter]
        public bool ReadOnly { get; set; }

        private Task OnCodeChanged(string? raw)
        {
            // A null from the text box becomes an empty string. The drop-down handler below passes
            // null through unchanged.
            var code = raw ?? string.Empty;
            // Value is assigned locally so the next render already shows the new code, even before
            // the parent writes the bound value back.
            Value = code;
            return ValueChanged.InvokeAsync(code);
        }

        private Task OnDropDownChanged(string? code)
        {
            Value = code;
            return ValueChanged.InvokeAsync(code);
        }
    }
}
