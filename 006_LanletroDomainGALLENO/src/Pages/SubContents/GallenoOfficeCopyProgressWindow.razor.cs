/*
 * Tracks one background office-copy job, identified by JobId, and shows its step progress and
 * final result. On start it subscribes to the coordinator's Progress and Completed events, then
 * seeds its state from a status query. After that, events for other jobs are ignored. When the job
 * ends, a window that did not start the job closes itself, while the owner stays open to show the
 * result. The event handlers are removed in Dispose.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Enums;
using Lanletro.Shared.SubWindows;
using Math = System.Math;

namespace Lanletro.Domain.GALLENO.Pages.SubContents
{
    /// <summary>
    /// 事業所複写の進捗同窓。
    /// <para>
    /// 表示のみ (閉じるボタンなし、学年同様 <see cref="Lanletro.Shared.SubWindows.SubWindowNoReactivationNoticeAttribute"/>
    /// の思想に倣い「処理中に閉じる」概念を無効化する)。完了を <see cref="GallenoCopyNotificationCoordinator"/>
    /// 経由で通知を受けて自分自身を閉じる (<c>IsOwnJob</c> 判定)。
    /// </para>
    /// <para>
    /// F5/ブラウザ閉じ等で簡易複写同窓が消失しても複写処理自体は
    /// <see cref="OfficeCopyJobService"/> の detached ジョブで継続する (業務の Job の原則 / 継続性)。
    /// 再開時に <c>GallenoCopyProgressRestorationService</c> が本同窓を再表示して監視を引き継ぐ。
    /// </para>
    /// </summary>
    [Route("/galleno/office-copy-progress")]
    [SubWindowMinSize(480, 360)]
    [SubWindowNoReactivationNotice]
    public partial class GallenoOfficeCopyProgressWindow : ComponentBase, IDisposable
    {
        /// <summary>バックグラウンドジョブの Id (URL クエリ → Parameter + WindowParameters 二重路)。</summary>
        [Parameter] public Guid JobId { get; set; }

        /// <summary>複写元表示文字列 (「sNNNNNNN-NN」)。</summary>
        [Parameter] public string? SourceInfo { get; set; }

        /// <summary>複写先事業所コード。</summary>
        [Parameter] public string? TargetCode { get; set; }

        /// <summary>複写先事業所名。</summary>
        [Parameter] public string? TargetName { get; set; }

        /// <summary>本同窓がジョブを起動した所有者か (true なら完了時に自分で閉じて結果見開き表示、false なら通知だけに徹する)。</summary>
        [Parameter] public bool IsOwnJob { get; set; }

        [Inject] private IGallenoCopyNotificationCoordinator Notifications { get; set; } = null!;
        [Inject] private IOfficeService OfficeService { get; set; } = null!;
        [Inject] private Lanletro.Shared.Navigation.ISubWindowService SubWindow { get; set; } = null!;
        /// <summary>
        /// Identifies this window to the sub-window service so CloseIfDoneAndNotOwner can close it.
        /// </summary>
        [CascadingParameter] private Guid WindowId { get; set; }

        private int _completedSteps;
        /// <summary>
        /// Starts at 1, and every update clamps it to at least 1, so the total is never zero.
        /// </summary>
        private int _totalSteps = 1;
        /// <summary>
        /// Latches the terminal state: once true, ApplyStatus and OnProgress ignore further
        /// updates.
        /// </summary>
        private bool _done;
        private bool _success;
        private string _resultMessage = string.Empty;

        protected override async Task OnInitializedAsync()
        {
            // Subscribing before the awaited status read means events that arrive during the await
            // are still handled.
            Notifications.Progress += OnProgress;
            Notifications.Completed += OnCompleted;

            // 進捗の初期値を Access から補う (通知未着でも現状が見える。監視再開同窓もこの経路を使う)。
            try
            {
                ApplyStatus(await OfficeService.GetCopyJobStatusAsync(JobId));
                // 開いた時点で複写が終わっていた場合 (短い複写が start→同窓表示の間に完了) も、
                // 通知でなくステータスから終了を検出して閉じる (先に開いて待っていたウィンドウと同じ挙動)。
                CloseIfDoneAndNotOwner();
            }
            catch
            {
                // 初期値が取れなくても通知待ちで追従する
            }
        }

        /// <summary>
        /// Merges a status row into the view state and marks the job done only when the state is
        /// "成功" or "失敗". If the job succeeded with a warning, the warning goes on a new line after
        /// the message.
        /// </summary>
        private void ApplyStatus(OfficeCopyJobStatus status)
        {
            if (_done) return;
            // Max keeps the step count from going backwards: if an event already reported 5 steps
            // and the status row says 4, it stays at 5.
            _completedSteps = Math.Max(_completedSteps, status.完了ステップ数);
            _totalSteps = Math.Max(status.全ステップ数, 1);
            if (status.状態 is "成功" or "失敗")
            {
                _done = true;
                _success = status.状態 == "成功";
                _resultMessage = _success
                    ? "複写が完了しました。" + (string.IsNullOrEmpty(status.警告) ? string.Empty : "\n" + status.警告)
                    : "複写に失敗しました。" + Lanletro.Shared.Messages.MsgText.ReasonOrUnexpected(status.エラーメッセージ);
            }
        }

        /// <summary>
        /// Events may arrive off the render thread, so the re-render is marshalled through
        /// InvokeAsync.
        /// </summary>
        private void OnProgress(GallenoCopyProgressEvent e)
        {
            if (e.JobId != JobId || _done) return;
            _completedSteps = e.CompletedSteps;
            _totalSteps = Math.Max(e.TotalSteps, 1);
            InvokeAsync(StateHasChanged);
        }

        private void OnCompleted(GallenoCopyCompletedEvent e)
        {
            if (e.JobId != JobId) return;
            InvokeAsync(async () =>
            {
                // Access の status 行が Success/Failure に書き上がるのは strategy.Execute の完了より後
                // (ジョブ保存トランザクション) なので、通知受信直後にステータスを読むと "実行中" のことがある。
                // -> 状態とメッセージを status から得て終了判定をする。status が読めないか終了を示さなければ通知自体を根拠にする。
                try
                {
                    var status = await OfficeService.GetCopyJobStatusAsync(JobId);
                    ApplyStatus(status);
                    // Throws to fall into the catch below whenever the status row does not yet
                    // show a terminal state.
                    if (!_done) throw new InvalidOperationException();
                }
                catch
                {
                    _done = true;
                    _success = e.Success;
                    _resultMessage = e.Success
                        ? "複写が完了しました。"
                        : "複写に失敗しました。" + Lanletro.Shared.Messages.MsgText.ReasonOrUnexpected(e.Error);
                }
                // A closed window is not re-rendered; the owner re-renders to show the result
                // message.
                if (CloseIfDoneAndNotOwner()) return;
                StateHasChanged();
            });
        }

        /// <summary>
        /// 終了済み (成功/失敗 表示中) かつ所有者でない場合は同窓を閉じて true。
        /// 先に開いて待っていた進捗同窓と同じく、終了したら閉じる挙動。
        /// </summary>
        private bool CloseIfDoneAndNotOwner()
        {
            // Returns false without closing if the job is still running or this window owns the
            // job.
            if (!_done || IsOwnJob) return false;
            SubWindow.CloseWindow(WindowId);
            return true;
        }

        /// <summary>
        /// Unsubscribing stops the coordinator from calling handlers on a disposed component.
        /// </summary>
        public void Dispose()
        {
            Notifications.Progress -= OnProgress;
            Notifications.Completed -= OnCompleted;
        }
    }
}
