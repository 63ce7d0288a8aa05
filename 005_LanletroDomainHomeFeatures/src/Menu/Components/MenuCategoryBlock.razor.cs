/*
 * Measures the widest menu item in the rendered block with a JavaScript call and applies it as a
 * min-width style so the block's buttons line up. The measurement runs once, after the first
 * render that has items, and causes one extra render when a positive width comes back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Lanletro.Shared.Models;

namespace Lanletro.Domain.Home.Features.Menu.Components;

public partial class MenuCategoryBlock
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public string Title { get; set; } = "";
    [Parameter] public IReadOnlyList<MenuItem>? Items { get; set; }

    private ElementReference _blockRef;
    private double? _maxItemWidth;
    private bool _hasMeasured;
    private string BlockMinWidthStyle => _maxItemWidth.HasValue ? $"min-width: {_maxItemWidth.Value}px;" : "";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // ブロック内の最大ボタン幅を JS 側で計測し、style にバインドしてボタン幅を揃える。
        if (_hasMeasured) return;
        if (Items is null || Items.Count is 0) return;

        // Set before the await so that a render finishing while the JS call is pending cannot
        // start a second measurement.
        _hasMeasured = true;
        var max = await JS.InvokeAsync<double>("menuLayoutHelper.getMaxMenuItemWidth", _blockRef);
        if (max > 0)
        {
            _maxItemWidth = max;
            StateHasChanged();
        }
    }
}
