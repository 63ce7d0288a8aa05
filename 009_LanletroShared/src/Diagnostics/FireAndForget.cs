/*
 * Starts an operation without awaiting it and logs any exception it throws, using UnhandledError
 * for the exception kind, the trace ID and the choice between warning and error.
 */
using Microsoft.Extensions.Logging;

namespace Lanletro.Shared.Diagnostics;

/// <summary>
/// 結果を待たない操作を起動する。起動した操作が投げる例外を観察する。
/// </summary>
/// <remarks>
/// async void は投げた例外を同期コンテキストへ再 post する。
/// FireAndForget は Task を返す非同期メソッドの中で例外を捕捉し、ログへ記録する。
/// 既知の終了時例外は警告、それ以外はエラーとして記録する。
/// </remarks>
public static class FireAndForget
{
    /// <summary>
    /// The returned task is discarded on purpose: ObserveAsync catches exceptions from the
    /// operation, whether thrown synchronously by the delegate or by the awaited task, so the
    /// caller never sees them.
    /// </summary>
    public static void Run(Func<Task> operation, ILogger logger, string scope, string op)
        => _ = ObserveAsync(operation, logger, scope, op);

    private static async Task ObserveAsync(
        Func<Task> operation, ILogger logger, string scope, string op)
    {
        try
        {
            await operation().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            var kind = UnhandledError.KindOf(ex);
            var traceId = UnhandledError.CurrentTraceId();
            // Both branches use the same marker template and arguments, so a teardown exception
            // and a real error differ only in log level.
            if (UnhandledError.IsKnownTeardownException(ex))
            {
                logger.LogWarning(ex, UnhandledError.MarkerTemplate, scope, op, kind, traceId);
            }
            else
            {
                logger.LogError(ex, UnhandledError.MarkerTemplate, scope, op, kind, traceId);
            }
        }
    }
}
