namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// メモ更新スコープタイプ
/// </summary>
public enum MemoUpdateScopeType
{
    /// <summary>この記録のみ</summary>
    Single,
    /// <summary>今後のすべて</summary>
    Future,
    /// <summary>すべて</summary>
    All
}
