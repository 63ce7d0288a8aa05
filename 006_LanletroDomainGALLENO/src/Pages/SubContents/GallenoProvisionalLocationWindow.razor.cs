/*
 * Shows a business office's existing locations and its provisional (not yet saved) locations as
 * clickable cards in a modeless sub-window. Every add, edit, delete-mark and restore is passed to
 * the parent through EventCallbacks, and nothing is changed here. The parent owns the lists, the
 * pending-edit dictionary and the two delete sets passed in as parameters. This component keeps
 * only view state: the selected card, the expanded cards, a flag for the JS key handler and a flag
 * that lets the window close without asking again. Add and edit open
 * GallenoProvisionalLocationDialog through NsModal with an NsModalDelegationBridge, so a close
 * request on this window can be passed to the open dialog. Initialization registers the close
 * handler and the child-window link, the first successful render wires Enter/Esc through the
 * nsForm script, and Dispose unwires it.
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
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.SubWindows;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// JGY事業場確認窓 (NsSubWindow で開くモードレス窓)。
/// 既存の事業場と、新規登録着手中の事業場を一覧表示する。
/// 追加/編集は仮登録ダイアログ (<see cref="GallenoProvisionalLocationDialog"/>) を NsModal で開く。
/// </summary>
/// <remarks>
/// 追加/編集/削除は保留として親へ渡し、事業所詳細の「保存」でまとめて反映する。
/// - 既存分: 編集は保留に積み、削除は取り消し線で表現して「保存」で確定 (「取り消し」でいつでも戻せる)。
/// - 新規追加分 (仮登録): 「追加」で即座にこの一覧へ載る。
/// </remarks>
[SubWindowMinSize(640, 360)]
public class GallenoProvisionalLocationWindow : ComponentBase, ISubWindowCloseHandler, IDisposable
{
    /// <summary>
    /// JS drives nsForm.initWindowKeys and disposeWindowKeys on the root div, NsModal hosts the
    /// add/edit dialog, and SubWindow handles close-handler registration, parent/child linkage and
    /// closing by window id.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private INsModalService NsModal { get; set; } = default!;
    [Inject] private ISubWindowService SubWindow { get; set; } = default!;

    // ---------- 親 (事業所詳細画面) から渡される値 ----------

    /// <summary>編集中の事業所SEQ (費用負担者SEQ)。</summary>
    [Parameter] public GallenoSeq 事業所SEQ { get; set; }

    /// <summary>登録済みの既存事業場。</summary>
    [Parameter] public IReadOnlyList<LocationDto> ExistingLocations { get; set; } = Array.Empty<LocationDto>();

    /// <summary>今回を含めて登録する予定の事業場 (仮登録)。</summary>
    [Parameter] public IReadOnlyList<LocationDto> ProvisionalLocations { get; set; } = Array.Empty<LocationDto>();

    /// <summary>既存事業場の編集値 (事業場SEQ → 編集後の値)。</summary>
    [Parameter] public IReadOnlyDictionary<int, LocationDto> ExistingLocationEdits { get; set; } = new Dictionary<int, LocationDto>();

    /// <summary>削除予定の既存事業場SEQ (取り消し線で表現、「保存」で確定)。</summary>
    [Parameter] public IReadOnlyCollection<int> ExistingLocationDeletes { get; set; } = Array.Empty<int>();

    /// <summary>重複している事業場コード。重複コードが入っているカードを赤枠 + 左側に赤色の縦線で強調する。</summary>
    [Parameter] public IReadOnlyCollection<string> DuplicateCodes { get; set; } = Array.Empty<string>();

    /// <summary>削除予定の仮登録事業場SEQ (取り消し線で表現、「取り消し」でいつでも戻せる)。</summary>
    [Parameter] public IReadOnlyCollection<int> ProvisionalLocationDeletes { get; set; } = Array.Empty<int>();

    /// <summary>「選択」ボタンを表示するか。</summary>
    [Parameter] public bool ShowSelectButton { get; set; } = true;

    // ---------- コールバック (まとめて保存のための保留操作) ----------

    /// <summary>追加確定 (仮登録)。</summary>
    [Parameter] public EventCallback<LocationDto> OnAdd { get; set; }

    /// <summary>編集確定 (仮登録)。</summary>
    [Parameter] public EventCallback<LocationDto> OnUpdate { get; set; }

    /// <summary>編集確定 (既存: 編集を保留に積む)。</summary>
    [Parameter] public EventCallback<LocationDto> OnEditExisting { get; set; }

    /// <summary>削除予約 (既存: 取り消し線)。引数=事業場SEQ。</summary>
    [Parameter] public EventCallback<int> OnMarkDeleteExisting { get; set; }

    /// <summary>削除取消 (既存)。引数=事業場SEQ。</summary>
    [Parameter] public EventCallback<int> OnRestoreExisting { get; set; }

    /// <summary>削除予約 (仮登録)。引数=事業場SEQ。</summary>
    [Parameter] public EventCallback<int> OnMarkDeleteProvisional { get; set; }

    /// <summary>削除取消 (仮登録)。引数=事業場SEQ。</summary>
    [Parameter] public EventCallback<int> OnRestoreProvisional { get; set; }

    /// <summary>選択: 選択中の事業場SEQを引き渡す。</summary>
    [Parameter] public EventCallback<int> OnSelect { get; set; }

    // ---------- 子窓ハンドシェイク ----------

    /// <summary>起動元窓のウインドウID (子窓として登録する)。</summary>
    [Parameter] public Guid OwnerWindowId { get; set; }

    /// <summary>
    /// Id of the sub-window hosting this component, supplied by the host. It keys the close-handler
    /// and child registrations and CloseWindow, and it is passed to the dialog as its
    /// OwnerWindowId.
    /// </summary>
    [CascadingParameter]
    private Guid WindowId { get; set; }

    /// <summary>
    /// SEQs of cards whose detail grid is open. Existing and provisional cards share this one int
    /// set, the same way IsSeqDeleted checks both delete sets by plain SEQ.
    /// </summary>
    private readonly HashSet<int> _expanded = new();
    /// <summary>
    /// Null until a card is clicked, and reset to null when the selected card is marked for
    /// deletion. It drives the blue border, the pinned action icons and CanSelect.
    /// </summary>
    private LocationSeq? _selectedSeq;
    /// <summary>
    /// Set immediately before the window closes itself, so CanCloseAsync answers true without
    /// handing the request to an open dialog.
    /// </summary>
    private bool _closeBypass;
    /// <summary>
    /// Captured from the root div, so it is only usable after the first render. That is why the JS
    /// wiring happens in OnAfterRenderAsync.
    /// </summary>
    private ElementReference _pageRoot;
    /// <summary>
    /// Becomes true only after initWindowKeys returns without throwing. It both stops further init
    /// attempts and decides whether Dispose calls disposeWindowKeys.
    /// </summary>
    private bool _winKeysInited;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Column layout: the header and footer keep their size (flex 0 0 auto), and only the
        // middle list scrolls within the 100vh window.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", "display:flex; flex-direction:column; height:100vh; overflow:hidden;");
        __builder.AddElementReferenceCapture(2, value => _pageRoot = value);
        // Hidden button with tabindex -1, so a user can neither see nor tab to it. A click, which
        // can only come from script, closes the window through RequestCloseAsync. It is found by
        // its ns-enter-nav-cancel class.
        __builder.OpenElement(3, "button");
        __builder.AddAttribute(4, "type", "button");
        __builder.AddAttribute(5, "class", "ns-enter-nav-cancel");
        __builder.AddAttribute(6, "style", "display:none");
        __builder.AddAttribute(7, "tabindex", "-1");
        __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCloseAsync));
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\r\n    ");

        // ヘッダー (アイコン + タイトル + 追加ボタン)
        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "style", "flex:0 0 auto; display:flex; align-items:center; gap:0.75rem; padding:0.75rem 1rem;\r\n                border-bottom:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));");
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "style", "flex:0 0 auto; width:2.5rem; height:2.5rem; border-radius:50%;\r\n                    display:flex; align-items:center; justify-content:center; background-color:#E1E6F2;");
        __builder.OpenComponent<NsIcon>(14);
        __builder.AddComponentParameter(15, "IconKey", IconKey.Location);
        __builder.AddComponentParameter(16, "Color", "#416DBF");
        __builder.AddComponentParameter(17, "Size", "1.5rem");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(18, "\r\n        ");
        __builder.AddMarkupContent(19, "<span style=\"flex:1; font-weight:bold; font-size:1.125rem;\">事業場確認</span>\r\n        ");
        // The header Add button runs OpenAddAsync, which opens the dialog prefilled with a code
        // suggested from the codes still active.
        __builder.OpenComponent<NsButton>(20);
        __builder.AddComponentParameter(21, "Text", "追加");
        __builder.AddComponentParameter(22, "Glyph", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
        __builder.AddComponentParameter(23, "IconColor", "#FFFFFF");
        __builder.AddComponentParameter(24, "Variant", Variant.Filled);
        __builder.AddComponentParameter(25, "Color", Color.Primary);
        __builder.AddComponentParameter(26, "ButtonType", MudBlazor.ButtonType.Button);
        __builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddAsync));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(28, "\r\n\r\n    ");

        // 一覧
        __builder.OpenElement(29, "div");
        __builder.AddAttribute(30, "style", "flex:1 1 auto; overflow:auto; padding:0.75rem 1rem; display:flex; flex-direction:column; gap:0.5rem;");
        __builder.OpenComponent<MudText>(31);
        __builder.AddComponentParameter(32, "Typo", Typo.caption);
        __builder.AddComponentParameter(33, "Color", Color.Secondary);
        // Fixed hint text telling the user that changes take effect only when the office detail
        // screen is saved.
        __builder.AddAttribute(34, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(35, "\r\n            追加/編集/削除は事業所詳細の「");
            __builder2.AddContent(36, "保存");
            __builder2.AddMarkupContent(37, "」でまとめて反映されます。\r\n        ");
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(38, "\r\n        ");
        __builder.OpenComponent<MudText>(39);
        __builder.AddComponentParameter(40, "Typo", Typo.caption);
        __builder.AddComponentParameter(41, "Color", Color.Secondary);
        __builder.AddAttribute(42, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddContent(43, "削除は取り消し線で表現され、「保存」を押すことで確定します。");
        }));
        __builder.CloseComponent();
        // The empty message needs both lists to be empty. Entries that are all marked for deletion
        // still render as struck-through cards, so the message does not appear in that case.
        if (ExistingLocations.Count == 0 && ProvisionalLocations.Count == 0)
        {
            __builder.OpenComponent<MudText>(44);
            __builder.AddComponentParameter(45, "Typo", Typo.body2);
            __builder.AddComponentParameter(46, "Color", Color.Secondary);
            __builder.AddComponentParameter(47, "Style", "padding:0.75rem;");
            __builder.AddAttribute(48, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(49, "\r\n                事業場は登録されていません。「追加」から仮登録してください。\r\n            ");
            }));
            __builder.CloseComponent();
        }
        // LocationDisplayOrder.Arrange decides the card order and tells each entry whether it is
        // provisional. The keys set inside Card ("del-" or "act-" plus the SEQ) let the diff match
        // cards by SEQ when the order changes. Because a card's key changes when it is marked or
        // unmarked for deletion, its element is replaced instead of patched.
        foreach (var entry in LocationDisplayOrder.Arrange(ExistingLocations, ProvisionalLocations, ExistingLocationEdits))
        {
            __builder.AddContent(50, Card(entry.Location, entry.Provisional));
        }
        __builder.CloseElement();

        // フッター (選択ボタン)
        if (ShowSelectButton)
        {
            // Footer row holding only the Select button. The empty flex div in front of it pushes
            // the button to the right edge.
            __builder.OpenElement(51, "div");
            __builder.AddAttribute(52, "style", "flex:0 0 auto; display:flex; gap:0.5rem; align-items:center; padding:0.75rem 1rem;\r\n                    border-top:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));");
            __builder.AddMarkupContent(53, "<div style=\"flex:1 1 auto;\"></div>\r\n            ");
            __builder.OpenComponent<NsButton>(54);
            __builder.AddComponentParameter(55, "Text", "選択");
            __builder.AddComponentParameter(56, "Width", "5rem");
            __builder.AddComponentParameter(57, "Variant", Variant.Filled);
            __builder.AddComponentParameter(58, "Color", Color.Primary);
            __builder.AddComponentParameter(59, "ButtonType", MudBlazor.ButtonType.Button);
            // Disabled when nothing is selected or the selected SEQ is in either delete set.
            // SelectAsync checks the same condition again.
            __builder.AddComponentParameter(60, "Disabled", !CanSelect);
            __builder.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectAsync));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(62, "\r\n\r\n");
        // A global style block with the galleno-loc- prefix is used because cards are built as
        // RenderFragments in code. The comment inside the block gives the reason scoped CSS is not
        // relied on.
        __builder.AddMarkupContent(63, "<style>\r\n    /* 編集/削除アイコンはカードにカーソルが乗ったとき (キーボードは focus-within) だけ表示。選択中は常時表示。\r\n       年間所定労働の年度カード (galleno-year-card-actions) と同仕様。カードはコードビハインドの RenderFragment で組むため\r\n       scoped .razor.css の属性が確実には付かない。ユニーク接頭辞 galleno-loc- のグローバル style で確実に効かせる。 */\r\n    .galleno-loc-card-actions {\r\n        opacity: 0;\r\n        transition: opacity 0.15s ease-in-out;\r\n    }\r\n    .galleno-loc-card:hover .galleno-loc-card-actions,\r\n    .galleno-loc-card-actions:focus-within,\r\n    .galleno-loc-card-actions.galleno-loc-card-actions-pinned {\r\n        opacity: 1;\r\n    }\r\n\r\n    /* カードラベル左の固定ドット領域。ドット有無でラベル左端がぶれないよう常に幅を確保する。 */\r\n    .galleno-loc-dot-slot {\r\n        flex: 0 0 0.7rem;\r\n        display: inline-flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n    }\r\n    /* 未保存 (仮登録 or 編集済み既存) カードの dirty ドット。色は PrimaryColor。 */\r\n    .galleno-loc-dirty-dot {\r\n        display: inline-block;\r\n        width: 0.5rem;\r\n        height: 0.5rem;\r\n        border-radius: 50%;\r\n        background: var(--mud-palette-primary);\r\n        flex: 0 0 auto;\r\n    }\r\n</style>");
    }

    /// <summary>
    /// Registering as close handler lets SubWindow ask CanCloseAsync before a close. A Guid.Empty
    /// owner means no owner was supplied, so the child-window link is skipped.
    /// </summary>
    protected override void OnInitialized()
    {
        SubWindow.RegisterCloseHandler(WindowId, this);
        if (OwnerWindowId != Guid.Empty)
        {
            SubWindow.RegisterChildWindow(OwnerWindowId, WindowId);
        }
    }

    /// <summary>
    /// Runs after every render until the wiring succeeds; firstRender is not consulted. An
    /// exception is swallowed and leaves _winKeysInited false, so the next render tries again.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Enter/Esc キー制御 (nsForm.initWindowKeys でキーイベントを処理する)
        if (!_winKeysInited)
        {
            try
            {
                await JS.InvokeVoidAsync("nsForm.initWindowKeys", _pageRoot);
                _winKeysInited = true;
            }
            catch { /* ignore */ }
        }
    }

    /// <summary>
    /// Only undoes the key wiring if it was set up. The returned ValueTask is discarded rather than
    /// awaited, which keeps Dispose synchronous, and any exception thrown synchronously is ignored.
    /// </summary>
    public void Dispose()
    {
        if (_winKeysInited)
        {
            try
            {
                _ = JS.InvokeVoidAsync("nsForm.disposeWindowKeys", _pageRoot);
            }
            catch { /* ignore */ }
        }
    }

    /// <summary>✕ / Enter/Esc からの閉じる要求。保留変更の有無に関わらず閉じる (取消は各カードのアイコンで親反映する)。</summary>
    private Task RequestCloseAsync()
    {
        // The flag is set before CloseWindow, so if closing consults CanCloseAsync, it answers
        // true even while a dialog bridge is registered. Pending changes never block closing
        // because they are held by the parent.
        _closeBypass = true;
        SubWindow.CloseWindow(WindowId);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task<bool> CanCloseAsync()
    {
        // Order matters: a self-initiated close (RequestCloseAsync or SelectAsync) wins over an
        // open dialog.
        if (_closeBypass)
        {
            return true;
        }
        // A non-null bridge means a dialog opened by OpenDialogAsync is still showing. The close
        // request goes to that dialog, and false keeps this window open so the dialog can settle
        // first.
        if (_dialogBridge != null)
        {
            // 開いている仮登録ダイアログへ閉じる要求を引き渡す
            await _dialogBridge.RequestCloseAsync();
            return false;
        }
        // With no dialog open the window may always close, because nothing here holds unsaved
        // data.
        return true;
    }

    // ---------- 表示用ビューモデル ----------

    /// <summary>指定事業場SEQが削除予定 (既存/仮登録) か。</summary>
    private bool IsSeqDeleted(int seq)
        => ExistingLocationDeletes.Contains(seq) || ProvisionalLocationDeletes.Contains(seq);

    /// <summary>選択済みの事業場があり、それが削除予定でないか。</summary>
    private bool CanSelect => _selectedSeq is { } seq && !IsSeqDeleted(seq.Value);

    // ---------- 値表示 (見た目のみ・データは変更しない) ----------

    /// <summary>元の値から変わった値の見た目 (青文字)。色はパレットのプライマリに連動させない専用色を直接指定する。</summary>
    private static string ValStyle(bool changed) => changed ? "color:#416DBF;" : "";

    /// <summary>自由書き入力欄の変更比較。null と空文字・前後の空白を区別しない。</summary>
    private static bool Changed(string? a, string? b) => (a ?? "").Trim() != (b ?? "").Trim();

    /// <summary>事業場コードの変更比較。双方が数値として解釈できれば数値で比較する。</summary>
    private static bool CodeChanged(string? a, string? b)
    {
        // Both sides are trimmed, with null treated as "". If both parse as int they are compared
        // numerically; otherwise they are compared as strings. Example: "012" against "12" gives
        // 12 == 12, so no change. "A1" against "A01" fails to parse and compares as strings, so it
        // is a change. null against "" compares "" with "", so no change.
        var left = (a ?? "").Trim();
        var right = (b ?? "").Trim();
        return int.TryParse(left, out var leftValue) && int.TryParse(right, out var rightValue)
            ? leftValue != rightValue
            : left != right;
    }

    /// <summary>カード 1 件 (削除予定なら取り消し線の非対話表示、通常は対話可能なカード)。</summary>
    private RenderFragment Card(LocationDto orig, bool provisional) => __builder =>
    {
        // The SEQ is cast to int wherever it is used as a key in the edit dictionary, the delete
        // sets or _expanded.
        var seq = orig.事業場SEQ;
        // Only the delete set that matches the card's kind is checked here. IsSeqDeleted, by
        // contrast, checks both sets.
        var deleted = provisional ? ProvisionalLocationDeletes.Contains((int)seq) : ExistingLocationDeletes.Contains((int)seq);
        // For an existing card the pending edit replaces the stored value when one exists.
        // Provisional cards are shown as stored, because their edits go to the parent through
        // OnUpdate.
        var eff = provisional ? orig : (ExistingLocationEdits.TryGetValue((int)seq, out var e) ? e : orig);
        // Provisional cards are always dirty. Existing cards are dirty only while an edit is
        // pending; a pending delete alone does not count.
        var dirty = provisional || ExistingLocationEdits.ContainsKey((int)seq);
        // 比較はオリジナル ⇔ 表示 (保留中の編集後)。仮登録は空の値と比較する。
        var baseline = provisional ? new LocationDto() : orig;

        // A deletion-marked card shows only the struck-through code and name, a status label and a
        // restore button. It has no selection, expansion or edit.
        if (deleted)
        {
            // 削除予定 (取り消し線) は非対話表示。クリックは親へ伝播させない。
            __builder.OpenElement(64, "div");
            __builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { }));
            __builder.AddEventStopPropagationAttribute(66, "onclick", true);
            __builder.AddAttribute(67, "style", "border:1px dashed #DA696B; border-radius:0.375rem; padding:0.5rem 0.75rem; opacity:0.65;\r\n                        display:flex; align-items:center; gap:0.5rem; background:var(--mud-palette-surface);");
            // The "del-" prefix keeps this element's key distinct from the active card's "act-"
            // key for the same SEQ.
            __builder.SetKey($"del-{seq}");
            __builder.AddMarkupContent(68, "<span class=\"galleno-loc-dot-slot\"></span>\r\n                ");
            __builder.OpenElement(69, "span");
            __builder.AddAttribute(70, "style", "font-weight:600; text-decoration:line-through;");
            // The display uses CanonicalizeCode, but duplicate detection on active cards compares
            // the trimmed raw code against DuplicateCodes.
            __builder.AddContent(71, LocationValidation.CanonicalizeCode(eff.事業場コード));
            __builder.AddContent(72, " ");
            __builder.AddContent(73, eff.事業場名称);
            __builder.CloseElement();
            __builder.AddMarkupContent(74, "\r\n                ");
            __builder.OpenComponent<MudText>(75);
            __builder.AddComponentParameter(76, "Typo", Typo.body2);
            __builder.AddComponentParameter(77, "Color", Color.Error);
            __builder.AddAttribute(78, "ChildContent", (RenderFragment)(__builder2 =>
            {
                // The wording differs because provisional deletions can be undone at any time,
                // while existing deletions become final on the parent's save.
                __builder2.AddContent(79, provisional ? "削除 (取り消し可)" : "削除予定 (保存で確定)");
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(80, "\r\n                <div style=\"flex:1 1 auto;\"></div>\r\n                ");
            __builder.OpenComponent<MudTooltip>(81);
            __builder.AddComponentParameter(82, "Text", "削除を取り消す");
            __builder.AddComponentParameter(83, "Placement", Placement.Bottom);
            __builder.AddComponentParameter(84, "Arrow", true);
            __builder.AddAttribute(85, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<NsButton>(86);
                __builder2.AddComponentParameter(87, "IconKey", IconKey.Refresh);
                __builder2.AddComponentParameter(88, "IconButton", true);
                __builder2.AddComponentParameter(89, "Variant", Variant.Text);
                __builder2.AddComponentParameter(90, "Color", Color.Default);
                __builder2.AddComponentParameter(91, "DropShadow", false);
                __builder2.AddComponentParameter(92, "ButtonType", MudBlazor.ButtonType.Button);
                // The restore icon calls the restore callback for the card's kind. It does not
                // reselect or expand the card.
                __builder2.AddComponentParameter(93, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => provisional ? RestoreProvisionalAsync((int)seq) : RestoreExistingAsync((int)seq)));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement(); // card
            return;
        }

        // A card is selected when _selectedSeq holds the same SEQ. A deletion-marked card never
        // reaches this point and so is never highlighted.
        var isSel = _selectedSeq is { } s && s == seq;
        var isOpen = _expanded.Contains((int)seq);
        // 重複コードのあるカードは目立たせる: 赤枠に加えて左側に赤色の縦線を引く
        var isDup = DuplicateCodes.Count > 0 && DuplicateCodes.Contains((eff.事業場コード ?? string.Empty).Trim());

        // カードのクリックで選択し、明細の展開/折りたたみを切り替える
        __builder.OpenElement(94, "div");
        // The class ties the card to the global galleno-loc- rules that reveal the action icons on
        // hover.
        __builder.AddAttribute(95, "class", "galleno-loc-card");
        // Every click selects the card. _expanded.Remove returns false when the SEQ was absent,
        // and the SEQ is added instead, so clicks toggle. Example: the first click on SEQ 5
        // selects and expands it, and the second keeps it selected but collapses it.
        __builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => { _selectedSeq = seq; if (!_expanded.Remove((int)seq)) _expanded.Add((int)seq); }));
        // The border colour checks duplicate (red) first, then selected (blue), then the palette
        // line colour. Duplicates also get a 3px inset red strip on the left, so a duplicate card
        // that is selected still shows red.
        __builder.AddAttribute(97, "style", "border:1px solid " + (isDup ? "#DA696B" : isSel ? "#416DBF" : "var(--mud-palette-table-lines, rgba(0,0,0,0.12))") + ";\r\n                        " + (isDup ? "box-shadow: inset 3px 0 0 0 #DA696B;" : "") + "\r\n                        border-radius:0.375rem; cursor:pointer; padding:0.5rem 0.75rem;");
        // The key stays stable across renders while the card is active, so its element is reused
        // when the list order shifts.
        __builder.SetKey($"act-{seq}");
        {
            __builder.OpenElement(98, "div");
            __builder.AddAttribute(99, "style", "display:flex; align-items:center; gap:0.5rem;");
            // 未保存変更ドット: 色は PrimaryColor。
            // ドット有無でラベル左端がぶれないよう、常に固定幅のドット領域を確保する (未保存のときだけ描画)。
            __builder.OpenElement(100, "span");
            __builder.AddAttribute(101, "class", "galleno-loc-dot-slot");
            // The slot span is always emitted so labels line up. The dot inside it appears only
            // for dirty cards.
            if (dirty)
            {
                __builder.AddMarkupContent(102, "<span class=\"galleno-loc-dirty-dot\" title=\"未保存の変更\"></span>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(103, "\r\n                    ");
            __builder.OpenElement(104, "span");
            __builder.AddAttribute(105, "style", "flex:1 1 auto; text-align:left; font-weight:600;");
            // 事業場コード / 名称は合わせて 1 項目扱い
            __builder.OpenElement(106, "span");
            // A null attribute value omits the title, so the tooltip exists only on duplicate
            // codes.
            __builder.AddAttribute(107, "title", isDup ? "事業場コードが重複しています" : null);
            // On a duplicate, the red badge style replaces the blue changed-value colour for the
            // code.
            __builder.AddAttribute(108, "style", isDup ? "background:#F5D9DA; color:#DA696B; padding:0 0.3rem; border-radius:0.2rem;" : ValStyle(CodeChanged(eff.事業場コード, baseline.事業場コード)));
            __builder.AddContent(109, LocationValidation.CanonicalizeCode(eff.事業場コード));
            __builder.CloseElement();
            __builder.AddContent(110, " ");
            __builder.OpenElement(111, "span");
            // The name is compared with Changed, so null, empty and surrounding spaces count as
            // equal to the baseline.
            __builder.AddAttribute(112, "style", ValStyle(Changed(eff.事業場名称, baseline.事業場名称)));
            __builder.AddContent(113, eff.事業場名称);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(114, "\r\n                    ");
            // アイコン操作はカード全体のクリック (選択/展開) に重ねない。バブリングを止める。
            // 編集/削除はカード hover 時のみ表示 (選択中・キーボード focus-within は常時表示)。
            __builder.OpenElement(115, "div");
            __builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { }));
            __builder.AddEventStopPropagationAttribute(117, "onclick", true);
            // The pinned class keeps the icons visible for the selected card even without hover or
            // focus.
            __builder.AddAttribute(118, "class", $"galleno-loc-card-actions {(isSel ? "galleno-loc-card-actions-pinned" : null)}");
            __builder.AddAttribute(119, "style", "display:inline-flex; gap:0.25rem;");
            __builder.OpenComponent<MudTooltip>(120);
            __builder.AddComponentParameter(121, "Text", "編集");
            __builder.AddComponentParameter(122, "Placement", Placement.Bottom);
            __builder.AddComponentParameter(123, "Arrow", true);
            __builder.AddAttribute(124, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<NsButton>(125);
                __builder2.AddComponentParameter(126, "IconKey", IconKey.Edit);
                __builder2.AddComponentParameter(127, "IconButton", true);
                __builder2.AddComponentParameter(128, "Variant", Variant.Text);
                __builder2.AddComponentParameter(129, "Color", Color.Primary);
                __builder2.AddComponentParameter(130, "IconColor", "#416DBF"); // 編集/削除の識別色
                __builder2.AddComponentParameter(131, "DropShadow", false);
                __builder2.AddComponentParameter(132, "ButtonType", MudBlazor.ButtonType.Button);
                // The dialog starts from eff, the value currently shown, including any pending
                // edit, rather than the stored original.
                __builder2.AddComponentParameter(133, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => provisional ? OpenEditProvisionalAsync(eff) : OpenEditExistingAsync(eff)));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(134, "\r\n                        ");
            __builder.OpenComponent<MudTooltip>(135);
            __builder.AddComponentParameter(136, "Text", "削除");
            __builder.AddComponentParameter(137, "Placement", Placement.Bottom);
            __builder.AddComponentParameter(138, "Arrow", true);
            __builder.AddAttribute(139, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<NsButton>(140);
                __builder2.AddComponentParameter(141, "IconKey", IconKey.Delete);
                __builder2.AddComponentParameter(142, "IconButton", true);
                __builder2.AddComponentParameter(143, "Variant", Variant.Text);
                __builder2.AddComponentParameter(144, "Color", Color.Error);
                __builder2.AddComponentParameter(145, "IconColor", "#DA696B"); // 編集/削除の識別色
                __builder2.AddComponentParameter(146, "DropShadow", false);
                __builder2.AddComponentParameter(147, "ButtonType", MudBlazor.ButtonType.Button);
                // The delete icon calls the delete-mark path for the card's kind. Those handlers
                // also clear the selection and collapse the card.
                __builder2.AddComponentParameter(148, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => provisional ? MarkDeleteProvisionalAsync((int)seq) : MarkDeleteExistingAsync((int)seq)));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement(); // actions wrapper
            __builder.CloseElement(); // header row wrapper
            // The detail grid renders only for SEQs in _expanded. A new card is already expanded
            // because HandleAddResult adds it.
            if (isOpen)
            {
                // 明細はラベル / 値の 2 列グリッドで表示する (DetailRow)。
                __builder.OpenElement(149, "div");
                __builder.AddAttribute(150, "style", "padding:0.5rem 0 0.25rem 1.2rem; display:grid; grid-template-columns:auto 1fr; gap:0.25rem 1rem; font-size:0.875rem;");
                __builder.AddContent(151, DetailRow("事業場カナ名", eff.事業場カナ名, Changed(eff.事業場カナ名, baseline.事業場カナ名)));
                __builder.AddMarkupContent(152, "\r\n                        ");
                __builder.AddContent(153, DetailRow("郵便番号", eff.郵便番号, Changed(eff.郵便番号, baseline.郵便番号)));
                __builder.AddMarkupContent(154, "\r\n                        ");
                // The prefecture row shows the name, but change detection compares 都道府県コード.
                __builder.AddContent(155, DetailRow("都道府県", eff.都道府県名, Changed(eff.都道府県コード, baseline.都道府県コード)));
                __builder.AddMarkupContent(156, "\r\n                        ");
                __builder.AddContent(157, DetailRow("住所1", eff.住所1, Changed(eff.住所1, baseline.住所1)));
                __builder.AddMarkupContent(158, "\r\n                        ");
                __builder.AddContent(159, DetailRow("住所2", eff.住所2, Changed(eff.住所2, baseline.住所2)));
                __builder.AddMarkupContent(160, "\r\n                        ");
                __builder.AddContent(161, DetailRow("電話番号", eff.電話番号, Changed(eff.電話番号, baseline.電話番号)));
                __builder.AddMarkupContent(162, "\r\n                        ");
                __builder.AddContent(163, DetailRow("FAX番号", eff.FAX番号, Changed(eff.FAX番号, baseline.FAX番号)));
                __builder.AddMarkupContent(164, "\r\n                        ");
                __builder.AddContent(165, DetailRow("代表者氏名", eff.代表者氏名, Changed(eff.代表者氏名, baseline.代表者氏名)));
                __builder.AddMarkupContent(166, "\r\n                        ");
                __builder.AddContent(167, DetailRow("代表者カナ名", eff.代表者カナ氏名, Changed(eff.代表者カナ氏名, baseline.代表者カナ氏名)));
                __builder.AddMarkupContent(168, "\r\n                        ");
                __builder.AddContent(169, DetailRow("代表者職名", eff.代表者職名, Changed(eff.代表者職名, baseline.代表者職名)));
                __builder.CloseElement();
            }
        }
        __builder.CloseElement(); // card
    };

    /// <summary>明細 1 行 (ラベルと値)。値が空なら「—」を表示する。</summary>
    private RenderFragment DetailRow(string label, string? value, bool changed) => __builder =>
    {
        // Label column of the two-column grid. Each DetailRow emits exactly two spans, matching
        // the grid's two columns.
        __builder.OpenElement(170, "span");
        __builder.AddAttribute(171, "style", "color:" + "#757575" + ";");
        __builder.AddContent(172, label);
        __builder.CloseElement();
        __builder.AddMarkupContent(173, "\r\n        ");
        __builder.OpenElement(174, "span");
        __builder.AddAttribute(175, "style", ValStyle(changed));
        // Null or empty values show a dash. A value of only spaces is printed unchanged.
        __builder.AddContent(176, string.IsNullOrEmpty(value) ? "—" : value);
        __builder.CloseElement();
    };

    /// <summary>追加ダイアログを NsModal で開く。初期コードは次のコードを提案する。</summary>
    private Task OpenAddAsync()
        => OpenDialogAsync("事業場 追加 (仮登録)",
            new LocationDto { 事業場コード = LocationValidation.SuggestNextCode(ActiveLocationCodes()) },
            EventCallback.Factory.Create<LocationDto>(this, HandleAddResult));

    /// <summary>現在有効な事業場コード (削除予定を除く。既存は編集後の値を優先) の列挙。次コード提案の入力。</summary>
    private IEnumerable<string?> ActiveLocationCodes()
    {
        // Codes come only from entries not marked in either delete set. Example: existing codes 1
        // and 2 with 2 marked, plus provisional 3, yields 1 and 3 for SuggestNextCode.
        foreach (var l in ExistingLocations)
        {
            // IsSeqDeleted checks both delete sets, so an existing SEQ is skipped if it appears in
            // either set.
            if (IsSeqDeleted((int)l.事業場SEQ)) continue;
            // A pending edit's code takes priority, so a code renamed in a pending edit still
            // counts toward the suggestion.
            yield return ExistingLocationEdits.TryGetValue((int)l.事業場SEQ, out var e) ? e.事業場コード : l.事業場コード;
        }
        foreach (var l in ProvisionalLocations)
        {
            // Provisional entries have no separate edit layer here; their stored code is used as
            // is.
            if (IsSeqDeleted((int)l.事業場SEQ)) continue;
            yield return l.事業場コード;
        }
    }

    /// <summary>
    /// Both edit paths use the same dialog. Only the title and the result handler differ, and the
    /// handler routes the confirmed value to OnUpdate or OnEditExisting.
    /// </summary>
    private Task OpenEditProvisionalAsync(LocationDto loc)
        => OpenDialogAsync("事業場 編集 (仮登録)", loc.Clone(),
            EventCallback.Factory.Create<LocationDto>(this, HandleEditProvisionalResult));

    /// <summary>
    /// The value passed in is the card's eff, so an existing location with a pending edit is edited
    /// from that edit.
    /// </summary>
    private Task OpenEditExistingAsync(LocationDto loc)
        => OpenDialogAsync("事業場 編集", loc.Clone(),
            EventCallback.Factory.Create<LocationDto>(this, HandleEditExistingResult));

    /// <summary>開いている仮登録ダイアログの閉じる判定ブリッジ。</summary>
    private NsModalDelegationBridge? _dialogBridge;

    /// <summary>
    /// Shared by add and edit. The caller supplies the title, the initial value and the handler
    /// that receives the confirmed value.
    /// </summary>
    private async Task OpenDialogAsync(string title, LocationDto initial, EventCallback<LocationDto> onConfirmed)
    {
        // 確定 / 取消 / 閉じるの判定はダイアログ側へブリッジ経由で引き渡す。
        var bridge = new NsModalDelegationBridge();
        // OnConfirmGuard and OnCancel both go to the bridge, so the dialog component decides
        // whether OK or Cancel actually closes it.
        var options = new NsModalOptions
        {
            Title = title,
            TitleAccentColor = "#416DBF",
            Buttons = NsModalButtons.OkCancel,
            EnterNav = true,
            ConfirmText = "OK",
            ConfirmButtonWidth = "6rem",
            CancelText = "キャンセル",
            ShowCloseButton = true,
            Width = "34rem",
            Height = "80vh",
            OnConfirmGuard = () => bridge.RequestConfirmAsync(),
            OnCancel = () => bridge.RequestCancelAsync(),
        };
        // Set before ShowAsync is awaited, so CanCloseAsync sees the open dialog for as long as
        // that task is pending. The finally clears it even if ShowAsync throws.
        _dialogBridge = bridge;
        try
        {
            // The dialog receives the initial value, the confirm callback, this window's id as its
            // owner, the title and the same bridge given to the options.
            await NsModal.ShowAsync<GallenoProvisionalLocationDialog>(options,
                new Dictionary<string, object?>
                {
                    ["Initial"] = initial,
                    ["OnConfirmed"] = onConfirmed,
                    ["OwnerWindowId"] = WindowId,
                    ["ModalTitle"] = options.Title,
                    ["ModalBridge"] = bridge,
                });
        }
        finally
        {
            _dialogBridge = null;
        }
        // Re-renders after the dialog task completes, so changes made through the callbacks are
        // shown.
        StateHasChanged();
    }

    /// <summary>仮登録 (追加) の確定。即座に一覧へ載せ、追加した事業場を選択・展開する。</summary>
    private async Task HandleAddResult(LocationDto dto)
    {
        // The parent is awaited first so its list already holds the new entry. The SEQ carried by
        // the confirmed dto is then selected and expanded.
        await OnAdd.InvokeAsync(dto);
        _selectedSeq = dto.事業場SEQ;
        _expanded.Add((int)dto.事業場SEQ); // 追加直後の事業場を展開して明細を見せる
        StateHasChanged();
    }

    /// <summary>仮登録 (編集) の確定。</summary>
    private async Task HandleEditProvisionalResult(LocationDto dto)
    {
        // A provisional edit only re-renders; selection and expansion stay as they were.
        await OnUpdate.InvokeAsync(dto);
        StateHasChanged();
    }

    /// <summary>既存の編集確定 (保留に積む)。</summary>
    private async Task HandleEditExistingResult(LocationDto dto)
    {
        // The pending edit is stacked in the parent first. Selecting afterwards highlights the
        // edited card.
        await OnEditExisting.InvokeAsync(dto);
        _selectedSeq = dto.事業場SEQ; // 確定直後にカードを選択状態にする
        StateHasChanged();
    }

    // ---------- 削除/取消 (親へ委譲、表示更新のみこの窓で行う) ----------

    private async Task MarkDeleteExistingAsync(int seq)
    {
        // Once the parent has marked the SEQ, the card is dropped from selection if it was
        // selected, so Select cannot hand over a deleted location. It is also collapsed, so a
        // later restore brings it back closed.
        await OnMarkDeleteExisting.InvokeAsync(seq);
        if (_selectedSeq is { } s && s.Value == seq) _selectedSeq = null;
        _expanded.Remove(seq);
        StateHasChanged();
    }

    private async Task MarkDeleteProvisionalAsync(int seq)
    {
        // Same sequence as for existing locations, but through the provisional delete callback.
        await OnMarkDeleteProvisional.InvokeAsync(seq);
        if (_selectedSeq is { } s && s.Value == seq) _selectedSeq = null;
        _expanded.Remove(seq);
        StateHasChanged();
    }

    private async Task RestoreExistingAsync(int seq)
    {
        // Restore only tells the parent and re-renders; the card comes back unselected.
        await OnRestoreExisting.InvokeAsync(seq);
        StateHasChanged();
    }

    private async Task RestoreProvisionalAsync(int seq)
    {
        // Provisional restore also leaves selection and expansion untouched.
        await OnRestoreProvisional.InvokeAsync(seq);
        StateHasChanged();
    }

    /// <summary>選択: 選択中の事業場SEQを親へ引き渡して窓を閉じる。</summary>
    private async Task SelectAsync()
    {
        // CanSelect is checked again, so a stale enabled button cannot hand over a missing or
        // deletion-marked selection.
        if (!CanSelect) return;
        // CanSelect being true means _selectedSeq has a value, and that value is passed as int.
        // The parent is awaited before the window closes.
        await OnSelect.InvokeAsync((int)_selectedSeq!.Value);
        // Bypass is set so CanCloseAsync does not pass this close to a dialog, then the window
        // closes itself as RequestCloseAsync does.
        _closeBypass = true;
        SubWindow.CloseWindow(WindowId);
    }
}
