namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// 日付入力の精度。
/// </summary>
public enum NsDatePrecision
{
    /// <summary>既定。年月日を入力する。</summary>
    YearMonthDay,
    /// <summary>年月のみを入力する。</summary>
    YearMonth,
    /// <summary>年のみを入力する。</summary>
    Year,
}
