using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lanletro.Shared.Navigation;
using SharedDomainMenuPage = Lanletro.Shared.Components.Display.DomainMenuPage;

namespace Lanletro.Domain.DomainMenuPage;

/// <summary>
/// 旧アプリケーションのドメインのページ(/menu/{DomainId})。ドメインのメニューを共通の DomainMenuPage で表示する。
/// </summary>
[Route(Prefix + "{DomainId}")]
public sealed class LegacyDomainMenuRoute : ComponentBase
{
    internal const string Prefix = "/menu/";

    [Parameter]
    public string DomainId { get; set; } = string.Empty;

    [Inject]
    private IDomainRegistry DomainRegistry { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Unregistered ids render nothing.
        if (DomainRegistry.GetDomain(DomainId) is not { } module) return;
        builder.OpenComponent<SharedDomainMenuPage>(0);
        // The router keeps this instance from one domain to the next; the key gives each domain a
        // fresh page, whose menu view lays out its own items.
        builder.SetKey(module.DomainId);
        builder.AddComponentParameter(1, nameof(SharedDomainMenuPage.Module), module);
        builder.CloseComponent();
    }
}
