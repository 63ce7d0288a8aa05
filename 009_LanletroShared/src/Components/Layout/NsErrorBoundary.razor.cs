/*
 * Wraps child content in Blazor's ErrorBoundary and, when a descendant throws, logs the exception
 * and shows an alert in place of the content. The alert has a message, a hint, an optional trace
 * id and a reload button. Known teardown exceptions are logged as Warning and all others as Error,
 * each with scope, kind and trace id. The reload button awaits OnRecover and then resets the
 * boundary through the reference captured at render time. A TopLevel boundary also resets on every
 * navigation and detaches that handler in Dispose. Default message, hint and scope are chosen from
 * Placement and Title.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Diagnostics;

namespace Lanletro.Shared.Components.Layout;

public class NsErrorBoundary : ComponentBase, IDisposable
{
    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree, so it is null before the first render;
    /// every use goes through the null-conditional operator.
    /// </summary>
    private ErrorBoundary? _boundary;
    /// <summary>
    /// Set only when OnInitialized attached the LocationChanged handler, so Dispose detaches only
    /// what was attached.
    /// </summary>
    private bool _subscribedToNavigation;
    /// <summary>
    /// The exception already logged; the error fragment can render more than once for the same
    /// failure, and this reference lets CaptureError log it only once.
    /// </summary>
    private Exception? _capturedError;
    /// <summary>
    /// Null when no trace id is available, which hides the trace line in the alert.
    /// </summary>
    private string? _traceIdForDisplay;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Message { get; set; }

    [Parameter]
    public string? Hint { get; set; }

    [Parameter]
    public string? Scope { get; set; }

    [Parameter]
    public NsErrorBoundaryPlacement Placement { get; set; }

    [Parameter]
    public EventCallback OnRecover { get; set; }

    [Inject]
    private ILogger<NsErrorBoundary> Logger { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    private string EffectiveMessage =>
        Message ?? DefaultMessage();

    private const string SectionHintText =
        "入力内容は保持されています。再読み込みしてもう一度お試しください。";
    private const string TopLevelHintText =
        "入力中の内容は失われている可能性があります。再読み込みするか、別の画面へ移動してやり直してください。";
    private const string OpName = "Render";

    private const string ErrorIcon =
        "<path d=\"M11 15h2v2h-2v-2zm0-8h2v6h-2V7zm.99-5C6.47 2 2 6.48 2 12s4.47 10 9.99 10C17.52 22 22 17.52 22 12S17.52 2 11.99 2zM12 20c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>";
    private const string ReloadIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>
    /// TopLevel ignores Title; for other placements, Title "Orders" gives "Orders を表示できませんでした。",
    /// and a blank or whitespace Title gives the generic section text.
    /// </summary>
    private string DefaultMessage()
    {
        if (Placement == NsErrorBoundaryPlacement.TopLevel)
        {
            return "この画面を表示できませんでした。";
        }

        return string.IsNullOrWhiteSpace(Title)
            ? "この部分を表示できませんでした。"
            : $"{Title} を表示できませんでした。";
    }

    /// <summary>
    /// Only null falls back to a default, so an empty Hint is shown as empty rather than replaced.
    /// </summary>
    private string EffectiveHint =>
        Hint ?? (Placement == NsErrorBoundaryPlacement.TopLevel
            ? TopLevelHintText
            : SectionHintText);

    private string? TraceIdForDisplay => _traceIdForDisplay;

    private RenderFragment ProbeContent => ErrorBoundaryProbe.Create(EffectiveScope);

    /// <summary>
    /// Runs inside the ErrorContent fragment, so it executes during rendering each time that
    /// fragment renders.
    /// </summary>
    private void CaptureError(Exception error)
    {
        if (ReferenceEquals(_capturedError, error))
        {
            return;
        }

        _capturedError = error;
        var traceId = UnhandledError.CurrentTraceId();
        // A trace id of "-" is kept in the log entry as is, but it is not shown to the user.
        _traceIdForDisplay = traceId == "-" ? null : traceId;
        var scope = EffectiveScope;
        var kind = UnhandledError.KindOf(error);

        // 描画打ち切りによる既知の例外はエラーではないため Warning で記録する。
        if (UnhandledError.IsKnownTeardownException(error))
        {
            Logger.LogWarning(
                error,
                "UnhandledError Scope={Scope} Op={Op} Kind={Kind} TraceId={TraceId}",
                scope,
                OpName,
                kind,
                traceId);
            return;
        }

        Logger.LogError(error, "UnhandledError Scope={Scope} Op={Op} Kind={Kind} TraceId={TraceId}", scope, OpName, kind, traceId);
    }

    private string EffectiveScope =>
        Scope ?? (Placement == NsErrorBoundaryPlacement.TopLevel
            ? "Ui.TopLevel"
            : "Ui.Section");

    /// <summary>
    /// Only TopLevel boundaries reset on navigation; section boundaries stay in their error state
    /// until the user reloads.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Placement != NsErrorBoundaryPlacement.TopLevel)
        {
            return;
        }

        Navigation.LocationChanged += OnLocationChanged;
        _subscribedToNavigation = true;
    }

    /// <summary>
    /// The event can arrive outside the renderer's context, so InvokeAsync moves the Recover and
    /// re-render onto it. After a route change the new page then renders instead of the old error.
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // ハンドラは await しないため、再描画中の失敗はログへ記録する。
        FireAndForget.Run(
            () => InvokeAsync(() =>
            {
                _boundary?.Recover();
                StateHasChanged();
            }),
            Logger,
            EffectiveScope,
            "LocationChanged");
    }

    /// <summary>
    /// OnRecover runs first so the parent can refetch its data before the content renders again; if
    /// it throws, the failure is logged and recovery still goes ahead.
    /// </summary>
    private async Task RecoverAsync()
    {
        var area = Title ?? "(未指定)";
        Logger.LogInformation("エラー境界を再読み込み Area={Area}", area);
        if (OnRecover.HasDelegate)
        {
            try
            {
                await OnRecover.InvokeAsync();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "エラー境界の再読み込みで再取得に失敗 Area={Area}", area);
            }
        }

        // Clearing the captured error lets a later failure be logged again, even when it is the
        // same exception instance.
        _capturedError = null;
        _boundary?.Recover();
    }

    public void Dispose()
    {
        if (!_subscribedToNavigation)
        {
            return;
        }

        Navigation.LocationChanged -= OnLocationChanged;
        _subscribedToNavigation = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ErrorBoundary>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            // The probe comes from EffectiveScope and renders inside the boundary ahead of
            // ChildContent, so its output sits under the same error handling.
            content.AddContent(2, ProbeContent);
            content.AddContent(3, ChildContent);
        }));
        builder.AddAttribute(4, "ErrorContent", (RenderFragment<Exception>)(failure => error =>
        {
            // Logging happens here because this fragment receives the exception; the deduplication
            // in CaptureError keeps repeated renders from logging twice.
            CaptureError(failure);
            error.OpenElement(5, "div");
            error.AddAttribute(6, "class", "ns-error-boundary");
            error.AddAttribute(7, "role", "alert");

            error.OpenComponent<MudIcon>(8);
            error.AddComponentParameter(9, "Icon", ErrorIcon);
            error.AddComponentParameter(10, "Color", Color.Warning);
            error.AddComponentParameter(11, "Size", Size.Medium);
            error.CloseComponent();

            error.OpenElement(12, "div");
            error.AddAttribute(13, "class", "ns-error-boundary-text");

            error.OpenComponent<MudText>(14);
            error.AddComponentParameter(15, "Typo", Typo.body2);
            error.AddComponentParameter(16, "Class", "ns-error-boundary-title");
            error.AddAttribute(17, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(18, EffectiveMessage);
            }));
            error.CloseComponent();

            error.OpenComponent<MudText>(19);
            error.AddComponentParameter(20, "Typo", Typo.caption);
            error.AddComponentParameter(21, "Class", "ns-error-boundary-hint");
            error.AddAttribute(22, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(23, EffectiveHint);
            }));
            error.CloseComponent();

            if (TraceIdForDisplay != null)
            {
                error.OpenComponent<MudText>(24);
                error.AddComponentParameter(25, "Typo", Typo.caption);
                error.AddComponentParameter(26, "Class", "ns-error-boundary-trace");
                error.AddAttribute(27, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(28, "問い合わせ番号: ");
                    text.AddContent(29, TraceIdForDisplay);
                }));
                error.CloseComponent();
            }

            error.CloseElement();

            error.OpenComponent<NsButton>(30);
            error.AddComponentParameter(31, "Text", "再読み込み");
            error.AddComponentParameter(32, "Glyph", ReloadIcon);
            error.AddComponentParameter(33, "Variant", Variant.Outlined);
            error.AddComponentParameter(34, "Color", Color.Primary);
            error.AddComponentParameter(35, "ButtonType", ButtonType.Button);
            // The callback is created with this component as receiver, so this component
            // re-renders after RecoverAsync completes.
            error.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RecoverAsync));
            error.CloseComponent();

            error.CloseElement();
        }));
        // Captures the ErrorBoundary instance so RecoverAsync and the navigation handler can call
        // Recover on it.
        builder.AddComponentReferenceCapture(37, value => _boundary = (ErrorBoundary)value);
        builder.CloseComponent();
    }
}
