/*
 * This is a gate shared by whoever pauses the upload and by the upload loop. A completed task
 * means running and an uncompleted one means paused, and the loop awaits it at each boundary.
 */
using Lanletro.Domain.DataMigration.Services.Abstractions;

namespace Lanletro.Domain.DataMigration.Services;

/// <summary>
/// 移行アップロードの一時中断（抽出/送信）の実装。
/// 中断を操作する側と送信パイプラインで共有する。
/// </summary>
internal sealed class MigrationUploadPause : IMigrationUploadPause
{
    private readonly object _lock = new();

    // 中断中は WaitWhilePausedAsync がこの未完了 Task を待ち、
    // Resume / Reset はそれを完了させる（中断解除時はその時点の継続位置から再開する）。
    private TaskCompletionSource<bool> _resume = CreateCompleted();

    public void Pause()
    {
        lock (_lock)
        {
            // Only a completed gate is replaced, so repeated Pause calls keep one gate and a
            // single Resume releases every waiter together.
            if (_resume.Task.IsCompleted)
            {
                _resume = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }
    }

    public void Resume()
    {
        lock (_lock)
        {
            _resume.TrySetResult(true);
        }
    }

    public void Reset() => Resume();

    public Task WaitWhilePausedAsync(CancellationToken ct)
    {
        Task<bool> gate;
        lock (_lock)
        {
            gate = _resume.Task;
        }

        // This is the fast path when not paused. Otherwise WaitAsync lets cancellation end the
        // wait without a Resume.
        return gate.IsCompleted ? Task.CompletedTask : gate.WaitAsync(ct);
    }

    private static TaskCompletionSource<bool> CreateCompleted()
    {
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        tcs.SetResult(true);
        return tcs;
    }
}
