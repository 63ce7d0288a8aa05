using Lanletro.Shared.Extensions;
using Lanletro.Shared.Messages;

namespace Lanletro.Shared.Import;

/// <summary>取込値の長さ検査の純判定。</summary>
public static class ImportByteCounter
{
    /// <summary>指定バイトを超えるか（<see cref="StringSliceExtensions.ByteLen(string, System.Text.Encoding)"/> 依存）。</summary>
    public static bool ExceedsLength(string value, int maxBytes) =>
        value.ByteLen() > maxBytes;

    /// <summary>指定文字数を超えるか（文字数で判定する）。</summary>
    public static bool ExceedsCharLength(string value, int maxChars) =>
        value.Length > maxChars;

    /// <summary>文字数超過の取込検査の文言（CharLenTip で桁数を埋める）。</summary>
    public static string CharLengthErrorMessage(string value, int maxChars) =>
        $"{UiText.CharLenTip(maxChars)}(現在{value.Length}文字)";
}
