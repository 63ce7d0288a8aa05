// Stale copies of the Syotei work DTOs, once at the end of ISyoteiWorkService.cs. The live
// classes are in SyoteiWorkYearDtos.cs and SaveSyoteiWorkRequest.cs; this file stays out of the
// build (see README).
namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>年度設定とその年度に属する月度明細。</summary>
public class SyoteiWorkYearDetailDto
{
    /// <summary>
    /// Year and Months default to empty instances, so neither is null after construction.
    /// </summary>
    public SyoteiWorkYearDto Year { get; set; } = new();
    public List<SyoteiWorkMonthDto> Months { get; set; } = new();
}

/// <summary>所定労働の年度設定。</summary>
public class SyoteiWorkYearDto
{
    public string 所定労働年度 { get; set; } = "";
    public string 所定労働最終設定区分 { get; set; } = "";  // "1"=年平均値 / "2"=月度
    public decimal 年平均所定労働日数 { get; set; }
    public int 年平均所定労働時間 { get; set; }
    /// <summary>
    /// The defaults here ("1" and 1 digit) differ from the yearly sample data, which sets 0 digits
    /// explicitly.
    /// </summary>
    public string 年平均自動計算有無 { get; set; } = "1";           // "0"=手動 "1"=月度計算
    public string 年平均端数処理区分 { get; set; } = "1";
    public int 年平均小数桁数 { get; set; } = 1;
    public int 年間休日数 { get; set; }

    /// <summary>年度（4 桁の数値）。<see cref="所定労働年度"/> が数値化できない場合は 0。</summary>
    public int 年度数値 => int.TryParse(所定労働年度, out var n) ? n : 0;
}

/// <summary>月度明細。</summary>
public class SyoteiWorkMonthDto
{
    /// <summary>
    /// This value comes from BuildSlots. Its format is set there, not in this class.
    /// </summary>
    public int 所定労働年月 { get; set; }
    public int 暦日数 { get; set; }
    public int 月所定労働日数 { get; set; }
    public int 月所定労働時間 { get; set; }
}

/// <summary>年度＋月度の一括保存リクエスト。</summary>
public class SaveSyoteiWorkRequest
{
    public string 所定労働年度 { get; set; } = "";
    /// <summary>
    /// When this is false, saving the same year replaces the stored row. When it is true and the
    /// year already exists, SyoteiWorkYearDuplicateException is thrown.
    /// </summary>
    public bool 新規年度 { get; set; }   // true=新規（同じ年度が登録済みなら重複エラー）
    public string 所定労働最終設定区分 { get; set; } = "";
    public decimal 年平均所定労働日数 { get; set; }
    public int 年平均所定労働時間 { get; set; }
    public string 年平均自動計算有無 { get; set; } = "1";
    public string 年平均端数処理区分 { get; set; } = "1";
    /// <summary>
    /// The default here is 0, unlike SyoteiWorkYearDto, whose default is 1.
    /// </summary>
    public int 年平均小数桁数 { get; set; }
    public int 年間休日数 { get; set; }
    /// <summary>
    /// Months is copied on save. An empty list stores a year with no months.
    /// </summary>
    public List<SyoteiWorkMonthDto> Months { get; set; } = new();
}

/// <summary>新規登録で同じ年度キーが既に登録済みだった場合。</summary>
public class SyoteiWorkYearDuplicateException : Exception { }
