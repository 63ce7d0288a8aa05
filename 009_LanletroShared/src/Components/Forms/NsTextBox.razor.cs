/*
 * Wraps a MudBlazor text field as an input bound to a string Value. It styles itself for required
 * and error states, and passes character filtering, byte limits and kana capture to JavaScript on
 * the rendered wrapper. Typed text goes through OnTextChangedAsync. When an NsSegmentScope
 * controls the box, the scope receives the text; otherwise SetValueAsync stores it and raises
 * ValueChanged. The scope writes back through ApplySegmentValueAsync, SyncDomValueAsync and
 * RefreshFromSegmentScope, and the box registers with it on initialization and unregisters on
 * Dispose. Focus selects all and then sets the IME mode after a short wait, and blur decides
 * whether the required error appears.
 */
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Inputs;

namespace Lanletro.Shared.Components.Forms
{
    public partial class NsTextBox : ComponentBase, IDisposable
    {
        /// <summary>上限なし扱いの MaxLength（MudBlazor の既定値と同じ）。</summary>
        public const int NoLimit = 524288;

        /// <summary>
        /// The wait in milliseconds before ApplyImeOnFocus sets the IME mode.
        /// </summary>
        private const int ImeFocusDelayMs = 50;

        /// <summary>
        /// FocusAsync and SyncDomValueAsync do nothing while this is null.
        /// </summary>
        private MudTextField<string>? _field;
        /// <summary>
        /// The element passed to every JS interop call, for attach, watchKana, selectAll and the
        /// focus check.
        /// </summary>
        private ElementReference _wrapper;
        /// <summary>
        /// Compared with the current wrapper Id after each render to tell whether the wrapper
        /// element was replaced.
        /// </summary>
        private string? _lastWiredElementId;
        /// <summary>
        /// The boxed tuple of filter settings last sent to attach. It starts null, so the first
        /// render always attaches.
        /// </summary>
        private object? _lastFilterKey;
        /// <summary>
        /// Set once watchKana has run, so the watch is not repeated for the same wrapper.
        /// </summary>
        private bool _kanaWatched;
        /// <summary>
        /// Raised on blur and cleared by the next typed text. ErrorMessages also checks that the
        /// value is still empty.
        /// </summary>
        private bool _requiredError;
        /// <summary>
        /// True only while SyncDomValueAsync is writing text, so that OnTextChangedAsync ignores
        /// the echo.
        /// </summary>
        private bool _syncingDom;
        /// <summary>
        /// Created on the first kana watch and reused after that. Dispose releases it.
        /// </summary>
        private DotNetObjectReference<NsTextBox>? _selfRef;

        /// <summary>
        /// Two-way binding pair: SetValueAsync assigns Value and then raises ValueChanged, but only
        /// when the text differs.
        /// </summary>
        [Parameter] public string Value { get; set; } = "";
        [Parameter] public EventCallback<string> ValueChanged { get; set; }

        /// <summary>最大長（<see cref="LengthMode"/> が Bytes ならバイト数）。</summary>
        [Parameter] public int MaxLength { get; set; } = NoLimit;
        [Parameter] public NsTextLengthMode LengthMode { get; set; }
        [Parameter] public ImeMode ImeMode { get; set; }

        /// <summary>幅（rem / % / var()）。未指定なら <see cref="WidthDigits"/> から求める。</summary>
        [Parameter] public string? Width { get; set; }
        [Parameter] public int? WidthDigits { get; set; }

        [Parameter] public bool DigitsOnly { get; set; }
        [Parameter] public bool HankakuOnly { get; set; }
        [Parameter] public NsInputFilter? InputFilter { get; set; }

        /// <summary>
        /// Gives the light-blue background. It produces the required error only when
        /// GroupOwnsRequired is false.
        /// </summary>
        [Parameter] public bool Required { get; set; }
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public bool Clearable { get; set; }

        /// <summary>フォーカス時に全選択する。</summary>
        [Parameter] public bool Highlight { get; set; } = true;

        [Parameter] public string Label { get; set; } = "";
        [Parameter] public string? Placeholder { get; set; }
        [Parameter] public string? Tooltip { get; set; }
        [Parameter] public string? Annotation { get; set; }
        [Parameter] public string? TestId { get; set; }
        [Parameter] public string? Class { get; set; }
        [Parameter] public string? Style { get; set; }

        /// <summary>2 以上で複数行（改行は Alt+Enter）。</summary>
        [Parameter] public int Lines { get; set; } = 1;

        [Parameter] public string? CustomErrorText { get; set; }
        [Parameter] public IEnumerable<string>? CustomErrorTexts { get; set; }
        [Parameter] public bool CollapseErrors { get; set; }
        [Parameter] public bool HideErrorText { get; set; }

        /// <summary>必須エラーをグループ（NsPostNo など）が出す。自分では必須エラーを出さない。</summary>
        [Parameter] public bool GroupOwnsRequired { get; set; }

        [Parameter] public Adornment Adornment { get; set; }
        [Parameter] public string? AdornmentIcon { get; set; }
        [Parameter] public Size AdornmentIconSize { get; set; } = Size.Medium;
        [Parameter] public double DebounceInterval { get; set; }

        [Parameter] public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }
        [Parameter] public EventCallback OnBlurred { get; set; }

        /// <summary>IME で確定した区切りごとの読み（半角カタカナ）。</summary>
        [Parameter] public EventCallback<string> OnKanaSegmentComposed { get; set; }

        /// <summary>
        /// When present, this box registers with the scope, and input, key handling, highlight and
        /// native maxlength defer to it.
        /// </summary>
        [CascadingParameter] public NsSegmentScope? SegmentScope { get; set; }

        [Inject] private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Tooltip があればそれ、なければバイト上限の欄に IME モード別の案内文（NsGridTextColumn と同じ規則）。
        /// </summary>
        private string? EffectiveTooltip =>
            !string.IsNullOrEmpty(Tooltip)
                ? Tooltip
                : LengthMode == NsTextLengthMode.Bytes && MaxLength is > 0 and < NoLimit
                    ? TextLengthGuide.ByteLenTipFor(ImeMode, MaxLength)
                    : null;

        /// <summary>分割スコープ管理下なら後続の断片の容量まで受ける（あふれはスコープが配る）。</summary>
        private int NativeMaxLength => SegmentScope?.NativeMaxLengthFrom(this) ?? MaxLength;

        /// <summary>
        /// An explicit Width wins. Otherwise NsFieldWidth.For computes a width from WidthDigits (0
        /// when unset), the filter, DigitsOnly and the label.
        /// </summary>
        private string? EffectiveWidth => !string.IsNullOrEmpty(Width)
            ? Width
            : NsFieldWidth.For(WidthDigits ?? 0, InputFilter, DigitsOnly, Label);

        /// <summary>% 指定は外枠に載せて内側を 100% にし、固定幅は入力欄だけに載せる（NsNumber と同じ）。</summary>
        private bool WidthIsRelative => EffectiveWidth?.TrimEnd().EndsWith('%') == true;

        /// <summary>
        /// For example, "50%" puts "width: 50%;" on the outer area. A fixed width such as "12rem"
        /// leaves the outer area unstyled.
        /// </summary>
        private string OuterAreaStyle => WidthIsRelative ? $"width: {EffectiveWidth};" : "";

        private string InnerAreaStyle => WidthIsRelative ? "width: 100%;" : "";

        private bool HasError => ErrorMessages.Any();

        private string InputStyle
        {
            get
            {
                // A fixed width goes here as "width: 12rem;", and a relative width becomes "width:
                // 100%;" because the outer area already carries the percentage.
                var style = EffectiveWidth is { } w && !WidthIsRelative ? $"width: {w};" : WidthIsRelative ? "width: 100%;" : "";
                // Only single-line boxes get a fixed height, so multi-line boxes can grow with
                // Lines.
                if (Lines <= 1)
                {
                    style += "height: 1.875rem;";
                }
                // The error colour wins over the required colour; the caller's Style sits between.
                var state = HasError ? "background-color:#DA696B;" : Required ? "background-color:#E1E6F2;" : "";
                // For example, a fixed 10rem single-line required box with no error gives "width:
                // 10rem;height: 1.875rem; {Style} background-color:#E1E6F2;". Trim removes the
                // spaces left by empty parts.
                return $"{style} {Style} {state}".Trim();
            }
        }

        private IEnumerable<string> ErrorMessages
        {
            get
            {
                // The required message needs three things: a blur flagged it, this box owns the
                // required check, and the value is still empty. Typing therefore hides it again
                // before the next blur.
                var required = _requiredError && OwnsRequired && string.IsNullOrEmpty(Value);
                // Collapsed errors show only the required message while the value is missing.
                if (CollapseErrors && required)
                {
                    return [NsValidationMessages.Required];
                }

                // Order is required, then CustomErrorText, then the non-empty CustomErrorTexts.
                // Distinct shows a text repeated in both parameters only once.
                var messages = new List<string>();
                if (required)
                {
                    messages.Add(NsValidationMessages.Required);
                }
                if (!string.IsNullOrEmpty(CustomErrorText))
                {
                    messages.Add(CustomErrorText);
                }
                messages.AddRange((CustomErrorTexts ?? []).Where(t => !string.IsNullOrEmpty(t)));
                return messages.Distinct().ToList();
            }
        }

        private bool OwnsRequired => Required && !GroupOwnsRequired;

        protected override void OnInitialized()
        {
            SegmentScope?.Register(this);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The wrapper is recreated when the tooltip appears or goes, and the new one needs the
            // filter and the IME hooks again.
            var elementChanged = _lastWiredElementId != _wrapper.Id;
            _lastWiredElementId = _wrapper.Id;

            // Zero tells the JS side there is no byte limit. This covers Char mode and a MaxLength
            // of NoLimit; for example, Bytes with MaxLength 20 sends 20.
            var maxBytes = LengthMode == NsTextLengthMode.Bytes && MaxLength < NoLimit ? MaxLength : 0;
            // Wraps the filter's Allow text as a one-character class. For example, an Allow of
            // "0-9" becomes "^[0-9]$".
            var allowPattern = InputFilter is null ? null : $"^[{InputFilter.Allow}]$";
            var normalize = DigitsOnly || InputFilter is { NormalizeDigits: true } or { NormalizeHyphen: true };
            // A value tuple, so Equals against the boxed previous key compares field by field.
            var filterKey = (maxBytes, DigitsOnly, allowPattern, normalize, HankakuOnly);
            // Re-attaches only when the wrapper was replaced or a filter setting changed, not on
            // every render.
            if (elementChanged || !filterKey.Equals(_lastFilterKey))
            {
                _lastFilterKey = filterKey;
                await JS.InvokeVoidAsync("NsTextBoxInterop.attach", _wrapper, maxBytes, DigitsOnly, allowPattern, normalize, HankakuOnly);
            }

            // Kana capture is wired only when a handler is bound, and again whenever the wrapper
            // changes.
            if (OnKanaSegmentComposed.HasDelegate && (elementChanged || !_kanaWatched))
            {
                _kanaWatched = true;
                _selfRef ??= DotNetObjectReference.Create(this);
                await JS.InvokeVoidAsync("NsTextBoxInterop.watchKana", _wrapper, _selfRef);
            }
        }

        private async Task OnTextChangedAsync(string? text)
        {
            // SyncDomValueAsync writes the text back; that echo is not new input.
            if (_syncingDom)
            {
                return;
            }

            // Any new input clears the required error until the next blur.
            _requiredError = false;
            // A controlling scope decides the value itself, so this box does not call
            // SetValueAsync here.
            if (SegmentScope?.Controls(this) == true)
            {
                await SegmentScope.HandleInputAsync(this, text);
                return;
            }

            await SetValueAsync(text);
        }

        private async Task SetValueAsync(string? text)
        {
            // Null becomes "". An unchanged value raises no ValueChanged.
            var value = text ?? "";
            if (value == Value)
            {
                return;
            }

            Value = value;
            await ValueChanged.InvokeAsync(value);
        }

        private async Task OnKeyDownAsync(KeyboardEventArgs e)
        {
            // The scope handles the key first. The caller's OnKeyDown still runs afterwards in
            // every case.
            if (SegmentScope?.Controls(this) == true)
            {
                await SegmentScope.HandleKeyDownAsync(this, e);
            }

            await OnKeyDown.InvokeAsync(e);
        }

        private async Task OnBlurAsync(FocusEventArgs e)
        {
            // Recomputed on each blur, so a filled box clears the flag and an empty owned required
            // box sets it.
            _requiredError = OwnsRequired && string.IsNullOrEmpty(Value);
            await OnBlurred.InvokeAsync();
        }

        private async Task OnFocusInAsync(FocusEventArgs e)
        {
            // A box that Backspace has just landed on keeps the caret instead of selecting all.
            if (Highlight && !ReadOnly && SegmentScope?.IsHighlightSuppressed(this) != true)
            {
                await JS.InvokeVoidAsync("NsNumberFocus.selectAll", _wrapper);
            }

            await ApplyImeOnFocus();
        }

        private async Task ApplyImeOnFocus()
        {
            // Read-only, disabled and NoControl boxes leave the IME alone.
            if (ReadOnly || Disabled || ImeMode == ImeMode.NoControl)
            {
                return;
            }

            // The focus settles first; setting the IME at once can be undone by the browser.
            await Task.Delay(ImeFocusDelayMs);
            ImeHelper.SetImeMode(ImeMode);
            // Passes a callback that asks JS whether focus is still inside the wrapper, so the
            // helper can check it before reapplying the mode.
            await ImeMouseRefocusHelper.ReapplyAfterMouseFocusAsync(JS, ImeMode,
                () => JS.InvokeAsync<bool>("NsTextBoxFocus.isFocusedWithin", _wrapper).AsTask());
        }

        /// <summary>IME の確定ごとに JS から呼ばれる（読みはひらがな / カタカナ）。</summary>
        [JSInvokable]
        public Task OnKanaComposed(string reading)
            => OnKanaSegmentComposed.InvokeAsync(ToHankakuKana(reading));

        /// <summary>入力欄へフォーカスする。</summary>
        public async Task FocusAsync()
        {
            if (_field is not null)
            {
                await _field.FocusAsync();
            }
        }

        /// <summary>分割スコープが配った値を反映して通知する。</summary>
        public async Task ApplySegmentValueAsync(string? value)
        {
            // SetValueAsync skips ValueChanged when the value is unchanged. StateHasChanged is
            // needed because this call comes from outside the component's own event handlers.
            await SetValueAsync(value);
            StateHasChanged();
        }

        /// <summary>入力欄の表示文字を値に合わせる（打たれた文字が配分で切られたとき）。</summary>
        public async Task SyncDomValueAsync(string value)
        {
            if (_field is null)
            {
                return;
            }

            // The flag makes OnTextChangedAsync treat the text SetText produces as an echo. The
            // finally block clears it even if SetText throws.
            _syncingDom = true;
            try
            {
                await _field.SetText(value);
            }
            finally
            {
                _syncingDom = false;
            }
        }

        /// <summary>スコープの断片構成が変わったとき（ネイティブ maxlength の再計算）。</summary>
        public void RefreshFromSegmentScope() => StateHasChanged();

        /// <summary>ひらがな・全角カタカナを半角カタカナにする（濁点・半濁点は分けて付ける）。</summary>
        internal static string ToHankakuKana(string text)
        {
            // The two tables are matched by position: each character in Full maps to the character
            // at the same index in Half.
            const string Full = "ァアィイゥウェエォオカキクケコサシスセソタチッツテトナニヌネノハヒフヘホマミムメモャヤュユョヨラリルレロワヲンー・「」。、　";
            const string Half = "ｧｱｨｲｩｳｪｴｫｵｶｷｸｹｺｻｼｽｾｿﾀﾁｯﾂﾃﾄﾅﾆﾇﾈﾉﾊﾋﾌﾍﾎﾏﾐﾑﾒﾓｬﾔｭﾕｮﾖﾗﾘﾙﾚﾛﾜｦﾝｰ･｢｣｡､ ";
            var sb = new StringBuilder(text.Length);
            // Decomposition (FormD) splits a voiced kana such as ガ into カ plus a combining mark,
            // so each part can be mapped separately.
            foreach (var c in text.ToKatakana().Normalize(NormalizationForm.FormD))
            {
                var i = Full.IndexOf(c);
                // Table characters are replaced, the combining voiced and semi-voiced marks become
                // ﾞ and ﾟ, and everything else passes through unchanged. For example, ガ becomes
                // ｶﾞ.
                sb.Append(i >= 0 ? Half[i] : c == '\u3099' ? 'ﾞ' : c == '\u309A' ? 'ﾟ' : c);
            }
            return sb.ToString();
        }

        public void Dispose()
        {
            // Undoes the registration made in OnInitialized and releases the JS reference if one
            // was created.
            SegmentScope?.Unregister(this);
            _selfRef?.Dispose();
        }
    }
}
