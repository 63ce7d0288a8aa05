/*
 * Keeps the registered flag and the 法人番号 as four string parts, splitting an incoming number at
 * fixed offsets and joining the parts back together on read.
 */
namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>事業者情報。法人番号は 1桁 + 4桁 + 4桁 + 4桁 の入力欄へ分割・結合する UI 上の表示単位編集値。</summary>
public sealed class JimuUnionHoujinEdit
{
    /// <summary>法人番号登録有無フラグ（登録有＝true／未登録＝false）。</summary>
    public bool Registered { get; set; }

    /// <summary>法人番号（Part1〜Part4 の結合値）。設定時は分割して各 Part へ反映する。</summary>
    public string Number
    {
        // No padding is added, so the result is shorter than 13 characters when any part is short.
        get => Combined();
        // Reuses the current flag, so setting the number leaves Registered unchanged.
        set => SplitFrom(RegisteredCode, value);
    }

    /// <summary>法人番号登録有無フラグ（0=未登録、1=登録済）。</summary>
    public string RegisteredCode => Registered ? "1" : "0";

    /// <summary>Part1〜Part4 を結合して 13 桁文字列にする。</summary>
    public string Combined() => Part1 + Part2 + Part3 + Part4;

    /// <summary>Part1（1桁）。</summary>
    public string Part1 { get; set; } = "";

    /// <summary>Part2（4桁）。</summary>
    public string Part2 { get; set; } = "";

    /// <summary>Part3（4桁）。</summary>
    public string Part3 { get; set; } = "";

    /// <summary>Part4（4桁）。</summary>
    public string Part4 { get; set; } = "";

    /// <summary>法人番号登録有無＋法人番号（13桁）から Part1〜Part4 へ分割する。</summary>
    public void SplitFrom(string registeredCode, string combined)
    {
        Registered = registeredCode == "1";
        string s = combined ?? "";
        // Clamps to the string's length, so short input leaves the trailing parts empty instead of
        // throwing.
        static string Sub(string v, int start, int len) => start >= v.Length ? "" : v.Substring(start, Math.Min(len, v.Length - start));
        // Example: "1234567890123" gives "1", "2345", "6789", "0123"; "12345" gives "1", "2345",
        // "", ""; characters after the thirteenth are dropped.
        Part1 = Sub(s, 0, 1);
        Part2 = Sub(s, 1, 4);
        Part3 = Sub(s, 5, 4);
        Part4 = Sub(s, 9, 4);
    }
}
