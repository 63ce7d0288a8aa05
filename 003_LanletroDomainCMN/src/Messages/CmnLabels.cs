/*
 * Constant display titles for the detail pages and the bank account modal, plus the segment labels
 * of the four-part labor insurance number.
 */
namespace Lanletro.Domain.CMN.Messages;

/// <summary>画面・モーダルの表示ラベル。</summary>
public static class CmnLabels
{
    public const string KenpoUnionDetailPage = "健康保険組合詳細";
    public const string KikinOrgDetailPage = "厚生年金基金団体詳細";
    public const string JimuUnionDetailPage = "労働保険事務組合詳細";
    public const string BankAccountModal = "銀行口座登録";
    public const string RohoSegmentPref = "府県";
    public const string RohoSegmentShosho = "所掌";
    public const string RohoSegmentKankatsu = "管轄";
    public const string RohoSegmentKikan = "基幹番号";
    /// <summary>
    /// Combined label listing the four segments, in the same order as the segment constants above.
    /// </summary>
    public const string LaborInsuranceNoSegmented = "労働保険番号（府県-所掌-管轄-基幹番号）";
}
