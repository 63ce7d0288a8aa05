/*
 * Carries fund rates as plain settable properties: KikinOrgRateDto is one period of a fund's rate
 * table, and KonenRateDto holds a single pension rate for one burden category. Neither type
 * computes or checks any value.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KikinOrg;

/// <summary>基金団体料率（適用開始日ごとの1期間）。</summary>
public class KikinOrgRateDto
{
    public KikinOrgRateSeq 基金団体料率SEQ { get; set; }
    /// <summary>
    /// Defaults to an empty string rather than null, so a new instance starts with a non-null
    /// 適用開始日.
    /// </summary>
    public string 適用開始日 { get; set; } = "";
    public decimal 厚年保険料率 { get; set; }
    public decimal 厚年基金_免除_料率 { get; set; }
    public decimal 厚年基金_料率 { get; set; }
    public decimal 厚年基金_掛金率 { get; set; }
    /// <summary>
    /// The _合計 fields are stored values; nothing in this type adds the rate and contribution fields
    /// together to fill them.
    /// </summary>
    public decimal 厚年基金_合計 { get; set; }
    public decimal 厚年基金_個人男_料率 { get; set; }
    public decimal 厚年基金_個人男_掛金率 { get; set; }
    public decimal 厚年基金_個人男_合計 { get; set; }
    public decimal 厚年基金_個人女_料率 { get; set; }
    public decimal 厚年基金_個人女_掛金率 { get; set; }
    public decimal 厚年基金_個人女_合計 { get; set; }
    public string? 六五歳以上設定区分 { get; set; }
    public decimal 厚年基金_高齢者_掛金率_事業主 { get; set; }
    public decimal 厚年基金_高齢者_掛金率_個人 { get; set; }
    public string? 賞与設定区分 { get; set; }
    public decimal 厚年基金_賞与_料率_事業主 { get; set; }
    public decimal 厚年基金_賞与_料率_個人 { get; set; }
    public decimal 厚年基金_賞与_掛金率_事業主 { get; set; }
    public decimal 厚年基金_賞与_掛金率_個人 { get; set; }
    public decimal 厚年基金_賞与_高齢者_事業主 { get; set; }
    public decimal 厚年基金_賞与_高齢者_個人 { get; set; }

    /// <summary>値だけの複製（すべて値型・不変の文字列）。</summary>
    public KikinOrgRateDto Clone() => (KikinOrgRateDto)MemberwiseClone();
}

/// <summary>基準日時点の厚生年金保険料率（負担区分 1=一般 / 2=坑内員・船員）。</summary>
public class KonenRateDto
{
    public string 負担区分 { get; set; } = "";
    public decimal 厚年保険料率 { get; set; }
}
