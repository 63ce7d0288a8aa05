namespace Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;

/// <summary>
/// 体系グループ マスタ作成の既定値。
/// 一覧の主要区分（支払月区分・月度表示・支払休日区分）に「あり得る値」が混在すると
/// 誤設定の温床になるため、統一した既定値を共通定義化し一律で適用する。
/// 値: 支払月区分=1（当月払い） / 月度表示=1 / 支払休日区分=0（なし）。
/// 締日・支払日はコード依存のため、明示リストが無いときのフォールバックだけを定める。
/// </summary>
public static class PayrollSystemGroupDefaults
{
    /// <summary>締日／支払日のフォールバック「01」は選択肢に存在するときのみ補う。</summary>
    public const string 締日 = "01";
    /// <summary>
    /// Only applied through Resolve, and only when "01" is one of the offered codes.
    /// </summary>
    public const string 支払日 = "01";

    public const string 支払月区分 = "1";
    public const string 月度表示 = "1";
    public const string 支払休日区分 = "0";

    /// <summary>current が未設定で availableCodes に default を含むときのみ既定を返す。それ以外は current（空のまま）。</summary>
    public static string Resolve(string? current, string defaultCode, IEnumerable<string> availableCodes)
    {
        if (!string.IsNullOrWhiteSpace(current))
            return current;
        // Blank or whitespace current with no matching default returns current as given, which may
        // be null despite the return type.
        return availableCodes.Contains(defaultCode, StringComparer.Ordinal) ? defaultCode : current!;
    }
}
