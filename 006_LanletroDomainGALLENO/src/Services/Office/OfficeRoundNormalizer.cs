/*
 * Checks rounding divisions by a substring test over labels from caller-supplied lookups, and
 * defaults the round-up amount to 51 when the designated division is 指定切上.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 端数処理欄（法令区分・指定区分・切上額）の判定を行う純ロジック。
/// </summary>
public static class OfficeRoundNormalizer
{
    /// <summary>法令区分のコードキー。</summary>
    public const string LegalCodeKey = "konen_round_leagal_id";

    /// <summary>指定区分のコードキー。</summary>
    public const string SiteiCodeKey = "konen_round_id";

    /// <summary>指定切上のときの既定切上額。</summary>
    public const int LegalRoundUpSen = 51;

    private const string SiteiLabelMark = "指定";
    private const string SiteiKiriageLabelMark = "指定切上";

    /// <remarks>法令区分のラベルが「指定」を含むかを判定する。</remarks>
    public static bool IsSitei(string? 法令区分, Func<string, string> 法令区分ラベル)
    {
        // A null or empty code returns false without calling the lookup; a null label counts as
        // empty, and the ordinal match also accepts labels such as 指定切上.
        return !string.IsNullOrEmpty(法令区分) && (法令区分ラベル(法令区分) ?? string.Empty).Contains(SiteiLabelMark, StringComparison.Ordinal);
    }

    /// <remarks>指定区分のラベルが「指定切上」を含むかを判定する。</remarks>
    public static bool IsSiteiKiriage(string? 指定区分, Func<string, string> 指定区分ラベル)
    {
        return !string.IsNullOrEmpty(指定区分) && (指定区分ラベル(指定区分) ?? string.Empty).Contains(SiteiKiriageLabelMark, StringComparison.Ordinal);
    }

    /// <summary>指定区分が「指定切上」のとき、現在の切上額が未設定または 0 なら 51 を返す。</summary>
    public static int? RoundUpSenOnSiteiChanged(string? 指定区分, int? 現在の切上額, Func<string, string> 指定区分ラベル)
    {
        // For example, null or 0 under 指定切上 gives 51, 30 stays 30, and any other division returns
        // the current amount, null included.
        return 現在の切上額 is null or 0 && IsSiteiKiriage(指定区分, 指定区分ラベル) ? LegalRoundUpSen : 現在の切上額;
    }
}
