/*
 * Supplies the fields of the UnhandledError log marker. KindOf names the exception type,
 * unwrapping aggregates to their first inner exception. CurrentTraceId reads the W3C trace ID of
 * Activity.Current or returns "-". IsKnownTeardownException decides whether an exception looks
 * like UI or WebView shutdown noise, so FireAndForget can log it as a warning instead of an error.
 */
using System.Diagnostics;

namespace Lanletro.Shared.Diagnostics;

/// <summary>
/// 未捕捉例外を、例外種別と系列 ID を付けて記録するための補助。
/// </summary>
/// <remarks>
/// <see cref="AggregateException"/> は最初の内側例外の種別で表す。
/// 戻る値は常に非 null。
/// </remarks>
public static class UnhandledError
{
    /// <summary>
    /// The placeholders are filled positionally, in order, with scope, op, kind and trace ID.
    /// </summary>
    public const string MarkerTemplate =
        "UnhandledError Scope={Scope} Op={Op} Kind={Kind} TraceId={TraceId}";
    public const string NoTraceId = "-";
    public static string KindOf(Exception ex)
    {
        if (ex is null)
        {
            return "Unknown";
        }

        if (ex is AggregateException aggregate)
        {
            var inner = aggregate.InnerExceptions.FirstOrDefault();
            // Nested aggregates recurse. For example, an aggregate wrapping an aggregate that
            // wraps a TimeoutException gives "TimeoutException", while an empty aggregate gives
            // "AggregateException".
            return inner is null ? ex.GetType().Name : KindOf(inner);
        }

        return ex.GetType().Name;
    }

    public static string CurrentTraceId()
    {
        var activity = Activity.Current;
        // Hierarchical-format activities carry no W3C trace ID, so they are reported as "-", just
        // like having no activity.
        if (activity is null || activity.IdFormat != ActivityIdFormat.W3C)
        {
            return NoTraceId;
        }

        var traceId = activity.TraceId;
        return traceId == default ? NoTraceId : traceId.ToString();
    }

    private static readonly string[] TeardownSourcePrefixes =
    [
        "Microsoft.Maui",
        "Microsoft.AspNetCore.Components",
        "WindowsBase",
        "PresentationFramework",
    ];

    private static readonly string[] TeardownStackFrames =
    [
        "Microsoft.Maui.Dispatching",
        "WebView2WebViewManager",
        "Microsoft.AspNetCore.Components.WebView",
        "Microsoft.AspNetCore.Components.RenderTree",
        "System.Windows.Threading.Dispatcher",
    ];

    public static bool IsKnownTeardownException(Exception ex)
    {
        if (ex is null)
        {
            return false;
        }

        // An aggregate matches if any inner exception matches. For other exceptions, the
        // InnerException chain is checked before the exception itself.
        if (ex is AggregateException aggregate)
        {
            return aggregate.InnerExceptions.Any(IsKnownTeardownException);
        }

        if (ex.InnerException is not null && IsKnownTeardownException(ex.InnerException))
        {
            return true;
        }

        // Only these three types qualify. An InvalidOperationException whose Source starts with
        // "Microsoft.Maui" counts, whereas an IOException never does.
        if (ex is not (NullReferenceException or ObjectDisposedException or InvalidOperationException))
        {
            return false;
        }

        var source = ex.Source ?? string.Empty;
        foreach (var prefix in TeardownSourcePrefixes)
        {
            if (source.StartsWith(prefix, StringComparison.Ordinal))
            {
                return true;
            }
        }

        // This is the fallback when Source does not match: any listed namespace or type appearing
        // anywhere in the stack text is enough.
        var stack = ex.StackTrace ?? string.Empty;
        foreach (var frame in TeardownStackFrames)
        {
            if (stack.Contains(frame, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }
}
