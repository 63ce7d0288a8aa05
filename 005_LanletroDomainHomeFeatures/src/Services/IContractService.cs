namespace Lanletro.Domain.Home.Services;

/// <summary>
/// 契約情報を提供するサービス
/// </summary>
public interface IContractService
{
    /// <summary>
    /// 現在のテナントが契約しているドメインID一覧を返す
    /// </summary>
    Task<IReadOnlySet<string>> GetActivatedDomainIdsAsync();
}
