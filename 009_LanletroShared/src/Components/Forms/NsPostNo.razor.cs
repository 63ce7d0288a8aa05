/*
 * A two-box postal-code input that splits a 7-digit string into a 3-digit box and a 4-digit box,
 * with a search button beside them. When the incoming Value differs from the last value seen, it
 * is re-split into _seg. Each box edit is redistributed across _seg, joined back together and
 * pushed out through ValueChanged, and then focus moves to the right box. Focus entering and
 * leaving the whole group is tracked with focusin/focusout plus a JS check, and this drives the
 * required error. GetErrorMessages feeds both the error text under the group and the error frame
 * on each box.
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
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Components.Forms
{
    public class NsPostNo : ComponentBase
    {
        /*
         * 郵便番号（3 桁 + 4 桁）の入力コンポーネント（検索ボタン付き）。
         * NsTextBox を 2 個並べ、各セグメントは桁数ぶんの幅で描く。入力は数字のみ。
         * 7 桁揃うと OnInputCompleted を発火する。Alt+F または検索ボタンで OnSearch を発火する。
         */
        [Microsoft.AspNetCore.Components.Parameter] public string Value { get; set; }
        [Microsoft.AspNetCore.Components.Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Microsoft.AspNetCore.Components.Parameter] public bool ReadOnly { get; set; }
        [Microsoft.AspNetCore.Components.Parameter] public bool Disabled { get; set; }
        [Microsoft.AspNetCore.Components.Parameter] public bool Required { get; set; }
        /// <summary>
        /// When Tooltip is null or empty, the group is rendered without the MudTooltip wrapper.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter] public string Tooltip { get; set; } = UiText.DigitsTip(7);
        [Microsoft.AspNetCore.Components.Parameter] public string FieldName { get; set; }
        [Microsoft.AspNetCore.Components.Parameter] public string Annotation { get; set; }
        [Microsoft.AspNetCore.Components.Parameter] public bool SearchDisabled { get; set; }
        [Microsoft.AspNetCore.Components.Parameter] public string SearchText { get; set; } = "検索";
        [Microsoft.AspNetCore.Components.Parameter] public EventCallback OnSearch { get; set; }

        /// <summary>エラー上書き</summary>
        [Microsoft.AspNetCore.Components.Parameter] public IEnumerable<string> CustomErrorTexts { get; set; }

        /// <summary>未入力時の主エラーを Required のみに絞る</summary>
        [Microsoft.AspNetCore.Components.Parameter] public bool CollapseErrors { get; set; }

        /// <summary>7 桁揃った時に親へ伝える</summary>
        [Microsoft.AspNetCore.Components.Parameter] public EventCallback OnInputCompleted { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public EventCallback<FocusEventArgs> OnGroupFocusIn { get; set; }
        [Microsoft.AspNetCore.Components.Parameter] public EventCallback<FocusEventArgs> OnGroupFocusOut { get; set; }

        [Inject] private IJSRuntime JS { get; set; }

        /// <summary>
        /// Current digits of each box, kept in the same order as _lens; its length of 2 drives
        /// every segment loop.
        /// </summary>
        private readonly string[] _seg = { "", "" };
        /// <summary>
        /// Filled by reference capture during rendering, so entries are null until the first
        /// render; every use checks for null first.
        /// </summary>
        private readonly NsTextBox[] _refs = new NsTextBox[2];
        /// <summary>
        /// The last Value either received or committed; comparing against it stops OnParametersSet
        /// from re-splitting when the parent binding echoes back the value this component just
        /// sent.
        /// </summary>
        private string _lastValue;
        /// <summary>
        /// Makes OnGroupFocusIn fire once when focus enters the group, not again when focus moves
        /// from one box to the other.
        /// </summary>
        private bool _groupFocused;
        /// <summary>
        /// Set on group focus-out while Required and empty; cleared by every commit, even one that
        /// leaves the boxes empty.
        /// </summary>
        private bool _requiredError;
        /// <summary>
        /// Index of the box rendered with Highlight off, or -1 for none; set by a key-driven move
        /// and reset by typing or by group focus-out.
        /// </summary>
        private int _noHighlightIndex = -1;

        private ElementReference _containerRef;

        /// <summary>セグメント箱の長さ（桁数）配列。[0] が 3 桁箱、[1] が 4 桁箱</summary>
        private static readonly int[] _lens = { 3, 4 };

        /// <summary>セグメント箱ごとの MaxLength 配列</summary>
        private static readonly int[] _maxLens = Enumerable.Range(0, _lens.Length).Select(i => NsSegmentMaxLength.From(_lens, i) ?? _lens[i]).ToArray();

        /// <summary>
        /// Only non-empty texts count, so a collection of empty strings adds no error.
        /// </summary>
        private bool HasAnyCustomError =>
            CustomErrorTexts is not null && CustomErrorTexts.Any(t => !string.IsNullOrEmpty(t));

        private bool IsEmpty => string.IsNullOrEmpty(_seg[0]) && string.IsNullOrEmpty(_seg[1]);

        /// <summary>
        /// セグメント箱のエラー枠用の標識。先頭のエラーメッセージ、無ければ null。
        /// </summary>
        private string SegmentErrorMarker =>
            GetErrorMessages().FirstOrDefault(t => !string.IsNullOrEmpty(t));

        /// <summary>
        /// Lays out a column: the box group (wrapped in a tooltip or not), then the merged error
        /// text, then an optional annotation caption. Each branch uses its own sequence numbers so
        /// the diff stays stable when Tooltip or Annotation toggles.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:inline-flex; flex-direction:column; min-width:0;");
            // focusin and focusout bubble, so this outer div sees focus changes from either box
            // and from the button.
            builder.AddAttribute(2, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, OnGroupFocusInInternal));
            builder.AddAttribute(3, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnGroupFocusOutInternal));
            // The captured element is what the JS focus-within check examines on focus-out.
            builder.AddElementReferenceCapture(4, r => _containerRef = r);

            if (!string.IsNullOrEmpty(Tooltip))
            {
                builder.OpenComponent<MudTooltip>(5);
                builder.AddComponentParameter(6, "Text", Tooltip);
                builder.AddComponentParameter(7, "Placement", Placement.Start);
                builder.AddComponentParameter(8, "Inline", false);
                builder.AddComponentParameter(9, "ShowOnFocus", false);
                builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(inner => inner.AddContent(11, GroupContent)));
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(12, GroupContent);
            }

            builder.OpenComponent<NsErrorText>(13);
            builder.AddComponentParameter(14, "Messages", GetErrorMessages());
            builder.AddComponentParameter(15, "Collapse", CollapseErrors);
            builder.CloseComponent();

            if (!string.IsNullOrEmpty(Annotation))
            {
                builder.OpenComponent<NsLabel>(16);
                builder.AddComponentParameter(17, "Typo", Typo.caption);
                builder.AddComponentParameter(18, "Text", Annotation);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>3 桁箱・区切り・4 桁箱・検索ボタンの並び</summary>
        private RenderFragment GroupContent => builder =>
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "ns-postno-group");
            builder.AddAttribute(22, "style", "display:inline-flex; align-items:center;");
            // Placed on the group div so Alt+F works whichever box holds focus.
            builder.AddAttribute(23, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnPickerKeyDown));

            builder.OpenElement(24, "span");
            // Only the first box's wrapper carries the field name; display:contents keeps the span
            // out of the flex layout.
            builder.AddAttribute(25, "data-ns-field", FieldName);
            builder.AddAttribute(26, "style", "display:contents");
            builder.OpenComponent<NsTextBox>(27);
            builder.AddComponentParameter(28, "Value", _seg[0]);
            builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, v => OnSegChanged(0, v)));
            builder.AddComponentParameter(30, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnSegKeyDown(0, e)));
            builder.AddComponentParameter(31, "Highlight", _noHighlightIndex != 0);
            builder.AddComponentParameter(32, "MaxLength", _maxLens[0]);
            builder.AddComponentParameter(33, "WidthDigits", (int?)_lens[0]);
            builder.AddComponentParameter(34, "ImeMode", ImeMode.Off);
            builder.AddComponentParameter(35, "DigitsOnly", true);
            builder.AddComponentParameter(36, "ReadOnly", ReadOnly);
            builder.AddComponentParameter(37, "Disabled", Disabled);
            builder.AddComponentParameter(38, "Required", Required);
            // Each box gets only a marker for its frame; the required message is handled at group
            // level (GroupOwnsRequired) and shown once below the group.
            builder.AddComponentParameter(39, "CustomErrorText", SegmentErrorMarker);
            builder.AddComponentParameter(40, "HideErrorText", true);
            builder.AddComponentParameter(41, "GroupOwnsRequired", true);
            builder.AddComponentReferenceCapture(42, r => _refs[0] = (NsTextBox)r);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<MudText>(43);
            builder.AddComponentParameter(44, "Typo", Typo.body2);
            builder.AddComponentParameter(45, "Style", "margin:0 0.35rem; user-select:none;");
            builder.AddComponentParameter(46, "ChildContent", (RenderFragment)(inner => inner.AddContent(47, "-")));
            builder.CloseComponent();

            builder.OpenComponent<NsTextBox>(48);
            builder.AddComponentParameter(49, "Value", _seg[1]);
            builder.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<string>(this, v => OnSegChanged(1, v)));
            builder.AddComponentParameter(51, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnSegKeyDown(1, e)));
            builder.AddComponentParameter(52, "Highlight", _noHighlightIndex != 1);
            builder.AddComponentParameter(53, "MaxLength", _maxLens[1]);
            builder.AddComponentParameter(54, "WidthDigits", (int?)_lens[1]);
            builder.AddComponentParameter(55, "ImeMode", ImeMode.Off);
            builder.AddComponentParameter(56, "DigitsOnly", true);
            builder.AddComponentParameter(57, "ReadOnly", ReadOnly);
            builder.AddComponentParameter(58, "Disabled", Disabled);
            builder.AddComponentParameter(59, "Required", Required);
            builder.AddComponentParameter(60, "CustomErrorText", SegmentErrorMarker);
            builder.AddComponentParameter(61, "HideErrorText", true);
            builder.AddComponentParameter(62, "GroupOwnsRequired", true);
            builder.AddComponentReferenceCapture(63, r => _refs[1] = (NsTextBox)r);
            builder.CloseComponent();

            // ボタン押下でセグメントからフォーカスを奪わない
            builder.OpenElement(64, "span");
            // Because focus never leaves the box, clicking search raises no group focus-out and so
            // does not trigger the required check.
            builder.AddEventPreventDefaultAttribute(65, "onmousedown", true);
            builder.AddAttribute(66, "style", "display:contents");
            builder.OpenComponent<NsButton>(67);
            builder.AddComponentParameter(68, "Text", SearchText);
            builder.AddComponentParameter(69, "Variant", Variant.Filled);
            builder.AddComponentParameter(70, "Color", Color.Primary);
            builder.AddComponentParameter(71, "ButtonType", ButtonType.Button);
            // The button follows the same three flags that block Alt+F in OnPickerKeyDown.
            builder.AddComponentParameter(72, "Disabled", Disabled || ReadOnly || SearchDisabled);
            builder.AddComponentParameter(73, "Class", "ns-postno-btn ns-enter-nav-skip");
            builder.AddComponentParameter(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSearch.InvokeAsync()));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        };

        protected override void OnParametersSet()
        {
            // Re-splitting only on a real change keeps a half-typed box, such as "12" in the first
            // box, from being overwritten by a parent re-render.
            if (Value != _lastValue)
            {
                _lastValue = Value;
                SplitIntoSegments(Value);
            }
        }

        /// <summary>文字列を 3 + 4 桁に切る</summary>
        private void SplitIntoSegments(string value)
        {
            // The digits fill the boxes in order, for example "12345" gives "123" in the first
            // box, leaving start at 3, then min(4, 5-3)=2 gives "45". With "12345678", the "8"
            // left over after 3+4 digits is dropped.
            var digits = PostalCode.DigitsOnly(value);
            var start = 0;
            for (var i = 0; i < _seg.Length; i++)
            {
                // Math.Max keeps take at zero once the digits run out, so the later boxes become
                // "" and never get an out-of-range Substring.
                var take = Math.Min(_lens[i], Math.Max(0, digits.Length - start));
                _seg[i] = take > 0 ? digits.Substring(start, take) : "";
                start += take;
            }
        }

        private async Task OnSegKeyDown(int index, KeyboardEventArgs e)
        {
            // Keys neither change the value nor move focus while the input is disabled or
            // read-only.
            if (Disabled || ReadOnly) return;

            // A null result means this key needs no segment move, so the value and focus stay as
            // they are.
            var move = NsSegmentBackspace.Resolve(e, index, _seg);
            if (move is null) return;

            // 先に値を更新して確定する
            _seg[move.Value.TargetIndex] = move.Value.TargetValue;
            // The target box is drawn without Highlight after the move, until typing or group
            // focus-out clears the index.
            _noHighlightIndex = move.Value.TargetIndex;
            // The value is committed before focus moves, so the parent already has the new value
            // when the focus change happens.
            await CommitValueAsync();

            await FocusSegmentAsync(move.Value.TargetIndex);
        }

        private async Task OnSegChanged(int index, string raw)
        {
            var digits = PostalCode.DigitsOnly(raw);

            // Any typed input turns highlighting back on for every box.
            _noHighlightIndex = -1;

            // 箱ごとの桁数（_lens[i]）を超えた剰余を、後続セグメントへ配分する
            var next = NsSegmentDistribute.Distribute(_lens, _seg, index, digits);
            for (var k = 0; k < _seg.Length; k++)
            {
                // Null entries from Distribute become "", so string.Concat and IsEmpty see an
                // empty box rather than a missing one.
                _seg[k] = next[k] ?? "";
            }
            // The landing box is computed from the same inputs as the distribution, so focus
            // follows wherever the overflow digits went.
            var landedIndex = NsSegmentDistribute.LandingIndex(_lens, index, digits);

            // 先に値を更新して確定する
            await CommitValueAsync();

            // committed 値が箱値と食い違うときだけ DOM 値を同期する
            if (next[index] != digits && _refs[index] is not null)
            {
                await _refs[index].SyncDomValueAsync(next[index]);
            }

            if (digits.Length <= _lens[index])
            {
                // きっかり最大長ならフォーカスを次セグメントへ送る
                if (digits.Length == _lens[index] && index < _seg.Length - 1)
                {
                    await FocusSegmentAsync(index + 1);
                }
            }
            else
            {
                // あふれた桁の着地箱へ移る
                await FocusSegmentAsync(landedIndex);
            }

            // 7 桁揃ったら親ページへ伝える
            if (landedIndex == _seg.Length - 1 && string.Concat(_seg).Length == 7)
            {
                await OnInputCompleted.InvokeAsync();
            }
        }

        /// <summary>
        /// Sets Value and _lastValue locally as well, so this render and the next OnParametersSet
        /// agree with what was sent, and the parent's echo of the same value does not re-split the
        /// boxes.
        /// </summary>
        private Task CommitValueAsync()
        {
            var committed = string.Concat(_seg);
            _lastValue = committed;
            Value = committed;
            _requiredError = false;
            return ValueChanged.InvokeAsync(committed);
        }

        // ===== グループ焦点 =====
        private async Task OnGroupFocusInInternal(FocusEventArgs e)
        {
            // Focus moving between the two boxes raises focusin again; the flag turns those
            // repeats into one group-level event.
            if (_groupFocused) return;
            _groupFocused = true;
            await OnGroupFocusIn.InvokeAsync(e);
        }

        private async Task OnGroupFocusOutInternal(FocusEventArgs e)
        {
            // The short wait lets focus settle on its new element before the JS check, because
            // moving between boxes raises focusout first and focusin after it.
            await Task.Delay(50);
            bool within;
            try
            {
                within = await JS.InvokeAsync<bool>("NsTextBoxFocus.isFocusedWithin", _containerRef);
            }
            catch
            {
                // If the JS call fails, the flag is only reset, and neither the required error nor
                // OnGroupFocusOut is raised.
                _groupFocused = false;
                return;
            }
            // If focus is still inside the container, this was only a move between children and
            // nothing is reported.
            if (within) return;
            if (!_groupFocused) return;

            _groupFocused = false;
            _noHighlightIndex = -1;

            // The required error is raised only when focus actually leaves the group with both
            // boxes empty, so it never appears while the user is moving between boxes.
            if (Required && IsEmpty)
            {
                _requiredError = true;
                StateHasChanged();
            }
            await OnGroupFocusOut.InvokeAsync(e);
        }

        private async Task OnPickerKeyDown(KeyboardEventArgs e)
        {
            // SearchDisabled blocks the shortcut as well as the button.
            if (Disabled || ReadOnly || SearchDisabled) return;
            // Alt+F で検索
            var alt = e.AltKey && !e.CtrlKey && !e.MetaKey;
            if (alt && (e.Code == "KeyF" || e.Key == "f" || e.Key == "F"))
            {
                await OnSearch.InvokeAsync();
            }
        }

        /// <summary>
        /// 表示するエラーメッセージ
        /// </summary>
        private IEnumerable<string> GetErrorMessages()
        {
            // The required message shows only when Required and empty, and only after a focus-out
            // flag or alongside a non-empty custom error.
            var squares = Required && IsEmpty && (_requiredError || HasAnyCustomError);

            // With collapsing on, for example CollapseErrors, Required, empty boxes and custom
            // ["X"]: squares is true, so only the Required message is yielded and "X" is hidden.
            if (CollapseErrors && Required && IsEmpty)
            {
                if (squares)
                {
                    yield return NsValidationMessages.Required;
                }
                yield break;
            }

            // Removes duplicates, so a custom text equal to the Required message, or repeated
            // custom texts, appear only once, in first-seen order.
            var seen = new System.Collections.Generic.HashSet<string>();
            if (squares && seen.Add(NsValidationMessages.Required))
            {
                yield return NsValidationMessages.Required;
            }
            if (CustomErrorTexts is not null)
            {
                foreach (var t in CustomErrorTexts)
                {
                    if (!string.IsNullOrEmpty(t) && seen.Add(t))
                    {
                        yield return t;
                    }
                }
            }
        }

        /// <summary>親画面からの呼び出し用（先頭セグメントへフォーカス）</summary>
        public Task FocusAsync() => FocusSegmentAsync(0);

        /// <summary>
        /// Does nothing when the box has not yet been rendered and so has no captured reference.
        /// </summary>
        private async Task FocusSegmentAsync(int index)
        {
            var box = _refs[index];
            if (box is not null)
            {
                await box.FocusAsync();
            }
        }
    }
}
