/*
 * Shows the notices held by the notice service as a clickable list in a MudBlazor dialog, and
 * loads them for the signed-in user on start. Whenever the service raises its state-changed event,
 * the list re-renders. Each render reads FilteredNotices, which applies four steps in order: a
 * date cutoff, newest-first ordering, the active tab's filter, then a fuzzy title search. Unread
 * keys are collected into a snapshot that only grows, so rows marked read by a click stay under
 * the unread tab. A click marks the notice read when a user id claim exists, then opens it.
 * Dispose removes the event handler.
 */
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Notices;
using Lanletro.Shared.ValueObjects;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;

namespace Lanletro.Domain.Home.Features.Notice.Components;

/// <summary>
/// お知らせ一覧ページ。
/// - <see cref="INoticesService"/> の <c>OnStateChanged</c> を購読し、<c>InvokeAsync(StateHasChanged)</c> で再描画する。
/// - 「すべて / 未読 / アップデート / メンテ / 不具合」の 5 タブ。
/// - 検索は <see cref="StringExtensions.NormalizeFuzzy"/> によるファジー一致。
/// - 行はクリック可能で、クリック時に既読化して <see cref="NoticeOpener"/> を起動する。
/// </summary>
public partial class NoticeList : ComponentBase, IDisposable
{
    [CascadingParameter]
    private IMudDialogInstance? MudDialog { get; set; }

    [Inject]
    private INoticesService NoticesService { get; set; } = default!;

    [Inject]
    private IAuthService AuthService { get; set; } = default!;

    [Inject]
    private NoticeOpener NoticeOpener { get; set; } = default!;

    [Inject]
    private ILogger<NoticeList> Logger { get; set; } = default!;

    /// <summary>
    /// The keys "unread", "update", "maintenance" and "bug" are matched in FilteredNotices; any
    /// other value, including "all", falls to the default branch and shows every item inside the
    /// date range.
    /// </summary>
    private string ActiveTab { get; set; } = "all";
    private string _searchText = "";

    // 既読化直前のスナップショットを保持し、タブ「未読」表示中の既読化でリストから行が消えないようにする。
    private readonly HashSet<(NoticeSourceType, int)> _unreadSnapshot = new();

    private static readonly HashSet<NoticeCategory> UpdateGroup = new()  { NoticeCategory.Update };
    private static readonly HashSet<NoticeCategory> MaintenanceGroup = new() { NoticeCategory.Maintenance };
    /// <summary>
    /// The bug tab shows both Bug and BugFixed notices.
    /// </summary>
    private static readonly HashSet<NoticeCategory> BugGroup = new() { NoticeCategory.Bug, NoticeCategory.BugFixed };

    // ─────────────────────────────────────────────
    // 日付フィルタ: ListStart(Today) 以降の NoticeItem.ReleaseDate で絞り込む。
    // ─────────────────────────────────────────────
    private DateTime _rangeStart;

    protected override void OnInitialized()
    {
        // The start is computed once per component instance, so a dialog left open keeps the
        // cutoff from when it was created.
        _rangeStart = NoticeDateRange.ListStart(DateTime.Today);
        // The handler is attached before the async load, so a state change raised by LoadAsync
        // already triggers a re-render.
        NoticesService.OnStateChanged += OnNoticesChanged;
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var claims = await AuthService.GetClaimsAsync();
            // The load runs only when the "oid" claim is present and non-empty; otherwise the
            // service's current items are shown as they are.
            if (claims.TryGetValue("oid", out var oid) && !string.IsNullOrEmpty(oid))
                await NoticesService.LoadAsync(UserId.FromRaw(oid), false);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "お知らせ一覧ロードに失敗しました");
        }
    }

    /// <summary>
    /// InvokeAsync marshals the re-render onto the renderer's context, since the event may be
    /// raised elsewhere; the returned task is not awaited.
    /// </summary>
    private void OnNoticesChanged() => InvokeAsync(StateHasChanged);

    private IEnumerable<NoticeItem> FilteredNotices
    {
        get
        {
            if (NoticesService.Items.Count == 0) return Array.Empty<NoticeItem>();

            var byDate = NoticesService.Items
                .Where(i => i.ReleaseDate >= _rangeStart)
                .OrderByDescending(i => i.ReleaseDate)
                .ToList();

            IEnumerable<NoticeItem> byStatus;
            // Keys are only ever added, never removed, so a notice seen unread once stays in the
            // unread tab for this instance. When read status is unavailable, nothing is added.
            if (NoticesService.IsReadStatusAvailable)
            {
                // 表示時点の未読をスナップショットに加え、行クリック（即時既読化）でも
                // 「未読」タブから消えないようにする。
                foreach (var n in byDate.Where(i => !i.IsRead))
                    _unreadSnapshot.Add((n.SourceType, n.NoticeId));
            }
            switch (ActiveTab)
            {
                case "unread":
                    // Membership is checked against the snapshot, not the current IsRead. For
                    // example, if (Update, 7) was unread at first render, it is still listed after
                    // a click marks it read.
                    byStatus = byDate.Where(i => _unreadSnapshot.Contains((i.SourceType, i.NoticeId)));
                    break;
                case "update":
                    byStatus = byDate.Where(i => UpdateGroup.Contains(i.Category));
                    break;
                case "maintenance":
                    byStatus = byDate.Where(i => MaintenanceGroup.Contains(i.Category));
                    break;
                case "bug":
                    byStatus = byDate.Where(i => BugGroup.Contains(i.Category));
                    break;
                default:
                    byStatus = byDate;
                    break;
            }

            // A blank or whitespace-only search returns the tab result unchanged.
            if (string.IsNullOrWhiteSpace(_searchText)) return byStatus;
            var key = _searchText.NormalizeFuzzy();
            // Both the key and each title go through the same normalization; a null title is
            // compared as an empty string.
            return byStatus.Where(n => (n.Title ?? "").NormalizeFuzzy().Contains(key));
        }
    }

    private void SelectTab(string tab) => ActiveTab = tab;

    private void OnSearchTextChanged(string? value) => _searchText = value ?? "";

    private async Task HandleNoticeClick(int noticeId, NoticeSourceType sourceType)
    {
        Logger.LogDebug("NoticeList clicked: {NoticeId}", noticeId);

        // Ids repeat across sources, so the source type is matched too.
        var notice = NoticesService.Items.FirstOrDefault(n => n.NoticeId == noticeId && n.SourceType == sourceType);
        // An unknown id/source pair does nothing: no mark-read and no open.
        if (notice == null)
            return;

        // 既読化（保存失敗でも UI 動作を止めない）
        try
        {
            var claims = await AuthService.GetClaimsAsync();
            if (claims.TryGetValue("oid", out var oid) && !string.IsNullOrEmpty(oid))
                await NoticesService.MarkAsReadAsync(UserId.FromRaw(oid), notice.NoticeId, notice.SourceType);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "お知らせ既読化に失敗しました（UI は継続）");
        }
        // The notice opens even when marking failed or no user id claim was found.
        await NoticeOpener.OpenAsync(notice);
    }

    /// <summary>×ボタン: モーダルを閉じるのみ。</summary>
    private void Close() => MudDialog!.Close();

    public void Dispose()
    {
        // Detaches the handler so the service no longer calls into a disposed component.
        NoticesService.OnStateChanged -= OnNoticesChanged;
    }
}
