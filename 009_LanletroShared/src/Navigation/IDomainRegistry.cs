using System.Reflection;
using Lanletro.Shared.Abstractions;

namespace Lanletro.Shared.Navigation;

/// <summary>
/// ドメインモジュールの登録簿（DomainId で引く）。
/// </summary>
public interface IDomainRegistry
{
    /// <summary>DomainId のモジュール。未登録なら null。</summary>
    IDomainModule? GetDomain(string domainId);

    IEnumerable<IDomainModule> GetAllDomains();

    /// <summary>各ドメインのアセンブリ（ルーティング対象）。</summary>
    Assembly[] GetDomainAssemblies();
}
