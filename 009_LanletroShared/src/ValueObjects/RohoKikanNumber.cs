namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 労働保険番号の基幹番号（<see cref="RohoNumber.KikanDigits"/> 桁）。事務組合の拡張欄では
/// 先頭 5 桁を共通 No. として入力し、末尾 1 桁を欄内の行番号（0～8）で埋める。
/// </summary>
public static class RohoKikanNumber
{
    /// <summary>共通 No. の桁数（基幹番号から末尾 1 桁を除く）。</summary>
    public const int CommonPrefixDigits = RohoNumber.KikanDigits - 1;

    /// <summary>共通 No. が数字 5 桁そろっているか。</summary>
    public static bool IsCompleteCommonPrefix(string? prefix)
        => prefix is { Length: CommonPrefixDigits } && prefix.All(char.IsAsciiDigit);

    /// <summary>共通 No. と行番号から基幹番号を作る。共通 No. が未完成なら空文字。</summary>
    public static string FromCommonPrefix(string? prefix, int index)
        => IsCompleteCommonPrefix(prefix) ? prefix + index.ToString(System.Globalization.CultureInfo.InvariantCulture) : "";
}
