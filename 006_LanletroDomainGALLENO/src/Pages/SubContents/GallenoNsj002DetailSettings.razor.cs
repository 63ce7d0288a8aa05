/*
 * Shows a list of year cards built from an in-memory SyoteiEditWork buffer. Adding, editing,
 * deleting and restoring a year all change only that buffer, never the database.
 * OnParametersSetAsync fills the buffer from PreloadedYears, from ISyoteiWorkService or with an
 * empty list, and does so only when its key parameters change. The year editor runs as a modal;
 * its confirmed result returns through OnYearConfirmed, which updates the buffer, raises
 * DirtyChanged and forwards changed master values through the Changed callbacks. The parent drives
 * saving through the public members HasValidationError, ScrollToFirstError, GetBufferedYears and
 * MarkSaved. Focus and scroll requests are stored as flags and run in OnAfterRenderAsync, after
 * the markup they target exists.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.GALLENO.Services.Syotei;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Help;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Pages.SubContents
{
    /// <summary>
    /// NSJ002 所定労働設定 右カラム本体（年度リスト）。
    ///
    /// 責務: 所定労働年度リストの表示・年度別所定労働モーダル起動。
    /// 親は GallenoSeq/SyoteiSeq を渡し、年度の変更はバッファに保持して親の保存時に引き渡す。
    /// </summary>
    public class GallenoNsj002DetailSettings : ComponentBase
    {
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private INsModalService NsModal { get; set; } = default!;
        [Inject] private ISnackbarService Snackbar { get; set; } = default!;
        [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
        [Inject] private ISyoteiWorkService SyoteiWork { get; set; } = default!;

        /// <summary>所定労働の年度バッファ。</summary>
        private readonly SyoteiEditWork _work = new();

        /// <summary>年度カードごとの展開状態。true＝開く／false＝閉じる／キー無し＝既定閉じ。</summary>
        private readonly Dictionary<string, bool> _expanded = new();

        /// <summary>
        /// While true, no cards and no empty-state hint are rendered; only the NsLoading overlay is
        /// visible. ReloadAsync sets it around the GET.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Copied from IsWareki once in OnInitialized, so later changes to that parameter are not
        /// picked up. The checkbox toggles this copy, and YearLabel and the year dialog read it.
        /// </summary>
        private bool _wareki;
        /// <summary>
        /// Year key of the highlighted card. It gives the card a blue border and pins its action
        /// buttons, and is cleared when that year is buffer-deleted.
        /// </summary>
        private string _selectedYear = null;
        private const string HelpPage = "NSJ002";

        /// <summary>
        /// Root div of the list, passed to nsForm.focusFirst as the scope in which to look for the
        /// add button.
        /// </summary>
        private ElementReference _listRoot;
        /// <summary>
        /// Set when the ShowAsync call in OpenYearEditorAsync returns, and consumed by the next
        /// OnAfterRenderAsync so focus moves only after the rerender.
        /// </summary>
        private bool _focusAddPending;

        /// <summary>エラードット描画済みで再描画してから、最初のエラードットへスクロールする予約。</summary>
        private bool _scrollToErrorPending;

        /// <summary>
        /// The keys and the PreloadedYears presence the buffer was last filled for.
        /// OnParametersSetAsync compares them to decide whether to fill it again.
        /// </summary>
        private GallenoSeq? _loadedGallenoSeq;
        private SyoteiSeq? _loadedSyoteiSeq;
        // 親が渡した PreloadedYears を消費済みかどうか。Seq が変わらなくても PreloadedYears の有無が変わったら再seedする。
        private bool _preloadSeeded;

        /// <summary>
        /// StartMonth, StartDay and BaseOffset decide the month slots and error checks for every
        /// year. This component only reads these values and reports changes through the matching
        /// Changed callbacks.
        /// </summary>
        [Parameter] public GallenoSeq GallenoSeq { get; set; }
        [Parameter] public SyoteiSeq SyoteiSeq { get; set; }
        [Parameter] public int StartMonth { get; set; }
        [Parameter] public int StartDay { get; set; }
        [Parameter] public int DailyMinutes { get; set; }
        [Parameter] public BaseMonthOffset BaseOffset { get; set; }
        [Parameter] public EventCallback<int> StartMonthChanged { get; set; }
        [Parameter] public EventCallback<int> StartDayChanged { get; set; }
        [Parameter] public EventCallback<int> DailyMinutesChanged { get; set; }
        [Parameter] public EventCallback<BaseMonthOffset> BaseOffsetChanged { get; set; }

        /// <summary>バッファに変更が発生した時に親へ通知する。</summary>
        [Parameter] public EventCallback DirtyChanged { get; set; }

        /// <summary>和暦表示の初期値。</summary>
        [Parameter] public bool IsWareki { get; set; }

        /// <summary>呼出元が渡す年度一覧。非 null の場合は GET でなく本値を seed する。</summary>
        [Parameter] public IReadOnlyList<SyoteiWorkYearDetailDto> PreloadedYears { get; set; }

        /// <summary>このフォームの識別ID。年度別ダイアログに渡し、保存結果を本インスタンスだけに適用するためのID。</summary>
        [CascadingParameter] private Guid OwnerWindowId { get; set; }

        /// <summary>
        /// Sequence numbers are fixed constants per call site because the Blazor diff matches
        /// frames by them. A new frame needs an unused number, and numbers must not be computed at
        /// runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "galleno-year-list");
            builder.AddAttribute(2, "style", "align-self:stretch; display:flex; flex-direction:column; gap:0.5rem;");
            // The captured reference only becomes valid after the first render, which is why its
            // use waits until OnAfterRenderAsync.
            builder.AddElementReferenceCapture(3, r => _listRoot = r);

            // 見出し・ヘルプ・和暦切替・追加ボタン
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "field-row");
            builder.OpenComponent<NsLabel>(6);
            builder.AddComponentParameter(7, "Text", "年度別所定労働");
            builder.AddComponentParameter(8, "Typo", Typo.subtitle2);
            builder.CloseComponent();
            builder.OpenComponent<HelpIcon>(9);
            builder.AddComponentParameter(10, "Key", "年間所定労働_履歴");
            builder.AddComponentParameter(11, "Page", HelpPage);
            builder.CloseComponent();
            builder.OpenComponent<MudCheckBox<bool>>(12);
            builder.AddComponentParameter(13, "Label", "和暦表示");
            builder.AddComponentParameter(14, "Dense", true);
            builder.AddComponentParameter(15, "Value", _wareki);
            // The callback only flips the local flag. Because EventCallback rerenders the
            // component, every year label switches between calendars at once.
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => _wareki = v));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "<div style=\"flex:1 1 auto;\"></div>");
            builder.OpenComponent<NsButton>(18);
            builder.AddComponentParameter(19, "IconKey", IconKey.Add);
            builder.AddComponentParameter(20, "Text", "追加");
            builder.AddComponentParameter(21, "Variant", Variant.Filled);
            builder.AddComponentParameter(22, "Color", Color.Primary);
            // OnAfterRenderAsync searches for the ns-year-add-btn class to refocus this button, so
            // renaming the class breaks that step.
            builder.AddComponentParameter(23, "Class", "ns-enter-nav-skip ns-year-add-btn");
            builder.AddComponentParameter(24, "IconColor", "#FFFFFF");
            builder.AddComponentParameter(25, "ButtonType", ButtonType.Button);
            builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNewYear));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<MudText>(27);
            builder.AddComponentParameter(28, "Typo", Typo.body2);
            builder.AddComponentParameter(29, "Color", Color.Secondary);
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(b => b.AddContent(31, "削除は取り消し線で表現され、「保存」を押すことで確定します。")));
            builder.CloseComponent();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "style", "position:relative; flex:1 1 auto; min-height:4rem; display:flex; flex-direction:column; gap:0.5rem;");
            builder.OpenComponent<NsLoading>(34);
            builder.AddComponentParameter(35, "Visible", _loading);
            builder.AddComponentParameter(36, "Message", "読み込み中...");
            builder.AddComponentParameter(37, "Size", (Size?)Size.Small);
            builder.CloseComponent();

            // Card rendering is skipped while loading, so a half-filled buffer never shows.
            if (!_loading)
            {
                // The hint needs both collections empty. A buffer that holds only deleted years
                // shows their struck-through cards instead.
                if (_work.Years.Count == 0 && _work.Deleted.Count == 0)
                {
                    builder.OpenElement(38, "div");
                    builder.AddAttribute(39, "style", "border:1px dashed var(--mud-palette-lines-default, rgba(0,0,0,0.3)); border-radius:4px; padding:1rem; text-align:center;");
                    builder.OpenComponent<MudText>(40);
                    builder.AddComponentParameter(41, "Typo", Typo.body2);
                    builder.AddComponentParameter(42, "Color", Color.Secondary);
                    builder.AddAttribute(43, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(44, "年度が未登録です。追加から登録してください。")));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // Each row carries its detail plus a deleted flag. The key prefix keeps an active
                // and a deleted card for the same year distinct: for year "2024" the keys are
                // "act-2024" and "del-2024". Restoring a year therefore builds a new element
                // instead of patching the deleted one.
                foreach (var (detail, deleted) in _work.DisplayRows())
                {
                    var y = detail.Year;
                    var yr = y.所定労働年度;
                    var key = (deleted ? "del-" : "act-") + yr;
                    // The two card renderers use separate sequence ranges (from 50 and from 100),
                    // so their frames never collide in the diff.
                    if (deleted)
                    {
                        RenderDeletedCard(builder, detail, yr, key);
                    }
                    else
                    {
                        RenderActiveCard(builder, detail, y, yr, key);
                    }
                }
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>削除予定の年度カード（取り消し線・削除取消ボタン）。</summary>
        private void RenderDeletedCard(RenderTreeBuilder builder, SyoteiWorkYearDetailDto detail, string yr, string key)
        {
            // A year absent from the loaded data was added in this session, so its label says it
            // can simply be undone. A loaded year's label says the delete takes effect on save.
            var isNewDeleted = !_work.WasLoaded(yr);
            builder.OpenElement(50, "div");
            // The empty handler together with stopPropagation keeps clicks on a deleted card from
            // bubbling to ancestor click handlers.
            builder.AddAttribute<MouseEventArgs>(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { }));
            builder.AddEventStopPropagationAttribute(52, "onclick", true);
            builder.AddAttribute(53, "style", "border:1px dashed #DA696B; border-radius:6px; padding:0.5rem 0.75rem; opacity:0.65;\r\n                            display:flex; align-items:center; gap:0.75rem; background:var(--mud-palette-surface);");
            builder.SetKey(key);
            builder.AddMarkupContent(54, "<span class=\"ns-card-dot-slot\"></span>");
            builder.OpenComponent<MudText>(55);
            builder.AddComponentParameter(56, "Typo", Typo.subtitle1);
            builder.AddComponentParameter(57, "Style", "font-weight:bold; text-decoration:line-through;");
            builder.AddAttribute(58, "ChildContent", (RenderFragment)(b => b.AddContent(59, YearLabel(yr))));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(60);
            builder.AddComponentParameter(61, "Typo", Typo.body2);
            builder.AddComponentParameter(62, "Color", Color.Error);
            builder.AddAttribute(63, "ChildContent", (RenderFragment)(b => b.AddContent(64, isNewDeleted ? "削除 (取り消し可)" : "削除予定 (保存で確定)")));
            builder.CloseComponent();
            builder.AddMarkupContent(65, "<div style=\"flex:1 1 auto;\"></div>");
            builder.OpenComponent<MudTooltip>(66);
            builder.AddComponentParameter(67, "Text", "削除を取り消す");
            builder.AddComponentParameter(68, "Placement", Placement.Right);
            builder.AddComponentParameter(69, "Arrow", true);
            builder.AddAttribute(70, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<NsButton>(71);
                b.AddComponentParameter(72, "Glyph", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 4h-3.5l-1-1h-5l-1 1H5v2h14zM6 7v12c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6zm8 7v4h-4v-4H8l4-4 4 4h-2z\"/>");
                b.AddComponentParameter(73, "IconButton", true);
                b.AddComponentParameter(74, "Variant", Variant.Text);
                b.AddComponentParameter(75, "Color", Color.Primary);
                b.AddComponentParameter(76, "Class", "ns-enter-nav-skip");
                b.AddComponentParameter(77, "IconColor", "#416DBF");
                b.AddComponentParameter(78, "DropShadow", false);
                b.AddComponentParameter(79, "ButtonType", ButtonType.Button);
                // The lambda captures this row's detail, so the restore button always acts on the
                // card it sits in.
                b.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RestoreYear(detail)));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>有効な年度カード（見出し・平均・操作ボタン・展開時の月度テーブル）。</summary>
        private void RenderActiveCard(RenderTreeBuilder builder, SyoteiWorkYearDetailDto detail, SyoteiWorkYearDto y, string yr, string key)
        {
            // Both values are read from state that OnCardClick, BufferDelete and
            // ScrollToFirstError change.
            var selected = _selectedYear == yr;
            var expanded = IsExpanded(yr);
            builder.OpenElement(100, "div");
            // A click anywhere on the card selects it and toggles its expansion. The action-button
            // area below stops its clicks from reaching this handler.
            builder.AddAttribute<MouseEventArgs>(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCardClick(yr)));
            builder.AddAttribute(102, "class", "galleno-year-card");
            builder.AddAttribute(103, "style", "border:1px solid " + (selected ? "#416DBF" : "var(--mud-palette-table-lines, rgba(0,0,0,0.12))") + ";\r\n                        border-radius:6px; padding:0.75rem; cursor:pointer; background:var(--mud-palette-surface);");
            builder.SetKey(key);

            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "style", "display:flex; align-items:center; gap:0.75rem;");

            builder.OpenElement(106, "span");
            builder.AddAttribute(107, "class", "ns-card-dot-slot");
            // The error dot takes priority: a year that is both invalid and unsaved shows only the
            // red dot. The ns-error-dot class is also what the scroll in OnAfterRenderAsync looks
            // for.
            if (HasYearError(detail))
            {
                builder.AddMarkupContent(108, "<span class=\"ns-error-dot\" title=\"暦日数を超える所定労働日数があります\"></span>");
            }
            else if (_work.IsDirty(detail))
            {
                builder.AddMarkupContent(109, "<span class=\"ns-dirty-dot\" title=\"未保存の変更\"></span>");
            }
            builder.CloseElement();

            builder.OpenComponent<MudText>(110);
            builder.AddComponentParameter(111, "Typo", Typo.subtitle1);
            builder.AddComponentParameter(112, "Style", "font-weight:bold;");
            builder.AddAttribute(113, "ChildContent", (RenderFragment)(b => b.AddContent(114, YearLabel(yr))));
            builder.CloseComponent();

            builder.OpenComponent<MudChip<string>>(115);
            builder.AddComponentParameter(116, "Size", (Size?)Size.Small);
            builder.AddComponentParameter(117, "Variant", (Variant?)Variant.Outlined);
            // Is年単位 picks the chip color: Info when true, Success otherwise. The chip text comes
            // from 設定区分表示.
            builder.AddComponentParameter(118, "Color", (Color?)(y.Is年単位 ? Color.Info : Color.Success));
            builder.AddAttribute(119, "ChildContent", (RenderFragment)(b => b.AddContent(120, y.設定区分表示)));
            builder.CloseComponent();

            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "style", "display:flex; flex-direction:column;");
            builder.OpenComponent<MudText>(123);
            builder.AddComponentParameter(124, "Typo", Typo.body2);
            builder.AddComponentParameter(125, "Color", Color.Secondary);
            builder.AddAttribute(126, "ChildContent", (RenderFragment)(b =>
            {
                b.AddMarkupContent(127, "年平均 ");
                // The day average is formatted with the year's own 年平均小数桁数, so different years can
                // show different precision.
                b.AddContent(128, SyoteiFormat.FmtDays(y.年平均所定労働日数, y.年平均小数桁数));
                b.AddMarkupContent(129, " 日 / ");
                b.AddContent(130, SyoteiFormat.FmtMinutes(y.年平均所定労働時間));
            }));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(131);
            builder.AddComponentParameter(132, "Typo", Typo.body2);
            builder.AddComponentParameter(133, "Color", Color.Secondary);
            builder.AddAttribute(134, "ChildContent", (RenderFragment)(b =>
            {
                b.AddMarkupContent(135, "年間休日 ");
                b.AddContent(136, y.年間休日数);
                b.AddMarkupContent(137, " 日");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(138, "<div style=\"flex:1 1 auto;\"></div>");

            // 操作ボタン（カードのクリックへは伝播させない）
            builder.OpenElement(139, "div");
            // Without this empty handler and stopPropagation, pressing edit or delete would also
            // toggle and select the card.
            builder.AddAttribute<MouseEventArgs>(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { }));
            builder.AddEventStopPropagationAttribute(141, "onclick", true);
            // When the card is not selected, the null just leaves a trailing space in the class
            // string.
            builder.AddAttribute(142, "class", "galleno-year-card-actions " + (selected ? "galleno-year-card-actions-pinned" : null));
            builder.AddAttribute(143, "style", "display:inline-flex; gap:0.25rem;");
            builder.OpenComponent<MudTooltip>(144);
            builder.AddComponentParameter(145, "Text", "編集");
            builder.AddComponentParameter(146, "Placement", Placement.Right);
            builder.AddComponentParameter(147, "Arrow", true);
            builder.AddAttribute(148, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<NsButton>(149);
                b.AddComponentParameter(150, "IconKey", IconKey.Edit);
                b.AddComponentParameter(151, "IconButton", true);
                b.AddComponentParameter(152, "Variant", Variant.Text);
                b.AddComponentParameter(153, "Color", Color.Primary);
                b.AddComponentParameter(154, "Class", "ns-enter-nav-skip");
                b.AddComponentParameter(155, "IconColor", "#416DBF");
                b.AddComponentParameter(156, "DropShadow", false);
                b.AddComponentParameter(157, "ButtonType", ButtonType.Button);
                b.AddComponentParameter(158, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenExistingYear(detail)));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.OpenComponent<MudTooltip>(159);
            builder.AddComponentParameter(160, "Text", "削除");
            builder.AddComponentParameter(161, "Placement", Placement.Right);
            builder.AddComponentParameter(162, "Arrow", true);
            builder.AddAttribute(163, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<NsButton>(164);
                b.AddComponentParameter(165, "IconKey", IconKey.Delete);
                b.AddComponentParameter(166, "IconButton", true);
                b.AddComponentParameter(167, "Variant", Variant.Text);
                b.AddComponentParameter(168, "Color", Color.Error);
                b.AddComponentParameter(169, "Class", "ns-enter-nav-skip");
                b.AddComponentParameter(170, "IconColor", "#DA696B");
                b.AddComponentParameter(171, "DropShadow", false);
                b.AddComponentParameter(172, "ButtonType", ButtonType.Button);
                b.AddComponentParameter(173, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteYearFromCard(detail)));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // 展開部（端数処理・月度テーブル）
            builder.OpenElement(174, "div");
            // The body and month table are always built, even when collapsed. Only the open class
            // changes, so expanding a card rebuilds nothing.
            builder.AddAttribute(175, "class", "galleno-year-card-body " + (expanded ? "galleno-year-card-open" : null));
            builder.OpenElement(176, "div");
            builder.AddAttribute(177, "class", "galleno-year-card-body-inner");
            builder.OpenElement(178, "div");
            builder.AddAttribute(179, "class", "year-summary");
            builder.OpenElement(180, "span");
            builder.AddMarkupContent(181, "端数処理: ");
            builder.AddContent(182, SyoteiFormat.RoundLabel(y.年平均端数処理区分));
            builder.AddMarkupContent(183, "（");
            builder.AddContent(184, y.年平均小数桁数);
            builder.AddMarkupContent(185, "桁）");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(186, "div");
            builder.AddAttribute(187, "style", "margin-top:0.5rem;");
            builder.AddContent(188, RenderMonthTable(detail));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Runs once, so the checkbox starts from the parent's value and then belongs to this
            // component.
            _wareki = IsWareki;
        }

        protected override async Task OnParametersSetAsync()
        {
            // Reload or re-seed only when GallenoSeq or SyoteiSeq changes, or when whether
            // PreloadedYears is present no longer matches what was consumed. Otherwise every
            // parent re-render would re-seed the buffer and discard unsaved year edits.
            if (_loadedGallenoSeq == GallenoSeq && _loadedSyoteiSeq == SyoteiSeq && _preloadSeeded == (PreloadedYears != null))
            {
                return;
            }

            // These are stored before any await. A later parameter pass with the same values
            // therefore returns early instead of starting a second load.
            _loadedGallenoSeq = GallenoSeq;
            _loadedSyoteiSeq = SyoteiSeq;
            _preloadSeeded = PreloadedYears != null;
            // 親が年度一覧を渡した場合は GET せず本値を seed する。
            if (PreloadedYears != null)
            {
                // Preloaded data takes priority over the service, even when SyoteiSeq is
                // persisted.
                _work.Seed(PreloadedYears);
            }
            else if (SyoteiSeq.IsPersisted())
            {
                // Only a persisted SyoteiSeq is fetched. An unsaved one falls through to the empty
                // seed below without calling the service.
                await ReloadAsync();
            }
            else
            {
                _work.Seed(Array.Empty<SyoteiWorkYearDetailDto>());
            }
        }

        private async Task ReloadAsync()
        {
            // Blazor renders when OnParametersSetAsync yields at the await, so the loading overlay
            // appears during the GET.
            _loading = true;
            try
            {
                _work.Seed(await SyoteiWork.GetAllAsync(GallenoSeq, SyoteiSeq));
            }
            finally
            {
                // The finally resets the flag even when GetAllAsync throws; the exception still
                // propagates to the lifecycle caller.
                _loading = false;
            }
        }

        private bool IsExpanded(string year)
        {
            // A year with no entry counts as collapsed, so new cards start closed.
            return _expanded.TryGetValue(year, out var v) && v;
        }

        private void OnCardClick(string year)
        {
            _selectedYear = year;
            // Only the clicked year's state flips. Other cards keep their expansion, so several
            // cards can be open at once.
            _expanded[year] = !IsExpanded(year);
        }

        #region 所定労働の操作

        private Task OpenNewYear()
        {
            // A null item with isNew set tells the dialog to start a blank year.
            return OpenYearEditorAsync(null, true);
        }

        private Task OpenExistingYear(SyoteiWorkYearDetailDto detail)
        {
            // The dialog gets a clone rather than the buffered instance. The buffer changes only
            // when a result comes back through OnYearConfirmed.
            return OpenYearEditorAsync(detail.Clone(), false);
        }

        /// <summary>年度編集モーダル。編集時は左端に削除ボタンを出す。</summary>
        private async Task OpenYearEditorAsync(SyoteiWorkYearDetailDto item, bool isNew)
        {
            // The modal's OK, cancel and delete buttons call this bridge, and the same bridge is
            // handed to the dialog as ConfirmBridge. The dialog decides through it whether the
            // modal may close.
            var confirmBridge = new NsModalDelegationBridge();
            var opt = new NsModalOptions
            {
                Title = isNew ? "年度別所定労働 — 新規作成" : "年度別所定労働 — 編集",
                TitleAccentColor = "#416DBF",
                DialogFullCreated = true,
                Buttons = NsModalButtons.OkCancel,
                EnterNav = true,
                ConfirmText = "OK",
                ConfirmButtonWidth = "5rem",
                CancelText = "キャンセル",
                BackdropClick = true,
                Width = "min(56rem, calc(100vw - 5rem))",
                Height = "90vh",
                OnConfirmGuard = () => confirmBridge.RequestConfirmAsync(),
                OnCancel = () => confirmBridge.RequestCancelAsync(),
            };
            // Only an existing year gets the left delete button. A new year has nothing in the
            // buffer to delete.
            if (!isNew)
            {
                opt.LeftButtonText = "削除";
                opt.LeftButtonColor = Color.Error;
                opt.LeftButtonWidth = "5rem";
                opt.LeftButtonTabIndex = -1; // タブ順から除外
                opt.OnLeftButton = () => confirmBridge.RequestDeleteAsync();
            }

            // ExistingYears is read once when the modal opens, from the years that are active at
            // that moment.
            await NsModal.ShowAsync<GallenoNsj002YearEntryDialog>(opt,
                new Dictionary<string, object>
                {
                    ["Item"] = item,
                    ["IsNewYear"] = isNew,
                    ["StartMonth"] = StartMonth,
                    ["StartDay"] = StartDay,
                    ["DailyMinutes"] = DailyMinutes,
                    ["BaseOffset"] = BaseOffset,
                    ["IsWareki"] = _wareki,
                    ["ExistingYears"] = _work.ActiveYearKeys(),
                    ["OwnerWindowId"] = OwnerWindowId,
                    ["OnConfirmed"] = EventCallback.Factory.Create<GallenoYearEditResult>(this, OnYearConfirmed),
                    ["ConfirmBridge"] = confirmBridge,
                });
            // Runs once the ShowAsync call returns. The rerender lets OnAfterRenderAsync move
            // focus back to the add button.
            _focusAddPending = true;
            StateHasChanged();
        }

        /// <summary>ダイアログの結果をバッファへ反映する（DBは触らない）。
        /// 結果に起算月/起算日/基準月/日所定時間（Result.Master）があれば親へ通知する。</summary>
        /// <param name="r">年度別所定労働ダイアログからの確定結果。</param>
        private async Task OnYearConfirmed(GallenoYearEditResult r)
        {
            // A delete result takes priority over Year. A result with neither still goes on to the
            // master handling below without touching the buffer.
            if (r.Deleted)
            {
                await BufferDelete(r.所定労働年度);
            }
            else if (r.Year != null)
            {
                // The dialog's request is turned into a detail and added or replaced in the
                // buffer, then the parent is told the buffer changed.
                _work.AddOrReplace(SyoteiEditWork.DetailFromRequest(r.Year));
                await AfterWorkMutatedAsync();
            }

            if (r.Master != null)
            {
                var m = r.Master;
                // DailyMinutes is left out here because only start month, start day and base
                // offset feed SyoteiWorkCalc.BuildSlots, and so change other years' calendar day
                // counts.
                var startGroupChanged = m.StartMonth.HasValue || m.StartDay.HasValue || m.BaseOffset.HasValue;

                // Each callback is awaited in turn, so the parent sees the changes in this fixed
                // order.
                if (m.StartMonth.HasValue) await StartMonthChanged.InvokeAsync(m.StartMonth.Value);
                if (m.StartDay.HasValue) await StartDayChanged.InvokeAsync(m.StartDay.Value);
                if (m.BaseOffset.HasValue) await BaseOffsetChanged.InvokeAsync(m.BaseOffset.Value);
                if (m.DailyMinutes.HasValue) await DailyMinutesChanged.InvokeAsync(m.DailyMinutes.Value);

                // A year string that fails to parse becomes 0. For example, with a result for
                // "2024", the message appears only if CountYearsOtherThan(2024) returns 2 or more.
                var rowYear = int.TryParse(r.所定労働年度, out var ry) ? ry : 0;
                var others = _work.CountYearsOtherThan(rowYear);
                if (startGroupChanged && others >= 2)
                {
                    await MsgBox.Information("起算月・起算日・基準月を変更しました。他の年度の暦日数も変わるため、各年度の内容をご確認ください。", "確認");
                }
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // モーダルを閉じた後、「追加」ボタンへフォーカスを戻す。
            if (_focusAddPending)
            {
                _focusAddPending = false;
                // The add button is found inside _listRoot by its class, which requires the list
                // to have rendered.
                await JS.InvokeVoidAsync("nsForm.focusFirst", _listRoot, ".ns-year-add-btn");
            }

            // 最初のエラードットへスクロール。
            if (_scrollToErrorPending)
            {
                _scrollToErrorPending = false;
                // A failed scroll is ignored. Any JS error here is swallowed so it does not break
                // rendering.
                try { await JS.InvokeVoidAsync("nsGrid.scrollIntoViewWithin", ".galleno-year-list", ".ns-error-dot"); } catch { }
            }
        }

        /// <summary>登録ボタン押下時バリデーションの直後に呼ぶ＝エラー年度行を展開し、再描画後に最初のエラーへスクロールする。</summary>
        public void ScrollToFirstError()
        {
            // Years are checked in buffer order, and the first failing year becomes the selected
            // card.
            var firstError = _work.Years.FirstOrDefault(HasYearError);
            if (firstError == null) return;
            // Every failing year is expanded, not just the first, so each offending month row
            // becomes visible.
            foreach (var d in _work.Years.Where(HasYearError)) _expanded[d.Year.所定労働年度] = true;
            _selectedYear = firstError.Year.所定労働年度;
            // The scroll is deferred until the expanded cards and their error dots have been
            // rendered.
            _scrollToErrorPending = true;
            StateHasChanged();
        }

        /// <summary>親へバッファ内容を保存リクエストとして引き渡す。</summary>
        public IReadOnlyList<SaveSyoteiWorkRequest> GetBufferedYears()
        {
            // The current StartMonth, StartDay and BaseOffset parameters are passed in, so
            // requests built from the buffer use the latest start settings.
            return _work.ToSaveRequests(StartMonth, StartDay, BaseOffset, true);
        }

        private Task DeleteYearFromCard(SyoteiWorkYearDetailDto detail)
        {
            return BufferDelete(detail.Year.所定労働年度);
        }

        private async Task BufferDelete(string year)
        {
            // If MarkDeleted returns false, nothing else happens: expansion and selection stay as
            // they are and no dirty notification is raised.
            if (!_work.MarkDeleted(year)) return;
            // Forgetting the expansion state means a later restore shows the card collapsed.
            _expanded.Remove(year);
            if (_selectedYear == year) _selectedYear = null;
            await AfterWorkMutatedAsync();
        }

        private async Task RestoreYear(SyoteiWorkYearDetailDto detail)
        {
            _work.Restore(detail);
            await AfterWorkMutatedAsync();
        }

        private async Task AfterWorkMutatedAsync()
        {
            // The callback carries no data; the parent reads HasUnsavedChanges for the current
            // state.
            await DirtyChanged.InvokeAsync();
        }

        /// <summary>バッファに保存前の変更があるか。</summary>
        public bool HasUnsavedChanges => _work.HasUnsavedChanges;

        #endregion

        #region Dirty・チェック

        /// <summary>
        /// The result depends on the current start parameters as well as the year. Changing
        /// StartMonth can mark years as errors even when their data is untouched.
        /// </summary>
        private bool HasYearError(SyoteiWorkYearDetailDto detail) => SyoteiEditWork.HasYearError(detail, StartMonth, StartDay, BaseOffset);

        /// <summary>登録ボタン押下時バリデーション用（エラー行があるか）。</summary>
        public bool HasValidationError => _work.HasValidationError(StartMonth, StartDay, BaseOffset);

        #endregion

        /// <summary>保存成功後に呼ぶ＝現在の状態を基準にし、Dirty を解消する。</summary>
        public void MarkSaved()
        {
            // The buffer's current contents become its baseline, so the comparisons behind IsDirty
            // and HasUnsavedChanges start again from this state.
            _work.SnapshotBaseline();
        }

        #region ヘルパー

        private string YearLabel(string year)
        {
            // A year string that fails to parse, or is 0 or below, gets an empty label. For
            // example, "2024" with wareki off gives "2024年度".
            if (!int.TryParse(year, out var y) || y <= 0) return "";
            if (!_wareki)
            {
                return $"{y}年度";
            }
            // 年度代表日=1/1 で和暦表示
            var jp = JapaneseDate.Parse($"{y:0000}0101", "D").ToDisplayString("ggyy年度", true, false);
            return string.IsNullOrEmpty(jp) ? $"{y}年度" : jp;
        }

        /// <summary>年度の月度一覧テーブル（月度／期間／暦日数／所定日数／所定時間・赤字=暦日数超）。</summary>
        private RenderFragment RenderMonthTable(SyoteiWorkYearDetailDto detail) => builder =>
        {
            // Slots are computed from 年度数値 and the current start settings, then each slot is
            // matched to a month row by 所定労働年月.
            var slots = SyoteiWorkCalc.BuildSlots(detail.Year.年度数値, StartMonth, StartDay, BaseOffset);
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "sw-table");
            builder.AddMarkupContent(2, "<thead><tr><th>月度</th>\r\n                    <th>期間</th>\r\n                    <th>暦日数</th>\r\n                    <th>所定日数</th>\r\n                    <th>所定時間</th></tr></thead>");
            builder.OpenElement(3, "tbody");
            foreach (var s in slots)
            {
                var m = detail.Months.FirstOrDefault(x => x.所定労働年月 == s.所定労働年月);
                // A slot with no matching month row shows 0 days and 0 minutes instead of being
                // skipped.
                var days = m?.月所定労働日数 ?? 0;
                var minutes = m?.月所定労働時間 ?? 0;
                // A day count above the slot's calendar days is flagged. For example, 31 days in a
                // slot of 30 calendar days gets the sw-error class on that cell.
                var over = days > s.暦日数;
                builder.OpenElement(4, "tr");
                builder.OpenElement(5, "td");
                builder.AddAttribute(6, "class", "sw-num");
                builder.AddContent(7, s.月度);
                builder.CloseElement();
                builder.OpenElement(8, "td");
                builder.AddAttribute(9, "class", "sw-period");
                builder.AddContent(10, SyoteiFormat.PeriodText(s));
                builder.CloseElement();
                builder.OpenElement(11, "td");
                builder.AddAttribute(12, "class", "sw-num");
                builder.AddContent(13, s.暦日数);
                builder.CloseElement();
                builder.OpenElement(14, "td");
                builder.AddAttribute(15, "class", "sw-num " + (over ? "sw-error" : null));
                builder.AddContent(16, days);
                builder.CloseElement();
                builder.OpenElement(17, "td");
                builder.AddAttribute(18, "class", "sw-num");
                builder.AddContent(19, SyoteiFormat.FmtMinutes(minutes));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        };
        #endregion
    }
}
