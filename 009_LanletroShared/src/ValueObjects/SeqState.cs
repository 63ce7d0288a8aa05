namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// SEQ の状態。
/// </summary>
public enum SeqState
{
    /// <summary>未指定（<c>default</c> の初期値）。</summary>
    Unset = 0,

    /// <summary>採番待ち。</summary>
    Provisional = 1,

    /// <summary>永続化済み。</summary>
    Persisted = 2,
}
