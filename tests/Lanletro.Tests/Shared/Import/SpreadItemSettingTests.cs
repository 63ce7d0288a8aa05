/*
 * Tests the spread item setting presets both directly against InMemorySpreadItemSettingService and
 * through NsSpreadItemSettingButton. The first test uses a separate service instance to follow a
 * preset through save, update, rename, apply and delete. The second saves two presets into the
 * registered service, renders the button, picks the other preset from its popover menu and checks
 * the reported order. It then checks that the picked order survives a new catalog.
 */
using Bunit;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.SpreadItem;
using Lanletro.Tests.Shared.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.Shared.Import;

public class SpreadItemSettingTests : MudTestContext
{
    /// <summary>
    /// Registered below, so the rendered button reads the presets saved into it.
    /// </summary>
    private readonly InMemorySpreadItemSettingService _service = new();

    public SpreadItemSettingTests()
    {
        Services.AddSharedServices();
        Services.AddSingleton<ISpreadItemSettingService>(_service);
    }

    [Fact]
    public async Task Saved_preset_reloads_with_its_seq_and_later_saves_update_it()
    {
        // A separate instance, so this test starts with no presets and does not touch the
        // registered one.
        var service = new InMemorySpreadItemSettingService();
        SpreadPresetDetailDto[] details = [new() { ItemId = "B", SortOrder = 1, IsChecked = true }, new() { ItemId = "A", SortOrder = 2 }];
        await service.SaveAsync("NSJ002", "list", new SpreadItemSaveRequest
        {
            Presets = [new SpreadPresetSaveDto { Seq = 0, Name = "私の並び", IsApplied = true, Details = details }],
        });

        var saved = Assert.Single((await service.GetAsync("NSJ002", "list")).Presets);
        // Seq 0 on save makes a new preset, which is given a positive seq.
        Assert.True(saved.Seq > 0);
        Assert.True(saved.IsApplied);
        Assert.Equal(["B", "A"], saved.Details.Select(d => d.ItemId));
        // Presets are kept per program and list id, so another list id sees none.
        Assert.Empty((await service.GetAsync("NSJ002", "other")).Presets);

        // Saving the same seq updates it in place; the standard set (nothing applied) clears the flag.
        await service.SaveAsync("NSJ002", "list", new SpreadItemSaveRequest
        {
            Presets = [new SpreadPresetSaveDto { Seq = saved.Seq, Name = "改名", IsApplied = false, Details = details }],
        });
        await service.RenamePresetAsync("NSJ002", "list", saved.Seq, "最終名");
        var reloaded = Assert.Single((await service.GetAsync("NSJ002", "list")).Presets);
        // Keeps the seq, takes the rename made after the save, and IsApplied false from the
        // update.
        Assert.Equal((saved.Seq, "最終名", false), (reloaded.Seq, reloaded.Name, reloaded.IsApplied));

        await service.SetAppliedAsync("NSJ002", "list", saved.Seq);
        Assert.True(Assert.Single((await service.GetAsync("NSJ002", "list")).Presets).IsApplied);
        // A request with only DeletedSeqs removes that preset.
        await service.SaveAsync("NSJ002", "list", new SpreadItemSaveRequest { DeletedSeqs = [saved.Seq] });
        Assert.Empty((await service.GetAsync("NSJ002", "list")).Presets);
    }

    [Fact]
    public async Task Preset_picked_from_the_menu_keeps_its_order_when_the_list_renews_its_catalog()
    {
        SpreadPresetDetailDto Item(string id, int order) => new() { ItemId = id, SortOrder = order, IsChecked = true };
        // Seq is left at its default for both, so both are saved as new; only コード順 is applied.
        await _service.SaveAsync("NSJ002", "list", new SpreadItemSaveRequest
        {
            Presets =
            [
                new SpreadPresetSaveDto { Name = "コード順", IsApplied = true, Details = [Item("A", 1), Item("B", 2)] },
                new SpreadPresetSaveDto { Name = "名称順", Details = [Item("B", 1), Item("A", 2)] },
            ],
        });
        // Returns a new array on every call, so the re-render below passes a different catalog
        // instance with the same content.
        SpreadCatalogItemDto[] Catalog() => [new() { ItemId = "A", SortOrder = 1, IsChecked = true }, new() { ItemId = "B", SortOrder = 2, IsChecked = true }];

        IReadOnlyList<string>? order = null;
        var button = Render<NsSpreadItemSettingButton>(p => p
            .Add(b => b.ProgramId, "NSJ002").Add(b => b.ListId, "list").Add(b => b.Catalog, Catalog())
            .Add(b => b.OnAppliedOrderChanged, o => order = o));
        // The first reported order comes from the applied preset, A then B.
        button.WaitForAssertion(() => Assert.Equal(["A", "B"], order));

        button.Find(".ns-spread-main").Click();
        // The menu is drawn in the popover host, not inside the button's markup.
        Popovers.WaitForElements(".mud-menu-item").Single(i => i.TextContent.Trim() == "名称順").Click();
        button.WaitForAssertion(() => Assert.Equal(["B", "A"], order));

        // A new catalog with the same items must keep the picked preset's B, A order.
        button.Render(p => p.Add(b => b.Catalog, Catalog()));
        Assert.Equal(["B", "A"], order);
    }
}
