/*
 * Holds the state and behaviour behind the memo panel. On init it precomputes today's plain and
 * masked date labels, subscribes to memo, filter and display-mode notifications and to snackbar
 * events, then loads the week's memo groups. Memo and filter changes trigger a refetch, a
 * display-mode change only re-renders, and snackbar events are forwarded to the snackbar service,
 * each through InvokeAsync. Clicks log usage, then open a memo editor sub-window keyed for single
 * instance, or the memo list modal. Dispose removes every subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Models;
using MudBlazor;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Layout;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.ManualMode;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Settings;
using System.Text.RegularExpressions;

namespace Lanletro.Domain.Home.Features.Memo.Components;

public partial class MemoWidget : IDisposable
{
    /// <summary>
    /// Null until the first GetWeeklyMemosAsync call completes; while null, the spinner shows and
    /// the list is hidden. Each refetch replaces the whole list.
    /// </summary>
    private IReadOnlyList<MemoListLabel>? _memoGroups;

    // 今日スタンプ用の日付ラベル
    private string _todayLabelFull = "";
    /// <summary>
    /// Set once in OnInitializedAsync, so these labels keep the date from when the widget was
    /// created.
    /// </summary>
    private string _todayLabelCompact = "";

    // 「メモを表示しない」モード用に、数字を _ に、曜日部を (＿) に置換した版。
    private string _todayLabelFullMasked = "";
    /// <summary>
    /// Derived from the plain labels by MaskDateLabel, so each masked label has the same length and
    /// separators as its plain counterpart.
    /// </summary>
    private string _todayLabelCompactMasked = "";

    /// <summary>
    /// The renderer fills injected properties before OnInitializedAsync runs, which is why default!
    /// is enough here.
    /// </summary>
    [Inject] private IAppEventBus AppEventBus { get; set; } = default!;
    [Inject] private ISnackbarService SnkBar { get; set; } = default!;
    [Inject] private IUsageLog UsageLog { get; set; } = default!;
    [Inject] private ILogger<MemoWidget> Logger { get; set; } = default!;
    [Inject] private INsModalService NsModal { get; set; } = default!;
    [Inject] private MudBlazor.IDialogService DialogService { get; set; } = default!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
    [Inject] private ISubWindowService SubWindowService { get; set; } = default!;
    [Inject] private IMemoFilterChangeNotifier MemoFilterChangeNotifier { get; set; } = default!;
    [Inject] private IMemoChangeNotifier MemoChangeNotifier { get; set; } = default!;
    [Inject] private IManualDisplayMode ManualDisplay { get; set; } = default!;
    [Inject] private IMemoService MemoService { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        // 今日の日付(曜日付き)を事前計算(フル表記 / 狭い時の圧縮表記)。
        // EN の Culture 設定では曜日も英語表記になってしまうので、JP 固定の
        // 漢字 1 文字リテラルを switch で選ぶ方式にしている。
        var today = DateTime.Today;
        // The discard arm is never reached for a real date, because DateTime.DayOfWeek always
        // returns one of the seven listed values.
        string jpWeekday = today.DayOfWeek switch
        {
            DayOfWeek.Sunday => "日",
            DayOfWeek.Monday => "月",
            DayOfWeek.Tuesday => "火",
            DayOfWeek.Wednesday => "水",
            DayOfWeek.Thursday => "木",
            DayOfWeek.Friday => "金",
            DayOfWeek.Saturday => "土",
            _ => ""
        };
        // Characters such as 年 that are not format specifiers are copied as they are; in the
        // compact form, the slash is the culture's date separator.
        _todayLabelFull = $"{today:yyyy年MM月dd日}({jpWeekday})";
        _todayLabelCompact = $"{today:yyyy/MM/dd}({jpWeekday})";

        _todayLabelFullMasked = MaskDateLabel(_todayLabelFull);
        _todayLabelCompactMasked = MaskDateLabel(_todayLabelCompact);

        // メモ変更・フィルタ変更の通知を受けて一覧を再取得する。
        MemoChangeNotifier.OnChanged += OnMemoChanged;
        MemoFilterChangeNotifier.OnChanged += OnFilterChanged;

        // 「メモを表示しない」の切替を即時反映させる。
        ManualDisplay.Changed += OnManualDisplayChanged;

        // Every subscription made here must be undone in Dispose with the same method group, or
        // the notifiers keep this disposed component alive and keep calling it. They come before
        // the fetch, because Dispose can run while it is still awaited.
        AppEventBus.Subscribe<ShowSnackBarEvent>(OnShowSnackBar);

        // 1 週間分のメモを取得。
        _memoGroups = await MemoService.GetWeeklyMemosAsync();
    }

    /// <summary>
    /// The single-instance key is per memo id. A second click on a memo whose editor is already
    /// open brings that window back and shows the already-open snackbar instead of opening another.
    /// </summary>
    private void HandleMemoClick(MemoItem item)
    {
        Logger.LogDebug("Memo clicked: {MemoId}", item.MemoId);
        // usage_log: 既存メモのクリックを計上。
        UsageLog.MemoAction(MemoActionKind.OpenExisting);
        var args = new Dictionary<string, object?>
        {
            ["MemoId"] = item.MemoId,
            ["StartDate"] = item.StartDate
        };
        // 既に開いている場合はスナックバーで知らせる。
        if (SubWindowService.OpenWindow(typeof(MemoDetailPage), null, args, $"メモ編集",
                singleInstanceKey: $"MemoDetail:{item.MemoId}",
                width: 480, height: 720) == SubWindowOpenOutcome.Reactivated)
            SnackbarPresets.AlreadyOpen(SnkBar);
    }

    /// <summary>
    /// MemoId 0 with today's date opens an empty editor. The key includes today's date, so only one
    /// new-memo window per day is opened; another click that day reactivates it.
    /// </summary>
    private void HandleNewMemo()
    {
        Logger.LogDebug("New memo clicked");
        // usage_log: メモの新規作成を計上。
        UsageLog.MemoAction(MemoActionKind.OpenNew);
        var args = new Dictionary<string, object?>
        {
            ["MemoId"] = 0,
            ["StartDate"] = DateTime.Today
        };
        // 新規メモは SimpleLayout で開く。既に開いている場合はスナックバーで知らせる。
        if (SubWindowService.OpenWindow(typeof(MemoDetailPage), typeof(SimpleLayout), args, $"メモ編集",
                singleInstanceKey: $"MemoDetail:new:{DateTime.Today:yyyyMMdd}",
                width: 480, height: 720) == SubWindowOpenOutcome.Reactivated)
            SnackbarPresets.AlreadyOpen(SnkBar);
    }

    /// <summary>
    /// Notifier events are not Blazor UI events. The handler therefore posts its work to the
    /// renderer with InvokeAsync and calls StateHasChanged itself; the returned task is not
    /// awaited.
    /// </summary>
    private void OnMemoChanged()
    {
        // InvokeAsync でコンポーネントスレッドに戻してから自分で再取得し、StateHasChanged する。
        InvokeAsync(async () =>
        {
            _memoGroups = await MemoService.GetWeeklyMemosAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// フィルタ変更通知を受けたら、本ウィジェットの 1 週間分の一覧を再取得して再描画する。
    /// </summary>
    private void OnFilterChanged()
    {
        // Takes the same path as OnMemoChanged. If two notifications overlap, the fetch that
        // finishes last sets the list.
        InvokeAsync(async () =>
        {
            _memoGroups = await MemoService.GetWeeklyMemosAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// AppEventBus 経由で飛んできた Snackbar 表示要求を <see cref="SnkBar"/> に流す。
    /// </summary>
    private void OnShowSnackBar(ShowSnackBarEvent evt)
    {
        InvokeAsync(() =>
        {
            // Passes the event's message, severity and options to this widget's snackbar service
            // unchanged.
            SnkBar.Show(evt.Message, evt.Severity, options: evt.Options);
            StateHasChanged();
        });
    }

    /// <summary>
    /// 「メモを表示しない」モード切替を受けて再描画する。MemoChangeNotifier.OnChanged ハンドラと
    /// 同じ流儀 (InvokeAsync でコンポーネントスレッドへ戻してから StateHasChanged)。
    /// 中身データ (_memoGroups など) は触らず、マスク判定を再評価させるだけ。
    /// </summary>
    private void OnManualDisplayChanged()
    {
        // Only re-renders: BuildRenderTree reads HideMemoItems each time to choose the labels and
        // decide whether to draw the list.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// 「もっと見る」ボタンから呼ばれ、メモ一覧をモーダルで表示する。
    /// </summary>
    private async Task HandleMoreClick()
    {
        // Usage is logged before the modal opens; this handler's task completes with the task
        // returned by ShowAsync.
        UsageLog.MemoAction(MemoActionKind.MoreList);
        await NsModal.ShowAsync<MemoListPage>(MemoListModalOptions.Create());
    }

    /// <summary>
    /// label 文字列の数字を <c>_</c> に置換し、丸括弧で囲まれた 1 文字 (曜日) を「(＿)」に置換する。
    /// </summary>
    private static string MaskDateLabel(string label)
    {
        // Every digit becomes _ and the one-character weekday in parentheses becomes (＿), while
        // 年月日 and the separators stay, so the label keeps its length.
        var chars = label.ToCharArray();
        for (var i = 0; i < chars.Length; i++)
        {
            // char.IsDigit is also true for non-ASCII decimal digits, such as full-width ones.
            if (char.IsDigit(chars[i]))
                chars[i] = '_';
        }
        // The pattern matches any single character in parentheses and replaces every match; the
        // dot does not match a newline.
        return Regex.Replace(new string(chars), @"\(.\)", "(＿)");
    }

    /// <summary>
    /// Blazor calls this when the component is removed, because the class implements IDisposable.
    /// </summary>
    public void Dispose()
    {
        MemoChangeNotifier.OnChanged -= OnMemoChanged;
        MemoFilterChangeNotifier.OnChanged -= OnFilterChanged;
        ManualDisplay.Changed -= OnManualDisplayChanged;
        AppEventBus.Unsubscribe<ShowSnackBarEvent>(OnShowSnackBar);
    }
}
