using Bunit;
using Lanletro.Domain.CMN.Pages.SubContents;
using Lanletro.Menu.Wpf.DomainMenu;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.Favorites;
using Lanletro.Tests.Galleno.Pages;
using Lanletro.Tests.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.CMN;

/// <summary>
/// A CMN list inside GALLENO's office window, found there by its route from the host's menu
/// (001's DomainMenuService over its menu definitions), in SkipLogin mode.
/// </summary>
public sealed class CmnInOfficeWindowTests : GallenoPageContext
{
    public CmnInOfficeWindowTests()
    {
        Services.AddSingleton<IDomainMenuService>(sp => new DomainMenuService(sp.GetRequiredService<ILegacySystemService>()));
        // the menu rows' favourite marks: the host's favourites store, not looked at here
        SharedServicesHost.AddHostFakes(Services, typeof(IFavoriteRepository));
    }

    [Fact]
    public async Task The_common_info_menu_opens_the_union_list_embedded_in_the_office_window()
    {
        var cut = await RenderDetailAsync("000010");
        cut.FindAll(".jgycd-domain-btn button").Last().Click();
        cut.WaitForAssertion(() => cut.FindAll(".ns-menu-item").First(i => i.TextContent.Contains("健康保険組合登録")).Click());

        cut.WaitForAssertion(() => Assert.Contains("東京デモ健康保険組合", cut.Markup));
        Assert.NotNull(cut.FindComponent<CmnNsc002Page>().Instance);
    }
}
