using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Lanletro.Menu.Wpf.Components.Layout;
using Lanletro.Shared.Navigation;

namespace Lanletro.Menu.Wpf;

/// <summary>
/// メインウィンドウのルートコンポーネント。各パートのページをルーティングし、既定レイアウトは <see cref="MainLayout"/>。
/// </summary>
public sealed class Routes : ComponentBase
{
    [Inject] private IDomainRegistry DomainRegistry { get; set; } = null!;

    /// <summary>ページは各パートにあり、本体には無い。共有ライブラリを起点に、各パートのアセンブリからページを探す。</summary>
    public static Assembly AppAssembly => typeof(IDomainRegistry).Assembly;

    /// <summary>
    /// 各ドメインモジュールのアセンブリと、モジュールを持たないパート(データ移行・メモ変換)のアセンブリ。
    /// </summary>
    public static Assembly[] AdditionalAssemblies(IDomainRegistry registry) =>
        registry.GetDomainAssemblies()
            .Append(typeof(Lanletro.Domain.DataMigration.Pages.MigrationPage).Assembly)
            .Append(typeof(Lanletro.Domain.NsMemoConverter.Pages.MemoConverterPage).Assembly)
            .Where(a => a != AppAssembly)
            .Distinct()
            .ToArray();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed constants so that render diffing stays stable.
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, nameof(Router.AppAssembly), AppAssembly);
        builder.AddComponentParameter(2, nameof(Router.AdditionalAssemblies), AdditionalAssemblies(DomainRegistry));
        builder.AddComponentParameter(3, nameof(Router.Found), (RenderFragment<RouteData>)(routeData => view =>
        {
            view.OpenComponent<RouteView>(0);
            view.AddComponentParameter(1, nameof(RouteView.RouteData), routeData);
            // Pages that declare no layout get MainLayout.
            view.AddComponentParameter(2, nameof(RouteView.DefaultLayout), typeof(MainLayout));
            view.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
