using Lanletro.Shared.Startup;

namespace Lanletro.Domain.Home.Services.Stubs;

/// <summary>Stand-in for the version server (SkipLogin / E2E): no newer version is published, so the running one is the latest.</summary>
public class StubVersionCheckService : IVersionCheckService
{
    public Task<VersionCheckResult> CheckForUpdateAsync(string currentVersion)
        => Task.FromResult(new VersionCheckResult { LatestVersion = currentVersion });
}
