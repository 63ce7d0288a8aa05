namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// コードの状態（<see cref="ICodeValue{T}"/> の共通区別子）。
/// <see cref="Null"/> と <see cref="Empty"/> は意味が異なる:
/// <list type="bullet">
/// <item><description><see cref="Null"/> = 未設定</description></item>
/// <item><description><see cref="Empty"/> = 全件一致</description></item>
/// <item><description><see cref="Present"/> = 具体コード（exact 一致）</description></item>
/// </list>
/// </summary>
public enum CodeState
{
    /// <summary>
    /// 未設定（不明）。
    /// </summary>
    Null,

    /// <summary>
    /// 全件一致（WHERE 無視）。
    /// </summary>
    Empty,

    /// <summary>
    /// 具体コード（exact 一致）。
    /// </summary>
    Present,
}
