/*
 * Blazor sub-window page that shows the shared migration coordinator's state and re-renders
 * whenever that state changes. On start it subscribes to the coordinator's change event, registers
 * itself as the close handler for its own window Id, and then waits for the coordinator to load.
 * The cancel button and a window close during conversion both go through one confirmation routine.
 * That routine pauses the phase-1 transfer first, leaves it paused and requests cancellation on
 * Yes, and resumes it otherwise. Cleanup unsubscribes once, whether it is reached through OnClosed
 * or Dispose.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.SubWindows;

namespace Lanletro.Domain.DataMigration.Pages;

/// <summary>
/// 変換ウィンドウ（ステートフル）。
/// 進捗・メッセージの表示に加え、変換中の中止と、ウィンドウを閉じる際の確認を行う。
/// </summary>
[SubWindowMinSize(480, 360)]
[Route("/datamigration/migrate")]
public partial class MigrationPage : ComponentBase, IDisposable, ISubWindowCloseHandler
{
    [Inject] private IMigrationCoordinator Coordinator { get; set; } = default!;
    [Inject] private IMessageBoxService MessageBox { get; set; } = default!;
    [Inject] private ISubWindowService SubWindows { get; set; } = default!;

    // フェーズ1（移行アプリ側の転送準備・Export・文書転送）の停止/再開を調整する。
    [Inject] private IMigrationUploadPause Pause { get; set; } = default!;

    // NsPageHeader と同様の流儀：SubWindowService が cascading で流す「現ウィンドウ自身の Id」を使う。
    [CascadingParameter] private Guid WindowId { get; set; }

    private MigrationUiState State => Coordinator.State;

    protected override async Task OnInitializedAsync()
    {
        // Subscribing before loading means any state change raised while EnsureLoadedAsync runs
        // already triggers a re-render.
        Coordinator.StateChanged += OnStateChanged;

        // ブラウザ閉じ時などの OnClosed / Dispose でも同じ場所で後始末できるようフックを登録
        SubWindows.RegisterCloseHandler(WindowId, this);

        await Coordinator.EnsureLoadedAsync();
    }

    private void OnStateChanged()
    {
        // InvokeAsync moves the re-render onto the component's dispatcher, so the event can be
        // raised from any thread; the returned task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    // 中止ボタンで使われる
    private async Task OnCancel()
    {
        // 確認画面を開いている間にサーバから続きを受信して完了に至らないよう、その間は文書の転送を止める。
        if (await ConfirmCancelUploadAsync()) SubWindows.CloseWindow(WindowId);
    }

    /// <summary>
    /// アップロードを一時停止してメッセージボックスを表示し、中止なら一時停止状態の解除をせずキャンセルを要求。
    /// ウィンドウ閉じなどの経路も同じ確認に、この処理を使用する。
    /// </summary>
    private async Task<bool> ConfirmCancelUploadAsync()
    {
        // The pause comes before the dialog opens, so the transfer cannot run to completion while
        // the user is still deciding.
        Pause.Pause();
        var isYes = await MessageBox.ShowCustom(new MessageBoxOptions
        {
            Type = MessageBoxType.Warning,
            Title = "データ変換",
            Message = new MarkupString("データ変換を中止しますか？"),
            CancelButtonText = "キャンセル",
            NoButtonText = null,
            YesButtonText = "OK",
            DefaultFocusButton = MessageBoxResult.Cancel,
        }) == MessageBoxResult.Yes;
        if (isYes)
        {
            // 転送を止めたままキャンセルを要求する。
            await Coordinator.RequestCancelAsync();
            return true;
        }

        // Only the non-Yes path resumes; after Yes the transfer stays paused while the
        // cancellation proceeds.
        Pause.Resume();
        return false;
    }
    // 閉じるボタンで使われる
    private void OnClose()
    {
        SubWindows.CloseWindow(WindowId);
    }

    // -------- 表示導出（MigrationUiPhase の使い分けをレイアウトから分離） --------
    private bool ShowBar => State.Phase is MigrationUiPhase.Converting or MigrationUiPhase.ServerImporting;
    /// <summary>
    /// Total being null, zero or negative all fail "&gt; 0", so Converting with Total 0 shows an
    /// indeterminate bar, while Converting with Total 120 shows a determinate one.
    /// </summary>
    private bool BarIndeterminate
        => State.Phase is MigrationUiPhase.ServerImporting || State.Total is not > 0;

    /// <summary>
    /// windowService.CloseWindow(_id) の前に呼ばれるフック（戻り値で閉じ処理を抑止可能）
    /// </summary>
    public async Task<bool> CanCloseAsync()
    {
        var canClose = true;
        // The phase check and the dialog run through InvokeAsync, so they stay on the component's
        // dispatcher even when the window service calls this hook.
        await InvokeAsync(async () =>
        {
            // 変換フェーズ以外は中断の確認は不要（閉じて進む）
            if (State.Phase != MigrationUiPhase.Converting)
            {
                canClose = true;
                return;
            }
            // 変換フェーズ中は、ユーザに処理の中断を問う
            canClose = await ConfirmCancelUploadAsync();
        });
        // canClose is assigned inside the delegate and is read only after InvokeAsync has
        // completed.
        return canClose;
    }

    /// <summary>
    /// 閉じる時のクリーンアップ。<see cref="CanCloseAsync"/>が true だった時、実際に画面が除去された時に呼ばれる。
    /// </summary>
    public void OnClosed() => Teardown();

    // 画面が他経路で除去されても購読・ハンドラ登録を残さないように同じ後始末を置いておく
    public void Dispose()
    {
        SubWindows.UnregisterCloseHandler(WindowId);
        Teardown();
    }

    // 後始末は一度だけ（Dispose と閉じるフックの両方が走ることがあるため再入を防ぐ）
    private int _tornDown;

    private void Teardown()
    {
        // Exchange returns the previous value, so only the first caller sees 0 and unsubscribes;
        // any later call from OnClosed or Dispose returns immediately.
        if (Interlocked.Exchange(ref _tornDown, 1) != 0) return;
        Coordinator.StateChanged -= OnStateChanged;
    }

}
