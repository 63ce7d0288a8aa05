/*
 * Holds the data models for one 所定労働 year: a yearly header with averages and settings, and monthly
 * rows with days and minutes. SyoteiWorkYearDetailDto pairs one header with its month list. Each
 * model's Clone copies it so that a copy can be edited apart from the original. SyoteiWorkSetting
 * holds the setting codes and their labels, and a dedicated exception reports a duplicate year.
 */
using Lanletro.Shared.Messages;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>
/// 所定労働年度データ（年平均）の転送用モデル
/// </summary>
public class SyoteiWorkYearDto
{
    /// <summary>
    /// The year is kept as text; 年度数値 reads it as 0 when it doesn't parse.
    /// </summary>
    public string 所定労働年度 { get; set; } = "";
    public decimal 年平均所定労働日数 { get; set; }
    /// <summary>年平均所定労働時間（分）</summary>
    public int 年平均所定労働時間 { get; set; }
    public int 年平均小数桁数 { get; set; }
    /// <summary>
    /// 所定労働最終設定区分（1=年単位／2=月単位）
    /// </summary>
    public string 所定労働最終設定区分 { get; set; } = SyoteiWorkSetting.年単位;
    public int 年間休日数 { get; set; }
    public string 年平均自動計算有無 { get; set; } = "0";
    /// <summary>
    /// The default "1" is the code that SyoteiWorkCalc.Rounding treats as rounding up.
    /// </summary>
    public string 年平均端数処理区分 { get; set; } = "1";

    public string 設定区分表示 => SyoteiWorkSetting.Label(所定労働最終設定区分);
    public bool Is年単位 => 所定労働最終設定区分 == SyoteiWorkSetting.年単位;
    public int 年度数値 => int.TryParse(所定労働年度, out var year) ? year : 0;

    /// <summary>
    /// A memberwise copy is enough here because every member is a string or a value type.
    /// </summary>
    public SyoteiWorkYearDto Clone() => (SyoteiWorkYearDto)MemberwiseClone();
}

/// <summary>月別所定労働の表示・永続化モデル（年度は <see cref="SyoteiWorkYearDto"/> が持つ）</summary>
public class SyoteiWorkMonthDto
{
    public string 所定労働年月 { get; set; } = "";
    public int 暦日数 { get; set; }
    public int 月所定労働日数 { get; set; }
    public int 月所定労働時間 { get; set; }

    public SyoteiWorkMonthDto Clone() => (SyoteiWorkMonthDto)MemberwiseClone();
}

/// <summary>年度 1 件分（所定労働年度ヘッダー＋月別 12 ヶ月）</summary>
public class SyoteiWorkYearDetailDto
{
    public SyoteiWorkYearDto Year { get; set; } = new();
    public List<SyoteiWorkMonthDto> Months { get; set; } = [];

    /// <summary>
    /// Clones the header and each month, so editing the copy's list or rows leaves the original
    /// unchanged.
    /// </summary>
    public SyoteiWorkYearDetailDto Clone() => new()
    {
        Year = Year.Clone(),
        Months = [.. Months.Select(m => m.Clone())],
    };
}

/// <summary>所定労働最終設定区分コード</summary>
public static class SyoteiWorkSetting
{
    public const string 年単位 = "1";
    public const string 月単位 = "2";

    /// <summary>区分コードを表示用の文字列へ変換する（未知コードは空文字）</summary>
    public static string Label(string code) => code switch
    {
        年単位 => "年単位",
        月単位 => "月単位",
        _ => "",
    };
}

public class SyoteiWorkYearDuplicateException : Exception
{
    /// <summary>
    /// 同一年度の重複登録
    /// </summary>
    public SyoteiWorkYearDuplicateException() : base(MsgText.AlreadyExists("年度")) { }
}
