/*
 * Edits a 13-digit number as four text cells of 1, 4, 4 and 4 digits and keeps them in step with
 * the bound Value. An incoming Value is reduced to its digits and split across the cells. Each
 * edit or boundary key goes through the shared segment helpers, writes the cells back, joins them
 * into Value and raises ValueChanged. While typing, the check digit is tested only once all 13
 * digits are present. A stricter test that also flags incomplete input runs when focus leaves the
 * whole group, and the render pass reads the cells, the highlight flag and the error text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using System.Linq;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// 法人番号入力用の4分割グループコンポーネント.
/// 各セルの桁数は 1-4-4-4（計 13 桁）。
/// 4分割された各セルは NsTextBox を内部に持ち、入力/キー操作でセル間を移動する。
/// </summary>
public class NsCorporateNumber : ComponentBase
{
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool ReadOnly { get; set; }

    /// <summary>先頭セルの span に付ける data-ns-field 属性値。</summary>
    [Parameter] public string? FieldName { get; set; }

    /// <summary>
    /// 4 セルの桁数 (1-4-4-4)。
    /// </summary>
    private static readonly int[] _lens = [1, 4, 4, 4];

    /// <summary>
    /// Per-cell input limit: the helper's result for each cell, or the cell's fixed digit count
    /// when the helper returns null.
    /// </summary>
    private static readonly int[] _maxLens
        = Enumerable.Range(0, _lens.Length)
            .Select(i => NsSegmentMaxLength.From(_lens, i) ?? _lens[i])
            .ToArray();

    /// <summary>
    /// Current text of each cell; joining them in order gives the committed value, so the entries
    /// should hold only digits.
    /// </summary>
    private readonly string[] _seg = ["", "", "", ""];
    /// <summary>
    /// Filled by the reference capture during render, so entries are null before the first render
    /// and FocusSegmentAsync then does nothing.
    /// </summary>
    private readonly NsTextBox?[] _refs = new NsTextBox[4];
    private ElementReference _containerRef;

    /// <summary>ハイライトを抑止するセルの index (-1 でなし)。</summary>
    private int _noHighlightIndex = -1;
    /// <summary>
    /// Last value seen or produced here; OnParametersSet compares against it, so the parent passing
    /// back the value this component just raised does not re-split the cells.
    /// </summary>
    private string? _lastValue;

    /// <summary>検査数字エラー。13 桁時のみ計算し、値の変更のたびに再検証する。</summary>
    private string? _checkDigitError;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display:inline-flex; flex-direction:column; gap:0.25rem;");
        builder.AddElementReferenceCapture(2, el => _containerRef = el);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "display:inline-flex; align-items:center; gap:0.35rem;");
        for (var i = 0; i < 4; i++)
        {
            // A C# for loop shares one variable across iterations, so the lambdas below need this
            // per-iteration copy; capturing i would make every cell report index 4.
            var idx = i;
            builder.OpenElement(5, "span");
            // Only the first cell carries the field name; for the others the null value makes
            // Blazor leave the attribute out.
            builder.AddAttribute(6, "data-ns-field", idx == 0 ? FieldName : null);
            builder.AddAttribute(7, "style", "display:contents");

            builder.OpenComponent<NsTextBox>(8);
            builder.AddComponentParameter(9, "Value", _seg[idx]);
            builder.AddComponentParameter(10, "ValueChanged",
                EventCallback.Factory.Create<string>(this, v => OnSegChanged(idx, v)));
            builder.AddComponentParameter(11, "OnBlurred",
                EventCallback.Factory.Create(this, OnSegBlurred));
            builder.AddComponentParameter(12, "OnKeyDown",
                EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnSegKeyDown(idx, e)));
            builder.AddComponentParameter(13, "Disabled", Disabled);
            builder.AddComponentParameter(14, "ReadOnly", ReadOnly);
            builder.AddComponentParameter(15, "MaxLength", _maxLens[idx]);
            builder.AddComponentParameter(16, "WidthDigits", (int?)_lens[idx]);
            builder.AddComponentParameter(17, "Highlight", _noHighlightIndex != idx);
            builder.AddComponentParameter(18, "Class", "ns-corpnum-seg");
            builder.AddComponentParameter(19, "ImeMode", ImeMode.Off);
            builder.AddComponentParameter(20, "DigitsOnly", true);
            // Every cell receives the group error while its own error text is hidden; the message
            // itself is rendered once by NsErrorText below the row.
            builder.AddComponentParameter(21, "CustomErrorText", _checkDigitError);
            builder.AddComponentParameter(22, "HideErrorText", true);
            builder.AddComponentReferenceCapture(23, r => _refs[idx] = (NsTextBox)r);
            builder.CloseComponent();

            builder.CloseElement();

            // Separators go only between cells, giving three dashes for four cells.
            if (idx < 3)
            {
                builder.OpenComponent<MudText>(24);
                builder.AddComponentParameter(25, "Typo", Typo.body2);
                builder.AddAttribute(26, "ChildContent", (RenderFragment)(b => b.AddContent(27, "-")));
                builder.CloseComponent();
            }
        }
        builder.CloseElement();

        builder.OpenComponent<NsErrorText>(28);
        builder.AddComponentParameter(29, "Messages", GetErrorMessages());
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // Re-split only when the value really changed from outside; otherwise a re-render would
        // overwrite cells the user is editing.
        if (Value != _lastValue)
        {
            _lastValue = Value;
            SplitIntoSegments(Value);
            Validate();
        }
    }

    /// <summary>
    /// Fills the cells left to right from the digits of value; e.g. "1-2345 67" gives the digits
    /// 1234567 and the cells "1", "2345", "67", "". Digits past the thirteenth are dropped, because
    /// the last cell takes at most four.
    /// </summary>
    private void SplitIntoSegments(string? value)
    {
        var d = Digits(value);
        var pos = 0;
        for (var i = 0; i < 4; i++)
        {
            // Takes the remaining digits, floored at zero and capped at the cell length, so short
            // input leaves the later cells empty.
            var take = Math.Min(_lens[i], Math.Max(0, d.Length - pos));
            _seg[i] = take > 0 ? d.Substring(pos, take) : "";
            pos += take;
        }
    }

    private async Task OnSegKeyDown(int index, KeyboardEventArgs e)
    {
        // Key handling is skipped entirely when the cells can't be edited.
        if (Disabled || ReadOnly) return;

        // セル境界でのキー操作を NsSegmentBackspace で判定し、
        // 対象セルの値を書き換えてからフォーカスを移す。
        var move = NsSegmentBackspace.Resolve(e, index, _seg);
        // Null means no cell needs rewriting and no focus move is needed.
        if (move is null) return;
        _seg[move.Value.TargetIndex] = move.Value.TargetValue;
        // The cell being moved into is not highlighted until typed input or a group blur clears
        // the flag.
        _noHighlightIndex = move.Value.TargetIndex;
        CommitValue();
        await FocusSegmentAsync(move.Value.TargetIndex);
    }

    private async Task OnSegChanged(int index, string? raw)
    {
        var digits = Digits(raw);
        // 入力経路：前セルへ戻る移動のハイライト抑止フラグは解除する。
        _noHighlightIndex = -1;

        // 桁の配分は NsSegmentDistribute に集約する。
        var next = NsSegmentDistribute.Distribute(_lens, _seg, index, digits);
        // Copies the helper's result back into the cells, turning null entries into empty strings.
        for (var i = 0; i < _seg.Length; i++) _seg[i] = next[i] ?? "";
        CommitValue();

        // 配分結果が入力と異なる場合は DOM を同期する。
        if (next[index] != digits && _refs[index] is not null)
            await _refs[index]!.SyncDomValueAsync(next[index]);

        // セルが埋まった、またはあふれたときは次のセルへフォーカスを移す。
        if (digits.Length <= _lens[index])
        {
            // Exactly filling a cell moves on, e.g. typing one digit into the first cell focuses
            // the second; input that ends in the last cell keeps focus there.
            if (digits.Length == _lens[index] && index < 3)
                await FocusSegmentAsync(index + 1);
            return;
        }
        // Input longer than the cell overflowed, so focus goes to the cell the helper says the
        // digits ended in.
        await FocusSegmentAsync(
            NsSegmentDistribute.LandingIndex(_lens, index, digits));
    }

    /// <summary>
    /// Joins the cells and records the result as _lastValue before notifying the parent, so the
    /// value coming back is not treated as an outside change; then re-runs the typing check and
    /// raises ValueChanged without awaiting it.
    /// </summary>
    private void CommitValue()
    {
        var joined = string.Concat(_seg);
        _lastValue = joined;
        Value = joined;
        Validate();
        _ = ValueChanged.InvokeAsync(joined);
    }

    /// <summary>
    /// 検査数字を検証する（13 桁時のみ）。
    /// </summary>
    private void Validate()
    {
        var full = string.Concat(_seg);
        // Only a full 13 digits is checked, and shorter input clears the error, so partial entry
        // shows nothing while typing and incomplete input is flagged only on group blur.
        _checkDigitError = full.Length == 13 && !CorporateNumber.IsValidCheckDigit(full)
            ? NsValidationMessages.InvalidInput
            : null;
    }

    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// グループ外へフォーカスが出たか判定し、出ていたらグループ全体を検証する。
    /// </summary>
    private async Task OnSegBlurred()
    {
        // A short pause lets focus settle on the element being moved to before the container is
        // asked whether it still holds focus.
        await Task.Delay(50);
        // グループ内の別セルへ移動しただけなら何もしない。
        var withinGroup = await JS.InvokeAsync<bool>("NsTextBoxFocus.isFocusedWithin", _containerRef);
        if (withinGroup) return;

        // Leaving the group ends any highlight suppression.
        _noHighlightIndex = -1;
        ValidateOnGroupBlur();
        StateHasChanged();
    }

    /// <summary>
    /// 全桁空欄はエラーなし、13 桁未満はエラー、13 桁は検査数字で判定する。
    /// </summary>
    private void ValidateOnGroupBlur()
    {
        var full = string.Concat(_seg);
        if (full.Length == 0)
        {
            _checkDigitError = null;
            return;
        }

        // E.g. 12 digits is an error here, although the typing check would have left it clear.
        if (full.Length < 13)
        {
            _checkDigitError = NsValidationMessages.InvalidInput;
            return;
        }

        _checkDigitError = CorporateNumber.IsValidCheckDigit(full) ? null : NsValidationMessages.InvalidInput;
    }

    /// <summary>
    /// 自グループが持つエラーの一覧（検査数字エラー）。
    /// </summary>
    private IEnumerable<string?> GetErrorMessages()
    {
        // Always exactly one entry, which is null when there is no error.
        yield return _checkDigitError;
    }

    /// <summary>
    /// 指定セルにフォーカスを移す。
    /// </summary>
    private async Task FocusSegmentAsync(int index)
    {
        var seg = _refs[index];
        if (seg is not null) await seg.FocusAsync();
    }

    /// <summary>
    /// char.IsDigit accepts any Unicode decimal digit, so full-width digits pass through as well as
    /// ASCII 0-9.
    /// </summary>
    private static string Digits(string? s)
        => string.IsNullOrEmpty(s) ? "" : new string(s.Where(char.IsDigit).ToArray());
}
