/*
 * Renders help text as a block where plain segments appear as text and link segments appear as
 * buttons that open their targets. The optional services are looked up once at initialization. On
 * every parameter set, Content is parsed into segments together with the help directory, which is
 * null when the legacy service is absent or its getter throws. A click on a link button routes
 * through the launch service, which opens URL-kind links as URLs and every other kind as a file.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Shared.Help;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;

namespace Lanletro.Shared.Components.Help;

/// <summary>
/// ヘルプ本文を描画し、本文中のリンク指定をリンク化する。
/// リンク先は <see cref="ILaunchService"/> で開く。
/// </summary>
public class HelpContentView : ComponentBase
{
    /// <summary>DI コンテナ（任意サービス解決用）。</summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;

    /// <summary>表示本文。</summary>
    [Parameter] public string? Content { get; set; }

    /// <summary>
    /// Both services are resolved with GetService, so either may be null when it is not registered;
    /// links still render, but without a launch service a click does nothing.
    /// </summary>
    private ILaunchService? _launch;
    private ILegacySystemService? _legacy;
    private IReadOnlyList<HelpContentSegment> _segments = Array.Empty<HelpContentSegment>();

    protected override void OnInitialized()
    {
        _launch = Services.GetService<ILaunchService>();
        _legacy = Services.GetService<ILegacySystemService>();
    }

    protected override void OnParametersSet()
    {
        // The content is re-parsed on each parameter set, so the segments follow changes to
        // Content and to the help directory.
        _segments = HelpContentLinkParser.Parse(Content, TryGetHelpDirectory());
    }

    /// <summary>ヘルプ配置フォルダ（取得できない場合は null）。</summary>
    private string? TryGetHelpDirectory()
    {
        // A missing legacy service and any exception from reading HelpDirectory both end up as
        // null.
        try { return _legacy?.HelpDirectory; }
        catch { return null; }
    }

    private async Task OnLinkClickAsync(HelpContentSegment segment)
    {
        // A click is a no-op when there is no launch service or the segment carries no target.
        if (_launch is null || segment.Target is null) return;
        // Only HelpLinkKind.Url is opened as a URL; any other link kind is handed to the launcher
        // as a file to open.
        var target = segment.LinkKind == HelpLinkKind.Url
            ? LaunchTarget.Url(segment.Target)
            : LaunchTarget.OpenFile(segment.Target);
        await _launch.LaunchAsync(target);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-help-content");
        // The same sequence numbers repeat for each segment, as is usual for loop bodies in a
        // render tree, because they mark source positions rather than items.
        foreach (var segment in _segments)
        {
            if (segment.IsLink)
            {
                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "type", "button");
                builder.AddAttribute(4, "class", "ns-help-content-link");
                builder.AddAttribute(5, "title", segment.Target);
                // The lambda captures the foreach variable, which is fresh per iteration in C#, so
                // each button launches its own segment's target.
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnLinkClickAsync(segment)));
                builder.AddContent(7, segment.Text);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(8, segment.Text);
            }
        }
        builder.CloseElement();
    }
}
