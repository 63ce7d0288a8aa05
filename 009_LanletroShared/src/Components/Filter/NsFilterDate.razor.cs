/*
 * Renders a date filter as one or two NsDate inputs, a compare-operator dropdown and an era
 * checkbox, with the render tree built by hand. Op, V1, V2 and IsJapanese are two-way bound: each
 * value handler first updates the local property and then raises its Changed callback for the
 * parent. Each child NsDate reports its own error text through ErrorTextChanged, and the first
 * non-empty message is shown below the row. When Op is Between and V1 is later than V2, both
 * inputs get RangeError as their CustomErrorText. A cascading NsDateValidationScope, joined on
 * init and left on dispose, can query this range check and focus the start input when it checks a
 * submit.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Filtering;

namespace Lanletro.Shared.Components.Filter;

/// <summary>
/// 日付フィルタのUI部品。比較演算子プルダウンと日付テキストをひとつにまとめ、
/// 値とバリデーション（end ≥ start）を一括で管理する。
///
/// 【ns-filter-date CSS とセットで使うこと】
/// ・演算子プルダウンは固定幅6.5remで日付欄の右に、和暦チェックはその右に置く
/// ・Between のときは日付欄が二つになり、「〜」キャプションを挟む
/// Between 時、V1 ＞ V2 なら両欄に RangeError を表示し、送信時の検証でも検出する。
/// </summary>
public class NsFilterDate : ComponentBase, IDisposable, INsDateValidationParticipant
{
    /// <summary>比較演算子プルダウンの並び順</summary>
    private static readonly NsCompareOp[] _ops =
        [NsCompareOp.Equal, NsCompareOp.GreaterOrEqual, NsCompareOp.LessOrEqual, NsCompareOp.Between];

    /// <summary>ns-filter-date のスコープ付き CSS 用属性</summary>
    private const string CssScope = "b-j54zbxhn71";

    /// <summary>
    /// Optional. When no scope cascades, the null-conditional calls skip registration and
    /// unregistration, so this filter takes no part in submit validation.
    /// </summary>
    [CascadingParameter]
    private NsDateValidationScope? DateScope { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Parameter]
    public string Label { get; set; } = "";

    [Parameter]
    public string DateWidth { get; set; } = "13rem";

    [Parameter]
    public NsCompareOp Op { get; set; }

    [Parameter]
    public EventCallback<NsCompareOp> OpChanged { get; set; }

    [Parameter]
    public DateTime? V1 { get; set; }

    [Parameter]
    public EventCallback<DateTime?> V1Changed { get; set; }

    [Parameter]
    public DateTime? V2 { get; set; }

    [Parameter]
    public EventCallback<DateTime?> V2Changed { get; set; }

    [Parameter]
    public bool IsJapanese { get; set; } = true;

    [Parameter]
    public EventCallback<bool> IsJapaneseChanged { get; set; }

    [Parameter]
    public string RangeError { get; set; } = "適切な範囲を設定してください。";

    /// <summary>
    /// Holds the messages each child sends through ErrorTextChanged; each stays null until its
    /// child reports one.
    /// </summary>
    private string? _v1Error;
    private string? _v2Error;
    /// <summary>
    /// Filled by reference capture during rendering, so both are null before the first render; only
    /// _v1 is read, by FocusAsync.
    /// </summary>
    private NsDate? _v1;
    private NsDate? _v2;
    /// <summary>
    /// Captured wrapper around the era checkbox, passed to JS after the first render.
    /// </summary>
    private ElementReference _eraWrapper;

    /// <summary>Between で開始日・終了日がともに入力され、開始日＞終了日のとき true</summary>
    private bool IsRangeReversed => Op == NsCompareOp.Between && V1.HasValue && V2.HasValue && V1.Value > V2.Value;

    /// <summary>Between で開始日＞終了日のときに両欄へ渡す範囲エラー文言</summary>
    private string? RangeErrorText => IsRangeReversed ? RangeError : null;

    /// <summary>下部に表示するエラー（開始日側を優先し、なければ終了日側）</summary>
    private string? ErrorText => string.IsNullOrEmpty(_v1Error) ? _v2Error : _v1Error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets a fixed flex basis that neither grows nor shrinks. For example, "13rem" becomes
        // "flex:0 0 13rem;", and both date inputs use the same value.
        var dateStyle = $"flex:0 0 {DateWidth};";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-filter-date");
        // Every element and the markup span carry the scope attribute so the scoped ns-filter-date
        // selectors match them; child components are not given it.
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ns-filter-date-row");
        builder.AddAttribute(5, CssScope);

        // 開始日（単独指定時はこの欄のみ）
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "ns-filter-date-input");
        builder.AddAttribute(8, "style", dateStyle);
        builder.AddAttribute(9, CssScope);
        builder.OpenComponent<NsDate>(10);
        builder.AddComponentParameter(11, nameof(NsDate.Label), Label);
        builder.AddComponentParameter(12, nameof(NsDate.Value), V1);
        builder.AddComponentParameter(13, nameof(NsDate.ValueChanged), EventCallback.Factory.Create<DateTime?>(this, OnV1Changed));
        builder.AddComponentParameter(14, nameof(NsDate.Width), "100%");
        builder.AddComponentParameter(15, nameof(NsDate.ShowJapaneseToggle), false);
        builder.AddComponentParameter(16, nameof(NsDate.IsJapanese), IsJapanese);
        builder.AddComponentParameter(17, nameof(NsDate.ShowErrorText), false);
        builder.AddComponentParameter(18, nameof(NsDate.ErrorTextChanged), EventCallback.Factory.Create<string>(this, OnV1ErrorChanged));
        // RangeErrorText is non-null only when the range is reversed, so both inputs show the
        // error at the same time. For example, Between with V1 on the 10th and V2 on the 3rd sends
        // RangeError to both fields.
        builder.AddComponentParameter(19, nameof(NsDate.CustomErrorText), RangeErrorText);
        builder.AddComponentReferenceCapture(20, component => _v1 = (NsDate)component);
        builder.CloseComponent();
        builder.CloseElement();

        // 終了日（Between のときのみ）
        if (Op == NsCompareOp.Between)
        {
            // The end-date block uses its own sequence numbers, so the diff adds or removes the
            // tilde and the second input as a unit when Op switches to or from Between.
            builder.AddMarkupContent(21, $"<span class=\"ns-filter-date-tilde\" {CssScope}>〜</span>");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "ns-filter-date-input");
            builder.AddAttribute(24, "style", dateStyle);
            builder.AddAttribute(25, CssScope);
            builder.OpenComponent<NsDate>(26);
            builder.AddComponentParameter(27, nameof(NsDate.Value), V2);
            builder.AddComponentParameter(28, nameof(NsDate.ValueChanged), EventCallback.Factory.Create<DateTime?>(this, OnV2Changed));
            builder.AddComponentParameter(29, nameof(NsDate.Width), "100%");
            builder.AddComponentParameter(30, nameof(NsDate.ShowJapaneseToggle), false);
            builder.AddComponentParameter(31, nameof(NsDate.IsJapanese), IsJapanese);
            builder.AddComponentParameter(32, nameof(NsDate.ShowErrorText), false);
            builder.AddComponentParameter(33, nameof(NsDate.ErrorTextChanged), EventCallback.Factory.Create<string>(this, OnV2ErrorChanged));
            builder.AddComponentParameter(34, nameof(NsDate.CustomErrorText), RangeErrorText);
            builder.AddComponentReferenceCapture(35, component => _v2 = (NsDate)component);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // 比較演算子プルダウン
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "ns-filter-date-op");
        builder.AddAttribute(38, CssScope);
        builder.OpenComponent<NsDropDown<NsCompareOp>>(39);
        builder.AddComponentParameter(40, "Value", Op);
        builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<NsCompareOp>(this, OnOpChanged));
        builder.AddComponentParameter(42, "Items", _ops);
        // The items appear in the order of _ops, and their labels come from NsFilter.DateOpLabel.
        builder.AddComponentParameter(43, "ToLabel", new Func<NsCompareOp, string>(op => NsFilter.DateOpLabel(op)));
        builder.AddComponentParameter(44, "Clearable", false);
        builder.AddComponentParameter(45, "Width", "6.5rem");
        builder.CloseComponent();
        builder.CloseElement();

        // 和暦チェック
        builder.OpenElement(47, "span");
        builder.AddAttribute(48, "class", "ns-filter-date-era ns-enter-nav-skip-container");
        builder.AddAttribute(49, CssScope);
        builder.AddElementReferenceCapture(50, element => _eraWrapper = element);
        builder.OpenComponent<MudCheckBox<bool>>(51);
        builder.AddComponentParameter(52, "Value", IsJapanese);
        builder.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnEraToggled));
        builder.AddComponentParameter(54, "Label", "和暦");
        builder.AddComponentParameter(55, "Color", Color.Primary);
        builder.AddComponentParameter(56, "Size", Size.Small);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // 下部のエラー表示
        if (!string.IsNullOrEmpty(ErrorText))
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "ns-filter-date-error");
            builder.AddAttribute(59, CssScope);
            builder.OpenComponent<NsLabel>(60);
            builder.AddComponentParameter(61, "Typo", Typo.button);
            builder.AddComponentParameter(62, "Text", ErrorText);
            builder.AddComponentParameter(63, "Color", Color.Error);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Registers with the scope so submit checks include this filter's range rule.
    /// </summary>
    protected override void OnInitialized() => DateScope?.Register(this);
    public void Dispose() => DateScope?.Unregister(this);

    protected override void OnParametersSet()
    {
        // When the parent moves Op away from Between, the end input is no longer rendered and
        // cannot report a cleared error. Without this step, its last message would stay in the
        // bottom error area.
        if (Op != NsCompareOp.Between)
            _v2Error = null;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
            await JS.InvokeVoidAsync("NsDateInterop.setCheckboxTabIndex", _eraWrapper, -1);
    }

    private async Task OnOpChanged(NsCompareOp value)
    {
        // Op is set locally before the callback, so the next render shows the new operator even if
        // the parent does not bind OpChanged. The end-date error is cleared here for the same
        // reason as in OnParametersSet.
        Op = value;
        if (Op != NsCompareOp.Between)
            _v2Error = null;
        await OpChanged.InvokeAsync(value);
    }

    /// <summary>
    /// Each handler stores the value locally before raising the callback, so the range check and
    /// the next render see it right away. Callbacks created with this as receiver re-render the
    /// component after they finish.
    /// </summary>
    private async Task OnV1Changed(DateTime? value)           { V1 = value; await V1Changed.InvokeAsync(value); }
    private async Task OnV2Changed(DateTime? value)           { V2 = value; await V2Changed.InvokeAsync(value); }
    /// <summary>
    /// These handlers only store the message; the re-render that follows the event callback shows
    /// it, with the start-date error taking precedence.
    /// </summary>
    private void OnV1ErrorChanged(string? message) => _v1Error = message;
    private void OnV2ErrorChanged(string? message) => _v2Error = message;
    private async Task OnEraToggled(bool isJapanese)
    {
        IsJapanese = isJapanese;
        await IsJapaneseChanged.InvokeAsync(isJapanese);
    }

    /// <summary>
    /// Returns IsRangeReversed, so the result is true only for Between with both dates set and the
    /// start later than the end. includeRequired is not used, and the children's own error text is
    /// not checked here.
    /// </summary>
    bool INsDateValidationParticipant.ValidateForSubmit(bool includeRequired) => IsRangeReversed;

    ValueTask INsDateValidationParticipant.FocusAsync()
    {
        // Focuses the start-date input. If it has not been captured yet, this returns a completed
        // task and does nothing.
        return _v1?.FocusAsync() ?? ValueTask.CompletedTask;
    }
}
