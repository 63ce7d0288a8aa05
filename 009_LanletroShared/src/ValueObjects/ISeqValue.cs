namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 「コード的な識別子（int 版）」を <see cref="SeqState"/> で区別する ValueObject の CRTP 共通契約。
/// 状態と SEQ を <see cref="ICodeValue{TSelf}"/> と対称に 1 つにまとめ、状態判定の取り違えを型のメンバー参照で防ぐ。
/// </summary>
/// <typeparam name="TSelf">実装型（CRTP、強い型付け）</typeparam>
public interface ISeqValue<TSelf> where TSelf : struct, ISeqValue<TSelf>
{
    /// <summary>永続化値（読み出し専用）。</summary>
    int Value { get; }

    /// <summary>由来と状態（読み出し専用）。</summary>
    SeqState State { get; }

    /// <summary>
    /// 生値から復元する。
    /// </summary>
    static abstract TSelf FromRaw(int value);
}
