/*
 * Implements a numeric text input that keeps the text shown in the box (_displayText) separate
 * from the bound decimal Value. OnInitialized and OnParametersSet format Value into text, but only
 * when Value or the format settings change from outside. Input, blur and spin handlers parse,
 * clamp or normalize that text and raise ValueChanged. OnAfterRenderAsync sets up browser-side IME
 * handling and an input filter through JS interop, again only when the element or the filter
 * settings change. Recompute turns the blur-time required flag and CustomErrorText into _isError
 * and _msgError for rendering.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Messages;

namespace Lanletro.Shared.Components.Forms
{
    public partial class NsNumber : ComponentBase, System.IDisposable
    {
        /// <summary>
        /// Fallback used only when Width is empty and the width derived from the digit settings
        /// comes back null.
        /// </summary>
        public const string LegacyDefaultWidth = "7.5rem";

        /// <summary>
        /// Its Id is compared on each render to detect that the input element was replaced, so JS
        /// wiring can be reattached.
        /// </summary>
        private ElementReference _numberArea;
        /// <summary>
        /// Raw text while typing, which may differ from Value, e.g. "12." or "1,2" before blur.
        /// </summary>
        private string? _displayText;
        /// <summary>
        /// Last Value this component formatted or raised itself. When the parent echoes back a
        /// value the component just emitted, this match stops OnParametersSet from overwriting the
        /// user's partial text.
        /// </summary>
        private decimal? _lastValue;
        public string _msgError = "";
        public bool _isError = false;
        /// <summary>
        /// Boxed tuple compared with Equals, so any change in mode, digits, grouping or range
        /// resends the filter.
        /// </summary>
        private object? _lastFilterKey;
        private object? _lastFormatKey;
        private string? _lastWiredElementId;
        /// <summary>
        /// Set only on blur and cleared on input or spin, so the required message appears only
        /// after the user leaves an empty field.
        /// </summary>
        private bool _requiredError = false;
        /// <summary>
        /// Created once and reused for every re-wiring, then released in Dispose.
        /// </summary>
        private DotNetObjectReference<NsNumber>? _selfRef;

        /// <summary>
        /// Pause before switching IME off after focus.
        /// </summary>
        private const int ImeFocusDelayMs = 50;

        /// <summary>数値</summary>
        [Parameter]
        public decimal? Value { get; set; }

        /// <summary>数値変更</summary>
        [Parameter]
        public EventCallback<decimal?> ValueChanged { get; set; }

        /// <summary>ラベル</summary>
        [Parameter]
        public string Label { get; set; } = "";

        /// <summary>プレースホルダー</summary>
        [Parameter]
        public string? Placeholder { get; set; }

        /// <summary>幅</summary>
        [Parameter]
        public string? Width { get; set; }

        /// <summary>高さ</summary>
        [Parameter]
        public string? Height { get; set; } = "1.875rem";

        /// <summary>アドーンメント</summary>
        [Parameter]
        public Adornment Adornment { get; set; }

        /// <summary>アドーンメントテキスト</summary>
        [Parameter]
        public string? AdornmentText { get; set; }

        /// <summary>アノテーション</summary>
        [Parameter]
        public string Annotation { get; set; } = "";

        /// <summary>必須項目</summary>
        [Parameter]
        public bool Required { get; set; }

        /// <summary>無効化</summary>
        [Parameter]
        public bool Disabled { get; set; }

        /// <summary>読み取り専用</summary>
        [Parameter]
        public bool ReadOnly { get; set; }

        /// <summary>スタイル</summary>
        [Parameter]
        public string? Style { get; set; }

        /// <summary>CSSクラス</summary>
        [Parameter]
        public string? Class { get; set; }

        /// <summary>ツールチップ</summary>
        [Parameter]
        public string? Tooltip { get; set; }

        /// <summary>RangeTooltip</summary>
        [Parameter]
        public bool RangeTooltip { get; set; }

        /// <summary>AriaLabel</summary>
        [Parameter]
        public string? AriaLabel { get; set; }

        /// <summary>アノテーション色</summary>
        [Parameter]
        public Color AnnotationColor { get; set; }

        /// <summary>Grouping</summary>
        [Parameter]
        public bool Grouping { get; set; } = true;

        /// <summary>整数桁数</summary>
        [Parameter]
        public int? IntegerDigits { get; set; }

        /// <summary>小数桁数</summary>
        [Parameter]
        public int? DecimalPlaces { get; set; }

        /// <summary>小数桁数を埋める</summary>
        [Parameter]
        public bool PadDecimals { get; set; }

        /// <summary>小数桁数Max</summary>
        [Parameter]
        public int? DecimalPlacesMax { get; set; }

        /// <summary>AllowMinus</summary>
        [Parameter]
        public bool AllowMinus { get; set; }

        /// <summary>最大値</summary>
        [Parameter]
        public decimal? MaxValue { get; set; }

        /// <summary>最小値</summary>
        [Parameter]
        public decimal? MinValue { get; set; }

        /// <summary>step</summary>
        [Parameter]
        public decimal Step { get; set; } = 1;

        /// <summary>step>ボタン表示</summary>
        [Parameter]
        public bool ShowSpinButtons { get; set; } = false;

        /// <summary>CustomErrorText</summary>
        [Parameter]
        public string? CustomErrorText { get; set; }

        /// <summary>CollapseErrors</summary>
        [Parameter]
        public bool CollapseErrors { get; set; }

        /// <summary>エラーハイライト</summary>
        [Parameter]
        public bool ErrorHighlight { get; set; }

        /// <summary>フォーカス時選択表示</summary>
        [Parameter]
        public bool Highlight { get; set; } = true;

        /// <summary>JS</summary>
        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        private bool HasAnyCustomError => !string.IsNullOrEmpty(CustomErrorText);

        private string? EffectiveTooltip
        {
            get
            {
                // An explicit Tooltip always wins over the generated range text.
                if (!string.IsNullOrEmpty(Tooltip))
                {
                    return Tooltip;
                }
                if (!RangeTooltip)
                {
                    return null;
                }
                int decimals = DecimalPlaces ?? 0;
                decimal min = MinValue ?? 0;
                // With a MaxValue the tip is "min～max" at DecimalPlaces decimals, e.g. MinValue
                // null, MaxValue 999.5, DecimalPlaces 1 gives "0.0～999.5".
                if (MaxValue is { } max)
                {
                    string fmt = "F" + decimals.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    return min.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture)
                        + "～"
                        + max.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture);
                }
                // Without MaxValue, the range text can only be derived from a positive
                // IntegerDigits; otherwise no tooltip is shown.
                if (IntegerDigits is { } digits && digits > 0)
                {
                    return UiText.DecimalRangeTip(digits, decimals, min);
                }
                return null;
            }
        }

        /// <summary>
        /// An empty dictionary is returned when AriaLabel is unset, so no aria-label attribute is
        /// emitted.
        /// </summary>
        private Dictionary<string, object> MudUserAttributes => string.IsNullOrEmpty(AriaLabel)
            ? new Dictionary<string, object>()
            : new Dictionary<string, object> { ["aria-label"] = AriaLabel };

        private string _derivedFixedWidth => NsFieldWidth.ForNumber(
            IntegerDigits,
            WidthDecimalPlaces,
            MinValue,
            MaxValue,
            Grouping,
            AllowMinus,
            ShowSpinButtons,
            Label);

        /// <summary>桁数ベース計算に使う小数桁数（DecimalPlaces と DecimalPlacesMax が両方指定されていれば大きい方）。</summary>
        private int? WidthDecimalPlaces
        {
            get
            {
                // Example: DecimalPlaces 2 and DecimalPlacesMax 4 size the field for 4 decimals.
                // DecimalPlacesMax alone is ignored because DecimalPlaces null is returned.
                if (DecimalPlaces is int min && DecimalPlacesMax is int max)
                {
                    return System.Math.Max(min, max);
                }
                return DecimalPlaces;  // どちらかが未指定なら DecimalPlaces をそのまま使う
            }
        }

        /// <summary>
        /// Precedence: explicit Width, then the derived width, then LegacyDefaultWidth.
        /// </summary>
        private string EffectiveWidth => string.IsNullOrEmpty(Width) ? (_derivedFixedWidth ?? LegacyDefaultWidth) : Width;

        /// <summary>
        /// For a percentage such as "50%", the outer area takes the width and the inner wrapper
        /// fills it at 100%, so the percentage resolves against the container.
        /// </summary>
        private bool _widthIsRelative => EffectiveWidth.TrimEnd().EndsWith("%");

        private string _outerAreaStyle => _widthIsRelative ? $"width: {EffectiveWidth};" : "";

        private string _innerWrapperStyle => _widthIsRelative ? "width: 100%;" : "";

        /// <summary>
        /// 入力エリアに適用されるスタイル情報取得
        /// </summary>
        private string _effectiveStyle
        {
            get
            {
                var borderColor = "";
                // The error colour takes precedence over the required tint.
                if (_isError || ErrorHighlight)
                {
                    borderColor = "background-color:#DA696B;";
                }
                else if (Required)
                {
                    borderColor = "background-color:#E1E6F2;";
                }

                var fixedStyle = $"width: {EffectiveWidth};";
                if (!string.IsNullOrEmpty(Height))
                {
                    fixedStyle += $"height: {Height};";
                }

                // Style comes after the fixed width and height, so its declarations override them.
                // The background colour comes last and overrides any background in Style.
                return $"{fixedStyle} {Style} {borderColor}".Trim();
            }
        }

        private IEnumerable<string> GetErrorMessages()
        {
            // With CollapseErrors on an empty required field, only the required message is shown
            // and CustomErrorText is suppressed. Before the first blur _msgError is empty, so
            // nothing is shown at all.
            if (CollapseErrors && Required && !Value.HasValue)
            {
                if (!string.IsNullOrEmpty(_msgError))
                    yield return _msgError;
                yield break;
            }
            // The set keeps a CustomErrorText identical to _msgError from being listed twice.
            var seen = new HashSet<string>();
            if (!string.IsNullOrEmpty(_msgError) && seen.Add(_msgError))
                yield return _msgError;
            if (!string.IsNullOrEmpty(CustomErrorText) && seen.Add(CustomErrorText!))
                yield return CustomErrorText!;
        }

        /// <summary>
        /// Seeding _lastValue and _lastFormatKey here means the OnParametersSet that follows sees
        /// no change and keeps this text.
        /// </summary>
        protected override void OnInitialized()
        {
            _displayText = FormatValue(Value);
            _lastValue = Value;
            _lastFormatKey = FormatKey;
        }

        // 表示フォーマット（値から _displayText を作る方式）に影響するパラメータを束ねたキー。
        // Grouping/DecimalPlaces/PadDecimals のいずれかが変わったら _displayText を作り直す。
        // IntegerDigits/MinValue/MaxValue/AllowMinus/ShowSpinButtons は入力検証のみで
        // 表示フォーマットには無関係なので、このキーには含めない（変更時もここは触らない）。
        private (int?, bool, bool) FormatKey => (DecimalPlaces, PadDecimals, Grouping);

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The Id changes when Blazor renders a new element for the input, which drops the JS
            // handlers attached to the old one.
            bool elementChanged = _lastWiredElementId != _numberArea.Id;
            _lastWiredElementId = _numberArea.Id;

            if (firstRender || elementChanged)
            {
                _selfRef ??= DotNetObjectReference.Create(this);
                // Lets the browser call ApplyImeOnFocus back on this instance when the input gains
                // focus.
                await JS.InvokeVoidAsync("NsNumberFocus.initImeOff", _numberArea, _selfRef);
            }

            // フィルタパラメータ（モード・各桁制限）が前回と変わっていなければ、JS呼び出しをスキップする。
            // 要素自体が入れ替わった（elementChanged）場合は新しい要素にフィルタを付ける必要があるので必ず送る。
            bool decimalAllowed = DecimalPlaces is null || DecimalPlaces.Value != 0;
            // decimalAllowed is false only for an explicit DecimalPlaces of 0; null means no limit
            // on decimals.
            int integerDigits = IntegerDigits ?? 0;
            int decimalPlaces = DecimalPlaces ?? 0;
            var filterKey = (decimalAllowed, AllowMinus, integerDigits, decimalPlaces, Grouping, MaxValue, MinValue);
            if (!elementChanged && filterKey.Equals(_lastFilterKey))
            {
                return;
            }
            _lastFilterKey = filterKey;
            await JS.InvokeVoidAsync("NsNumberInterop.attachInputFilter",
                _numberArea,
                new
                {
                    decimalAllowed,
                    allowMinus = AllowMinus,
                    integerDigits = IntegerDigits ?? 0,
                    decimalPlaces = DecimalPlaces ?? 0,
                    grouping = Grouping,
                    maxValue = MaxValue,
                    minValue = MinValue,
                });
        }

        protected override void OnParametersSet()
        {
            // 値または表示フォーマットに影響するパラメータが変わったときだけ _displayText を作り直す。
            // IntegerDigits/MinValue/MaxValue/AllowMinus/ShowSpinButtons は検証のみで表示に無関係な
            // ため OnParametersSet 上の比較対象には含めない（OnAfterRenderAsync のフィルタキーにのみ含める）。
            var formatKey = FormatKey;
            // A parent setting 1234.5 reformats to "1,234.5". A value the user just typed already
            // equals _lastValue, so text such as "1234." is left alone.
            if (Value != _lastValue || !formatKey.Equals(_lastFormatKey))
            {
                _displayText = FormatValue(Value);
                _lastValue = Value;
            }
            _lastFormatKey = formatKey;
            // Runs on every parameter set, so a new or cleared CustomErrorText is reflected
            // immediately.
            Recompute();
        }

        private async Task OnInputChanged(string input)
        {
            _displayText = input ?? string.Empty;
            // Commas are stripped before parsing. Empty or unparseable text, e.g. "-", yields null
            // rather than keeping the old value.
            string cleanString = _displayText.Replace(",", "");
            decimal? newValue = null;
            bool clamped = false;

            if (!string.IsNullOrEmpty(cleanString) &&
                decimal.TryParse(cleanString, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var parsed))
            {
                // Max is checked before Min, so if MinValue exceeds MaxValue the result is
                // MinValue. Example: MaxValue 100 and input "150" give 100.
                if (MaxValue.HasValue && parsed > MaxValue.Value)
                {
                    parsed = MaxValue.Value;
                    clamped = true;
                }
                if (MinValue.HasValue && parsed < MinValue.Value)
                {
                    parsed = MinValue.Value;
                    clamped = true;
                }
                newValue = parsed;
            }

            // Value and _lastValue are updated before raising the event, so the parent's echo does
            // not trigger a reformat in OnParametersSet.
            if (newValue != Value)
            {
                Value = newValue;
                _lastValue = newValue;
                await ValueChanged.InvokeAsync(newValue);
            }

            // Text is rewritten only after clamping, e.g. "150" becomes "100". Unclamped typing
            // keeps the user's exact text.
            if (clamped && newValue.HasValue)
            {
                _displayText = FormatValue(newValue);
            }

            // Typing clears the required error until the next blur re-evaluates it.
            _requiredError = false;
            Recompute();
        }

        private async Task OnFocusHandler()
        {
            if (Highlight)
            {
                // Selects the whole text on focus so that typing replaces the current value.
                await JS.InvokeVoidAsync("NsNumberFocus.selectAll", _numberArea);
            }
        }

        // initImeOff からフォーカス取得時に呼び戻される
        [JSInvokable]
        public async Task ApplyImeOnFocus()
        {
            // Read-only fields leave the IME state untouched.
            if (ReadOnly)
            {
                return;
            }
            await Task.Delay(ImeFocusDelayMs);
            ImeHelper.SetImeMode(ImeMode.Off);
            // Reapplies IME off after a mouse-driven focus. The callback lets the helper check
            // whether focus is still inside this input.
            await ImeMouseRefocusHelper.ReapplyAfterMouseFocusAsync(
                JS,
                ImeMode.Off,
                () => JS.InvokeAsync<bool>("NsTextBoxFocus.isFocusedWithin", _numberArea).AsTask());
        }

        public void Dispose()
        {
            // Releases the reference handed to JS in OnAfterRenderAsync.
            _selfRef?.Dispose();
        }

        private async Task OnBlur(FocusEventArgs e)
        {
            // Text without any digit, e.g. "-" or ".", is cleared and reported to the parent as
            // null.
            if (!string.IsNullOrEmpty(_displayText) && !_displayText.Any(char.IsDigit))
            {
                _displayText = string.Empty;
                Value = null;
                _lastValue = null;
                await ValueChanged.InvokeAsync(null);
            }
            else if (PadDecimals && DecimalPlaces.HasValue && Value.HasValue)
            {
                _displayText = FormatValue(Value);
            }
            else if (_displayText?.EndsWith(".") == true)
            {
                // A trailing dot left while typing, e.g. "12.", is dropped to "12".
                _displayText = _displayText.TrimEnd('.');
            }
            // The required check happens here on blur, after any clearing above.
            _requiredError = Required && !Value.HasValue;
            Recompute();
        }

        private void Recompute()
        {
            // Errors appear only after a blur flagged the field or when a custom error exists. The
            // required message takes precedence. A custom error alone sets _isError with an empty
            // _msgError, because its text is supplied by GetErrorMessages. A flag whose Value has
            // since been filled resets to no error.
            if (_requiredError || HasAnyCustomError)
            {
                if (Required && !Value.HasValue)
                {
                    _isError = true;
                    _msgError = NsValidationMessages.Required;
                }
                else if (HasAnyCustomError)
                {
                    _isError = true;
                    _msgError = "";
                }
                else
                {
                    _isError = false;
                    _msgError = "";
                }
            }
            else
            {
                _isError = false;
                _msgError = "";
            }
        }


        private async Task OnSpinUp()
        {
            // A null Value counts as 0, so Value null with Step 1 gives 1. Min is applied after
            // Max, so Min wins if the two conflict.
            decimal val = (Value ?? 0) + Step;
            if (MaxValue.HasValue && val > MaxValue.Value) val = MaxValue.Value;
            if (MinValue.HasValue && val < MinValue.Value) val = MinValue.Value;

            await ApplySpinValue(val);
        }

        private async Task OnSpinDown()
        {
            decimal val = (Value ?? 0) - Step;
            // Without AllowMinus the result is floored at 0, e.g. 0.5 minus Step 1 gives 0. Max is
            // applied last here, so it wins over Min.
            if (!AllowMinus && val < 0) val = 0;
            if (MinValue.HasValue && val < MinValue.Value) val = MinValue.Value;
            if (MaxValue.HasValue && val > MaxValue.Value) val = MaxValue.Value;

            await ApplySpinValue(val);
        }

        // ▲▼ボタン経由の値確定。即 ValueChanged を発火する。
        private async Task ApplySpinValue(decimal newValue)
        {
            // Unlike typing, the text is always reformatted from the new value, and the required
            // error is cleared.
            Value = newValue;
            _lastValue = newValue;
            _displayText = FormatValue(newValue);
            await ValueChanged.InvokeAsync(newValue);
            _requiredError = false;
            Recompute();
        }

        private string FormatValue(decimal? value)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }
            // Padding formats to a fixed number of decimals, e.g. 1234.5 with DecimalPlaces 2
            // gives "1,234.50" with Grouping or "1234.50" without.
            if (PadDecimals && DecimalPlaces.HasValue)
            {
                if (Grouping)
                {
                    return value.Value.ToString("N" + DecimalPlaces.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                }
                return value.Value.ToString("F" + DecimalPlaces.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            }
            if (Grouping)
            {
                // G29 drops trailing zeros and keeps every significant decimal, e.g. 1234.50 gives
                // "1234.5". Only the integer part is then grouped, which gives "1,234.5".
                string s = value.Value.ToString("G29", System.Globalization.CultureInfo.InvariantCulture);
                int dot = s.IndexOf('.');
                if (dot >= 0)
                {
                    string intPart = s.Substring(0, dot);
                    string fracPart = s.Substring(dot + 1);
                    string intFormatted = decimal.Parse(intPart, System.Globalization.CultureInfo.InvariantCulture).ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
                    // For -0.5 the integer part "-0" parses to 0 and loses its sign, so "-" is
                    // restored, giving "-0.5".
                    if (intPart.StartsWith("-") && !intFormatted.StartsWith("-"))
                    {
                        intFormatted = "-" + intFormatted;
                    }
                    return intFormatted + "." + fracPart;
                }
                // With no fractional part, N0 only adds separators, e.g. 1234 gives "1,234".
                return value.Value.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
            }
            // Without Grouping the plain G29 form is returned, e.g. "1234.5".
            return value.Value.ToString("G29", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
