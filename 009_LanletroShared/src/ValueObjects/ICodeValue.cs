namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 「コード的な識別子」を <see cref="CodeState"/> で区別する ValueObject の CRTP 共通契約。
/// 素の string ⇔ <c>Empty</c> ⇔ 状態の変換を 1 か所で吸収する。
/// </summary>
/// <typeparam name="TSelf">実装型（CRTP、強い型付け）</typeparam>
public interface ICodeValue<TSelf> where TSelf : struct, ICodeValue<TSelf>
{
    /// <summary>永続化値・整合照合値（読み出し専用。外部から値を直写しできない）。</summary>
    string Value { get; }

    /// <summary>由来と状態（読み出し専用）。</summary>
    CodeState State { get; }

    /// <summary>
    /// 既に確定済みの値から復元する。
    /// </summary>
    static abstract TSelf FromRaw(string value);
}
