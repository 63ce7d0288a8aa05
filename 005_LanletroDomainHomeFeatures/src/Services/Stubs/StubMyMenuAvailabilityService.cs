using Lanletro.Domain.Home.Features.Menu;

namespace Lanletro.Domain.Home.Services.Stubs;

/// <summary>Stand-in for the legacy system's customer menu (SkipLogin / E2E): without the legacy install there is none.</summary>
public class StubMyMenuAvailabilityService : IMyMenuAvailabilityService
{
    public Task<bool> IsAvailableAsync() => Task.FromResult(false);
}
