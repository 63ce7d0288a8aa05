namespace Lanletro.Shared.Definitions;

/// <summary>
/// Lanletro 中央検証メッセージ本文。
/// </summary>
/// <remarks>
/// 既定値を持ち、差し替えもできる。
/// </remarks>
public static class NsValidationMessages
{
    /// <summary>入力必須（既定「入力は必須です。」）。</summary>
    public static string Required { get; set; } = "入力は必須です。";

    /// <summary>選択必須（既定「選択は必須です。」）。</summary>
    public static string SelectionRequired { get; set; } = "選択は必須です。";

    /// <summary>不正な入力値（既定「不正な入力値です。」）。</summary>
    public static string InvalidInput { get; set; } = "不正な入力値です。";
}
