/*
 * Two enums index a rate table: the three rows and the ten item columns, including bonus-rate
 * columns, each with fixed integer values.
 */
namespace Lanletro.Domain.CMN.Components.RateGrid
{
    /// <summary>
    /// 健保組合料率表の行（事業主・従業員・合計）。
    /// </summary>
    public enum KenpoUnionRateRow
    {
        事業主 = 0,
        従業員 = 1,
        合計 = 2,
    }

    /// <summary>
    /// 健保組合料率表の項目列。
    /// </summary>
    public enum KenpoUnionRateItem
    {
        健康保険率 = 0,
        調整保険率 = 1,
        小計 = 2,
        介護保険率 = 3,
        支援金率 = 4,
        合計 = 5,
        特定保険料率 = 6,
        賞与健保率 = 7,
        賞与介護率 = 8,
        賞与支援金率 = 9,
    }
}
