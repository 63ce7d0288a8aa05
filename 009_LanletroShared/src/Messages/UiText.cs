/*
 * Holds short Japanese UI strings: constant button and label captions, plus helpers that build
 * input-field hints from digit counts, lengths and numeric ranges. The hint helpers compose one
 * another; for example, the range hints wrap DigitsTip or DigitsMaxTip. Numbers that are padded or
 * grouped are formatted with the invariant culture. MsgText.ByteLen embeds ByteLenTip inside its
 * validation sentence, so hint and error wording stay the same.
 */
using System.Globalization;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Messages;

/// <summary>ボタン名・ラベル・入力欄のヒントなど、画面に表示する短い文言。</summary>
public static class UiText
{
    // ===== ボタン・ラベル =====

    public const string Cancel = "キャンセル";
    public const string Import = "インポート";
    public const string Export = "エクスポート";
    public const string CreateNew = "新規作成";
    public const string Add = "追加";
    public const string Print = "印刷";
    public const string Run = "実行";
    public const string Close = "閉じる";
    public const string Copy = "複写";
    public const string Other = "その他";
    public const string Save = "保存";
    public const string Restore = "復元";
    public const string Configure = "設定";
    public const string Decide = "決定";
    public const string Confirm = "確定";
    public const string Back = "戻る";
    public const string Next = "次へ";
    public const string Done = "完了";
    public const string Load = "読込";
    public const string Select = "選択";
    public const string Abort = "中止";
    public const string Reload = "再読み込み";
    public const string ImportStart = "取込開始";
    public const string ColumnSettings = "表示項目設定";
    public const string UnlinkAll = "結付の全解除";
    public const string OfficePermission = "事業所権限設定";
    public const string Delete = "削除";
    public const string Edit = "編集";
    public const string UndoDelete = "削除を取り消す";
    public const string Search = "検索";
    public const string FilterNot = "以外";
    public const string PrevMonth = "前月";
    public const string NextMonth = "翌月";
    public const string UnsetFavorite = "お気に入り解除";
    public const string BasicInfo = "基本情報";
    public const string LaborInsurance = "労働保険";
    public const string LaborInsuranceNo = "労働保険番号";

    // ===== 入力欄のヒント =====

    public static string ByteLenTip(int hankaku, TextLengthCharKind kind) => kind switch
    {
        TextLengthCharKind.Zenkaku => $"全角{hankaku / 2}文字(半角{hankaku}文字)以内",
        TextLengthCharKind.Hankaku => $"半角{hankaku}文字以内",
        TextLengthCharKind.Katakana => $"半角カナ{hankaku}文字以内",
        TextLengthCharKind.HalfAndFull => ByteLenBothTip(hankaku),
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };

    /// <summary>
    /// Halves hankaku with integer division, so 20 gives "半角20文字(全角10文字)以内" and an odd 21 reports
    /// 全角10文字. ByteLenTip's Zenkaku case halves the same way but lists the full-width count first.
    /// </summary>
    public static string ByteLenBothTip(int hankaku) => $"半角{hankaku}文字(全角{hankaku / 2}文字)以内";

    public static string CharLenTip(int chars) => $"{chars}文字以内";

    public static string FixedLenTip(int hankaku) => $"半角{hankaku}文字";

    public static string KanaAlnumMaxTip(int chars) => $"半角カナ英数{chars}文字以内";

    public static string DigitsTip(int digits) => $"半角数字{digits}桁";

    /// <summary>
    /// Zero segments give an empty string, one segment defers to DigitsTip, and more are joined
    /// with hyphens, so (3, 4) gives "半角数字(3-4桁)".
    /// </summary>
    public static string DigitsSegmentedTip(params int[] digits) => digits.Length switch
    {
        0 => "",
        1 => DigitsTip(digits[0]),
        _ => "半角数字(" + string.Join("-", digits) + "桁)",
    };

    public static string DigitsMaxTip(int digits) => $"半角数字{digits}桁以内";

    public static string NumberRangeTip(int min, int max) => $"半角数字({min}～{max})";

    public static string DigitsRangeTip(int digits, int min, int max) => $"{DigitsTip(digits)}({min}～{max})";

    /// <summary>
    /// Both bounds are zero-padded to the digit count, so digits 2, min 1 and max 12 give
    /// "半角数字2桁(01～12)".
    /// </summary>
    public static string DigitsRangeZeroPaddedTip(int digits, int min, int max) =>
        $"{DigitsTip(digits)}({PadZero(min, digits)}～{PadZero(max, digits)})";

    private static string PadZero(int value, int digits) =>
        value.ToString(CultureInfo.InvariantCulture).PadLeft(digits, '0');

    public static string DigitsMaxRangeTip(int digits, int min, int max) => $"{DigitsMaxTip(digits)}({min}～{max})";

    /// <summary>
    /// N0 with the invariant culture inserts comma grouping and no decimals, so digits 7 and max
    /// 1000000 give "半角数字7桁以内(最大 1,000,000)".
    /// </summary>
    public static string AmountMaxTip(int digits, int max) =>
        DigitsMaxTip(digits) + "(最大 " + max.ToString("N0", CultureInfo.InvariantCulture) + ")";

    /// <summary>
    /// The digit count is taken from the length of max's text, so 99999 yields 5 digits.
    /// </summary>
    public static string AmountMaxTip(int max) =>
        AmountMaxTip(max.ToString(CultureInfo.InvariantCulture).Length, max);

    public static string DecimalRangeTip(int integerDigits, int decimalDigits, decimal min = 0m)
    {
        // The largest value is 10^integerDigits minus one step of 10^-decimalDigits, computed in
        // decimal. For example, integerDigits 3 and decimalDigits 2 give 1000 - 0.01 = 999.99, so
        // the default min produces "0.00～999.99". A decimalDigits of 0 gives a step of 1 and
        // "0～999".
        var upper = 1m;
        for (var i = 0; i < integerDigits; i++) upper *= 10m;
        var step = 1m;
        for (var i = 0; i < decimalDigits; i++) step /= 10m;
        var max = upper - step;
        // Formatting both ends with "F" plus the decimal places keeps the trailing zeros, so the
        // min also shows two places when decimalDigits is 2.
        var format = "F" + decimalDigits.ToString(CultureInfo.InvariantCulture);
        return min.ToString(format, CultureInfo.InvariantCulture) + "～" + max.ToString(format, CultureInfo.InvariantCulture);
    }

    public static string PostalTip => DigitsTip(7) + " または XXX-XXXX";

    public static string PostalNoHyphenTip => DigitsTip(7) + "(ハイフン無し)";

    public static string PhoneTip(int hankaku) => $"半角{hankaku}文字以内(ハイフン区切り または ハイフン無しの数字)";

    /// <summary>
    /// Targets are joined with "・", so ("氏名", "コード") gives "氏名・コードで検索"; with no targets the result
    /// is just "で検索".
    /// </summary>
    public static string SearchPlaceholder(params string[] targets) => string.Join("・", targets) + "で検索";

    public static string PasscodePlaceholder(int digits) => "パスコード(" + DigitsTip(digits) + ")";

    public static string PasscodePrompt(int digits) => $"{digits}桁のパスコードを入力してください";
}
