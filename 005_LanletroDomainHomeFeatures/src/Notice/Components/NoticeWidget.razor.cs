/*
 * Shows a Home panel of notices: a caption row with a "もっと見る" button that opens the notice list
 * modal, and below it either a loading spinner or the notices published on or after a start date,
 * newest first. Notice data and load state live in the injected notices service. The component
 * asks that service to load for the user in the "oid" claim when it initializes, and re-renders
 * whenever the service or the manual display mode raises its change event. Clicking a row first
 * tries to mark that notice read for the user, then opens it through the opener. The event
 * handlers are attached in OnInitialized and detached in Dispose, so each subscription has a
 * matching removal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.ManualMode;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Notices;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Notice.Components;

/// <summary>
/// Home のお知らせウィジェット (3 層: Service / Component / Style)。
/// 「もっと見る」で NS 内製モーダル (NsModal.ShowAsync) によりお知らせ一覧を表示する。
///
/// 状態は <see cref="INoticesService"/> (Shared, DI Scoped) から取得する。
/// </summary>
public class NoticeWidget : ComponentBase, IDisposable
{
    /// <summary>ウィジェット表示対象とするお知らせの公開日の下限</summary>
    private DateTime _rangeStart;

    /// <summary>利用ログ。Shared.Diagnostics の IUsageLog</summary>
    [Inject] private IUsageLog UsageLog { get; set; } = null!;

    /// <summary>ログ出力用のロガー</summary>
    [Inject] private ILogger<NoticeWidget> Logger { get; set; } = null!;

    /// <summary>お知らせクリック時のオープン動作</summary>
    [Inject] private NoticeOpener NoticeOpener { get; set; } = null!;

    /// <summary>NS 内製モーダルサービス（NsModal.ShowAsync&lt;NoticeList&gt;(...)）</summary>
    [Inject] private Lanletro.Shared.Services.Modal.INsModalService NsModal { get; set; } = null!;

    /// <summary>MudBlazor のダイアログサービス</summary>
    [Inject] private IDialogService DialogService { get; set; } = null!;

    /// <summary>認証サービス（クレーム "oid" からユーザー ID を取得）</summary>
    [Inject] private IAuthService AuthService { get; set; } = null!;

    /// <summary>お知らせ手動表示モード。HideNoticeItems が true の間はお知らせ一覧を描画しない</summary>
    [Inject] private Lanletro.Shared.ManualMode.IManualDisplayMode ManualDisplay { get; set; } = null!;

    /// <summary>
    /// 未読お知らせサマリ Service。
    /// 状態は Shared.Notices INoticesService (Scoped DI) に保持されるため、component 再 mount 間で喪失しない。
    /// </summary>
    [Inject] private Lanletro.Shared.Notices.INoticesService NoticesService { get; set; } = null!;

    /// <summary>表示期間内のお知らせを公開日の新しい順に返す</summary>
    private IEnumerable<NoticeItem> DisplayedItems =>
        NoticesService.Items
            .Where(i => i.ReleaseDate >= _rangeStart)
            .OrderByDescending(i => i.ReleaseDate);

    /// <inheritdoc/>
    protected override void OnInitialized()
    {
        // The start date is computed once from today's date at initialization, so it stays fixed
        // for the life of this instance and DisplayedItems always filters against the same bound.
        _rangeStart = NoticeDateRange.WidgetStart(DateTime.Today);
        // Both events share one handler. They must be removed in Dispose; otherwise the
        // longer-lived scoped services keep a reference to this instance and keep asking it to
        // render after it is gone.
        NoticesService.OnStateChanged += OnNoticesChanged;
        ManualDisplay.Changed += OnNoticesChanged;
    }

    /// <inheritdoc/>
    protected override async Task OnInitializedAsync()
    {
        // Any failure in reading claims or loading is logged as a warning and swallowed, so
        // initialization never faults the component. Whether the spinner stays after a failure
        // then depends only on what the service reports as IsLoaded.
        try
        {
            var claims = await AuthService.GetClaimsAsync();
            // With no "oid" claim, or an empty one, no load is started at all. The widget then
            // shows whatever state the service already holds, which may be items loaded earlier in
            // the same scope.
            if (claims.TryGetValue("oid", out var oid) && !string.IsNullOrEmpty(oid))
            {
                await NoticesService.LoadAsync(UserId.FromRaw(oid), false);
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "お知らせ初期ロードに失敗しました");
        }
    }

    /// <summary>
    /// Handler for both the service state event and the manual display event. It only schedules a
    /// re-render and reads no event data.
    /// </summary>
    private void OnNoticesChanged()
    {
        // The events may be raised outside the renderer's synchronization context, so
        // StateHasChanged is dispatched through InvokeAsync. The returned task is discarded, so
        // the event raiser does not wait for the render to finish.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Receives the id from the clicked row and the source type captured when that row was
    /// rendered. The pair is needed because an id alone may match notices from different sources.
    /// </summary>
    private async Task HandleNoticeClick(int noticeId, NoticeSourceType sourceType)
    {
        Logger.LogDebug("Notice clicked: {NoticeId}", noticeId);

        // Looks in the full Items list rather than DisplayedItems. Ids repeat across sources, so
        // the source type is matched too. If the notice is no longer present, the click does
        // nothing: no read mark and no open.
        var notice = NoticesService.Items.FirstOrDefault(n => n.NoticeId == noticeId && n.SourceType == sourceType);
        if (notice is null)
        {
            return;
        }

        // Marking as read is best effort. A missing claim skips it, and an exception is logged and
        // swallowed, so the notice is still opened in both cases.
        try
        {
            var claims = await AuthService.GetClaimsAsync();
            if (claims.TryGetValue("oid", out var oid) && !string.IsNullOrEmpty(oid))
            {
                await NoticesService.MarkAsReadAsync(UserId.FromRaw(oid), notice.NoticeId, notice.SourceType);
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "お知らせ既読化に失敗しました（UI は継続）");
        }

        // Runs only after the read-mark attempt has finished, whatever its outcome. The object
        // passed is the one found in Items, not the rendered row's copy.
        await NoticeOpener.OpenAsync(notice);
    }

    private async Task HandleMoreClick()
    {
        Logger.LogDebug("Notice more clicked");
        // The usage entry is recorded before the modal opens, so it is logged even if opening the
        // modal fails.
        UsageLog.NoticeAction(NoticeActionKind.MoreClicked, HomeFeatureSource.Widget);
        await OpenNoticeListDialog();
    }

    private async Task OpenNoticeListDialog()
    {
        // The NoticeList component is shown with options from NoticeListModalOptions.Create and
        // null as the second argument. The awaited task comes from the modal service.
        await NsModal.ShowAsync<NoticeList>(NoticeListModalOptions.Create(), null);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // Removes the same delegate that OnInitialized added. Removing a handler that was never
        // added has no effect, so Dispose does not fail if it runs before initialization.
        NoticesService.OnStateChanged -= OnNoticesChanged;
        ManualDisplay.Changed -= OnNoticesChanged;
    }

    /// <inheritdoc/>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The integer first argument of each builder call is a sequence number that Blazor uses to
        // match this render against the previous one. Each number belongs to one fixed position in
        // this method and must not change between renders.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "notice-panel");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "notice-caption");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "caption-left");
        __builder.OpenComponent<Lanletro.Shared.Components.Icon.NsIcon>(6);
        __builder.AddComponentParameter(7, "IconKey", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Lanletro.Shared.Enums.IconKey>(global::Lanletro.Shared.Enums.IconKey.Notice));
        __builder.AddComponentParameter(8, "Color", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>((global::System.String)("#416DBF")));
        __builder.AddComponentParameter(9, "Size", (object)"1.375rem");
        __builder.CloseComponent();
        __builder.AddMarkupContent(10, "\r\n            ");
        __builder.AddMarkupContent(11, "<h2 class=\"caption-title\">お知らせ</h2>");
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\r\n        ");
        __builder.OpenElement(13, "div");
        __builder.AddAttribute(14, "class", "caption-right");
        __builder.OpenComponent<global::MudBlazor.MudTooltip>(15);
        __builder.AddComponentParameter(16, "Text", (object)"もっと見る");
        __builder.AddComponentParameter(17, "Placement", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Placement>(MudBlazor.Placement.Start));
        // The tooltip's child content is a nested render fragment that builds the button. It uses
        // its own builder parameter but continues the same sequence numbering.
        __builder.AddAttribute(18, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
            __builder2.OpenComponent<Lanletro.Shared.Components.Forms.NsButton>(19);
            __builder2.AddComponentParameter(20, "Variant", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Text));
            __builder2.AddComponentParameter(21, "DropShadow", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>((global::System.Boolean)(false)));
            __builder2.AddComponentParameter(22, "Height", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>((global::System.String)(global::Lanletro.Shared.Helpers.NsRem.FromPx(38.5))));
            __builder2.AddComponentParameter(23, "Style", (object)"border: 1px solid lightgray; height: 2.40625rem !important;");
            // The click is wrapped in an EventCallback with this component as the receiver, so
            // Blazor re-renders the widget after HandleMoreClick completes.
            __builder2.AddComponentParameter(24, "OnClick", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Func<global::System.Threading.Tasks.Task>>(() => HandleMoreClick()))));
            __builder2.AddAttribute(25, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.AddMarkupContent(26, "<span class=\"more-label\">もっと見る</span>\r\n                    ");
                __builder3.OpenComponent<Lanletro.Shared.Components.Icon.NsIcon>(27);
                __builder3.AddComponentParameter(28, "IconKey", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Lanletro.Shared.Enums.IconKey>(global::Lanletro.Shared.Enums.IconKey.ChevronRight));
                __builder3.AddComponentParameter(29, "Color", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>((global::System.String)("#416DBF")));
                __builder3.AddComponentParameter(30, "Size", (object)"1.125rem");
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(31, "\r\n\r\n    <div class=\"notice-line\"></div>\r\n\r\n    ");
        __builder.OpenElement(32, "div");
        __builder.AddAttribute(33, "class", "notice-container");
        // Three outcomes: while the service is not loaded only the spinner is drawn; once loaded,
        // rows are drawn unless HideNoticeItems is true; when hidden, the container is left empty,
        // with no spinner and no rows.
        if (!this.NoticesService.IsLoaded)
        {
            __builder.AddMarkupContent(34, "<div class=\"notice-loading\"><div class=\"notice-spinner\"></div></div>");
        }
        else if (!ManualDisplay.HideNoticeItems)
        {
            // DisplayedItems is a deferred query, so the filter and the newest-first sort run
            // again on every render against the service's current Items.
            foreach (var notice in DisplayedItems)
            {
                __builder.OpenComponent<global::Lanletro.Domain.Home.Features.Notice.Components.NoticeItemRow>(35);
                __builder.AddComponentParameter(36, "Item", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Lanletro.Shared.Models.NoticeItem>(notice));
                // The lambda captures the loop variable, and foreach gives each iteration its own
                // variable, so every row's callback passes that row's own source type. The row
                // itself supplies only the integer id.
                __builder.AddComponentParameter(37, "OnClicked", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Int32>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Int32>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Func<global::System.Int32, global::System.Threading.Tasks.Task>>((global::System.Int32 noticeId) => HandleNoticeClick(noticeId, notice.SourceType)))));
                __builder.CloseComponent();
            }
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(38, "\r\n\r\n");
        // The style block is written out on every render along with the markup. Lengths are in rem
        // so they follow the root font size, while borders, radii and the 1px divider stay in
        // fixed px.
        __builder.AddMarkupContent(39, "<style>\r\n    /* 長さ系は基本 rem ベース (1rem = 16px、nsApp.setScale で html font-size が動く)。\r\n       border 幅・border-radius・1px の区切り線厚みは固定 px:\r\n         - 縮小時 (0.5x 等) は rem 化するとサブピクセルぼやけ\r\n         - 拡大時 (特大) は rem 化すると border が異様に太くレイアウトが崩れる\r\n       色も length 単位ではないため絶対値。 */\r\n    .notice-panel {\r\n        display: flex;\r\n        flex-direction: column;\r\n        border: 1px solid lightgray;\r\n        border-radius: 3px;\r\n        background-color: white;\r\n        width: 100%;\r\n        height: 100%;\r\n        min-height: 0;\r\n        box-sizing: border-box;\r\n        padding: 0.625rem;        /* 10px */\r\n        font-family: \"Meiryo\", sans-serif;\r\n    }\r\n\r\n    .notice-caption {\r\n        display: flex;\r\n        justify-content: space-between;\r\n        align-items: center;\r\n    }\r\n\r\n    .caption-left {\r\n        display: flex;\r\n        align-items: center;\r\n        gap: 0.375rem;            /* 6px */\r\n        padding-left: 0.625rem;   /* 10px */\r\n    }\r\n\r\n    /* メモウィジェットの caption-row 実高さ (42.89px = 2.680625rem) に合わせる。\r\n       メモ側は caption-text (today-label + memo-label の 2 行スタック) の自然高さで row が膨らみ、\r\n       もっと見るボタン (38.5px) より高くなるため、お知らせ側 (元 38.5px) と差が出ていた。\r\n       スコープを .notice-caption 配下に限定してメモ側の同名クラスへ波及しないようにする。 */\r\n    .notice-caption .caption-left {\r\n        min-height: 2.680625rem;  /* 42.89px (scale 1×) */\r\n    }\r\n\r\n    .caption-title {\r\n        font-size: 1rem;          /* 16px */\r\n        margin: 0;\r\n        font-weight: bold;\r\n        color: #333;\r\n        line-height: 1;\r\n        display: flex;\r\n        align-items: center;\r\n        /* 1px 下シフト (rem ベースでスケール連動): メモ caption と視覚的に揃える微調整 */\r\n        transform: translateY(0.0625rem);\r\n    }\r\n\r\n    .caption-right {\r\n        display: flex;\r\n        align-items: center;\r\n    }\r\n\r\n    .more-label {\r\n        font-size: 0.875rem;      /* 14px */\r\n        color: #416DBF;\r\n        margin-right: 0.1875rem;  /* 3px */\r\n    }\r\n\r\n    .notice-line {\r\n        height: 1px;              /* 区切り線厚みは固定 px (rem 化するとぼやけ・特大時に太くなりすぎる) */\r\n        background-color: lightgray;\r\n        margin: 0.375rem 0;       /* 6px 0 */\r\n    }\r\n\r\n    .notice-container {\r\n        display: flex;\r\n        flex-direction: column;\r\n        flex: 1;\r\n        min-height: 0;\r\n        overflow-y: auto;\r\n    }\r\n\r\n    .notice-loading {\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        flex: 1;\r\n    }\r\n\r\n    .notice-spinner {\r\n        width: 1.75rem;           /* 28px */\r\n        height: 1.75rem;\r\n        border: 3px solid #e0e0e0;  /* 太さは固定 px (border 系の方針に揃える) */\r\n        border-top-color: #416DBF;\r\n        border-radius: 50%;\r\n        animation: notice-spin 0.8s linear infinite;\r\n    }\r\n\r\n    @keyframes notice-spin {\r\n        to { transform: rotate(360deg); }\r\n    }\r\n</style>");
    }
}
