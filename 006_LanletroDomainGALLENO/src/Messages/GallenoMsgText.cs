/*
 * Holds fixed message and tooltip texts for office screens; most are constants, while a few are
 * built from arguments or UiText helpers.
 */
namespace Lanletro.Domain.GALLENO.Messages;

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

/// <summary>GALLENO・組織（事業所・法定調書系）向け定型メッセージ。</summary>
public static class GallenoMsgText
{
    public const string OfficeNotSelected = "事業所が選択されていません。";
    public const string CannotOpenPage = "画面を開けませんでした。";

    public const string CopyJobNotFound = "事業所複写ジョブが見つかりません。";

    public const string CopyInProgressTooltip = "事業所複写を実行中です。完了してから複写できます。";

    public const string CopyRequiresSavedOffice = "事業所を保存してから複写できます。";

    public const string ParentDepartmentCycle =
        "親部門の指定が循環しています。別の親部門を選択してください。";

    public const string DepartmentUseRequired =
        "部門使用有無を「使用する」に設定する必要があります。";

    public const string ConfirmEnableDepartmentUse =
        "部門使用有無を「使用する」に設定します。よろしいですか？";

    /// <summary>
    /// Both codes are normalised by DisplayOfficeCode before the two-line confirmation is built.
    /// </summary>
    public static string ConfirmSaveOfficeCodeChanged(string before, string after) =>
        $"事業所コード: {DisplayOfficeCode(before)} → {DisplayOfficeCode(after)}\n" +
        "事業所コードが変更された状態で保存します。よろしいですか？";

    /// <summary>
    /// Shows GallenoCode's own text when TryCreate accepts the input, else the trimmed raw text,
    /// with null shown as empty.
    /// </summary>
    private static string DisplayOfficeCode(string raw) =>
        GallenoCode.TryCreate(raw, out var code) ? code.ToString() : (raw ?? "").Trim();

    /// <summary>
    /// Codes are joined with comma and space in the order given, so A and B give "(A, B)".
    /// </summary>
    public static string OfficeImportExistingCodes(IReadOnlyList<string> codes) =>
        "既存の事業所コードが含まれています。(" + string.Join(", ", codes) + ")";

    public static string TipPhoneFormat => UiText.PhoneTip(13);

    /// <summary>
    /// Two integer and two decimal digits, minimum 0, with the day unit appended.
    /// </summary>
    public static string TipPaidGrantDays =>
        UiText.DecimalRangeTip(integerDigits: 2, decimalDigits: 2, min: 0m) + " 日";

    public static string TipRoundUpSen => "銭(" + UiText.DigitsTip(2) + ")";

    /// <summary>
    /// The digit count is the length of "999999", six, so the tip's digits and its range 1 to
    /// 999999 stay in step.
    /// </summary>
    public static string TipOfficeCode =>
        UiText.DigitsMaxRangeTip(
            999999.ToString(CultureInfo.InvariantCulture).Length,
            1,
            999999);
}
