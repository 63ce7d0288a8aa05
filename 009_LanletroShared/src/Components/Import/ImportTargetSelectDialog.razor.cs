/*
 * Shows a dialog with one button per import target option. Clicking a button closes the dialog and
 * then runs that option's callback.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Components.Import;

public class ImportTargetSelectDialog : ComponentBase
{
    private const string ScopeAttribute = "b-2a04b010rg";

    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog, so it is only set when this component is shown
    /// as dialog content.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public List<ImportTargetOption> Options { get; set; } = new();

    private async Task SelectAsync(ImportTargetOption option)
    {
        // The dialog is closed, with no result, before the option's callback is awaited.
        MudDialog.Close();
        await option.OnSelect.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "import-target-select-root");
        builder.AddAttribute(2, ScopeAttribute);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "import-target-select-list");
        builder.AddAttribute(5, ScopeAttribute);
        foreach (ImportTargetOption option in Options)
        {
            // Each button's click handler captures its own option.
            ImportTargetOption opt = option;
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "import-target-select-item");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(opt)));
            builder.AddAttribute(9, ScopeAttribute);
            builder.AddContent(10, opt.Label);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
