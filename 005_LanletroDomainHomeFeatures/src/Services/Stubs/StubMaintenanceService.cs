using Lanletro.Shared.Startup;

namespace Lanletro.Domain.Home.Services.Stubs;

/// <summary>Stand-in for the maintenance schedule server (SkipLogin / E2E): no maintenance is scheduled.</summary>
public class StubMaintenanceService : IMaintenanceService
{
    public Task<MaintenanceStatusResponse> GetCurrentStatusAsync() => Task.FromResult(new MaintenanceStatusResponse());
}
