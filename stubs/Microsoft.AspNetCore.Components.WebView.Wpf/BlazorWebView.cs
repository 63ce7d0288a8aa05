// Stand-in for Microsoft.AspNetCore.Components.WebView.Wpf (not served by the registries here): only the members
// Lanletro.Menu.Wpf uses, so that the shell compiles. It renders nothing; on Windows the real package is used instead.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Components.WebView.Wpf
{
    public class BlazorWebView : Control
    {
        public IServiceProvider? Services { get; set; }
        public string? HostPage { get; set; }
        public ObservableCollection<RootComponent> RootComponents { get; } = new();
#pragma warning disable CS0067 // never raised: the stand-in has no browser to initialise
        public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized;
#pragma warning restore CS0067
    }

    public class RootComponent
    {
        public string? Selector { get; set; }
        public Type? ComponentType { get; set; }
        public IDictionary<string, object?>? Parameters { get; set; }
    }
}

namespace Microsoft.AspNetCore.Components.WebView
{
    public class BlazorWebViewInitializedEventArgs : EventArgs
    {
        public Microsoft.Web.WebView2.Wpf.WebView2 WebView { get; init; } = default!;
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddWpfBlazorWebView(this IServiceCollection services) => services;
    }
}
