namespace Lanletro.Shared.Auth.PcRegistration;

/// <summary>
/// 利用登録フローの依頼を画面側（常設のゲート）へ渡し、結果を依頼元へ返す UI 非依存の調整役。
/// 依頼元は <see cref="RequestAsync"/> を待ち、ゲートは <see cref="DialogRequested"/> を受けて
/// <see cref="Status"/> でフローを実行し、<see cref="Complete"/> で結果を返す。
/// </summary>
public sealed class PcRegistrationCoordinator
{
    private TaskCompletionSource<PcRegistrationOutcome>? _tcs;

    /// <summary>ダイアログ（利用登録フロー）の表示を要求された際に発火する。</summary>
    public event Action? DialogRequested;

    /// <summary>依頼された PC紐づけ検証状態。</summary>
    public PcLinkVerificationStatus Status { get; private set; }

    /// <summary>
    /// 検証状態に応じた利用登録フローを依頼し、その結果を待つ。
    /// </summary>
    public Task<PcRegistrationOutcome> RequestAsync(PcLinkVerificationStatus status)
    {
        Status = status;
        // RunContinuationsAsynchronously keeps the requester from running inside Complete.
        _tcs = new TaskCompletionSource<PcRegistrationOutcome>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Status is set before the event, because the gate reads it when the flow starts.
        DialogRequested?.Invoke();
        return _tcs.Task;
    }

    /// <summary>フローの結果を依頼元へ返す。依頼が無ければ何もしない。</summary>
    public void Complete(PcRegistrationOutcome outcome) => _tcs?.TrySetResult(outcome);
}
