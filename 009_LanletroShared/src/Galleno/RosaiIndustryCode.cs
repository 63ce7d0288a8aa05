/*
 * Joins an industry number and an optional sub-item into one string, and splits it by treating the
 * first two characters as the industry number.
 */
namespace Lanletro.Shared.Galleno;

/// <summary>
/// 労災業種コードの複合キー生成。
///
/// 業種番号2桁＋細目番号2桁を1つの文字列として持ち回るための文字列補助ヘルパー。
/// 厳密な桁数検証は行わない。
/// </summary>
public static class RosaiIndustryCode
{
    /// <summary>業種番号部分の桁数。</summary>
    public const int RosaiCodeDigits = 2;

    /// <summary>細目番号部分の桁数。</summary>
    public const int SaimokuDigits = 2;

    /// <summary>業種番号と細目を連結して複合キーにする。
    /// 細目が空または空白のみなら業種番号だけを返す。</summary>
    public static string Compose(string? rosaiCode, string? saimoku)
    {
        var prefix = rosaiCode ?? "";
        // Compose("31", "02") gives "3102", and Compose(null, "  ") gives "".
        if (string.IsNullOrWhiteSpace(saimoku)) return prefix;
        return prefix + saimoku;
    }

    /// <summary>複合キーから細目（先頭2桁の業種番号部分を除いた残り）を取り出す。
    /// 2桁以下なら空を返す。</summary>
    public static string ExtractSaimoku(string? composed)
    {
        var value = composed ?? "";
        // "3102" yields "02", while "31" or "3" yields "".
        return value.Length <= RosaiCodeDigits ? "" : value[RosaiCodeDigits..];
    }
}
