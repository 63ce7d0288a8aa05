/*
 * Builds the field-visibility table for screen NSJ100. Each gate pairs a predicate over
 * OfficeVisibilitySource with the fields it governs and the trigger fields it reads. Two gates
 * also list retained fields, each with a stated reason. Most predicates compare stored codes with
 * ordinal equality. The business-type, payroll-calculation and pension-kind checks instead look up
 * a label through the source and test it for a substring. Predicates build on one another: the
 * insurer-kind checks require KenpoApplied, ShowSyahoInfo is KenpoApplied or KonenApplied, and
 * each round-up check requires its designated-rounding check. The nested F constants are nameof of
 * source properties, so renaming a property updates every gate at compile time.
 */
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Visibility;

namespace Lanletro.Domain.GALLENO.Fields;

/// <summary>
/// 基本情報設定 (NSJ100) の可視性表。
/// </summary>
public static class OfficeVisibility
{
    /// <summary>画面 ID。エラー文言 / ログで「どの画面の表か」を特定できるようにする定数。</summary>
    public const string ScreenId = "NSJ100";

    /// <summary>コードマスタの事業形態区分キー (SCD0006)。</summary>
    public const string BizTypeCodeKey = "business_type_id";

    /// <summary>コードマスタの給与計算有無キー (SCD0008)。</summary>
    public const string KyCalcCodeKey = "ky_calc_flg";

    /// <summary>1 = 使わない (管理しない)。</summary>
    public const string PaidNotManagedCode = "1";

    /// <summary>1 = 在籍月数により年付与。</summary>
    public const string PaidGrantMonthByMonthsCode = "1";

    /// <summary>2 = 事業所の決算月。</summary>
    public const string PaidGrantMonthByFiscalMonthCode = "2";

    /// <summary>2 = 事業所全体で固定。</summary>
    public const string PaidUnifiedByOfficeCode = "2";

    /// <summary>厚年の「適用区分」=基金 のコード。</summary>
    public const string KonenKikinCode = "2";

    // ----- labeled 経路用の語 -----
    // ラベルの部分一致はシードに依存しないので、定数化したうえで labeled 経路でだけ使う。

    /// <summary>事業形態ラベルに対する法人判定の部分一致語 (labeled path のみ)。</summary>
    private const string HoujinLabelMark = "法人";

    /// <summary>給与計算有無ラベルに対する「しない」判定の部分一致語 (labeled path のみ)。</summary>
    private const string KyCalcNoneLabelMark = "しない";

    /// <summary>厚年の適用区分ラベルに基金を見る部分一致語 (labeled path のみ)。</summary>
    private const string KonenKikinLabelMark = "基金";

    // ----- 健保の保険者区分。画面の保存値を直に持つ。 -----

    /// <summary>協会けんぽ(本部)。</summary>
    public const string KenpoKyokaiCode = "1";

    /// <summary>各地健康保険組合。</summary>
    public const string KenpoKenkoKumiaiCode = "2";

    /// <summary>国保組合。</summary>
    public const string KenpoKokuhoKumiaiCode = "3";

    /// <summary>協会けんぽ(船舶)。</summary>
    public const string KenpoKyokaiSenpakuCode = "4";

    /// <summary>共済組合。</summary>
    public const string KenpoKyosaiKumiaiCode = "5";

    /// <summary>組合の範囲: 各地健康保険組合 / 国保組合 / 共済組合。</summary>
    public static readonly System.Collections.Generic.IReadOnlySet<string> KenpoKumiaiCodes =
        new System.Collections.Generic.HashSet<string>(
            new[] { KenpoKenkoKumiaiCode, KenpoKokuhoKumiaiCode, KenpoKyosaiKumiaiCode },
            System.StringComparer.Ordinal);

    /// <summary>協会けんぽ(本部)・協会けんぽ(船舶)。「保険料調整方法」を取る側。</summary>
    public static readonly System.Collections.Generic.IReadOnlySet<string> KenpoKyokaiKeiCodes =
        new System.Collections.Generic.HashSet<string>(
            new[] { KenpoKyokaiCode, KenpoKyokaiSenpakuCode },
            System.StringComparer.Ordinal);

    /// <summary>画面の可視性表本体。</summary>
    public static VisibilityTable<OfficeVisibilitySource> Table { get; } = new(
        ScreenId,
        new VisibilityGate<OfficeVisibilitySource>[]
        {
            new(nameof(IsHoujin), IsHoujin, new[] { F.法人番号 }, new[] { F.事業形態区分 }),
            new(nameof(WageInputShown), WageInputShown, new[] { F.賃金入力方法区分 }, new[] { F.給与計算有無 }),

            new(nameof(PaidManaged), PaidManaged,
                new[]
                {
                    F.有給_繰越区分, F.有給_付与月_区分, F.有給_付与月_開始月_事業所単位, F.有給_付与月_初年度,
                    F.有給_付与日数_区分, F.有給_付与日数_初年度, F.有給_付与日数_次年度増加日数,
                    F.有給_付与日数_次次年度増加日数, F.有給_付与日数_上限,
                    F.有給_管理簿作成区分, F.有給_基準日区分,
                },
                new[] { F.有給_有給管理区分 }),
            new(nameof(PaidGrantMonthByMonths), PaidGrantMonthByMonths, new[] { F.有給_付与月_初年度 }, new[] { F.有給_付与月_区分 }),
            new(nameof(PaidGrantMonthByFiscalMonth), PaidGrantMonthByFiscalMonth, new[] { F.有給_付与月_開始月_事業所単位 }, new[] { F.有給_付与月_区分 }),
            new(nameof(PaidUnifiedByOffice), PaidUnifiedByOffice,
                new[]
                {
                    F.有給_付与日数_初年度, F.有給_付与日数_次年度増加日数,
                    F.有給_付与日数_次次年度増加日数, F.有給_付与日数_上限,
                },
                new[] { F.有給_付与日数_区分 }),

            // ----- 健保 -----
            new(nameof(KenpoApplied), KenpoApplied,
                new[] { F.健保_適用年月日, F.健保_自動採番 },
                new[] { F.健保_保険者区分 },
                // 健保_最終番号: wire が非 nullable な int なので、未適用でも保存から落とさない。
                retained: new[]
                {
                    new VisibilityRetainedField(F.健保_最終番号,
                        "wire が非 nullable な int なので null を送るとサーバの逆シリアライズが 400 になる。"
                        + "nullable 化には API 側の対応が要る。"),
                }),
            new(nameof(IsKenpoKyokai), IsKenpoKyokai, new[] { F.健保_協会支部コード }, new[] { F.健保_保険者区分 }),
            new(nameof(IsKenpoKyokaiKei), IsKenpoKyokaiKei, new[] { F.社保_健保_介護保険料調整方法 }, new[] { F.健保_保険者区分 }),
            new(nameof(IsKenpoKumiai), IsKenpoKumiai,
                new[]
                {
                    F.健保組合SEQ, F.健組_編入年月日,
                    F.健組_社会保険事業所整理記号_前, F.健組_社会保険事業所整理記号_後, F.健組_社会保険事業所番号,
                },
                new[] { F.健保_保険者区分 }),

            // ----- 厚年 -----
            new(nameof(KonenApplied), KonenApplied, new[] { F.厚年_適用年月日 }, new[] { F.厚年_適用区分 }),
            new(nameof(IsKonenKikin), IsKonenKikin,
                new[]
                {
                    F.基金_団体SEQ, F.基金_加入年月日,
                    F.基金_事業所整理記号_前, F.基金_事業所整理記号_後, F.基金_事業所番号,
                },
                new[] { F.厚年_適用区分 }),

            // ----- 社保入力欄全体 -----
            new(nameof(ShowSyahoInfo), ShowSyahoInfo,
                new[]
                {
                    F.健保_社会保険事業所整理記号_漢字, F.健保_社会保険事業所整理記号_カナ,
                    F.健保_社会保険事業所整理記号_協会けんぽ_前, F.健保_社会保険事業所整理記号_協会けんぽ_後,
                    F.健保_社会保険事業所整理記号_CSV用_数字, F.健保_社会保険事業所整理記号_CSV用_カナ,
                    F.管轄年金事務所コード, F.健保_社会保険事業所番号, F.特定適用事業所区分,
                },
                new[] { F.健保_保険者区分, F.厚年_適用区分 },
                // 端数処理・控除月の 7 項目は給与計算パラメータ (B) なので、社保非適用でも保存から落とさない。
                retained: new[]
                {
                    new VisibilityRetainedField(F.社保_健保_端数処理法令区分, "給与計算パラメータ (B)。社保非適用でも計算側が読む。"),
                    new VisibilityRetainedField(F.社保_健保_端数処理区分, "同上。可視性は HasuKenkoSitei が持つ。"),
                    new VisibilityRetainedField(F.社保_健保_切上額, "可視性は HasuKenkoSitei / HasuKenkoSiteiKiriage が持つ。"),
                    new VisibilityRetainedField(F.社保_厚年_端数処理法令区分, "給与計算パラメータ (B)。社保非適用でも計算側が読む。"),
                    new VisibilityRetainedField(F.社保_厚年_端数処理区分, "同上。可視性は HasuKonenSitei が持つ。"),
                    new VisibilityRetainedField(F.社保_厚年_切上額, "可視性は HasuKonenSitei / HasuKonenSiteiKiriage が持つ。"),
                    new VisibilityRetainedField(F.社保_控除月区分, "給与計算パラメータ (B)。社保非適用でも計算側が読む。"),
                }),

            // ----- 端数処理 -----
            new(nameof(HasuKenkoSitei), HasuKenkoSitei,
                new[] { F.社保_健保_端数処理区分, F.社保_健保_切上額 },
                new[] { F.社保_健保_端数処理法令区分 }),
            new(nameof(HasuKenkoSiteiKiriage), HasuKenkoSiteiKiriage,
                new[] { F.社保_健保_切上額 },
                new[] { F.社保_健保_端数処理法令区分, F.社保_健保_端数処理区分 }),
            new(nameof(HasuKonenSitei), HasuKonenSitei,
                new[] { F.社保_厚年_端数処理区分, F.社保_厚年_切上額 },
                new[] { F.社保_厚年_端数処理法令区分 }),
            new(nameof(HasuKonenSiteiKiriage), HasuKonenSiteiKiriage,
                new[] { F.社保_厚年_切上額 },
                new[] { F.社保_厚年_端数処理法令区分, F.社保_厚年_端数処理区分 }),
        });

    /// <summary>分岐に使うもの = <see cref="OfficeVisibilitySource"/> のプロパティ名。</summary>
    public static class F
    {
        /// <summary>
        /// Governed only by the IsHoujin gate, which 事業形態区分 triggers.
        /// </summary>
        public const string 法人番号 = nameof(OfficeVisibilitySource.法人番号);
        /// <summary>
        /// Governed only by WageInputShown, which 給与計算有無 triggers.
        /// </summary>
        public const string 賃金入力方法区分 = nameof(OfficeVisibilitySource.賃金入力方法区分);

        // 給与計算パラメータ (B)。
        public const string 社保_健保_切上額 = nameof(OfficeVisibilitySource.社保_健保_切上額);
        /// <summary>
        /// Each round-up amount is governed by two gates, one of which also needs the rounding kind
        /// to be round-up. It is also listed as retained under ShowSyahoInfo.
        /// </summary>
        public const string 社保_厚年_切上額 = nameof(OfficeVisibilitySource.社保_厚年_切上額);

        // 有給
        public const string 有給_繰越区分 = nameof(OfficeVisibilitySource.有給_繰越区分);
        /// <summary>
        /// Together with 有給_繰越区分 and 有給_基準日区分, this is governed by PaidManaged alone. The
        /// grant-month and grant-day fields below are also governed by a narrower gate.
        /// </summary>
        public const string 有給_管理簿作成区分 = nameof(OfficeVisibilitySource.有給_管理簿作成区分);
        public const string 有給_基準日区分 = nameof(OfficeVisibilitySource.有給_基準日区分);
        /// <summary>
        /// Listed as a field of PaidManaged and as the trigger for both grant-month gates, so its
        /// own value decides which of the next two fields applies.
        /// </summary>
        public const string 有給_付与月_区分 = nameof(OfficeVisibilitySource.有給_付与月_区分);
        /// <summary>
        /// Listed under PaidManaged and under PaidGrantMonthByFiscalMonth, which is true when the
        /// grant-month kind is "2".
        /// </summary>
        public const string 有給_付与月_開始月_事業所単位 = nameof(OfficeVisibilitySource.有給_付与月_開始月_事業所単位);
        /// <summary>
        /// Listed under PaidManaged and under PaidGrantMonthByMonths, which is true when the
        /// grant-month kind is "1".
        /// </summary>
        public const string 有給_付与月_初年度 = nameof(OfficeVisibilitySource.有給_付与月_初年度);
        /// <summary>
        /// Same double role as 有給_付与月_区分: it is governed by PaidManaged and is the sole trigger of
        /// PaidUnifiedByOffice.
        /// </summary>
        public const string 有給_付与日数_区分 = nameof(OfficeVisibilitySource.有給_付与日数_区分);
        /// <summary>
        /// This and the three day fields below are each listed under both PaidManaged and
        /// PaidUnifiedByOffice.
        /// </summary>
        public const string 有給_付与日数_初年度 = nameof(OfficeVisibilitySource.有給_付与日数_初年度);
        public const string 有給_付与日数_次年度増加日数 = nameof(OfficeVisibilitySource.有給_付与日数_次年度増加日数);
        public const string 有給_付与日数_次次年度増加日数 = nameof(OfficeVisibilitySource.有給_付与日数_次次年度増加日数);
        public const string 有給_付与日数_上限 = nameof(OfficeVisibilitySource.有給_付与日数_上限);

        // 健保
        public const string 健保_協会支部コード = nameof(OfficeVisibilitySource.健保_協会支部コード);
        /// <summary>
        /// This and 健保_自動採番 are governed by KenpoApplied alone.
        /// </summary>
        public const string 健保_適用年月日 = nameof(OfficeVisibilitySource.健保_適用年月日);
        public const string 健保_自動採番 = nameof(OfficeVisibilitySource.健保_自動採番);
        /// <summary>
        /// The five union fields from here through 健組_社会保険事業所番号 are governed by IsKenpoKumiai.
        /// </summary>
        public const string 健保組合SEQ = nameof(OfficeVisibilitySource.健保組合SEQ);
        public const string 健組_編入年月日 = nameof(OfficeVisibilitySource.健組_編入年月日);
        public const string 健組_社会保険事業所整理記号_前 = nameof(OfficeVisibilitySource.健組_社会保険事業所整理記号_前);
        public const string 健組_社会保険事業所整理記号_後 = nameof(OfficeVisibilitySource.健組_社会保険事業所整理記号_後);
        public const string 健組_社会保険事業所番号 = nameof(OfficeVisibilitySource.健組_社会保険事業所番号);

        // 厚年
        public const string 厚年_適用年月日 = nameof(OfficeVisibilitySource.厚年_適用年月日);
        /// <summary>
        /// The five fund fields from here through 基金_事業所番号 are governed by IsKonenKikin, which
        /// 厚年_適用区分 triggers.
        /// </summary>
        public const string 基金_団体SEQ = nameof(OfficeVisibilitySource.基金_団体SEQ);
        public const string 基金_加入年月日 = nameof(OfficeVisibilitySource.基金_加入年月日);
        public const string 基金_事業所整理記号_前 = nameof(OfficeVisibilitySource.基金_事業所整理記号_前);
        public const string 基金_事業所整理記号_後 = nameof(OfficeVisibilitySource.基金_事業所整理記号_後);
        public const string 基金_事業所番号 = nameof(OfficeVisibilitySource.基金_事業所番号);

        // 社保入力欄
        public const string 健保_社会保険事業所整理記号_漢字 = nameof(OfficeVisibilitySource.健保_社会保険事業所整理記号_漢字);
        /// <summary>
        /// The nine 社保 input fields are governed by ShowSyahoInfo, which both 健保_保険者区分 and 厚年_適用区分
        /// trigger.
        /// </summary>
        public const string 健保_社会保険事業所整理記号_カナ = nameof(OfficeVisibilitySource.健保_社会保険事業所整理記号_カナ);
        public const string 健保_社会保険事業所整理記号_協会けんぽ_前 = nameof(OfficeVisibilitySource.健保_社会保険事業所整理記号_協会けんぽ_前);
        public const string 健保_社会保険事業所整理記号_協会けんぽ_後 = nameof(OfficeVisibilitySource.健保_社会保険事業所整理記号_協会けんぽ_後);
        public const string 健保_社会保険事業所整理記号_CSV用_数字 = nameof(OfficeVisibilitySource.健保_社会保険事業所整理記号_CSV用_数字);
        public const string 健保_社会保険事業所整理記号_CSV用_カナ = nameof(OfficeVisibilitySource.健保_社会保険事業所整理記号_CSV用_カナ);
        public const string 健保_社会保険事業所番号 = nameof(OfficeVisibilitySource.健保_社会保険事業所番号);
        public const string 管轄年金事務所コード = nameof(OfficeVisibilitySource.管轄年金事務所コード);
        public const string 特定適用事業所区分 = nameof(OfficeVisibilitySource.特定適用事業所区分);

        // トリガー自身
        public const string 事業形態区分 = nameof(OfficeVisibilitySource.事業形態区分);
        /// <summary>
        /// Trigger of WageInputShown only. It is not itself governed by any gate in the table.
        /// </summary>
        public const string 給与計算有無 = nameof(OfficeVisibilitySource.給与計算有無);
        /// <summary>
        /// Trigger of PaidManaged only. Comparing against "1" decides whether every other 有給 field
        /// is listed as shown.
        /// </summary>
        public const string 有給_有給管理区分 = nameof(OfficeVisibilitySource.有給_有給管理区分);
        /// <summary>
        /// Triggers KenpoApplied, IsKenpoKyokai, IsKenpoKyokaiKei, IsKenpoKumiai and ShowSyahoInfo.
        /// A change here can flip any of those five gates.
        /// </summary>
        public const string 健保_保険者区分 = nameof(OfficeVisibilitySource.健保_保険者区分);
        /// <summary>
        /// Triggers KonenApplied, IsKonenKikin and ShowSyahoInfo.
        /// </summary>
        public const string 厚年_適用区分 = nameof(OfficeVisibilitySource.厚年_適用区分);
        /// <summary>
        /// Trigger of HasuKenkoSitei and HasuKenkoSiteiKiriage, and also kept in the save under
        /// ShowSyahoInfo as a payroll parameter.
        /// </summary>
        public const string 社保_健保_端数処理法令区分 = nameof(OfficeVisibilitySource.社保_健保_端数処理法令区分);
        /// <summary>
        /// Both governed by HasuKenkoSitei and a trigger of HasuKenkoSiteiKiriage. It is also
        /// retained under ShowSyahoInfo.
        /// </summary>
        public const string 社保_健保_端数処理区分 = nameof(OfficeVisibilitySource.社保_健保_端数処理区分);
        /// <summary>
        /// The pension counterpart of 社保_健保_端数処理法令区分, triggering HasuKonenSitei and
        /// HasuKonenSiteiKiriage.
        /// </summary>
        public const string 社保_厚年_端数処理法令区分 = nameof(OfficeVisibilitySource.社保_厚年_端数処理法令区分);
        /// <summary>
        /// Governed by HasuKonenSitei and a trigger of HasuKonenSiteiKiriage. It is also retained
        /// under ShowSyahoInfo.
        /// </summary>
        public const string 社保_厚年_端数処理区分 = nameof(OfficeVisibilitySource.社保_厚年_端数処理区分);

        // その他
        public const string 社保_健保_介護保険料調整方法 = nameof(OfficeVisibilitySource.社保_健保_介護保険料調整方法);
        /// <summary>
        /// Appears only in ShowSyahoInfo's retained list and is governed by no gate here.
        /// 社保_健保_介護保険料調整方法 above is governed by IsKenpoKyokaiKei.
        /// </summary>
        public const string 社保_控除月区分 = nameof(OfficeVisibilitySource.社保_控除月区分);
        /// <summary>
        /// Appears only in KenpoApplied's retained list. The wire type is a non-nullable int, so it
        /// stays in the save even when 健保 is not applied.
        /// </summary>
        public const string 健保_最終番号 = nameof(OfficeVisibilitySource.健保_最終番号);
    }

    // ================================================================
    //  経路
    // ================================================================

    /// <summary>事業形態区分のラベルが法人のとき。</summary>
    public static bool IsHoujin(OfficeVisibilitySource s)
        => Has(s.事業形態区分)
           && s.BizTypeLabel(s.事業形態区分).Contains(HoujinLabelMark, System.StringComparison.Ordinal);

    /// <summary>
    /// True only when 給与計算有無 is non-empty and the label from KyCalcLabel contains the "しない" mark by
    /// ordinal match. Null or empty short-circuits to false before any label lookup.
    /// </summary>
    public static bool WageInputShown(OfficeVisibilitySource s)
        => Has(s.給与計算有無)
           && s.KyCalcLabel(s.給与計算有無).Contains(KyCalcNoneLabelMark, System.StringComparison.Ordinal);

    /// <summary>
    /// This is an inequality against "1", so a null or empty 有給管理区分 yields true and the paid-leave
    /// fields count as shown. Only the exact code "1" hides them.
    /// </summary>
    public static bool PaidManaged(OfficeVisibilitySource s)
        => s.有給_有給管理区分 != PaidNotManagedCode;

    /// <summary>
    /// Ordinal equality with "1"; null yields false. With the fiscal-month check below, a kind of
    /// "1" selects the first-year month field and "2" selects the office start month. Any other
    /// value, null included, selects neither.
    /// </summary>
    public static bool PaidGrantMonthByMonths(OfficeVisibilitySource s)
        => s.有給_付与月_区分 == PaidGrantMonthByMonthsCode;

    /// <summary>
    /// True only for the exact code "2". It is mutually exclusive with PaidGrantMonthByMonths
    /// because both compare the same field.
    /// </summary>
    public static bool PaidGrantMonthByFiscalMonth(OfficeVisibilitySource s)
        => s.有給_付与月_区分 == PaidGrantMonthByFiscalMonthCode;

    /// <summary>
    /// True only for "2". Unlike the 健保 checks, this predicate does not itself test PaidManaged;
    /// that condition comes only from the separate PaidManaged gate.
    /// </summary>
    public static bool PaidUnifiedByOffice(OfficeVisibilitySource s)
        => s.有給_付与日数_区分 == PaidUnifiedByOfficeCode;

    /// <summary>健保の保険者区分が適用ありを示すとき。</summary>
    public static bool KenpoApplied(OfficeVisibilitySource s)
        => OfficeValidation.IsAppliedKubun(s.健保_保険者区分);

    /// <summary>厚年の適用区分が適用ありを示すとき。</summary>
    public static bool KonenApplied(OfficeVisibilitySource s)
        => OfficeValidation.IsAppliedKubun(s.厚年_適用区分);

    /// <summary>
    /// Requires KenpoApplied first. Null is mapped to the empty string, which is outside the set,
    /// so it yields false. When applied, "2", "3" or "5" gives true and "1" or "4" gives false.
    /// </summary>
    public static bool IsKenpoKumiai(OfficeVisibilitySource s)
        => KenpoApplied(s) && KenpoKumiaiCodes.Contains(s.健保_保険者区分 ?? string.Empty);

    /// <summary>
    /// True only when 健保 is applied and the insurer kind is exactly "1". Ships ("4") fall under
    /// IsKenpoKyokaiKei but not here.
    /// </summary>
    public static bool IsKenpoKyokai(OfficeVisibilitySource s)
        => KenpoApplied(s) && s.健保_保険者区分 == KenpoKyokaiCode;

    /// <summary>
    /// When 健保 is applied, "1" or "4" gives true. The same null-to-empty mapping as IsKenpoKumiai
    /// makes null false.
    /// </summary>
    public static bool IsKenpoKyokaiKei(OfficeVisibilitySource s)
        => KenpoApplied(s) && KenpoKyokaiKeiCodes.Contains(s.健保_保険者区分 ?? string.Empty);

    /// <summary>厚年の適用区分=基金。コードかラベルで見る (labeled path)。</summary>
    public static bool IsKonenKikin(OfficeVisibilitySource s)
        => KonenApplied(s)
           && (s.厚年_適用区分 == KonenKikinCode
               || s.KonenTekiyoLabel(s.厚年_適用区分).Contains(KonenKikinLabelMark, System.StringComparison.Ordinal));

    /// <summary>社保入力欄全体 = 健保か厚年のいずれかに適用があるとき。</summary>
    public static bool ShowSyahoInfo(OfficeVisibilitySource s)
        => KenpoApplied(s) || KonenApplied(s);

    /// <summary>
    /// Delegates to OfficeRoundNormalizer.IsSitei, passing the legal-rounding code and the
    /// RoundLegalLabel method group so the normalizer can resolve the label itself.
    /// </summary>
    public static bool HasuKenkoSitei(OfficeVisibilitySource s)
        => OfficeRoundNormalizer.IsSitei(s.社保_健保_端数処理法令区分, s.RoundLegalLabel);

    /// <summary>
    /// Same check as HasuKenkoSitei on the pension field, using the same RoundLegalLabel lookup.
    /// </summary>
    public static bool HasuKonenSitei(OfficeVisibilitySource s)
        => OfficeRoundNormalizer.IsSitei(s.社保_厚年_端数処理法令区分, s.RoundLegalLabel);

    /// <summary>
    /// Evaluates HasuKenkoSitei first, so round-up is only considered under designated rounding.
    /// That is why this gate lists both 法令区分 and 端数処理区分 as triggers.
    /// </summary>
    public static bool HasuKenkoSiteiKiriage(OfficeVisibilitySource s)
        => HasuKenkoSitei(s) && OfficeRoundNormalizer.IsSiteiKiriage(s.社保_健保_端数処理区分, s.RoundSiteiLabel);

    /// <summary>
    /// Pension counterpart: short-circuits on HasuKonenSitei, then asks IsSiteiKiriage with the
    /// RoundSiteiLabel lookup.
    /// </summary>
    public static bool HasuKonenSiteiKiriage(OfficeVisibilitySource s)
        => HasuKonenSitei(s) && OfficeRoundNormalizer.IsSiteiKiriage(s.社保_厚年_端数処理区分, s.RoundSiteiLabel);

    /// <summary>null / 空文字を未入力として扱う。</summary>
    private static bool Has(string? code) => !string.IsNullOrEmpty(code);
}
