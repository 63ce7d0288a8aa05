/*
 * Renders a keyword search box together with an Any/All match-mode selector, and optionally folds
 * them behind a magnifier button that opens a popover. BuildRenderTree picks one of two layouts
 * from Collapsible, and both reuse RenderSearchTextBox and RenderModeSelector. Text and mode edits
 * are stored locally and then passed up through ValueChanged and ModeChanged, so a parent can bind
 * both values two-way. Opening the popover sets _focusPending; OnAfterRenderAsync then focuses the
 * popover's input once that input has been rendered and its reference captured.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Filtering;

namespace Lanletro.Shared.Components.Filter
{
    /// <summary>
    /// キーワード検索コンポーネント
    /// </summary>
    public class NsFilterKeyword : ComponentBase
    {
        //  =====================================================================
        //  内部変数定義
        //  =====================================================================
        private const string ScopeAttribute = "b-d9q9nvsx3g";
        /// <summary>
        /// SVG path markup handed to every search box as its AdornmentIcon, so the inline box and
        /// the popover box show the same icon.
        /// </summary>
        private const string SearchIconPath = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

        /// <summary>
        /// Drives both the overlay's visibility and the popover's Open state, so the two always
        /// appear and disappear together.
        /// </summary>
        private bool _popoverOpen = false;
        /// <summary>
        /// Component references set by the reference captures in RenderSearchTextBox; each one
        /// stays null until its text box has rendered once.
        /// </summary>
        private NsTextBox? _inlineInput;
        private NsTextBox? _popoverInput;
        /// <summary>
        /// Set when the popover opens and cleared after focusing, so the popover input gets focus
        /// once per opening rather than on every later render.
        /// </summary>
        private bool _focusPending = false;

        //  =====================================================================
        //  パブリックプロパティー定義
        //  =====================================================================
        [Parameter]
        public string Value { get; set; }

        /// <summary>
        /// Raised from OnValueChanged after Value has already been updated locally.
        /// </summary>
        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        /// Read when rendering the selector: the compact toggle's label and tooltip, and the radio
        /// group's selected value.
        /// </summary>
        [Parameter]
        public NsKeywordMode Mode { get; set; }

        [Parameter]
        public EventCallback<NsKeywordMode> ModeChanged { get; set; }

        /// <summary>
        /// Forwarded unchanged to both the inline and the popover text box.
        /// </summary>
        [Parameter]
        public ImeMode ImeMode { get; set; }

        /// <summary>
        /// Passed only to the inline text box; the popover box gets no value and so keeps
        /// NsTextBox's own default.
        /// </summary>
        [Parameter]
        public double DebounceInterval { get; set; }

        /// <summary>
        /// When false, only the inline flex row is rendered; when true, the magnifier, overlay and
        /// popover are added around it.
        /// </summary>
        [Parameter]
        public bool Collapsible { get; set; }

        /// <summary>
        /// Switches the selector from a radio group to a single button that flips the mode on each
        /// click.
        /// </summary>
        [Parameter]
        public bool CompactModeSelector { get; set; }

        /// <summary>
        /// モード選択トグル上のツールチップ (現在のモードの意味を説明)。
        /// 指定が無い場合は <see cref="AnyLabel"/>/<see cref="AllLabel"/> と既定の短文から自動生成される。
        /// </summary>
        [Parameter]
        public string AnyTooltip { get; set; }

        /// <summary>
        /// Shown on the compact toggle whenever Mode is not Any; when null, EffectiveAllTooltip
        /// builds a default text.
        /// </summary>
        [Parameter]
        public string AllTooltip { get; set; }

        /// <summary>Any モード時のツールチップ (AnyTooltip 未指定時は既定の文言) </summary>
        private string EffectiveAnyTooltip => AnyTooltip ?? $"{AnyLabel}の語を含む (OR)。押すと「{AllLabel}」に切替";

        /// <summary>
        /// With the default labels, this reads as the すべて (AND) description plus a hint that
        /// pressing switches to いずれか; the Any version mirrors it.
        /// </summary>
        private string EffectiveAllTooltip => AllTooltip ?? $"{AllLabel}の語を含む (AND)。押すと「{AnyLabel}」に切替";

        /// <summary>
        /// true の場合、ラジオボタン群を [いずれか] → [すべて]
        /// の順ではなく [すべて] → [いずれか] の順で表示する。
        /// </summary>
        [Parameter]
        public bool AllFirst { get; set; }

        //  =====================================================================
        //  プロパティー定義
        //  =====================================================================
        [Parameter]
        public string Placeholder { get; set; } = "検索";

        /// <summary>
        /// Inserted as a raw CSS length into max-width of the plain layout's row, and into width of
        /// the collapsible inline span and the popover body.
        /// </summary>
        [Parameter]
        public string MaxWidth { get; set; } = "24rem";

        /// <summary>
        /// Sent as MaxLength to both text boxes.
        /// </summary>
        [Parameter]
        public int MaxLength { get; set; } = 524288;

        [Parameter]
        public string AnyLabel { get; set; } = "いずれか";

        [Parameter]
        public string AllLabel { get; set; } = "すべて";

        //  =====================================================================
        //  描画
        //  =====================================================================
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // One fragment is built from the method, and both layouts insert it as their inline
            // content.
            RenderFragment inlineBody = RenderInlineBody;

            if (!Collapsible)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "style", "display:flex; align-items:center; gap:0.5rem; width:100%; max-width:" + MaxWidth + ";");
                // A valueless attribute added to every element this class opens itself, so
                // stylesheet selectors keyed on that attribute match them; components opened here
                // do not receive it.
                builder.AddAttribute(2, ScopeAttribute);
                builder.AddContent(3, inlineBody);
                builder.CloseElement();
                return;
            }

            // The collapsible layout renders the inline span and the magnifier side by side; the
            // ns-fkw-* classes are what the stylesheet can use to decide which of them shows.
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "ns-fkw-collapsible");
            builder.AddAttribute(12, ScopeAttribute);

            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "ns-fkw-inline");
            builder.AddAttribute(15, "style", "width:" + MaxWidth + ";");
            builder.AddAttribute(16, ScopeAttribute);
            builder.AddContent(17, inlineBody);
            builder.CloseElement();

            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "ns-fkw-magnifier");
            builder.AddAttribute(22, ScopeAttribute);

            builder.OpenComponent<MudBadge>(23);
            builder.AddComponentParameter(24, "Dot", true);
            builder.AddComponentParameter(25, "Color", Color.Error);
            builder.AddComponentParameter(26, "Overlap", true);
            // The error-coloured dot appears whenever Value is non-empty, signalling a keyword is
            // set even while the box is folded away.
            builder.AddComponentParameter(27, "Visible", !string.IsNullOrEmpty(Value));
            builder.AddAttribute(28, "ChildContent", (RenderFragment)RenderMagnifierButton);
            builder.CloseComponent();

            builder.OpenComponent<MudOverlay>(30);
            // A transparent overlay sits behind the open popover; clicking it calls ClosePopover,
            // which is how a click outside the popover dismisses it.
            builder.AddComponentParameter(31, "Visible", _popoverOpen);
            builder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePopover));
            builder.AddComponentParameter(33, "AutoClose", true);
            builder.AddComponentParameter(34, "DarkBackground", false);
            builder.CloseComponent();

            // Anchored below-left and grown from its top-left corner; the z-index places it above
            // the overlay.
            builder.OpenComponent<MudPopover>(40);
            builder.AddComponentParameter(41, "Open", _popoverOpen);
            builder.AddComponentParameter(42, "Style", "z-index:1310;");
            builder.AddComponentParameter(43, "AnchorOrigin", Origin.BottomLeft);
            builder.AddComponentParameter(44, "TransformOrigin", Origin.TopLeft);
            builder.AddComponentParameter(45, "Class", "ns-fkw-popover");
            builder.AddAttribute(46, "ChildContent", (RenderFragment)RenderPopoverBody);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// インライン表示の入力欄とモード選択を描画する。
        /// </summary>
        private void RenderInlineBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "flex:1 1 auto; min-width:0;");
            builder.AddAttribute(2, ScopeAttribute);
            // The true flag gives this box the DebounceInterval and stores its reference in
            // _inlineInput.
            RenderSearchTextBox(builder, 3, true);
            builder.CloseElement();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "style", "flex:0 0 auto;");
            builder.AddAttribute(6, ScopeAttribute);
            builder.AddContent(7, new RenderFragment(RenderModeSelector));
            builder.CloseElement();
        }

        /// <summary>
        /// ポップオーバー内の入力欄とモード選択を描画する。
        /// </summary>
        private void RenderPopoverBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; align-items:center; gap:0.5rem; width:" + MaxWidth + "; padding:0.5rem;");
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "flex:1 1 auto; min-width:0;");
            builder.AddAttribute(5, ScopeAttribute);
            // The false flag skips the debounce interval and stores the reference in _popoverInput
            // instead.
            RenderSearchTextBox(builder, 6, false);
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "style", "flex:0 0 auto;");
            builder.AddAttribute(9, ScopeAttribute);
            builder.AddContent(10, new RenderFragment(RenderModeSelector));
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// 検索語の入力欄を描画する。インライン表示の場合のみ入力の間引き間隔を渡す。
        /// </summary>
        private void RenderSearchTextBox(RenderTreeBuilder builder, int sequence, bool inline)
        {
            // A region restarts sequence numbering at 0, so this helper can be called at different
            // sequence positions by both bodies without clashing.
            builder.OpenRegion(sequence);
            builder.OpenComponent<NsTextBox>(0);
            builder.AddComponentParameter(1, "Value", Value);
            builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, OnValueChanged));
            builder.AddComponentParameter(3, "Placeholder", Placeholder);
            builder.AddComponentParameter(4, "Adornment", Adornment.Start);
            builder.AddComponentParameter(5, "AdornmentIcon", SearchIconPath);
            builder.AddComponentParameter(6, "AdornmentIconSize", Size.Small);
            builder.AddComponentParameter(7, "Clearable", true);
            builder.AddComponentParameter(8, "Highlight", false);
            builder.AddComponentParameter(9, "ImeMode", ImeMode);
            builder.AddComponentParameter(10, "MaxLength", MaxLength);
            // Sequence 11 is simply skipped when not inline; the sequence numbers stay constant,
            // so the renderer's diff stays stable across calls.
            if (inline)
            {
                builder.AddComponentParameter(11, "DebounceInterval", DebounceInterval);
            }
            builder.AddComponentParameter(12, "Width", "100%");
            if (inline)
            {
                // The two captures use different sequence numbers because they assign different
                // fields.
                builder.AddComponentReferenceCapture(13, reference => _inlineInput = (NsTextBox)reference);
            }
            else
            {
                builder.AddComponentReferenceCapture(14, reference => _popoverInput = (NsTextBox)reference);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// モード選択 (コンパクト時はトグルボタン、通常時はラジオボタン群) を描画する。
        /// </summary>
        private void RenderModeSelector(RenderTreeBuilder builder)
        {
            if (CompactModeSelector)
            {
                builder.OpenComponent<MudTooltip>(0);
                // The tooltip describes the current mode: Any shows EffectiveAnyTooltip, and
                // anything else shows EffectiveAllTooltip.
                builder.AddComponentParameter(1, "Text", Mode == NsKeywordMode.Any ? EffectiveAnyTooltip : EffectiveAllTooltip);
                builder.AddComponentParameter(2, "Placement", Placement.Top);
                builder.AddComponentParameter(3, "Arrow", true);
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<NsButton>(0);
                    content.AddComponentParameter(1, "Color", Color.Primary);
                    content.AddComponentParameter(2, "ButtonType", ButtonType.Button);
                    content.AddComponentParameter(3, "Width", "5rem");
                    content.AddComponentParameter(4, "Text", Mode == NsKeywordMode.Any ? AnyLabel : AllLabel);
                    // Clicking toggles the mode: Any becomes All, and any other value becomes Any;
                    // OnModeChanged then stores the new mode and notifies the parent.
                    content.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => OnModeChanged(Mode == NsKeywordMode.Any ? NsKeywordMode.All : NsKeywordMode.Any)));
                    content.CloseComponent();
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudRadioGroup<NsKeywordMode>>(10);
            builder.AddComponentParameter(11, "Value", Mode);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<NsKeywordMode>(this, OnModeChanged));
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
            {
                // The two orders use different region sequences (0,1 versus 2,3), so changing
                // AllFirst makes the diff replace both radios rather than match them up by
                // position.
                if (AllFirst)
                {
                    RenderRadio(content, 0, NsKeywordMode.All, AllLabel);
                    RenderRadio(content, 1, NsKeywordMode.Any, AnyLabel);
                }
                else
                {
                    RenderRadio(content, 2, NsKeywordMode.Any, AnyLabel);
                    RenderRadio(content, 3, NsKeywordMode.All, AllLabel);
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders one radio inside its own region; selecting it is reported through the enclosing
        /// group's ValueChanged, not by the radio itself.
        /// </summary>
        private void RenderRadio(RenderTreeBuilder builder, int sequence, NsKeywordMode value, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudRadio<NsKeywordMode>>(0);
            builder.AddComponentParameter(1, "Value", value);
            builder.AddComponentParameter(2, "Dense", true);
            builder.AddComponentParameter(3, "Size", Size.Small);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, label)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// 折りたたみ時の虫眼鏡ボタンを描画する。
        /// </summary>
        private void RenderMagnifierButton(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTooltip>(0);
            builder.AddComponentParameter(1, "Text", "検索");
            builder.AddComponentParameter(2, "Placement", Placement.Top);
            builder.AddComponentParameter(3, "Arrow", true);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                // Its click runs TogglePopover, so the same button both opens and closes the
                // popover.
                content.OpenComponent<NsButton>(0);
                content.AddComponentParameter(1, "Variant", Variant.Outlined);
                content.AddComponentParameter(2, "Color", Color.Default);
                content.AddComponentParameter(3, "ButtonType", ButtonType.Button);
                content.AddComponentParameter(4, "IconKey", IconKey.SEARCH);
                content.AddComponentParameter(5, "IconColor", "#416DBF");
                content.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePopover));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// input のフォーカス取得。
        /// インライン表示中はインラインの input、折りたたみ中はポップオーバー内の input にフォーカスする。
        /// </summary>
        public async Task FocusAsync()
        {
            // The inline reference is checked first. Because the inline body renders in both
            // layouts, _inlineInput is normally set after the first render, and the popover box is
            // used only when it is not. Before any render both references are null and nothing is
            // focused.
            if (_inlineInput != null) await _inlineInput.FocusAsync();
            else if (_popoverInput != null) await _popoverInput.FocusAsync();
        }

        /// <summary>
        /// 虫眼鏡ボタンが押されたときに呼び出される。
        /// 折りたたみ状態の検索ボックスのポップオーバーを開閉する。
        /// </summary>
        private void TogglePopover()
        {
            // Only opening sets _focusPending; closing leaves it as it was.
            _popoverOpen = !_popoverOpen;
            if (_popoverOpen)
            {
                _focusPending = true;
            }
        }

        /// <summary>
        /// Closes only; it does not clear _focusPending.
        /// </summary>
        private void ClosePopover()
        {
            _popoverOpen = false;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Focusing has to wait for a render after opening, because _popoverInput is captured
            // only once the popover body has rendered.
            if (_focusPending && _popoverOpen && _popoverInput != null)
            {
                // The flag is cleared before the await, so any render that happens during focusing
                // does not trigger a second focus.
                _focusPending = false;
                await _popoverInput.FocusAsync();
            }
        }

        /// <summary>
        /// Value is assigned before the callback, so the component shows the typed text even when
        /// the parent does not bind it. For example, typing "abc" sets Value to "abc" and then
        /// raises ValueChanged("abc"). A parent that does bind will later pass its own value back
        /// in on re-render.
        /// </summary>
        private async Task OnValueChanged(string value)
        {
            Value = value;
            await ValueChanged.InvokeAsync(value);
        }

        /// <summary>
        /// Uses the same pattern as OnValueChanged: the local Mode is updated first, so the toggle
        /// label and the radio selection follow the click even without a bound parent.
        /// </summary>
        private async Task OnModeChanged(NsKeywordMode value)
        {
            Mode = value;
            await ModeChanged.InvokeAsync(value);
        }
    }
}
