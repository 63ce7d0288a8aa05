/*
 * Contract for help history per page and key: listing versions, upserting, and deleting or
 * restoring by one request type.
 */
namespace Lanletro.Shared.Help;

/// <summary>
/// ヘルプ履歴操作 API（編集画面用）。
/// </summary>
public interface IHelpDebugClient
{
    Task<IReadOnlyList<HelpVersion>> GetVersionsAsync(string pageId, string helpKey);

    /// <summary>登録・更新し、行の seq を返す。</summary>
    Task<int> UpsertAsync(HelpUpsertRequest request);

    Task DeleteAsync(HelpMutateRequest request);

    Task RestoreAsync(HelpMutateRequest request);
}
