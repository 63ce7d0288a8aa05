/*
 * Decides whether the current customer has a customer-specific menu by asking the legacy system,
 * using the customer ID from the app settings.
 */
using Lanletro.Shared.Settings;

namespace Lanletro.Domain.Home.Features.Menu;

/// <summary>
/// 現在の顧客に顧客専用メニューがあるかを、レガシーシステム情報から判定する。
/// </summary>
public class LegacyMyMenuAvailabilityService : IMyMenuAvailabilityService
{
    private readonly ILegacySystemService _legacySystem;
    private readonly IAppSettingsService _appSettings;

    public LegacyMyMenuAvailabilityService(
        ILegacySystemService legacySystem,
        IAppSettingsService appSettings)
    {
        _legacySystem = legacySystem;
        _appSettings = appSettings;
    }

    public Task<bool> IsAvailableAsync()
    {
        // The legacy lookup runs synchronously on every call, and its result is wrapped in an
        // already completed task.
        return Task.FromResult(_legacySystem.HasCustomerSpecificMenu(_appSettings.CustomerId));
    }
}
