/*
 * Pins the rules of the Shared helpers: Shift_JIS byte length and byte-limited truncation,
 * px-to-rem conversion in CSS text, the in-order split of menu items into columns, and the dirty
 * tracker registry. The registry reports unsaved changes only for trackers currently registered,
 * reading each flag when asked.
 */
using Lanletro.Shared.Dirty;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Helpers;
using Xunit;

namespace Lanletro.Tests.Shared;

public class SharedHelperRulesTests
{
    [Theory]
    [InlineData("ABC", 3)]
    [InlineData("ｱｲｳ", 3)]      // half-width kana: one byte each in Shift_JIS
    [InlineData("事業所A", 7)]   // full-width: two bytes each
    [InlineData(null, 0)]
    public void ByteLen_counts_Shift_JIS_bytes(string? value, int expected) => Assert.Equal(expected, value.ByteLen());

    [Theory]
    [InlineData("事業所ABC", 5, "事業")]  // never cuts a double-byte character in half
    [InlineData("AB事業", 4, "AB事")]
    [InlineData("ｱｲｳｴｵ", 3, "ｱｲｳ")]
    [InlineData("ABC", 0, "")]
    public void ByteLeft_keeps_whole_characters_within_the_limit(string value, int maxBytes, string expected)
        => Assert.Equal(expected, value.ByteLeft(maxBytes));

    [Theory]
    [InlineData("border-radius: 10px;", "border-radius: 0.625rem;")]
    [InlineData("4px 6px", "0.25rem 0.375rem")]
    [InlineData("38.5px", "2.40625rem")]
    [InlineData("width: 50%;", "width: 50%;")]
    public void PxToRem_converts_every_px_length_at_16px_per_rem(string css, string expected)
        => Assert.Equal(expected, NsRem.PxToRem(css));

    [Fact]
    public void Menu_layout_splits_in_order_minimising_the_tallest_column()
    {
        // Heights 100, 50 and 50 kept in order: [a] | [b, c] has a tallest column of 100, while
        // [a, b] | [c] has 150.
        var result = MenuLayoutCalculator.Calculate(["a", "b", "c"], [100, 50, 50], 1000, 1.0, 10, 2);
        Assert.Equal([["a"], ["b", "c"]], result.Columns);

        // With 1 as the last argument, both items land in one column.
        var single = MenuLayoutCalculator.Calculate(["a", "b"], [10, 10], 1000, 1.0, 10, 1);
        Assert.Equal([["a", "b"]], single.Columns);
    }

    [Fact]
    public void Dirty_registry_reports_only_registered_dirty_trackers()
    {
        var registry = new DirtyTrackerRegistry();
        var page = new Tracker { HasUnsavedChanges = true };
        var window = Guid.NewGuid();
        Assert.False(registry.HasAnyDirty());

        registry.Register(page, window);
        Assert.True(registry.HasAnyDirty());
        page.HasUnsavedChanges = false;
        // The flag is read when HasAnyDirty is called, not when the tracker registers.
        Assert.False(registry.HasAnyDirty());

        page.HasUnsavedChanges = true;
        // After Unregister, a still-dirty tracker is no longer reported.
        registry.Unregister(page, window);
        Assert.False(registry.HasAnyDirty());
    }

    private sealed class Tracker : IDirtyAware
    {
        public bool HasUnsavedChanges { get; set; }
    }
}
