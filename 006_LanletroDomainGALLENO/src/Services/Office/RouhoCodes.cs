/*
 * Holds the code-to-label tables for the labour insurance category fields and maps raw input onto
 * them. Each Canonicalize method keeps a value only when it is an exact key of its table and
 * otherwise substitutes a fixed fallback. Label turns a code back into its display text. Keys are
 * matched with the dictionaries' default ordinal equality, so " 1" and "01" are not keys.
 */
using System.Collections.Generic;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 労保の区分コードと表示名の一覧。
/// </summary>
public static class RouhoCodes
{

    /// <summary>労保関係成立区分の候補。0:非加入 1:個別 2:事務組合</summary>
    public static readonly IReadOnlyDictionary<string, string> Seiritsu = new Dictionary<string, string>
    {
        ["0"] = "非加入",
        ["1"] = "個別",
        ["2"] = "事務組合",
    };

    /// <summary>労保関係適用区分の候補。1:両保険成立 2:労災のみ 3:雇用保険のみ</summary>
    public static readonly IReadOnlyDictionary<string, string> Tekiyo = new Dictionary<string, string>
    {
        ["1"] = "両保険成立",
        ["2"] = "労災のみ",
        ["3"] = "雇用保険のみ",
    };

    /// <summary>労保関係計算区分の候補。1:賃金集計より算出 2:請負金額より算出</summary>
    public static readonly IReadOnlyDictionary<string, string> Calc = new Dictionary<string, string>
    {
        ["1"] = "賃金集計より算出",
        ["2"] = "請負金額より算出",
    };

    /// <summary>労保保険料支払区分の候補。0:現金納付 1:振込 2:口座振替</summary>
    public static readonly IReadOnlyDictionary<string, string> Pay = new Dictionary<string, string>
    {
        ["0"] = "現金納付",
        ["1"] = "振込",
        ["2"] = "口座振替",
    };

    /// <summary>事業廃止理由の候補。1:事業廃止 2:委託替え 3:個別に変更 4:労働者なし 9:その他</summary>
    public static readonly IReadOnlyDictionary<string, string> SyometsuReason = new Dictionary<string, string>
    {
        ["1"] = "事業廃止",
        ["2"] = "委託替え",
        ["3"] = "個別に変更",
        ["4"] = "労働者なし",
        ["9"] = "その他",
    };

    /// <summary>
    /// Key values of Calc that other code compares against; ValidateRosaiCode treats
    /// CalcContractAmount as the case that demands a construction industry code.
    /// </summary>
    public const string CalcWageTotal = "1";
    public const string CalcContractAmount = "2";

    public const string SyometsuReasonAbolished = "1";
    public const string SyometsuReasonReassigned = "2";
    public const string SyometsuReasonToIndividual = "3";
    public const string SyometsuReasonNoWorkers = "4";
    public const string SyometsuReasonOther = "9";

    /// <summary>
    /// Fallbacks for values not found in their table: the three "1" fallbacks are existing keys,
    /// whereas Pay and SyometsuReason fall back to an empty string, which ValidateField in
    /// RouhoEntryValidation then treats as not selected.
    /// </summary>
    public const string SeiritsuFallback = "1";
    public const string TekiyoFallback = "1";
    public const string CalcFallback = "1";
    public const string PayFallback = "";
    public const string SyometsuReasonFallback = "";

    public static string CanonicalizeSeiritsu(string? value) => Canonicalize(Seiritsu, value, SeiritsuFallback);

    public static string CanonicalizeTekiyo(string? value) => Canonicalize(Tekiyo, value, TekiyoFallback);

    public static string CanonicalizeCalc(string? value) => Canonicalize(Calc, value, CalcFallback);

    public static string CanonicalizePay(string? value) => Canonicalize(Pay, value, PayFallback);

    public static string CanonicalizeSyometsuReason(string? value) => Canonicalize(SyometsuReason, value, SyometsuReasonFallback);

    /// <summary>
    /// A null value never matches and yields the fallback; for example CanonicalizeTekiyo("3")
    /// returns "3", while CanonicalizeTekiyo("4") or CanonicalizeTekiyo(null) returns "1".
    /// </summary>
    private static string Canonicalize(IReadOnlyDictionary<string, string> table, string? value, string fallback)
        => value is not null && table.ContainsKey(value) ? value : fallback;

    /// <summary>未知のコードが来たときは、そのコード値を返したほうが原因が見える。</summary>
    public static string Label(IReadOnlyDictionary<string, string> table, string? code)
        => code is null ? "" : table.TryGetValue(code, out var label) ? label : code;
}
