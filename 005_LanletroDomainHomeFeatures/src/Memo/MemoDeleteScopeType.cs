namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// メモ削除のスコープタイプ
/// </summary>
public enum MemoDeleteScopeType
{
    /// <summary>この記録のみ</summary>
    Single,
    /// <summary>今後のすべて</summary>
    Future,
    /// <summary>すべて</summary>
    All
}
