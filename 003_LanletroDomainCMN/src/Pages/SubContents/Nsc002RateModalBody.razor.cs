/*
 * Edits one health-insurance union rate record: a required start month, plus employee (Emp) and
 * employer (Own) burden rates laid out in a row-by-item grid whose total row shows their sum. The
 * start month is held as a yyyyMM01 string, shown through a year-month date input, and pushed to
 * the parent through StartChanged. On initialization the component installs callbacks on the
 * shared Validation object. One lets validation changes trigger a re-render that focuses the first
 * error, and the other lets date checks run through the date validation scope captured during
 * rendering. A close bridge is wired to a discard-confirming close at initialization and cleared
 * on disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Lanletro.Domain.CMN.Components.RateGrid;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Domain.CMN.Services.KenpoUnion;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Models;

namespace Lanletro.Domain.CMN.Pages.SubContents;

/// <summary>
/// 健保組合保険料率モーダルの Body。適用開始月（年月）と、従業員・自社負担の料率を
/// 行×項目の格子（<see cref="KenpoUnionRateGrid"/>）で編集し、合計行は両者の和を表示する。
/// 検証状態は <see cref="RateModalValidation"/> から受け取る。
/// JS はエラー箇所へのフォーカス（<c>nsForm.focusFirst</c>）を使用。
/// </summary>
public class Nsc002RateModalBody : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only after a render that follows a validation change, to move focus to the first error
    /// input.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Grid edits for every row other than the employer row are written into this object by
    /// SetRate.
    /// </summary>
    [Parameter] public SyahoRateBurden Emp { get; set; } = new();
    [Parameter] public SyahoRateBurden Own { get; set; } = new();
    /// <summary>編集対象が新規（新規登録）か否か。</summary>
    [Parameter] public bool IsNew { get; set; }
    /// <summary>
    /// Read once in OnInitialized into _start, so later changes to this parameter do not reach the
    /// date input.
    /// </summary>
    [Parameter] public string Start { get; set; } = "";
    [Parameter] public EventCallback<string> StartChanged { get; set; }
    /// <summary>検証ステート。</summary>
    [Parameter] public RateModalValidation Validation { get; set; } = new();
    /// <summary>和暦表示（NsDate.IsJapanese へ渡す）。</summary>
    [Parameter] public bool Wareki { get; set; }

    /// <summary>外部（ページ側 IsDirty）からの「×」要求の受け口。</summary>
    [Parameter] public NsModalDelegationBridge? CloseBridge { get; set; }

    /// <summary>閉じる前の破棄確認（true=閉じてよい）。</summary>
    [Parameter] public Func<Task<bool>>? OnRequestDiscard { get; set; }

    /// <summary>
    /// Null when the body is not hosted in a dialog, in which case an external close request does
    /// nothing.
    /// </summary>
    [CascadingParameter] private MudBlazor.IMudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// 日付固有エラー判定に使う検証スコープ（<see cref="RateModalValidation.HasInvalidDatesAsync"/> から参照）。
    /// </summary>
    private NsDateValidationScope? _dateScope;

    /// <summary>
    /// 検証状態の変更後、次の再描画でエラー箇所へフォーカスを当てる要求。
    /// </summary>
    private bool _focusError;

    /// <summary>
    /// モーダルルート要素（エラー箇所の探索起点）。
    /// </summary>
    private ElementReference _bodyRoot;

    /// <summary>親へ返す適用開始月（yyyyMM01。未入力は空）。</summary>
    private string _start = "";

    /// <summary>適用開始月の入力用 DateTime?（日は常に 01）。</summary>
    private DateTime? _startDate
    {
        get
        {
            // Only the first six characters are used, so any stored day is ignored. A string
            // shorter than six characters, or one whose yyyyMM part does not parse, gives null and
            // the date input shows empty.
            if (_start.Length < 6 || !DateTime.TryParseExact(_start[..6] + "01", "yyyyMMdd",
                    null, System.Globalization.DateTimeStyles.None, out var d))
            {
                return null;
            }
            return d;
        }
    }

    /// <summary>
    /// The start-month error is cleared on every change, including a clear to empty. A null date is
    /// stored as an empty string, not as a partial value.
    /// </summary>
    private async Task OnStartDateChanged(DateTime? d)
    {
        Validation.ClearStartError();
        _start = d is null ? "" : d.Value.ToString("yyyyMM") + "01";
        await StartChanged.InvokeAsync(_start);
    }

    /// <summary>
    /// The validation scope wraps the whole body so the reference captured below can check every
    /// date input inside it. The root div is captured as the starting point for the error-focus
    /// lookup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Lanletro.Shared.Components.Forms.NsDateValidationScope>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 => {
            __builder2.OpenComponent<Lanletro.Shared.Components.Forms.NsInitialFocus>(2);
            __builder2.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 => {
                __builder3.OpenElement(4, "div");
                __builder3.AddAttribute(5, "style", "display:flex; flex-direction:column; gap:0.6rem; width:100%;");
                __builder3.AddAttribute(6, "b-ixxy7dnb5v");
                __builder3.AddElementReferenceCapture(7, (__value) => {
                    _bodyRoot = __value;
                }
                );
                // The summary block is rendered only while errors exist, with one line per message
                // in Validation.Messages order.
                if (Validation.HasErrors)
                {
                    __builder3.OpenElement(8, "div");
                    __builder3.AddAttribute(9, "class", "rate-error-summary");
                    __builder3.AddAttribute(10, "b-ixxy7dnb5v");
                    foreach (var m in Validation.Messages)
                    {
                        __builder3.OpenElement(11, "div");
                        __builder3.AddAttribute(12, "b-ixxy7dnb5v");
                        __builder3.AddContent(13, m);
                        __builder3.CloseElement();
                    }
                    __builder3.CloseElement();
                }
                __builder3.OpenElement(14, "div");
                __builder3.AddAttribute(15, "class", "rate-field-row");
                __builder3.AddAttribute(16, "b-ixxy7dnb5v");
                __builder3.AddMarkupContent(17, "<span class=\"rate-label-lead rate-label-required\" b-ixxy7dnb5v>適用開始月</span>\r\n        ");
                __builder3.OpenElement(18, "span");
                __builder3.AddAttribute(19, "class", "rate-cell-slot");
                __builder3.AddAttribute(20, "b-ixxy7dnb5v");
                // Bound through _startDate, so the value round-trips as year-month only, and the
                // input marks itself required.
                __builder3.OpenComponent<Lanletro.Shared.Components.Forms.NsDate>(21);
                __builder3.AddComponentParameter(22, "Value",
                    Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_startDate));
                __builder3.AddComponentParameter(23, "ValueChanged",
                    Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(EventCallback.Factory.Create<DateTime?>(this, OnStartDateChanged)));
                __builder3.AddComponentParameter(24, "Precision",
                    Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(NsDatePrecision.YearMonth));
                __builder3.AddComponentParameter(25, "IsJapanese",
                    Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Wareki));
                __builder3.AddComponentParameter(26, "Width", "12rem");
                __builder3.AddComponentParameter(27, "Required",
                    Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
                // Start-month messages from Validation are shown on this input in addition to its
                // own checks.
                __builder3.AddComponentParameter(28, "CustomErrorTexts",
                    Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Validation.StartErrorTexts));
                __builder3.CloseComponent();
                __builder3.CloseElement();
                __builder3.CloseElement();
                __builder3.AddMarkupContent(29, "\r\n\r\n    <div style=\"border-top:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12)); margin:0.1rem 0;\" b-ixxy7dnb5v></div>\r\n\r\n    ");
                __builder3.OpenComponent<Lanletro.Domain.CMN.Components.RateGrid.KenpoUnionRateGrid>(30);
                __builder3.AddAttribute(31, "Cell", (Microsoft.AspNetCore.Components.RenderFragment<Lanletro.Domain.CMN.Components.RateGrid.KenpoUnionRateCell>)((Lanletro.Domain.CMN.Components.RateGrid.KenpoUnionRateCell cell) => (__builder4) => {
                        // Total cells are never editable. They show the item's Emp value plus its
                        // Own value at three decimals, for example 4.905 + 4.905 gives "9.810".
                        if (cell.Row == KenpoUnionRateRow.合計)
                        {
                            __builder4.AddContent(32, Fmt(KenpoUnionRateGrid.ValueOf(Emp, cell.Item) + KenpoUnionRateGrid.ValueOf(Own, cell.Item)));
                        }
                        else
                        {
                            __builder4.AddContent(33, RateField(cell));
                        }
                }
                ));
                __builder3.CloseComponent();
                __builder3.CloseElement();
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        // Until the first render this stays null, and HasInvalidDatesAsync then reports no invalid
        // dates.
        __builder.AddComponentReferenceCapture(34, (__value) => {
          _dateScope = (Lanletro.Shared.Components.Forms.NsDateValidationScope)__value;
        }
        );
        __builder.CloseComponent();
    }

    /// <summary>
    /// Subtotals are recalculated first so the read-only subtotal cells and the totals match the
    /// incoming rates. Assigning the Validation callbacks replaces any that were set before.
    /// </summary>
    protected override void OnInitialized()
    {
        _start = Start;
        Emp.RecalcSubtotal();
        Own.RecalcSubtotal();
        Validation.OnChanged = () =>
        {
            _focusError = true;
            // Goes through InvokeAsync so the re-render is dispatched correctly whichever thread
            // raised the validation change.
            InvokeAsync(StateHasChanged);
        };
        // 日付固有エラー判定は検証スコープへ委ねる。
        Validation.HasInvalidDatesAsync = () =>
            _dateScope?.HasInvalidAsync() ?? Task.FromResult(false);
        if (CloseBridge != null)
        {
            // Lets the page's close button route through the same discard check as this body.
            CloseBridge.CloseRequested = ExternalCloseAsync;
        }
    }

    /// <summary>
    /// 外部（ページ側 IsDirty）からの「×」要求。破棄確認が通ればダイアログを閉じる。
    /// </summary>
    private async Task ExternalCloseAsync()
    {
        // With no discard callback, the dialog closes without asking.
        if (OnRequestDiscard is null || await OnRequestDiscard())
        {
            MudDialog?.Cancel();
        }
    }

    /// <summary>
    /// Detaching the bridge stops later close requests from reaching this component after it is
    /// gone.
    /// </summary>
    public void Dispose()
    {
        if (CloseBridge != null)
        {
            CloseBridge.CloseRequested = null;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focusError)
        {
            return;  // 要求が無い再レンダーでは何もしない。
        }
        // The flag is reset before the JS call, so each validation change produces at most one
        // focus attempt even if the call fails.
        _focusError = false;
        // 適用開始月にエラーがあればその入力欄へ、無ければエラーのある料率欄へフォーカスする。
        var selector = Validation.StartError != null
            ? ".rate-field-row input:not([type=checkbox]):not([readonly])"
            : ".rate-cell-error input";
        // Focusing is best-effort, so any JS error is swallowed and does not break rendering.
        try { await JS.InvokeVoidAsync("nsForm.focusFirst", _bodyRoot, selector); }
        catch { }
    }

    /// <summary>
    /// 料率欄（標準 NsNumber）。小計・合計の項目は編集不可。
    /// 行・項目は <see cref="KenpoUnionRateRow"/> / <see cref="KenpoUnionRateItem"/>。
    /// </summary>
    private RenderFragment RateField(KenpoUnionRateCell cell)
    {
        // Only the employer row maps to Own. Every other row that reaches this method edits Emp,
        // because the total row is handled by the caller.
        var b = cell.Row == KenpoUnionRateRow.事業主 ? Own : Emp;
        // Subtotal and total items are shown as disabled inputs with the range tooltip turned off.
        var editable = !(cell.Item == KenpoUnionRateItem.小計 || cell.Item == KenpoUnionRateItem.合計);
        return __builder2 =>
        {
            __builder2.OpenComponent<NsNumber>(35);
            __builder2.AddComponentParameter(36, "Value", (decimal?)KenpoUnionRateGrid.ValueOf(b, cell.Item));
            __builder2.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<decimal?>(this,
                (decimal? v) => SetRate(b, cell.Item, v ?? 0m)));
            // Inputs accept up to three integer digits and three decimals, padded, within the
            // range 0 to 100.
            __builder2.AddComponentParameter(38, "IntegerDigits", (int?)3);
            __builder2.AddComponentParameter(39, "DecimalPlaces", (int?)3);
            __builder2.AddComponentParameter(40, "PadDecimals", true);
            __builder2.AddComponentParameter(41, "MinValue", (decimal?)0m);
            __builder2.AddComponentParameter(42, "MaxValue", (decimal?)100m);
            __builder2.AddComponentParameter(43, "Grouping", false);
            __builder2.AddComponentParameter(44, "Width", KenpoUnionRateGrid.CellInputWidth);
            __builder2.AddComponentParameter(45, "RangeTooltip", editable);
            __builder2.AddComponentParameter(46, "AriaLabel", KenpoUnionRateGrid.CellAriaLabel(cell));
            __builder2.AddComponentParameter(47, "Disabled", !editable);
            __builder2.CloseComponent();
        };
    }

    /// <summary>
    /// Only the four base rates trigger RecalcSubtotal. The special rate and the bonus rates are
    /// stored without touching the subtotal. Items with no case here, such as subtotal and total,
    /// are left unchanged.
    /// </summary>
    private static void SetRate(SyahoRateBurden b, KenpoUnionRateItem item, decimal v)
    {
        switch (item)
        {
            case KenpoUnionRateItem.健康保険率: b.健保料率 = v; b.RecalcSubtotal(); break;
            case KenpoUnionRateItem.調整保険率: b.調整料率 = v; b.RecalcSubtotal(); break;
            case KenpoUnionRateItem.介護保険率: b.介護料率 = v; b.RecalcSubtotal(); break;
            case KenpoUnionRateItem.支援金率: b.支援料率 = v; b.RecalcSubtotal(); break;
            case KenpoUnionRateItem.特定保険料率: b.特定料率 = v; break;
            case KenpoUnionRateItem.賞与健保率: b.賞与料率 = v; break;
            case KenpoUnionRateItem.賞与介護率: b.賞与介護料率 = v; break;
            case KenpoUnionRateItem.賞与支援金率: b.賞与支援料率 = v; break;
        }
    }

    /// <summary>
    /// Always prints three decimals, rounded, using the current culture's decimal separator.
    /// </summary>
    private static string Fmt(decimal v) => v.ToString("0.000");
}
