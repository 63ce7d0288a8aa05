using Lanletro.Shared.Models;
using Lanletro.Shared.Services.SpreadItem;
using Xunit;

namespace Lanletro.Tests.Shared.Import;

public class SpreadItemSettingTests
{
    [Fact]
    public async Task Saved_preset_reloads_with_its_seq_and_later_saves_update_it()
    {
        var service = new InMemorySpreadItemSettingService();
        SpreadPresetDetailDto[] details = [new() { ItemId = "B", SortOrder = 1, IsChecked = true }, new() { ItemId = "A", SortOrder = 2 }];
        await service.SaveAsync("NSJ002", "list", new SpreadItemSaveRequest
        {
            Presets = [new SpreadPresetSaveDto { Seq = 0, Name = "私の並び", IsApplied = true, Details = details }],
        });

        var saved = Assert.Single((await service.GetAsync("NSJ002", "list")).Presets);
        Assert.True(saved.Seq > 0);
        Assert.True(saved.IsApplied);
        Assert.Equal(["B", "A"], saved.Details.Select(d => d.ItemId));
        Assert.Empty((await service.GetAsync("NSJ002", "other")).Presets);

        // Saving the same seq updates it in place; the standard set (nothing applied) clears the flag.
        await service.SaveAsync("NSJ002", "list", new SpreadItemSaveRequest
        {
            Presets = [new SpreadPresetSaveDto { Seq = saved.Seq, Name = "改名", IsApplied = false, Details = details }],
        });
        await service.RenamePresetAsync("NSJ002", "list", saved.Seq, "最終名");
        var reloaded = Assert.Single((await service.GetAsync("NSJ002", "list")).Presets);
        Assert.Equal((saved.Seq, "最終名", false), (reloaded.Seq, reloaded.Name, reloaded.IsApplied));

        await service.SetAppliedAsync("NSJ002", "list", saved.Seq);
        Assert.True(Assert.Single((await service.GetAsync("NSJ002", "list")).Presets).IsApplied);
        await service.SaveAsync("NSJ002", "list", new SpreadItemSaveRequest { DeletedSeqs = [saved.Seq] });
        Assert.Empty((await service.GetAsync("NSJ002", "list")).Presets);
    }
}
