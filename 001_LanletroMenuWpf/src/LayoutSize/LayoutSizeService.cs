using Microsoft.Extensions.Logging;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.LayoutSize;

/// <summary>
/// <see cref="ILayoutSizeService"/> の実装。保存先は顧客DB API（<see cref="LayoutSizeApiClient"/>）。
/// </summary>
public sealed class LayoutSizeService(
    LayoutSizeApiClient api,
    IAppSettingsService appSettings,
    ILogger<LayoutSizeService> logger) : ILayoutSizeService
{
    public async Task ApplyAsync()
    {
        var stored = await api.GetAsync(appSettings.UserId);
        // A value that no preset stores (nothing saved, or a value from elsewhere) keeps the current scale.
        var preset = LayoutSizePresets.All.FirstOrDefault(p => p.StoredValue == stored);
        if (preset is null)
        {
            logger.LogInformation("保存済みのレイアウトサイズなし: Value={Value}", stored);
            return;
        }
        appSettings.ChangeScale(preset.scale);
    }

    public Task SaveAsync(UserId userId, int value) => api.SaveAsync(userId, value);
}
