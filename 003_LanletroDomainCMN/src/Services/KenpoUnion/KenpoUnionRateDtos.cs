/*
 * Data carriers for rate periods. Each view or save request holds one SyahoRateBurden for 従業員 and
 * one for 事業主. SaveSyahoRateChanges groups requests into adds and updates, and lists the SEQ
 * numbers to delete.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KenpoUnion;

public class SyahoRateBurden
{
    public decimal 健保料率 { get; set; }
    public decimal 調整料率 { get; set; }
    public decimal 小計料率 { get; set; }
    public decimal 介護料率 { get; set; }
    public decimal 支援料率 { get; set; }
    public decimal 合計料率 { get; set; }
    public decimal 特定料率 { get; set; }
    public decimal 賞与料率 { get; set; }
    public decimal 賞与介護料率 { get; set; }
    public decimal 賞与支援料率 { get; set; }

    /// <summary>小計/合計 を再計算。</summary>
    public void RecalcSubtotal()
    {
        // The subtotal is set first because 合計料率 is built from it. For example, 健保 0.050 + 調整
        // 0.002 gives 小計 0.052; adding 介護 0.009 and 支援 0.001 gives 合計 0.062. 特定料率 and the bonus
        // rates are not touched.
        小計料率 = 健保料率 + 調整料率;
        合計料率 = 小計料率 + 介護料率 + 支援料率;
    }

    /// <summary>
    /// Builds a signature from all ten rates, each formatted to three decimals and joined with '|',
    /// so values that differ only past the third decimal give the same string. 支援料率 comes after the
    /// bonus rates in this order.
    /// </summary>
    public string Sig() => string.Join("|",
        健保料率.ToString("0.000"), 調整料率.ToString("0.000"), 小計料率.ToString("0.000"),
        介護料率.ToString("0.000"), 合計料率.ToString("0.000"),
        特定料率.ToString("0.000"), 賞与料率.ToString("0.000"), 賞与介護料率.ToString("0.000"),
        支援料率.ToString("0.000"), 賞与支援料率.ToString("0.000"));

    public SyahoRateBurden Clone() => new()
    {
        健保料率 = 健保料率, 調整料率 = 調整料率, 小計料率 = 小計料率, 介護料率 = 介護料率,
        合計料率 = 合計料率, 特定料率 = 特定料率, 賞与料率 = 賞与料率, 賞与介護料率 = 賞与介護料率,
        支援料率 = 支援料率, 賞与支援料率 = 賞与支援料率
    };
}

public class SyahoRateViewDto
{
    public KenpoUnionRateSeq 健保組合料率SEQ { get; set; }
    public string 適用開始日 { get; set; }
    public SyahoRateBurden 従業員 { get; set; } = new();
    public SyahoRateBurden 事業主 { get; set; } = new();

    /// <summary>
    /// Both burdens are cloned rather than shared, so changing a rate on the copy leaves the
    /// original's burdens as they were.
    /// </summary>
    public SyahoRateViewDto Clone() => new()
    {
        健保組合料率SEQ = 健保組合料率SEQ,
        適用開始日 = 適用開始日,
        従業員 = 従業員.Clone(),
        事業主 = 事業主.Clone()
    };
}

public class SyahoRatePeriodDto
{
    public string 適用開始日 { get; set; }
}

/// <summary>料率1期間の保存内容。</summary>
public class SaveSyahoRateRequest
{
    public KenpoUnionRateSeq 健保組合料率SEQ { get; set; }
    public string 適用開始日 { get; set; } = "";
    /// <summary>新しい適用期間として登録するか（既存期間の訂正なら false）。</summary>
    public bool IsNewPeriod { get; set; }
    public SyahoRateBurden 従業員 { get; set; } = new();
    public SyahoRateBurden 事業主 { get; set; } = new();
}

/// <summary>料率の差分（追加・変更・削除する SEQ）。</summary>
public class SaveSyahoRateChanges
{
    public List<SaveSyahoRateRequest> Adds { get; set; } = [];
    public List<SaveSyahoRateRequest> Updates { get; set; } = [];
    public List<int> DeleteSeqs { get; set; } = [];
}
