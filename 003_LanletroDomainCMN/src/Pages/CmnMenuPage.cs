/*
 * Renders the /cmn page as DomainFrameShell with DomainId "CMN", whose child content is a single
 * div asking the user to pick an item from the left menu.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Shared.Components.Display;

namespace Lanletro.Domain.CMN.Pages;

/// <summary>
/// CMN ドメインのエントリポイント。
/// DomainFrameShell の子コンテンツとして表示される。
/// </summary>
[Route("/cmn")]
public class CmnMenuPage : ComponentBase
{
    /// <summary>
    /// Sequence numbers 0–6 must stay unique and constant so the renderer can diff successive
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<DomainFrameShell>(0);
        __builder.AddComponentParameter(1, "DomainId", "CMN");
        __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
            __builder2.OpenElement(3, "div");
            __builder2.AddAttribute(4, "class", "cmn-entry-empty");
            __builder2.AddAttribute(5, "b-s9j9aos0c9");
            __builder2.AddContent(6, "左メニューから項目を選択してください。");
            __builder2.CloseElement();
        }));
        // Closes the shell only after its ChildContent is attached, balancing OpenComponent.
        __builder.CloseComponent();
    }
}
