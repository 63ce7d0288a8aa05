/*
 * On initialization, sends the user to the GALLENO page through the injected launch service, using
 * its replacing launch call with an empty string and null as the remaining target arguments.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Shared.Navigation;

namespace Lanletro.Domain.GALLENO.Pages;

/// <summary>
/// メニュー画面。GALLENO のページへ転送する。
/// </summary>
[Route("/galleno")]
public class GallenoMenuPage : ComponentBase
{
    [Inject]
    private ILaunchService LaunchService { get; set; } = default!;

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        await LaunchService.LaunchReplacingCurrentAsync(LaunchTarget.Page("GALLENO",
            string.Empty, null));
    }
}
