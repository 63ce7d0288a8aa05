/*
 * A date input that pairs a text mask with a MudDatePicker calendar and can show dates in
 * Gregorian or Japanese-era form. A parent Value goes through FormatDate into _displayText, and
 * OnAfterRenderAsync pushes that text to the JS mask. Typed text comes back through OnTextChanged,
 * and calendar picks come through OnPickerDateChanged; both raise ValueChanged only when the date
 * differs from _lastValue. Recompute picks one effective error from the latch flag, required
 * state, validity and CustomErrorText, and SetError reports each change through ErrorTextChanged.
 * When an NsDateValidationScope is cascaded, the component registers with it so the scope can call
 * ValidateForSubmit and FocusAsync, and it re-applies the app scale whenever the settings service
 * raises PropertyChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System.ComponentModel;
using System.Globalization;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Settings;

namespace Lanletro.Shared.Components.Forms
{
    public partial class NsDate : ComponentBase, IDisposable, INsDateValidationParticipant
    {
        /// <summary>
        /// Mask text as currently shown. It can hold partial input, so it may disagree with Value
        /// until the text parses. The emptiness checks in this class look for digits in this text,
        /// not for an empty string.
        /// </summary>
        private string _displayText = "";
        /// <summary>
        /// Set by the markup reference; OnPickerDateChanged uses it to close the calendar after a
        /// year or month pick.
        /// </summary>
        private MudDatePicker? _picker;
        /// <summary>
        /// Element references like this one are only filled after the first render, which is why
        /// all JS setup waits for firstRender.
        /// </summary>
        private ElementReference _checkboxWrapper;
        private ElementReference _pickerAnchor;
        private ElementReference _maskWrapper;
        /// <summary>
        /// Created once on the first render and disposed in Dispose; it goes to initMask so the JS
        /// side can call ApplyImeOnFocus.
        /// </summary>
        private Microsoft.JSInterop.DotNetObjectReference<NsDate>? _selfRef;
        /// <summary>
        /// Wait in milliseconds before ApplyImeOnFocus sets the IME mode.
        /// </summary>
        private const int ImeFocusDelayMs = 50;

        /// <summary>マスク入力欄のカレンダーアイコン（SVG）。</summary>
        private const string CalendarIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,4h-1V2h-2v2H8V2H6v2H5C3.89,4,3.01,4.9,3.01,6L3,20c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V6C21,4.9,20.1,4,19,4z M19,20 H5V10h14V20z M9,14H7v-2h2V14z M13,14h-2v-2h2V14z M17,14h-2v-2h2V14z M9,18H7v-2h2V18z M13,18h-2v-2h2V18z M17,18h-2v-2h2V18z\"/></g>";

        /// <summary>MinYear 未指定時の内部既定の下限境界（この日付を含まない）。</summary>
        private static readonly DateTime _internalMinExclusiveBoundary = new DateTime(1800, 1, 1);
        /// <summary>MaxYear 未指定時の内部既定の上限境界（この日付を含まない）。</summary>
        private static readonly DateTime _internalMaxExclusiveBoundary = new DateTime(2099, 12, 31);

        [Parameter] public string Label { get; set; } = "";
        [Parameter] public Variant Variant { get; set; } = Variant.Outlined;
        [Parameter] public string Width { get; set; } = "12rem";
        [Parameter] public string Height { get; set; } = "1.875rem";
        /// <summary>
        /// CalendarOnly turns the mask off through IsMaskEnabled, which skips both initMask and
        /// syncMask.
        /// </summary>
        [Parameter] public NsDateInputMode InputMode { get; set; } = NsDateInputMode.Both;
        [Parameter] public bool ShowJapaneseToggle { get; set; } = true;
        [Parameter] public string RequiredError { get; set; } = NsValidationMessages.Required;
        [Parameter] public string InvalidDateError { get; set; } = "有効な日付ではありません。";
        [Parameter] public string Annotation { get; set; } = "";
        /// <summary>
        /// NoControl makes ApplyImeOnFocus return at once.
        /// </summary>
        [Parameter] public ImeMode ImeMode { get; set; } = ImeMode.Off;
        [Parameter] public bool ShowErrorText { get; set; } = true;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private IAppSettingsService AppSettings { get; set; } = default!;

        /// <summary>
        /// NsDateValidationScope からカスケード供給される検証スコープ。
        /// 利用側は `<NsDateValidationScope>...<NsDate ... /></NsDateValidationScope>`
        /// のようにスコープで包むだけでよく、個別の NsDate に ref を仕込む必要がない。
        /// スコープが無い場合は null（自分を単体で検証する）。
        /// </summary>
        [CascadingParameter] private NsDateValidationScope? DateScope { get; set; }

        /// <summary>
        /// Compared against _lastValue in OnParametersSet to tell a real outside change from an
        /// echo of a value this component raised.
        /// </summary>
        [Parameter] public DateTime? Value { get; set; }
        [Parameter] public EventCallback<DateTime?> ValueChanged { get; set; }
        [Parameter] public string? Placeholder { get; set; }
        /// <summary>
        /// Copied to _isJapanese only at initialization or when it changes; the toggle edits
        /// _isJapanese directly.
        /// </summary>
        [Parameter] public bool IsJapanese { get; set; }
        [Parameter] public EventCallback<bool> IsJapaneseChanged { get; set; }
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public bool Required { get; set; }
        /// <summary>
        /// Any non-blank entry turns the field red and is listed after the internal message.
        /// </summary>
        [Parameter] public IEnumerable<string>? CustomErrorTexts { get; set; }
        [Parameter] public Color AnnotationColor { get; set; }
        /// <summary>
        /// Read only by initMask on the first render.
        /// </summary>
        [Parameter] public bool SelectAllOnFocus { get; set; }
        [Parameter] public string? Style { get; set; }
        [Parameter] public string? Class { get; set; }
        /// <summary>
        /// Drives the display format, the parse patterns, the picker's OpenTo and whether the
        /// picker closes after a pick.
        /// </summary>
        [Parameter] public NsDatePrecision Precision { get; set; }
        /// <summary>有効日付範囲の最小年（この年を含む）。null は下限なし。範囲外の入力は無効扱い。</summary>
        [Parameter] public int? MinYear { get; set; }
        /// <summary>有効日付範囲の最大年（この年を含む）。null は上限なし。範囲外の入力は無効扱い。</summary>
        [Parameter] public int? MaxYear { get; set; }
        /// <summary>範囲外入力時のエラーメッセージ。EF の DbColumnAttribute からは渡さず、固定メッセージを出す。</summary>
        [Parameter] public string? OutOfRangeError { get; set; }
        /// <summary>
        /// 実効エラーメッセージ（nullable・素子値）。これを起点に他状態が派生する唯一の真実。
        /// </summary>
        [Parameter] public EventCallback<string?> ErrorTextChanged { get; set; }

        /// <summary>
        /// テキストボックス配下へ派生して表示する外部エラー文字列。値が真んなら
        /// 真んなりエラー時の赤背景色（--ns-date-error-bg）が乗る。WinForm と同機能。
        /// </summary>
        [Parameter] public string? CustomErrorText { get; set; }

        /// <summary>
        /// マスク入力が有効かどうか（CalendarOnly or ReadOnly の場合は無効）
        /// </summary>
        private bool IsMaskEnabled => InputMode != NsDateInputMode.CalendarOnly && !ReadOnly;

        /// <summary>
        /// 外部エラー文字列があるかどうか（真んなりならエラー表示）。
        /// </summary>
        private bool HasAnyCustomError =>
            CustomErrorTexts?.Any(t => !string.IsNullOrWhiteSpace(t)) == true;

        /// <summary>
        /// NsErrorText の表示があるか（内部検証NG または 外部エラー文字列あり）。
        /// </summary>
        private bool ShowError => _isError || HasAnyCustomError;

        /// <summary>
        /// Working era flag used by formatting and parsing.
        /// </summary>
        private bool _isJapanese;
        private bool _lastIsJapanese;
        /// <summary>
        /// True whenever SetError received a non-null message, even an empty one, so the red
        /// background can show with no text.
        /// </summary>
        private bool _isError;
        private string? _lastCustomErrorText;
        /// <summary>
        /// Last value sent through ErrorTextChanged; an identical repeat is not sent again.
        /// </summary>
        private string? _lastReportedError;
        /// <summary>
        /// Set only by OnTextChanged. It makes Recompute prefer OutOfRangeError over
        /// InvalidDateError.
        /// </summary>
        private bool _isOutOfRange;          // 値が有効範囲の外にあるか

        /// <summary>
        /// Yields the internal message first, then each non-blank custom text. An empty internal
        /// message is skipped even while _isError is true.
        /// </summary>
        private IEnumerable<string> GetErrorMessages()
        {
            if (_isError && !string.IsNullOrEmpty(_msgError))
                yield return _msgError;
            if (CustomErrorTexts is not null)
                foreach (var t in CustomErrorTexts)
                    if (!string.IsNullOrWhiteSpace(t))
                        yield return t;
        }
        /// <summary>
        /// Last Value this component applied or reported. Both change handlers set it before
        /// raising ValueChanged, so the parent's echoed parameter does not reformat the text the
        /// user is typing.
        /// </summary>
        private DateTime? _lastValue;
        /// <summary>
        /// The required tint only appears when no error is shown; errors take priority.
        /// </summary>
        private bool ShowRequiredTint => Required && !ShowError;

        /// <summary>
        /// 背景色CSS カスタムプロパティ。NsDate は属性背景を自分では持たない
        /// （toggle=transparent / input=--ns-textbox-bg）ので、serial の前に入力領域
        /// .date-area（包含する NsTable の行/セル要素）へ像流れする var を貼る。
        /// エラー時は --ns-date-error-bg、必須（Required=true）かつ未エラー時は
        /// --ns-date-required-bg を供する。独立系統の --ns-date-error-bg に統一
        /// （包含する NsTable/NsTextBox のエラー背景と同じ色。LANLETRO #DA696B）。
        /// </summary>
        private string? BackgroundVarStyle =>
            ShowError
                ? "--ns-date-error-bg: #DA696B;"
                : (ShowRequiredTint ? "--ns-date-required-bg: #E1E6F2;" : null);

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // 和暦チェックボックスはタブストップではないので tabindex を -1 にする
                if (ShowJapaneseToggle)
                {
                    // The JS helper gets the wrapper element, not the checkbox itself.
                    await JS.InvokeVoidAsync("NsDateInterop.setCheckboxTabIndex", _checkboxWrapper, -1);
                }

                // マスク入力欄と picker の内部ボタンは Tab 順序から除外する
                await JS.InvokeVoidAsync("NsDateInterop.suppressTabStops", _maskWrapper, _pickerAnchor);

                // マスク入力の初期化
                if (IsMaskEnabled)
                {
                    // （DotNetObjectReference は OnAfterRenderAsync の初回で生成し、以降は再利用する。
                    //   フォーカスのたびに生成するとリークするため）
                    _selfRef ??= Microsoft.JSInterop.DotNetObjectReference.Create(this);
                    // Sends the current text, era flag, precision name, select-on-focus flag and
                    // the callback reference.
                    await JS.InvokeVoidAsync(
                        "NsDateInterop.initMask",
                        _maskWrapper,
                        _displayText,
                        _isJapanese,
                        Precision.ToString(),
                        SelectAllOnFocus,
                        _selfRef);
                }

                // picker の文字拡大をアプリ倍率で相殺する（常時オン）
                await ApplyPickerScaleAsync();
            }
            else if (IsMaskEnabled)
            {
                // 和暦/西暦の切り替えなど、マスク有効な状態で再描画された場合はマスクを同期する
                await JS.InvokeVoidAsync(
                    "NsDateInterop.syncMask",
                    _maskWrapper,
                    _displayText,
                    _isJapanese,
                    Precision.ToString());
            }
        }

        /// <summary>picker をアプリ倍率で相殺する CSS カスタムプロパティ（--ns-scale）を注入する（常時オン）。</summary>
        private async Task ApplyPickerScaleAsync()
        {
            // Reads CurrentScale at call time, so every call sends the latest scale.
            await JS.InvokeVoidAsync("NsDateInterop.applyScale", AppSettings.CurrentScale);
        }

        /// <summary>シングルトン変更を受けて、表示中の各行の picker へ補正式を再注入する。</summary>
        private void OnAppSettingsChanged(object? sender, PropertyChangedEventArgs e)
        {
            // CurrentScale を含め全変更を購読しているため、倍率以外の変更にも反応しうる。
            // 無料の DOM 書き込みで全 picker を走査するだけなので PropertyName の絞り込みは行わない。
            _ = InvokeAsync(ApplyPickerScaleAsync);
        }

        /// <summary>
        /// Undoes each registration made in OnInitialized and OnAfterRenderAsync.
        /// </summary>
        public void Dispose()
        {
            DateScope?.Unregister(this);
            // Without this, the settings service would keep a handler pointing at this disposed
            // component.
            AppSettings.PropertyChanged -= OnAppSettingsChanged;
            _selfRef?.Dispose();
        }

        // ===================================================================
        // IME 制御メソッド
        // マスク入力欄のフォーカス時に JS 側から呼ばれる。
        // ===================================================================

        [JSInvokable]
        public async Task ApplyImeOnFocus()
        {
            // Read-only fields and NoControl mode leave the IME alone.
            if (ReadOnly || ImeMode == ImeMode.NoControl) return;

            // フォーカスが確定するのを待ってから IME を制御する
            await Task.Delay(ImeFocusDelayMs);

            // IME モードを設定
            ImeHelper.SetImeMode(ImeMode);

            // マウスクリック由来の再フォーカスで起動された IME を取りこぼさないよう再適用（フォーカスが残っていれば）
            await ImeMouseRefocusHelper.ReapplyAfterMouseFocusAsync(JS, ImeMode, () =>
                JS.InvokeAsync<bool>("NsTextBoxFocus.isFocusedWithin", _maskWrapper).AsTask());
        }

        /// <summary>
        /// Registers with the scope, subscribes to settings and builds the first display state
        /// before the first render.
        /// </summary>
        protected override void OnInitialized()
        {
            // 単体使用時はスコープがカスケードされていないので（null）、何もしない。
            DateScope?.Register(this);

            AppSettings.PropertyChanged += OnAppSettingsChanged;
            // For example, with Style null and the default sizes, _inputStyle becomes
            // "width:12rem; height:1.875rem;". It is built only here, and OnParametersSet does not
            // rebuild it.
            string w = Style ?? "";
            if (!string.IsNullOrEmpty(Width)) w += $" width:{Width};";
            if (!string.IsNullOrEmpty(Height)) w += $" height:{Height};";
            _inputStyle = w.Trim();
            _isJapanese = IsJapanese;
            _lastIsJapanese = IsJapanese;
            _displayText = FormatDate(Value);
            _lastValue = Value;
            _lastCustomErrorText = CustomErrorText;
            // Without a custom error, SetError is not run, so the component starts with no error
            // and reports nothing.
            if (!string.IsNullOrEmpty(CustomErrorText)) Recompute();
        }

        /// <summary>
        /// Each of the three checks runs on its own, so a render that changes several parameters
        /// updates all of them.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Value or IsJapanese が外部から変わったら表示を同期。
            if (Value != _lastValue)
            {
                _displayText = FormatDate(Value);
                _lastValue = Value;
                // A new valid value or an empty display clears the latch so a stale error
                // disappears. An out-of-range parent value formats to "" and so also clears it.
                if (HasValidValue || !_displayText.Any(char.IsDigit))
                    _errorLatched = false;
                Recompute();
            }
            if (IsJapanese != _lastIsJapanese)
            {
                _lastIsJapanese = IsJapanese;
                _isJapanese = IsJapanese;
                // Reformats after the era switch; if Value also changed, this overwrites the text
                // formatted above with the old era.
                _displayText = FormatDate(Value);
            }
            // Only a change to the single CustomErrorText triggers Recompute; CustomErrorTexts
            // only affects display.
            if (CustomErrorText != _lastCustomErrorText)
            {
                _lastCustomErrorText = CustomErrorText;
                Recompute();
            }
        }


        // ===================================================================
        // 日付フォーマット
        // ===================================================================

        /// <summary>
        /// 下限境界以下（有効範囲より前）か。
        /// </summary>
        private bool IsBelowMin(DateTime d)
        {
            // For example, MinYear 2000 gives a boundary of 1999/12/31; that date and anything
            // earlier count as below range.
            if (_minExclusiveBoundary is { } minEx) return d <= minEx;
            return false;
        }

        private bool IsAboveMax(DateTime d)
        {
            // For example, MaxYear 2030 gives 2031/01/01, so 2030/12/31 is still valid.
            if (_maxExclusiveBoundary is { } maxEx) return d >= maxEx;
            return false;
        }

        /// <summary>
        /// NsDate が内部で保持する下限／上限の生境界値（nullable、この日付を含まない）。
        /// MinYear / MaxYear がセットされていればそれから算出し（DateTime の限界年なら null＝境界なし）、
        /// それ以外は _internalMinExclusiveBoundary / _internalMaxExclusiveBoundary を使う。
        /// </summary>
        private DateTime? _minExclusiveBoundary
        {
            get
            {
                // MinYear of 1 or less returns null, which means no lower bound at all.
                if (MinYear.HasValue)
                    return MinYear.Value > DateTime.MinValue.Year
                        ? new DateTime(MinYear.Value, 1, 1).AddDays(-1)
                        : null;
                // Without MinYear the fixed boundary applies, and a date equal to it counts as
                // below range.
                return _internalMinExclusiveBoundary;
            }
        }

        private DateTime? _maxExclusiveBoundary
        {
            get
            {
                // MaxYear of 9999 or more returns null, so there is no upper bound.
                if (MaxYear.HasValue)
                    return MaxYear.Value < DateTime.MaxValue.Year
                        ? new DateTime(MaxYear.Value, 12, 31).AddDays(1)
                        : null;
                return _internalMaxExclusiveBoundary;
            }
        }


        /// <summary>
        /// Value と Precision から表示文字列を生成する
        /// </summary>
        private string FormatDate(DateTime? dt)
        {
            if (dt == null) return "";
            // 範囲外の値は無効として扱い、マスクを空表示にする
            //（値の有効性は Recompute で検証し、範囲外は OutOfRangeError をマスク下に出す）
            if (IsBelowMin(dt.Value) || IsAboveMax(dt.Value)) return "";
            return _isJapanese ? FormatJapanese(dt.Value) : FormatGregorian(dt.Value);
        }

        /// <summary>
        /// MudDatePicker に範囲外の値を渡さないためのフェンシング。
        /// 値が無いか有効範囲外なら picker には null を渡す。
        /// </summary>
        private DateTime? PickerDate => (Value is null || IsBelowMin(Value.Value) || IsAboveMax(Value.Value)) ? null : Value;

        /// <summary>
        /// 西暦表示（例: 2024/06/20、Precision により粒度を切り詰め）
        /// </summary>
        private string FormatGregorian(DateTime dt) => Precision switch
        {
            NsDatePrecision.YearMonth => dt.ToString("yyyy/MM"),
            NsDatePrecision.Year => dt.ToString("yyyy"),
            _ => dt.ToString("yyyy/MM/dd"),
        };

        /// <summary>
        /// 和暦表示（例: 令和06年06月20日、Precision により粒度を切り詰め）
        /// </summary>
        private string FormatJapanese(DateTime dt)
        {
            // A new calendar and culture are built on every call; the era name comes from the
            // ja-JP format info tied to that calendar.
            var jc = new JapaneseCalendar();
            var ci = new CultureInfo("ja-JP");
            ci.DateTimeFormat.Calendar = jc;
            int era = jc.GetEra(dt);
            string eraName = ci.DateTimeFormat.GetEraName(era);
            int jYear = jc.GetYear(dt);
            int month = jc.GetMonth(dt);
            int day = jc.GetDayOfMonth(dt);
            // Years, months and days are padded to two digits; for example, era year 6 with Year
            // precision gives the era name followed by 06年.
            return Precision switch
            {
                NsDatePrecision.YearMonth => $"{eraName}{jYear:D2}年{month:D2}月",
                NsDatePrecision.Year => $"{eraName}{jYear:D2}年",
                _ => $"{eraName}{jYear:D2}年{month:D2}月{day:D2}日",
            };
        }

        /// <summary>
        /// Precision から picker の初期表示モード（カレンダーを開く先の粒度）。
        /// </summary>
        private OpenTo CurrentOpenTo => Precision switch
        {
            NsDatePrecision.YearMonth => OpenTo.Month,
            NsDatePrecision.Year => OpenTo.Year,
            _ => OpenTo.Date,
        };


        /// <summary>
        /// カレンダーで日付を選択した時の処理
        /// </summary>
        private async Task OnPickerDateChanged(DateTime? dt)
        {
            // 変化なしなら短絡。MudBlazor 8 は picker の ShowCalendar() で
            // InternalDate を再代入し、値が同じでも DateChanged を射する。それを受けて
            // picker を閉じると「開こうとしても開かない」無限ループになる。
            if (dt == _lastValue) return;
            Value = dt;
            _lastValue = dt;
            _displayText = FormatDate(dt);
            // 年月・年選択では選択後に閉じ、日選択では開いたままにする。
            if (Precision != NsDatePrecision.YearMonthDay) await _picker!.CloseAsync(false);
            await ValueChanged.InvokeAsync(dt);
            // Runs after the callback so the error reflects the new value.
            Recompute();
        }

        /// <summary>
        /// マスク入力（テキスト）が変更された時の処理
        /// </summary>
        private async Task OnTextChanged(string text)
        {
            // The raw text is kept even when it does not parse, so partial input stays visible.
            _displayText = text;
            DateTime? parsed = TryParseDate(text);
            // 形式として解釈できても、NsDate の有効範囲（MinYear/MaxYear）外なら無効値（null）扱い
            _isOutOfRange = false;
            // For example, with MinYear 2000, typing 1999/12/31 parses but becomes null here with
            // _isOutOfRange set.
            if (parsed.HasValue && (IsBelowMin(parsed.Value) || IsAboveMax(parsed.Value)))
            {
                _isOutOfRange = true;
                parsed = null;
            }
            // Incomplete typing after a valid date raises null once; further incomplete keystrokes
            // raise nothing because _lastValue is already null.
            if (parsed != _lastValue)
            {
                Value = parsed;
                _lastValue = parsed;
                await ValueChanged.InvokeAsync(parsed);
            }
            // ユーザーが修正して新規有効値／空欄になったら旧エラーをクリアする
            if (HasValidValue || !_displayText.Any(char.IsDigit))
                _errorLatched = false;
            // Before blur or submit sets the latch, this only clears errors or shows
            // CustomErrorText, so typing never turns the field red.
            Recompute();
        }

        /// <summary>
        /// 和暦⇔カレンダーチェックボックスが切り替わった時の処理
        /// </summary>
        private void OnCalendarModeChanged(bool isJapanese)
        {
            // Only the display changes; Value stays the same date in either era.
            _isJapanese = isJapanese;
            _displayText = FormatDate(Value);
        }

        /// <summary>
        /// マスク入力文字列から DateTime を解析する（Precision に対応）
        /// </summary>
        private DateTime? TryParseDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            // Text containing an underscore returns null before any parsing is tried.
            if (text.Contains('_')) return null;

            if (_isJapanese)
            {
                var ci = new CultureInfo("ja-JP");
                ci.DateTimeFormat.Calendar = new JapaneseCalendar();
                // The three patterns accept the era name followed by the year with one digit, with
                // a space, or padded to two digits.
                string[] formats = Precision switch
                {
                    NsDatePrecision.YearMonth => new[] { "ggy年MM月", "gg y年MM月", "ggyy年MM月" },
                    NsDatePrecision.Year => new[] { "ggy年", "gg y年", "ggyy年" },
                    _ => new[] { "ggy年MM月dd日", "gg y年MM月dd日", "ggyy年MM月dd日" },
                };
                if (DateTime.TryParseExact(text, formats, ci, DateTimeStyles.None, out var jdt))
                    return jdt;
            }
            else
            {
                // For example, "2024/06/20", "2024-06-20" and "20240620" all give 2024-06-20. With
                // YearMonth, "2024/06" gives 2024-06-01, and with Year, "2024" gives 2024-01-01.
                string[] formats = Precision switch
                {
                    NsDatePrecision.YearMonth => new[] { "yyyy/MM", "yyyy-MM" },
                    NsDatePrecision.Year => new[] { "yyyy" },
                    _ => new[] { "yyyy/MM/dd", "yyyy-MM-dd", "yyyyMMdd" },
                };
                if (DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out var gdt))
                    return gdt;
            }
            return null;
        }


        /// <summary>
        /// Message from the last SetError call, or "" when there is none.
        /// </summary>
        private string _msgError = "";
        private string _inputStyle = "";
        private readonly CultureInfo _jaJpCulture = new CultureInfo("ja-JP");
        /// <summary>
        /// Set by blur or submit and cleared when a valid or empty value arrives. Recompute shows
        /// the required and invalid errors only while it is set.
        /// </summary>
        private bool _errorLatched;

        /// <summary>
        /// マスクに有効な日付が入っているか（空・未入力の一部を含む＝false）。
        /// </summary>
        private bool HasValidValue =>
            Value.HasValue && !IsBelowMin(Value.Value) && !IsAboveMax(Value.Value);

        /// <summary>
        /// 年月日のうち「一部のみ入力」状態か。数字が 1 文字以上あるのに
        /// Value が確定できない＝未完成（例: 2020/06 や 2020）。
        /// 完全未入力（数字なし）は対象外。
        /// </summary>
        internal bool IsIncomplete =>
            !Disabled && !ReadOnly && _displayText.Any(char.IsDigit) && !HasValidValue;

        /// <summary>
        /// 必須かつ完全未入力（数字が 1 つも無く値もない）か。欠損判定。
        /// </summary>
        internal bool IsRequiredMissing =>
            !Disabled && !ReadOnly && Required && !_displayText.Any(char.IsDigit);

        /// <summary>
        /// 送信ボタン押下時に呼ぶ。このコンポーネントを検証状態にし（前回のエラーメッセージを
        /// 消して再評価）、まだ無効なら（未完成入力を含む）true。<paramref name="includeRequired"/>
        /// が true のとき（社内システムで入力欄が残っていてはバリデーションに引っかかるため、未入力
        /// のまま送信させない判定モード）は必須未入力もエラーにする。
        /// </summary>
        internal bool ValidateForSubmit(bool includeRequired = false)
        {
            // Sets the latch first so Recompute shows required or invalid errors at once, without
            // waiting for a blur.
            _errorLatched = true;
            Recompute();
            StateHasChanged();
            // Out-of-range or partial text counts as incomplete, because it has digits and no
            // valid Value. A missing required value only counts when includeRequired is true.
            return IsIncomplete || (includeRequired && IsRequiredMissing);
        }

        /// <summary>
        /// 先頭のマスク入力欄へキーボードフォーカスを移す。
        /// </summary>
        internal ValueTask FocusAsync() =>
            JS.InvokeVoidAsync("nsForm.focusFirst", _maskWrapper, "input");

        /// <summary>
        /// The interface members forward to the internal methods, so the scope and direct callers
        /// share the same logic.
        /// </summary>
        bool INsDateValidationParticipant.ValidateForSubmit(bool includeRequired) => ValidateForSubmit(includeRequired);

        ValueTask INsDateValidationParticipant.FocusAsync() => FocusAsync();

        // フォーカスが外れたらエラーをラッチして再評価する。
        private void OnMaskBlur()
        {
            // Leaving the mask starts showing validation errors for the text now in it.
            _errorLatched = true;
            Recompute();
        }

        /// <summary>
        /// 入力の評価結果を実効エラーへ反映する。優先度は
        ///   1. ラッチ済みかつ必須で完全未入力 → RequiredError
        ///   2. ラッチ済みだが形式不正・不完全・範囲外 → 範囲外かつ OutOfRangeError 指定ありならそれ、
        ///      それ以外は InvalidDateError（赤）
        ///   3. 外部文字列あり → その値（赤）
        ///   4. それ以外 → null
        /// ラッチは送信・blur で立つ。ラッチ前のキー入力中は赤くしない。
        /// </summary>
        private void Recompute()
        {
            // Empty means no digits at all, so an unfilled mask still counts as empty.
            bool empty = !_displayText.Any(char.IsDigit);

            // For example, with Required set, the latch on and no digits, RequiredError wins even
            // when CustomErrorText is set; digits with no valid value give InvalidDateError, or
            // OutOfRangeError if one was given and the input was out of range.
            if (_errorLatched && IsRequiredMissing)
                SetError(RequiredError);
            else if (_errorLatched && !empty && !HasValidValue)
                SetError(_isOutOfRange && OutOfRangeError is not null ? OutOfRangeError : InvalidDateError);
            else if (!string.IsNullOrEmpty(CustomErrorText))
                SetError(CustomErrorText);
            else
                SetError(null);
        }

        /// <summary>
        /// 実効エラーを確定し、値が変化した時だけ ErrorTextChanged を射する。
        /// null は「エラーなし」を表す正式値（空文字列は null として通知する）。
        /// </summary>
        private void SetError(string? message)
        {
            // An empty message still marks an error here but is reported as null below.
            _isError = message is not null;
            _msgError = message ?? "";
            string? value = string.IsNullOrEmpty(message) ? null : message;
            // A repeat of the last reported value raises no callback.
            if (value == _lastReportedError) return;
            _lastReportedError = value;
            if (ErrorTextChanged.HasDelegate)
                _ = ErrorTextChanged.InvokeAsync(value);
        }
    }
}
