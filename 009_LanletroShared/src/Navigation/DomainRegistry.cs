/*
 * Indexes the injected domain modules by DomainId and collects the distinct assemblies that define
 * their types. Both collections are built once in the constructor and returned unchanged
 * afterwards.
 */
using System.Reflection;
using Lanletro.Shared.Abstractions;
using Microsoft.Extensions.Logging;

namespace Lanletro.Shared.Navigation;

/// <summary>
/// ドメインレジストリ実装
/// </summary>
public class DomainRegistry : IDomainRegistry
{
    private readonly Dictionary<string, IDomainModule> _domains;
    private readonly Assembly[] _domainAssemblies;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public DomainRegistry(IEnumerable<IDomainModule> modules, ILogger<DomainRegistry> logger)
    {
        logger.LogInformation("ドメインモジュール登録を開始");

        // DomainId 一意性（重複時は先勝ち）
        var moduleList = modules.ToList();
        // If two modules share a DomainId, the first in injection order wins, so ToDictionary
        // never sees a duplicate key. Lookups are case-sensitive.
        _domains = moduleList
            .GroupBy(m => m.DomainId)
            .Select(g => g.First())
            .ToDictionary(m => m.DomainId, m => m);

        // Assemblies are taken from all modules, including any dropped above as duplicates.
        _domainAssemblies = moduleList
            .Select(m => m.GetType().Assembly)
            .Distinct()
            .ToArray();

        logger.LogDebug("Count={Count} DomainIds=[{DomainIds}] AssemblyCount={AssemblyCount}",
            _domains.Count, string.Join(",", _domains.Keys), _domainAssemblies.Length);
    }

    /// <inheritdoc />
    public IDomainModule? GetDomain(string domainId)
    {
        // An unknown ID gives null instead of an exception; callers decide whether that is an
        // error.
        _domains.TryGetValue(domainId, out var module);
        return module;
    }

    /// <inheritdoc />
    public IEnumerable<IDomainModule> GetAllDomains()
    {
        return _domains.Values;
    }

    /// <inheritdoc />
    public Assembly[] GetDomainAssemblies()
    {
        // This hands out the internal array itself, so writes by one caller are visible to later
        // callers.
        return _domainAssemblies;
    }
}
