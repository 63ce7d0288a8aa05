/*
 * A hand-built Blazor dialog body that edits one rate card: a year-month start field, three
 * manual-setting checkboxes, a salary rate table and a bonus rate table. Start and checkbox
 * parameters are copied into local fields once at initialization. Each edit writes to the shared
 * Card, reruns the caller's NormalizeCard with the current checkbox state, and for start and
 * checkbox changes raises the matching Changed callback to the parent. Callbacks are installed on
 * the Validation object so a validation change re-renders the body and moves focus to the first
 * invalid input after render. CloseBridge routes outside close requests through OnRequestDiscard
 * before cancelling the MudDialog, and Dispose detaches that hook.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Domain.CMN.Services.KikinOrg;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.MessageBox;
using System.Globalization;
using System.Linq;

namespace Lanletro.Domain.CMN.Pages.SubContents
{
    /// <summary>
    /// 基金料率届出ダイアログの本体。
    /// 適用開始月の入力と料率表（通常・賞与）の編集を行う。
    /// </summary>
    public class Nsc003RateModalBody : ComponentBase, IDisposable
    {
        // ------------------------------------------------------------------
        // Parameters
        // ------------------------------------------------------------------
        /// <summary>編集対象。</summary>
        [Parameter] public KikinOrgRateDto Card { get; set; } = new();

        /// <summary>届出開始月（YYYYMM01）。</summary>
        [Parameter] public string Start { get; set; } = "";
        /// <summary>
        /// Raised last in OnStartDateChanged, after Card has been updated, with either a "YYYYMM01"
        /// string or an empty string.
        /// </summary>
        [Parameter] public EventCallback<string> StartChanged { get; set; }

        /// <summary>開始月に対応する厚生年金保険料率の取得。</summary>
        [Parameter] public Func<string, Task<(decimal 厚年保険料率, decimal 厚年料率)>> ResolveKonenRate { get; set; } = _ => Task.FromResult((0m, 0m));

        /// <summary>届出月ラベル整形（呼出側の表記規則に従う）。</summary>
        [Parameter] public Func<string, string> MonthLabelFn { get; set; } = s => s;

        /// <summary>手動チェック群（3 点。親で保持して再表示に使う）。</summary>
        [Parameter] public bool Konen { get; set; }
        /// <summary>
        /// Each Changed callback below is raised after the local flag is set and NormalizeCard has
        /// run, so the parent sees an already normalized Card.
        /// </summary>
        [Parameter] public EventCallback<bool> KonenChanged { get; set; }
        [Parameter] public bool Kbn65 { get; set; }
        [Parameter] public EventCallback<bool> Kbn65Changed { get; set; }
        [Parameter] public bool Shoyo { get; set; }
        [Parameter] public EventCallback<bool> ShoyoChanged { get; set; }

        /// <summary>チェック状態に応じた入力値の一括整理。チェック変更時・値変更時に呼ぶ。</summary>
        [Parameter] public Action<KikinOrgRateDto, bool, bool, bool> NormalizeCard { get; set; } = null!;

        /// <summary>日付表示形式（和暦）。</summary>
        [Parameter] public bool Wareki { get; set; }

        /// <summary>検証メッセージ（エラー枠・警告表示）。</summary>
        [Parameter] public RateModalValidation Validation { get; set; } = new();

        /// <summary>閉じ要求ブリッジ。</summary>
        [Parameter] public NsModalDelegationBridge? CloseBridge { get; set; }

        /// <summary>外側の閉じ要求時の変更確認。true=閉じてよい。</summary>
        [Parameter] public Func<Task<bool>>? OnRequestDiscard { get; set; }

        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private IMessageBoxService MsgBox { get; set; } = null!;

        /// <summary>
        /// Null when the body is not hosted in a MudDialog; ExternalCloseAsync then does nothing
        /// even when discarding is allowed.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree, so it is null until the first
        /// render; HasInvalidDatesAsync guards for that.
        /// </summary>
        private NsDateValidationScope _dateScope = default!;
        /// <summary>
        /// Captured in BuildBody and passed to the JS focus helper so the search for an error input
        /// stays inside this body.
        /// </summary>
        private ElementReference _bodyRoot;
        /// <summary>
        /// One-shot flag: set by Validation.OnChanged and cleared by the next OnAfterRenderAsync.
        /// </summary>
        private bool _focusError;
        /// <summary>
        /// Local copy of Start. The Start parameter is read only in OnInitialized, so later
        /// parameter updates do not overwrite it.
        /// </summary>
        private string _start = "";
        private bool _konen;   // 手動チェック群（ローカル保持）
        private bool _kbn65;
        private bool _shoyo;

        protected override void OnInitialized()
        {
            _start = Start;
            _konen = Konen;
            _kbn65 = Kbn65;
            _shoyo = Shoyo;
            // Normalizing before the first render makes the table match the incoming checkbox
            // state from the start.
            NormalizeCard(Card, _konen, _kbn65, _shoyo);
            // 検証結果が変わったら再描画し、エラー入力欄へフォーカスする。
            Validation.OnChanged = () => { _focusError = true; InvokeAsync(StateHasChanged); };
            // Reports false while the date scope has not been captured yet, so the check does not
            // fail before the first render.
            Validation.HasInvalidDatesAsync = () => _dateScope?.HasInvalidAsync() ?? Task.FromResult(false);
            // Replaces any handler already on the bridge; Dispose clears it again.
            if (CloseBridge != null) CloseBridge.CloseRequested = ExternalCloseAsync;
        }

        /// <summary>外側の閉じ要求。変更確認で許可されたらダイアログを閉じる。</summary>
        private async Task ExternalCloseAsync()
        {
            // With no OnRequestDiscard supplied, closing is always allowed.
            bool ok = OnRequestDiscard == null || await OnRequestDiscard();
            // Cancel closes the dialog without a result.
            if (ok) MudDialog?.Cancel();
        }

        public void Dispose()
        {
            // Detaching stops the bridge from calling into a disposed component.
            if (CloseBridge != null) CloseBridge.CloseRequested = null;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Focus is moved only after a render that a validation change triggered, not after
            // every render.
            if (!_focusError) return;
            // Cleared before the JS call, so a re-render during the await does not try to focus a
            // second time.
            _focusError = false;
            // 開始月にエラーがあれば開始月へ、なければ料率表の先頭のエラー入力欄へフォーカスする。
            string selector = Validation.StartError != null
                ? ".rate-field-row input:not([type=checkbox]):not([readonly])"
                : ".rate-cell-error input";
            // Any exception from the JS call is discarded, so a focus failure does not break
            // rendering.
            try { await JS.InvokeVoidAsync("nsForm.focusFirst", _bodyRoot, selector); } catch { }
        }

        // ------------------------------------------------------------------
        // Layout
        // ------------------------------------------------------------------
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nesting order is date validation scope, then NsInitialFocus, then the body, so the
            // scope encloses every date input in the body.
            builder.OpenComponent<NsDateValidationScope>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(scope =>
            {
                scope.OpenComponent<NsInitialFocus>(0);
                scope.AddComponentParameter(1, "ChildContent", (RenderFragment)BuildBody);
                scope.CloseComponent();
            }));
            // The captured scope is what HasInvalidDatesAsync queries.
            builder.AddComponentReferenceCapture(2, r => _dateScope = (NsDateValidationScope)r);
            builder.CloseComponent();
        }

        /// <summary>
        /// Sequence numbers are fixed per call site. Helpers are wrapped in regions so their own
        /// numbering can restart at 0 without colliding.
        /// </summary>
        private void BuildBody(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:0.6rem; width:100%;");
            b.AddElementReferenceCapture(2, r => _bodyRoot = r);

            // The summary block is rendered only when the validation reports errors, with one div
            // per message.
            if (Validation.HasErrors)
            {
                b.OpenElement(3, "div");
                b.AddAttribute(4, "class", "rate-error-summary");
                foreach (string message in Validation.Messages)
                {
                    b.OpenElement(5, "div");
                    b.AddContent(6, message);
                    b.CloseElement();
                }
                b.CloseElement();
            }

            // 適用開始月
            b.OpenElement(7, "div");
            b.AddAttribute(8, "class", "rate-field-row");
            b.AddMarkupContent(9, "<span class=\"rate-label-lead rate-label-required\">適用開始月</span>");
            b.OpenElement(10, "span");
            b.AddAttribute(11, "class", "rate-cell-slot");
            b.OpenComponent<NsDate>(12);
            // _startDate parses the first six characters of _start plus "01". If _start is shorter
            // than six characters or not a valid year-month, it yields null and the field shows
            // empty.
            b.AddComponentParameter(13, "Value", _startDate);
            b.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, OnStartDateChanged));
            b.AddComponentParameter(15, "Precision", NsDatePrecision.YearMonth);
            b.AddComponentParameter(16, "IsJapanese", Wareki);
            b.AddComponentParameter(17, "Width", "12rem");
            b.AddComponentParameter(18, "Required", true);
            // Error texts come from the validation object, so a start-month error raised there is
            // shown on this field.
            b.AddComponentParameter(19, "CustomErrorTexts", Validation.StartErrorTexts);
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();

            b.AddMarkupContent(20, "<div style=\"border-top:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12)); margin:0.1rem 0;\"></div>");

            // 手動チェック（厚生年金・65歳以上）
            b.OpenElement(21, "div");
            b.AddAttribute(22, "style", "display:flex; gap:1.5rem; flex-wrap:wrap; align-items:center;");
            CheckBox(b, 23, _konen, OnKonenChanged, "厚生年金の料率を手動で設定する");
            CheckBox(b, 24, _kbn65, OnKbn65Changed, "65歳以上加入者の基金掛金率を別に設定する");
            b.CloseElement();

            // The region keeps BuildRateTable's sequence numbers from colliding with the ones in
            // this method.
            b.OpenRegion(25);
            BuildRateTable(b);
            b.CloseRegion();

            // 手動チェック（賞与）
            b.OpenElement(26, "div");
            b.AddAttribute(27, "style", "width:fit-content;");
            CheckBox(b, 28, _shoyo, OnShoyoChanged, "賞与の厚年料率を(給与とは別に)設定する");
            b.CloseElement();

            b.OpenRegion(29);
            BuildBonusTable(b);
            b.CloseRegion();

            b.CloseElement();
        }

        // 料率表（給与）
        private void BuildRateTable(RenderTreeBuilder b)
        {
            // Six columns: a vertical label, two label columns, then 厚年料率, 基金掛金率 and 合計. Every
            // body row must fill all six columns, either directly or through row and column spans.
            b.OpenElement(0, "div");
            b.AddAttribute(1, "style", "overflow-x:auto; width:100%;");
            b.OpenElement(2, "table");
            b.AddAttribute(3, "class", "cmn-rate-table");
            b.AddMarkupContent(4,
                "<colgroup><col style=\"width:2.5rem;\"><col style=\"width:6.0rem;\"><col style=\"width:5rem;\">"
                + "<col style=\"width:6.5rem;\"><col style=\"width:6.5rem;\"><col style=\"width:6.5rem;\"></colgroup>");
            b.AddMarkupContent(5,
                "<thead><tr class=\"cmn-rate-note-row\"><th colspan=\"3\"></th><th colspan=\"3\">(単位：1／1000)</th></tr>"
                + "<tr><th colspan=\"3\"></th><th>厚年料率</th><th>基金掛金率</th><th>合計</th></tr></thead>");
            b.OpenElement(6, "tbody");

            // 厚生年金保険料率
            b.OpenElement(7, "tr");
            // rowspan 7 covers all seven body rows, so later rows start from the second column.
            b.AddMarkupContent(8, "<td rowspan=\"7\" class=\"cmn-rate-vlabel\">料率</td>");
            b.AddMarkupContent(9, WideLabel("厚生年金保険料率", 1));
            // Editable only while the pension checkbox is set. The error class lets
            // OnAfterRenderAsync find this cell through ".rate-cell-error input".
            RateCell(b, 10, () => Card.厚年保険料率, v => Card.厚年保険料率 = v, _konen,
                Validation.IsError("KonenRate") ? "rate-cell-error" : null);
            // Two placeholder cells fill the 基金掛金率 and 合計 columns.
            b.AddMarkupContent(11, NaCell + NaCell);
            b.CloseElement();

            // 免除保険料率
            b.OpenElement(12, "tr");
            b.AddMarkupContent(13, WideLabel("免除保険料率", 1));
            // Always disabled, so this value changes only through NormalizeCard or the Card passed
            // in.
            RateCell(b, 14, () => Card.厚年基金_免除_料率, v => Card.厚年基金_免除_料率 = v, false);
            b.AddMarkupContent(15, NaCell + NaCell);
            b.CloseElement();

            // 年金基金料率
            b.OpenElement(16, "tr");
            b.AddMarkupContent(17, WideLabel("年金基金料率", 1));
            RateCell(b, 18, () => Card.厚年基金_料率, v => Card.厚年基金_料率 = v, true);
            RateCell(b, 19, () => Card.厚年基金_掛金率, v => Card.厚年基金_掛金率 = v, true);
            // The sum is computed from Card at render time, so it updates on the re-render that
            // follows a cell edit.
            SumCell(b, 20, Card.厚年基金_料率, Card.厚年基金_掛金率);
            b.CloseElement();

            // 個人負担（男）
            b.OpenElement(21, "tr");
            // The 個人負担 cell spans both the male and female rows, so the female row supplies only
            // its 男/女 label cell.
            b.AddMarkupContent(22,
                "<td rowspan=\"2\" style=\"white-space:nowrap;\"><div style=\"width:6.5rem;\">個人負担</div></td>"
                + "<td><div style=\"width:5rem;\">男</div></td>");
            RateCell(b, 23, () => Card.厚年基金_個人男_料率, v => Card.厚年基金_個人男_料率 = v, true);
            RateCell(b, 24, () => Card.厚年基金_個人男_掛金率, v => Card.厚年基金_個人男_掛金率 = v, true);
            SumCell(b, 25, Card.厚年基金_個人男_料率, Card.厚年基金_個人男_掛金率);
            b.CloseElement();

            // 個人負担（女）
            b.OpenElement(26, "tr");
            b.AddMarkupContent(27, "<td><div style=\"width:5rem;\">女</div></td>");
            // The female 料率 is disabled while the male one is editable. ApplyKonenRateAsync fills
            // in only the male value.
            RateCell(b, 28, () => Card.厚年基金_個人女_料率, v => Card.厚年基金_個人女_料率 = v, false);
            RateCell(b, 29, () => Card.厚年基金_個人女_掛金率, v => Card.厚年基金_個人女_掛金率 = v, true);
            SumCell(b, 30, Card.厚年基金_個人女_料率, Card.厚年基金_個人女_掛金率);
            b.CloseElement();

            // 65歳以上掛金（事業主負担）
            b.OpenElement(31, "tr");
            // The 65歳以上 label spans two rows and two columns, and the side label takes the 厚年料率
            // column, so the rate lands under 基金掛金率.
            b.AddMarkupContent(32,
                WideLabel("65歳以上掛金", 2)
                + "<td style=\"white-space:nowrap;\"><div style=\"width:6.5rem;\">事業主負担</div></td>");
            // Editable only while the 65歳以上 checkbox is set.
            RateCell(b, 33, () => Card.厚年基金_高齢者_掛金率_事業主, v => Card.厚年基金_高齢者_掛金率_事業主 = v, _kbn65);
            // One placeholder fills the 合計 column; these rows have no sum.
            b.AddMarkupContent(34, NaCell);
            b.CloseElement();

            // 65歳以上掛金（個人負担）
            b.OpenElement(35, "tr");
            b.AddMarkupContent(36, "<td style=\"white-space:nowrap;\"><div style=\"width:6.5rem;\">個人負担</div></td>");
            RateCell(b, 37, () => Card.厚年基金_高齢者_掛金率_個人, v => Card.厚年基金_高齢者_掛金率_個人 = v, _kbn65);
            b.AddMarkupContent(38, NaCell);
            b.CloseElement();

            b.CloseElement();   // tbody
            b.CloseElement();   // table
            b.CloseElement();   // div
        }

        // 料率表（賞与）
        private void BuildBonusTable(RenderTreeBuilder b)
        {
            // Shared by both side-label cells so the two rows line up.
            const string sideStyle = "white-space:nowrap; padding-left:1rem; padding-right:1rem;";

            // Five columns: a vertical label, a side label, then 厚年料率, 一般掛金 and 65歳以上.
            b.OpenElement(0, "div");
            b.AddAttribute(1, "style", "overflow-x:auto; width:100%;");
            b.OpenElement(2, "table");
            b.AddAttribute(3, "class", "cmn-rate-table");
            b.AddMarkupContent(4,
                "<colgroup><col style=\"width:2.5rem;\"><col>"
                + "<col style=\"width:6.5rem;\"><col style=\"width:6.5rem;\"><col style=\"width:6.5rem;\"></colgroup>");
            b.AddMarkupContent(5,
                "<thead><tr><th colspan=\"2\"></th><th>厚年料率</th><th>一般掛金</th><th>65歳以上</th></tr></thead>");
            b.OpenElement(6, "tbody");

            // 事業主負担
            b.OpenElement(7, "tr");
            b.AddMarkupContent(8,
                "<td rowspan=\"2\" class=\"cmn-rate-vlabel\">賞与</td>"
                + "<td style=\"" + sideStyle + "\">事業主負担</td>");
            // The bonus pension rate is editable only while the bonus checkbox is set.
            RateCell(b, 9, () => Card.厚年基金_賞与_料率_事業主, v => Card.厚年基金_賞与_料率_事業主 = v, _shoyo);
            RateCell(b, 10, () => Card.厚年基金_賞与_掛金率_事業主, v => Card.厚年基金_賞与_掛金率_事業主 = v, true);
            // The 65歳以上 bonus rate needs both the bonus and the 65歳以上 checkboxes set.
            RateCell(b, 11, () => Card.厚年基金_賞与_高齢者_事業主, v => Card.厚年基金_賞与_高齢者_事業主 = v, _shoyo && _kbn65);
            b.CloseElement();

            // 個人負担
            b.OpenElement(12, "tr");
            b.AddMarkupContent(13, "<td style=\"" + sideStyle + "\">個人負担</td>");
            RateCell(b, 14, () => Card.厚年基金_賞与_料率_個人, v => Card.厚年基金_賞与_料率_個人 = v, _shoyo);
            RateCell(b, 15, () => Card.厚年基金_賞与_掛金率_個人, v => Card.厚年基金_賞与_掛金率_個人 = v, true);
            RateCell(b, 16, () => Card.厚年基金_賞与_高齢者_個人, v => Card.厚年基金_賞与_高齢者_個人 = v, _shoyo && _kbn65);
            b.CloseElement();

            b.CloseElement();   // tbody
            b.CloseElement();   // table
            b.CloseElement();   // div
        }

        /// <summary>
        /// Placeholder for cells that have no value in that row.
        /// </summary>
        private const string NaCell = "<td class=\"cmn-rate-na\">—</td>";

        /// <summary>
        /// Always spans two columns. rowspan is emitted only for values above 1; for example,
        /// WideLabel(text, 2) produces colspan="2" rowspan="2".
        /// </summary>
        private static string WideLabel(string text, int rowSpan) =>
            "<td colspan=\"2\"" + (rowSpan > 1 ? " rowspan=\"" + rowSpan + "\"" : "")
            + " style=\"text-align:left; white-space:nowrap;\"><div style=\"width:12rem;\">" + text + "</div></td>";

        /// <summary>
        /// The callback is created with this component as receiver, so the component re-renders
        /// once the async handler finishes.
        /// </summary>
        private void CheckBox(RenderTreeBuilder b, int sequence, bool value, Func<bool, Task> changed, string label)
        {
            b.OpenRegion(sequence);
            b.OpenComponent<MudCheckBox<bool>>(0);
            b.AddComponentParameter(1, "Value", value);
            b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, changed));
            b.AddComponentParameter(3, "Label", label);
            b.AddComponentParameter(4, "Color", Color.Primary);
            b.AddComponentParameter(5, "Dense", true);
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// A null cssClass leaves the class attribute off the td, because Blazor omits attributes
        /// whose value is null.
        /// </summary>
        private void RateCell(RenderTreeBuilder b, int sequence, Func<decimal> get, Action<decimal> set, bool editable, string? cssClass = null)
        {
            b.OpenRegion(sequence);
            b.OpenElement(0, "td");
            b.AddAttribute(1, "class", cssClass);
            b.AddContent(2, RateField(get, set, editable));
            b.CloseElement();
            b.CloseRegion();
        }

        /// <summary>
        /// Static because it works only on the two values passed in, which the caller reads from
        /// Card at render time.
        /// </summary>
        private static void SumCell(RenderTreeBuilder b, int sequence, decimal a, decimal c)
        {
            b.OpenRegion(sequence);
            b.OpenElement(0, "td");
            b.AddAttribute(1, "class", "cmn-rate-sum");
            b.AddContent(2, SumFmt(a, c));
            b.CloseElement();
            b.CloseRegion();
        }

        // ------------------------------------------------------------------
        // Logic
        // ------------------------------------------------------------------
        private DateTime? _startDate => _start.Length >= 6
            && DateTime.TryParseExact(_start[..6] + "01", "yyyyMMdd", null, DateTimeStyles.None, out var d) ? d : null;

        // 開始月の年月部だけを受け、届出開始日は常に 01 日として表示・比較する。
        private async Task OnStartDateChanged(DateTime? d)
        {
            // The previous start error is cleared before the new month is processed, so it no
            // longer blocks the field.
            Validation.ClearStartError();
            // The day is always stored as 01. A cleared field (null) becomes an empty string,
            // which skips the confirmation below.
            _start = d.HasValue ? d.Value.ToString("yyyyMM") + "01" : "";
            // Declining the confirmation leaves the current rates untouched; only the start month
            // changes.
            if (!string.IsNullOrEmpty(_start) && await MsgBox.Confirm(MonthLabelFn(_start) + "の厚生年金保険料率を入力欄に反映しますか？", "確認"))
                await ApplyKonenRateAsync();
            // Runs whether or not rates were applied, so Card always matches the checkbox state
            // before the parent is notified.
            NormalizeCard(Card, _konen, _kbn65, _shoyo);
            await StartChanged.InvokeAsync(_start);   // 開始月の変更を Page 側へ通知
        }
        private async Task OnKonenChanged(bool v)
        {
            // Checking or unchecking both reset 厚年保険料率 to the first value resolved for the current
            // start; the second tuple value is ignored here.
            _konen = v; Card.厚年保険料率 = (await ResolveKonenRate(_start)).厚年保険料率;
            NormalizeCard(Card, _konen, _kbn65, _shoyo); await KonenChanged.InvokeAsync(v);
        }
        // 開始月確定時：適用厚生年金料率の自動反映
        private async Task ApplyKonenRateAsync()
        {
            // Assigned by position: the first value goes to both 厚年保険料率 and 厚年基金_料率, and the
            // second goes to 厚年基金_個人男_料率.
            var (料率, 掛金率) = await ResolveKonenRate(_start);
            Card.厚年保険料率 = 料率; Card.厚年基金_料率 = 料率; Card.厚年基金_個人男_料率 = 掛金率;
        }
        private async Task OnKbn65Changed(bool v)
        {
            _kbn65 = v;
            NormalizeCard(Card, _konen, _kbn65, _shoyo); await Kbn65Changed.InvokeAsync(v);   // 65歳以上チェック行の入力可否を更新
        }
        private async Task OnShoyoChanged(bool v)
        {
            // The local flag is changed first, so NormalizeCard and the next render both see the
            // new state.
            _shoyo = v;
            NormalizeCard(Card, _konen, _kbn65, _shoyo); await ShoyoChanged.InvokeAsync(v);
        }

        // 料率表の編集セル
        private RenderFragment RateField(Func<decimal> get, Action<decimal> set, bool editable) => builder =>
        {
            builder.OpenComponent<NsNumber>(0);
            // The getter runs on each render, so the field always shows the current Card value.
            builder.AddComponentParameter(1, "Value", (decimal?)get());
            builder.AddComponentParameter(2, "ValueChanged",
                EventCallback.Factory.Create<decimal?>(this, v => { set(v ?? 0m); NormalizeCard(Card, _konen, _kbn65, _shoyo); }));
            // Input is limited to 3 integer and 3 decimal digits in the range 0 to RateMax, with
            // decimals padded.
            builder.AddComponentParameter(3, "IntegerDigits", (int?)RateIntegerDigits);
            builder.AddComponentParameter(4, "DecimalPlaces", (int?)RateDecimalPlaces);
            builder.AddComponentParameter(5, "PadDecimals", true);
            builder.AddComponentParameter(6, "MinValue", (decimal?)0m);
            builder.AddComponentParameter(7, "MaxValue", (decimal?)RateMax);
            builder.AddComponentParameter(8, "Grouping", false);
            // Disabled cells get no range tooltip.
            builder.AddComponentParameter(9, "RangeTooltip", editable);
            builder.AddComponentParameter(10, "Disabled", !editable);
            builder.CloseComponent();
        };

        /// <summary>料率表の表示整形。</summary>
        private static string Fmt(decimal v) => v.ToString("0." + new string('0', RateDecimalPlaces));
        /// <summary>
        /// The sum is capped at RateMax before formatting; for example, 600 + 500 = 1100 is shown
        /// as "999.999".
        /// </summary>
        private static string SumFmt(decimal a, decimal b) => Fmt(Math.Min(a + b, RateMax));

        /// <summary>
        /// RateMax must stay within these digit counts: three integer digits and three decimal
        /// places give 999.999.
        /// </summary>
        private const int RateIntegerDigits = 3;   // 料率の値域（整数部・小数部の桁数）
        private const int RateDecimalPlaces = 3;
        private const decimal RateMax = 999.999m;
    }
}
