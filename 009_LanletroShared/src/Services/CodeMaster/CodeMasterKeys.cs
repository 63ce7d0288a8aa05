/*
 * String constants that name CodeMaster categories, so every caller uses the same spelling for
 * each key.
 */
namespace Lanletro.Shared.Services.CodeMaster;

/// <summary>
/// CodeMaster の区分キー定数。
/// </summary>
public static class CodeMasterKeys
{
    /// <summary>
    /// Each value is the raw key string that is passed where a CodeMaster category is expected.
    /// </summary>
    public const string LegalHolidayWeek = "legal_holiday_week";
    public const string RegularHolidayWeek = "regular_holiday_week";
    public const string KenpoUnionKaigoAdjustMethod = "kaigo_adjust_method";
    public const string KenpoUnionAdjustMethod = "kenpo_union_adjust_method";
}
