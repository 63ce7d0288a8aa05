/*
 * Holds the choices and label resolvers used by the office detail section selects: for each field,
 * a list of codes and a function that turns a code into display text, plus code-to-label
 * dictionaries for generic options. Every list and dictionary starts empty and every label
 * function starts as the identity, so an instance built without initializers offers no choices and
 * shows raw codes. The properties are init-only, so the caller supplies them when the object is
 * created. LabelOf looks a code up in one of the dictionaries, falling back to the code itself, or
 * to empty text for null. Five label functions are also bundled into VisibilityLabels, which
 * VisibilityFor combines with an office work object to decide which fields are shown.
 */
using System;
using System.Collections.Generic;

namespace Lanletro.Domain.GALLENO.Pages.SubContents.Sections
{
    /// <summary>
    /// 各 Section セレクトが使う選択肢。
    /// code は不変コード、label は呼び出し元が解決して渡す。
    /// </summary>
    public sealed class OfficeDetailOptions
    {
        /// <summary>code→ラベルの解決。辞書に無い code は code を返し、null は空文字を返す。</summary>
        public static string LabelOf(System.Collections.Generic.IReadOnlyDictionary<string, string> map, string? code)
            => code is not null && map.TryGetValue(code, out var v) ? v : code ?? string.Empty;

        /// <summary>可視判定用のラベル解決束。null の code は空文字として解決する。</summary>
        public Fields.OfficeVisibilityLabels VisibilityLabels => new(
            BizType: c => BizTypeLabel(c ?? string.Empty),
            KyCalc: c => KyCalcLabel(c ?? string.Empty),
            KonenTekiyo: c => KonenTekiyoLabel(c ?? string.Empty),
            RoundLegal: c => HasuLabel(c ?? string.Empty),
            RoundSitei: c => HasuSiteiLabel(c ?? string.Empty));

        /// <summary>現在値から可視判定インスタンスを得る便益メソッド。</summary>
        public Fields.OfficeVisibilitySource VisibilityFor(Services.Office.OfficeDetailWork work)
            => Fields.OfficeVisibilitySource.For(VisibilityLabels, work);

        // --- 業種 ---
        public IReadOnlyList<string> BizTypeCodes { get; init; } = Array.Empty<string>();
        /// <summary>
        /// The identity default makes a select show the code itself; BizTypeLabel also feeds the
        /// visibility resolvers, where a null code arrives as an empty string.
        /// </summary>
        public Func<string, string> BizTypeLabel { get; init; } = c => c;

        // --- 都道府県 ---
        public IReadOnlyList<string> PrefCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> PrefLabel { get; init; } = c => c;

        // --- 部門・利用 ---
        public IReadOnlyList<string> DeptUseCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> DeptUseLabel { get; init; } = c => c;

        // --- 勤務区分計算 ---
        public IReadOnlyList<string> KyCalcCodes { get; init; } = Array.Empty<string>();
        /// <summary>
        /// KyCalcLabel is forwarded into VisibilityLabels, so changing what it returns changes
        /// which fields the visibility check shows, not just the displayed text.
        /// </summary>
        public Func<string, string> KyCalcLabel { get; init; } = c => c;
        // --- 給与・賃金入力 ---
        public IReadOnlyList<string> PayInputCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> PayInputLabel { get; init; } = c => c;

        // --- 年調 ---
        public IReadOnlyList<string> NenchoCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> NenchoLabel { get; init; } = c => c;

        // --- 所得税 ---
        public IReadOnlyList<string> IncomeTaxCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> IncomeTaxLabel { get; init; } = c => c;

        /// <summary>
        /// Like the other lists, this defaults to empty, so its select offers no choices until the
        /// caller supplies codes.
        /// </summary>
        public IReadOnlyList<string> KoushinWayCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> KoushinWayLabel { get; init; } = c => c;

        public IReadOnlyList<string> FuyoDayCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> FuyoDayLabel { get; init; } = c => c;

        // --- 基準日 ---
        public IReadOnlyList<string> KijunbiCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> KijunbiLabel { get; init; } = c => c;

        // --- 健康保険 ---
        public IReadOnlyList<string> KenpoTekiyoCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> KenpoTekiyoLabel { get; init; } = c => c;

        // --- 介護保険 ---
        public IReadOnlyList<string> KaigoCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> KaigoLabel { get; init; } = c => c;

        // --- 雇用保険 事業区分 ---
        public IReadOnlyList<string> KoyoJigyoCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> KoyoJigyoLabel { get; init; } = c => c;

        /// <summary>
        /// The KojoM pair follows the same rule: an empty list and identity labels unless the
        /// caller initializes them.
        /// </summary>
        public IReadOnlyList<string> KojoMCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> KojoMLabel { get; init; } = c => c;

        // --- 労災 ---
        public IReadOnlyList<string> RosaiCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> RosaiLabel { get; init; } = c => c;

        /// <summary>
        /// HasuKoyo codes are kept separate from HasuCodes; only HasuLabel and HasuSiteiLabel reach
        /// the visibility resolvers, so this label affects display only.
        /// </summary>
        public IReadOnlyList<string> HasuKoyoCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> HasuKoyoLabel { get; init; } = c => c;

        // --- 健康保険組合 ---
        public IReadOnlyList<string> KenpoUnionCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> KenpoUnionLabel { get; init; } = c => c;
        // --- 基金 ---
        public IReadOnlyList<string> KikinOrgCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> KikinOrgLabel { get; init; } = c => c;
        // =====================================================
        //  可視判定にも使うラベル
        // =====================================================

        // --- 端数処理 ---
        public IReadOnlyList<string> HasuCodes { get; init; } = Array.Empty<string>();
        /// <summary>
        /// Passed to VisibilityLabels as RoundLegal, while HasuSiteiLabel below becomes RoundSitei.
        /// </summary>
        public Func<string, string> HasuLabel { get; init; } = c => c;

        // --- 端数処理_指定 ---
        public IReadOnlyList<string> HasuSiteiCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> HasuSiteiLabel { get; init; } = c => c;

        /// <summary>
        /// KonenTekiyoLabel is the fifth visibility resolver; its code list only supplies choices.
        /// </summary>
        public IReadOnlyList<string> KonenTekiyoCodes { get; init; } = Array.Empty<string>();
        public Func<string, string> KonenTekiyoLabel { get; init; } = c => c;

        // 汎用 Option 群（コード→ラベルの辞書。呼び出し元が渡す）
        public IReadOnlyDictionary<string, string> MonthOpts { get; init; } = new Dictionary<string, string>();

        /// <summary>
        /// These dictionaries are read through LabelOf, so a code missing from one is displayed as
        /// the code itself and a null code as empty text.
        /// </summary>
        public IReadOnlyDictionary<string, string> SuruShinaiOpts { get; init; } = new Dictionary<string, string>();
        public IReadOnlyDictionary<string, string> KurikoshiOpts { get; init; } = new Dictionary<string, string>();
        public IReadOnlyDictionary<string, string> KanriboOpts { get; init; } = new Dictionary<string, string>();
        public IReadOnlyDictionary<string, string> SeiritsuOpts { get; init; } = new Dictionary<string, string>();
        public IReadOnlyDictionary<string, string> RouhoTekiyoOpts { get; init; } = new Dictionary<string, string>();

        /// <summary>
        /// Each default dictionary is a fresh empty instance created per object, so instances never
        /// share one.
        /// </summary>
        public IReadOnlyDictionary<string, string> RouhoCalcOpts { get; init; } = new Dictionary<string, string>();
    }
}
