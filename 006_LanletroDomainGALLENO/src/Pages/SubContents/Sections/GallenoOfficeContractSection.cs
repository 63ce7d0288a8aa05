/*
 * Renders the contract end date input as a labelled form row that wraps one date picker, built in
 * code rather than markup. The component keeps no date of its own: each read parses the
 * eight-digit text in Work.Basic.契約終了日, and each edit writes it back formatted, so the shared Work
 * object holds the only state. The Japanese-display flag is passed through in the same way: it
 * reads the IsJapanese parameter and raises IsJapaneseChanged so the parent can update it.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Enums;

namespace Lanletro.Domain.GALLENO.Pages.SubContents.Sections
{
    /// <summary>契約情報の入力部（契約終了日）。列＝契約終了日（単一の日付入力）。</summary>
    public class GallenoOfficeContractSection : ComponentBase
    {
        private const string HelpPage = "NSJ100";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:0.5rem; padding:0.25rem 0 0.75rem 0;");
            builder.OpenComponent<NsFormRow>(2);
            builder.AddComponentParameter(3, "Label", "契約終了日");
            builder.AddComponentParameter(4, "HelpKey", "契約情報_契約終了日");
            builder.AddComponentParameter(5, "HelpPage", HelpPage);
            builder.AddComponentParameter(6, "HelpPlacement", NsHelpPlacement.Bottom);
            // ChildContent is added as a plain attribute cast to RenderFragment, and sequence
            // numbers 8 to 13 inside the lambda belong to that fragment's own builder.
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<NsDate>(8);
                content.AddComponentParameter(9, "Width", "14rem");
                content.AddComponentParameter(10, "Value", 契約終了日);
                content.AddComponentParameter(11, "ValueChanged",
                    EventCallback.Factory.Create<DateTime?>(this, value => 契約終了日 = value));
                content.AddComponentParameter(12, "IsJapanese", _jp);
                content.AddComponentParameter(13, "IsJapaneseChanged",
                    EventCallback.Factory.Create<bool>(this, value => _jp = value));
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        [Parameter]
        public bool IsJapanese { get; set; }

        [Parameter]
        public EventCallback<bool> IsJapaneseChanged { get; set; }

        private bool _jp
        {
            get => IsJapanese;
            // The setter leaves IsJapanese unchanged, so the displayed flag only changes once the
            // parent passes the new parameter back; the returned task is discarded and not
            // awaited.
            set => _ = IsJapaneseChanged.InvokeAsync(value);
        }

        private DateTime? 契約終了日
        {
            // An empty or unparseable stored string reads as null, so the picker shows blank.
            get => OfficeDateBridge.Parse8(Work.Basic.契約終了日);
            set => Work.Basic.契約終了日 = OfficeDateBridge.Format8(value);
        }

        /// <summary>表示対象の事業所データ。親が注入する。</summary>
        [Parameter, EditorRequired]
        public OfficeDetailWork Work { get; set; } = new();
    }
}
