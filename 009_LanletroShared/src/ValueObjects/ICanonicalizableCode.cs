namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 入力文字列から正規化して生成できるコード値の契約。
/// </summary>
/// <typeparam name="TSelf">実装型（CRTP、強い型付け）</typeparam>
public interface ICanonicalizableCode<TSelf> : ICodeValue<TSelf> where TSelf : struct, ICanonicalizableCode<TSelf>
{
    /// <summary>
    /// ユーザー入力から生成する。
    /// </summary>
    static abstract TSelf FromInput(string input);
}
