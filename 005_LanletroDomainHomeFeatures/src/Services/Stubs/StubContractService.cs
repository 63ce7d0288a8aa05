namespace Lanletro.Domain.Home.Services.Stubs;

/// <summary>
/// Stand-in for the contract server (SkipLogin / E2E): it answers that no option domain is contracted, only the base
/// product (HOME). HomeMenuService reads an empty answer as "no contract data, every domain on", so the refusal is
/// never empty. Only a test's own call (<see cref="Contract"/>) adds a domain.
/// </summary>
public class StubContractService : IContractService
{
    private readonly HashSet<string> _activated = new(StringComparer.OrdinalIgnoreCase) { "HOME" };

    public void Contract(params string[] domainIds) => _activated.UnionWith(domainIds);

    public Task<IReadOnlySet<string>> GetActivatedDomainIdsAsync()
        => Task.FromResult<IReadOnlySet<string>>(_activated.ToHashSet(StringComparer.OrdinalIgnoreCase));
}
