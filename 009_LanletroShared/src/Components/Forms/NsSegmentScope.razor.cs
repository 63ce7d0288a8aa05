/*
 * Coordinates a chain of NsTextBox segments that together form one split input, and cascades
 * itself so the boxes can register and report input. Typed text is redistributed over the current
 * and following segments by NsSegmentDistribute. Focus then moves on when a segment fills exactly,
 * or to the landing segment on overflow. Keys are resolved by NsSegmentBackspace, which can move a
 * value and focus back. Only boxes with a bounded character limit count as segments. After a
 * render that follows a registration change, each registered box is asked to refresh. Group
 * focus-out is reported only after a short delay confirms focus has left the scope element.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// 分割入力（複数の NsTextBox 断片）をまとめて制御するスコープ。
/// <para>入力のあふれを後続の断片へ分配し、容量到達時には次の断片へフォーカスを移す。
/// 下流の断片へは値が変わった時だけ反映する。</para>
/// </summary>
public class NsSegmentScope : ComponentBase
{
    /// <summary>制御スコープ（分割断片群）。</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// グループからフォーカスが外れた時に呼び出すコールバック（任意）。
    /// </summary>
    [Parameter] public EventCallback<FocusEventArgs> OnGroupFocusOut { get; set; }

    /// <summary>スコープ有効フラグ（スコープで包むと既定で有効）。false でスコープ内の全断片が従来単独挙動になる。</summary>
    [Parameter] public bool Enabled { get; set; } = true;

    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Registration order is the segment order: all index arithmetic over Segments() depends on it.
    /// </summary>
    private readonly List<NsTextBox> _chain = new();
    /// <summary>
    /// Set by Backspace navigation. Cleared by the next input, or when that box unregisters.
    /// </summary>
    private NsTextBox? _noHighlight;
    private bool _chainDirty;
    private ElementReference _scopeRef;

    /// <summary>グループ外へのフォーカス遷移確定を待つ猶予（ms）。</summary>
    private const int FocusSettleMs = 50;

    /// <summary>この印が Class に含まれる断片には、フォーカス移動で着地しない。</summary>
    private const string SkipMarker = "ns-enter-nav-skip";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<NsSegmentScope>>(0);
        builder.AddComponentParameter(1, "Value", this);
        // The cascaded value is this same instance for the scope's lifetime, so it is marked fixed
        // and children are not re-rendered for it.
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.OpenElement(4, "div");
            childBuilder.AddAttribute(5, "class", "ns-segment-scope");
            // display:contents keeps the wrapper out of layout, while focusout from the segments
            // still bubbles up to it.
            childBuilder.AddAttribute(6, "style", "display:contents;");
            childBuilder.AddAttribute(7, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusOutAsync));
            childBuilder.AddElementReferenceCapture(8, value => _scopeRef = value);
            childBuilder.AddContent(9, ChildContent);
            childBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>スコープ管理下の断片についてネイティブ maxlength に載せる値を求める。
    /// スコープ無効時・管理外の断片は null。</summary>
    internal int? NativeMaxLengthFrom(NsTextBox from)
    {
        if (!Enabled)
            return null;

        var segments = Segments();
        var index = segments.IndexOf(from);
        if (index < 0)
            return null;

        // Passes the limits of all segments, plus this box's position among them.
        return NsSegmentMaxLength.From(segments.Select(s => s.MaxLength).ToList(), index);
    }

    /// <summary>分割断片か（上限あり・文字数モード）。</summary>
    private static bool IsSegment(NsTextBox box)
        => box.MaxLength > 0
        && box.MaxLength < 1024 * 512
        && box.LengthMode == Enums.NsTextLengthMode.Char;

    /// <summary>フォーカス移動による着地可否。有効（Disabled でない）かつ非読み取り専用（ReadOnly でない）かつスキップマーカーなし。</summary>
    private static bool CanLandOn(NsTextBox box)
        => !box.Disabled
        && !box.ReadOnly
        && (box.Class is null || !box.Class.Contains(SkipMarker, StringComparison.Ordinal));

    /// <summary>スコープ利用者（断片）登録。</summary>
    internal void Register(NsTextBox box)
    {
        // A box that registers twice is ignored, so it does not trigger another refresh.
        if (_chain.Contains(box))
            return;

        _chain.Add(box);
        _chainDirty = true;
    }

    /// <summary>登録解除（利用者 Dispose）。</summary>
    internal void Unregister(NsTextBox box)
    {
        if (!_chain.Remove(box))
            return;

        // Forgets the suppressed box so a removed box is not referenced anymore.
        if (ReferenceEquals(_noHighlight, box))
            _noHighlight = null;

        _chainDirty = true;
    }

    /// <summary>スコープ管理下の分割断片か。</summary>
    internal bool Controls(NsTextBox box)
        => Enabled && IsSegment(box) && _chain.Contains(box);

    /// <summary>Backspace で着地した直後の断片か（ハイライト抑止の判定用）。</summary>
    internal bool IsHighlightSuppressed(NsTextBox box)
        => ReferenceEquals(_noHighlight, box);

    /// <summary>フォーカスアウト後、猶予を置いてもフォーカスがスコープ内に無ければ OnGroupFocusOut を呼ぶ。</summary>
    private async Task HandleFocusOutAsync(FocusEventArgs e)
    {
        if (!OnGroupFocusOut.HasDelegate)
            return;

        // The delay lets the browser move focus to its new element before the scope checks where
        // focus ended up.
        await Task.Delay(FocusSettleMs);
        try
        {
            if (await JS.InvokeAsync<bool>("NsTextBoxFocus.isFocusedWithin", _scopeRef))
                return;
        }
        catch
        {
            // Any interop failure means group focus-out is not reported at all for this event.
            return; // JS 未初期化等の場合は確定しない。
        }

        await OnGroupFocusOut.InvokeAsync(e);
    }

    /// <summary>登録に変化があった時だけ、各断片へ再整合を通知する。</summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (!_chainDirty)
            return;

        _chainDirty = false;
        // Every registered box is refreshed, including boxes that do not qualify as segments.
        foreach (var box in _chain)
            box.RefreshFromSegmentScope();
    }

    /// <summary>入力通知。接続した断片からのみ呼ぶ。</summary>
    internal async Task HandleInputAsync(NsTextBox box, string? raw)
    {
        // Any input ends the highlight suppression set by a Backspace move.
        _noHighlight = null;

        var segments = Segments();
        var index = segments.IndexOf(box);
        if (index < 0)
        {
            // スコープ未管理（保険。通常は Controls で事前に弁別済み）。
            await box.ApplySegmentValueAsync(raw);
            return;
        }

        // Capacities and values come only from qualifying segments, so other registered boxes take
        // no part in distribution.
        var capacities = segments.Select(s => s.MaxLength).ToList();
        var current = segments.Select(s => s.Value).ToList();
        var typedRaw = raw ?? string.Empty;
        var next = NsSegmentDistribute.Distribute(capacities, current, index, typedRaw);

        // 自断片: 再分配結果を反映する。
        await box.ApplySegmentValueAsync(next[index]);
        // 下流: 値が変わった断片だけ反映する。
        for (int k = index + 1; k < segments.Count; k++)
        {
            // Strings are compared by value, so downstream segments whose content is unchanged are
            // not re-applied.
            if (next[k] != current[k])
                await segments[k].ApplySegmentValueAsync(next[k]);
        }
        // 入力欄の表示値が再分配結果と異なる場合は同期する。
        if (next[index] != typedRaw)
            await box.SyncDomValueAsync(next[index]);

        // Example with capacity 3: typing "12" keeps focus, "123" moves to the next landable
        // segment, and "12345" takes the overflow path below.
        if (typedRaw.Length <= capacities[index])
        {
            // 容量ちょうどに達した時だけ次の断片へ移動する。
            if (typedRaw.Length == capacities[index])
                await FocusNextAsync(segments, index);
            return;
        }

        // あふれ分配: 着地先が満杯なら、さらに次の着地可能な断片へ。
        var landing = NsSegmentDistribute.LandingIndex(capacities, index, typedRaw);
        // If the landing segment is already full, focus goes to the next landable segment after
        // it, or stays on the landing index if there is none. FocusSegmentAsync still does nothing
        // if that target cannot be landed on.
        var target = (segments[landing].Value?.Length ?? 0) == segments[landing].MaxLength
            ? NextLandable(segments, landing) ?? landing
            : landing;
        await FocusSegmentAsync(segments, target);
    }

    /// <summary>キー入力通知。NsSegmentBackspace.Resolve の結果に従い、前の断片へ値を反映して移動する。</summary>
    internal async Task HandleKeyDownAsync(NsTextBox box, KeyboardEventArgs e)
    {
        // Disabled or read-only boxes ignore key navigation entirely.
        if (box.Disabled || box.ReadOnly)
            return;

        var segments = Segments();
        var index = segments.IndexOf(box);
        if (index < 0)
            return;

        // Null values are passed to the resolver as empty strings.
        var values = segments.Select(s => s.Value ?? string.Empty).ToList();
        var move = NsSegmentBackspace.Resolve(e, index, values);
        if (move is null)
            return;

        var target = segments[move.Value.TargetIndex];
        // No value is written when the target cannot be landed on, so a blocked move leaves every
        // segment unchanged.
        if (!CanLandOn(target))
            return;

        await target.ApplySegmentValueAsync(move.Value.TargetValue);
        // Marks the target so IsHighlightSuppressed returns true for it until the next input.
        _noHighlight = target;
        await target.FocusAsync();
    }

    private List<NsTextBox> Segments()
        => _chain.Where(IsSegment).ToList();

    /// <summary>
    /// Searches strictly after index and returns null when no later segment can be landed on.
    /// </summary>
    private static int? NextLandable(List<NsTextBox> segments, int index)
    {
        for (int k = index + 1; k < segments.Count; k++)
        {
            if (CanLandOn(segments[k]))
                return k;
        }

        return null;
    }

    private async Task FocusNextAsync(List<NsTextBox> segments, int index)
    {
        var next = NextLandable(segments, index);
        if (next.HasValue)
            await segments[next.Value].FocusAsync();
    }

    private async Task FocusSegmentAsync(List<NsTextBox> segments, int index)
    {
        if (!CanLandOn(segments[index]))
            return;

        await segments[index].FocusAsync();
    }
}
