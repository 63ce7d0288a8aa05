/*
 * Holds the values that office-table visibility checks read, plus the label functions used to
 * classify those values. Each For overload goes through the constructor, which requires a labels
 * object. Each then copies the same eleven values from one DTO, from up to three import-row DTOs,
 * or from the Basic, Setting and Syaho parts of the detail-page work object. The remaining
 * properties exist only so visibility keys can name them, and the For overloads leave them at null
 * or their default. Every value is init-only, so an instance does not change once built.
 */
using System;
using Lanletro.Domain.GALLENO.Services.Office;

namespace Lanletro.Domain.GALLENO.Fields;

/// <summary>
/// 事業場テーブル要素の表示/非表示判定が参照する復元済みフィールド値。
/// 値の表示上の分類は <see cref="OfficeVisibilityLabels"/> の各ラベル関数を経由して取得する。
/// DTO・フォーム変数それぞれから
/// <see cref="For(OfficeVisibilityLabels, OfficeDto)"/> / <see cref="For(OfficeVisibilityLabels, OfficeImportRowDto, OfficeSettingImportRowDto, OfficeSyahoImportRowDto)"/>
/// / <see cref="For(OfficeVisibilityLabels, Services.Office.OfficeDetailWork)"/> で組み立てる。
/// </summary>
public sealed class OfficeVisibilitySource
{
    /// <summary>外部から渡された <see cref="OfficeVisibilityLabels"/>。</summary>
    public OfficeVisibilityLabels Labels { get; }

    /// <summary>
    /// Every instance, including each one made by a For overload, must receive a labels object;
    /// there is no parameterless way to build one.
    /// </summary>
    public OfficeVisibilitySource(OfficeVisibilityLabels labels)
    {
        // This check runs before any object-initializer assignment, so passing null labels to any
        // For overload throws ArgumentNullException and no half-filled instance is returned.
        Labels = labels ?? throw new ArgumentNullException(nameof(labels));
    }

    /// <summary>事業形態区分の値。</summary>
    public string? 事業形態区分 { get; init; }

    /// <summary>給与計算有無の値。</summary>
    public string? 給与計算有無 { get; init; }

    /// <summary>有給管理区分の値。</summary>
    public string? 有給_有給管理区分 { get; init; }

    /// <summary>有給年次付与年月区分の値。</summary>
    public string? 有給_付与月_区分 { get; init; }

    /// <summary>有給年次付与日数区分の値。</summary>
    public string? 有給_付与日数_区分 { get; init; }

    /// <summary>健康保険者区分の値。</summary>
    public string? 健保_保険者区分 { get; init; }

    /// <summary>厚生年金適用区分の値。</summary>
    public string? 厚年_適用区分 { get; init; }

    /// <summary>健保標準賞与端数処理法令区分の値。</summary>
    public string? 社保_健保_端数処理法令区分 { get; init; }

    /// <summary>健保標準賞与端数処理区分の値。</summary>
    public string? 社保_健保_端数処理区分 { get; init; }

    /// <summary>厚年標準賞与端数処理法令区分の値。</summary>
    public string? 社保_厚年_端数処理法令区分 { get; init; }

    /// <summary>厚年標準賞与端数処理区分の値。</summary>
    public string? 社保_厚年_端数処理区分 { get; init; }

    // ── 判定で出し入れされる側のフィールド ────────
    // 可視性表のキー（OfficeVisibility.F）がこれらの名前を nameof で指す。判定関数は読まないので
    // For(...) では詰めない。型は OfficeDetailWork と同じ。

    public string? 法人番号 { get; init; }
    /// <summary>
    /// None of the For overloads assign this or any property below it, so For(labels, dto) yields
    /// 法人番号 == null and 賃金入力方法区分 == null whatever the source holds. A caller must set these in its
    /// own initializer.
    /// </summary>
    public string? 賃金入力方法区分 { get; init; }
    public int? 社保_健保_切上額 { get; init; }
    public int? 社保_厚年_切上額 { get; init; }
    public string? 社保_健保_介護保険料調整方法 { get; init; }
    public string? 社保_控除月区分 { get; init; }
    public string? 有給_繰越区分 { get; init; }
    public string? 有給_管理簿作成区分 { get; init; }
    public string? 有給_基準日区分 { get; init; }
    public string? 有給_付与月_開始月_事業所単位 { get; init; }
    public string? 有給_付与月_初年度 { get; init; }
    public decimal? 有給_付与日数_初年度 { get; init; }
    public decimal? 有給_付与日数_次年度増加日数 { get; init; }
    public decimal? 有給_付与日数_次次年度増加日数 { get; init; }
    public decimal? 有給_付与日数_上限 { get; init; }
    public string? 健保_協会支部コード { get; init; }
    public string? 健保_適用年月日 { get; init; }
    public string? 健保_自動採番 { get; init; }
    /// <summary>
    /// This is a non-nullable int, so when left unset it reads as 0, not null as the nullable
    /// properties around it do.
    /// </summary>
    public int 健保_最終番号 { get; init; }
    /// <summary>
    /// Typed as a shared value object rather than a string, so when a For overload builds the
    /// instance it holds that type's default.
    /// </summary>
    public Lanletro.Shared.ValueObjects.KenpoUnionSeq 健保組合SEQ { get; init; }
    public string? 健組_編入年月日 { get; init; }
    public string? 健組_社会保険事業所整理記号_前 { get; init; }
    public string? 健組_社会保険事業所整理記号_後 { get; init; }
    public string? 健組_社会保険事業所番号 { get; init; }
    public string? 厚年_適用年月日 { get; init; }
    /// <summary>
    /// Like 健保組合SEQ, this is a value-object type, and no For overload fills it.
    /// </summary>
    public Lanletro.Shared.ValueObjects.KikinOrgSeq 基金_団体SEQ { get; init; }
    public string? 基金_加入年月日 { get; init; }
    public string? 基金_事業所整理記号_前 { get; init; }
    public string? 基金_事業所整理記号_後 { get; init; }
    public string? 基金_事業所番号 { get; init; }
    public string? 健保_社会保険事業所整理記号_漢字 { get; init; }
    public string? 健保_社会保険事業所整理記号_カナ { get; init; }
    public string? 健保_社会保険事業所整理記号_協会けんぽ_前 { get; init; }
    public string? 健保_社会保険事業所整理記号_協会けんぽ_後 { get; init; }
    public string? 健保_社会保険事業所整理記号_CSV用_数字 { get; init; }
    public string? 健保_社会保険事業所整理記号_CSV用_カナ { get; init; }
    public string? 健保_社会保険事業所番号 { get; init; }
    public string? 管轄年金事務所コード { get; init; }
    public string? 特定適用事業所区分 { get; init; }

    // ── ラベル値ディスパッチの共通核 ────────
    // 各フィールドの判定定義は「field → 表示上の値文字列」をラベル関数に渡して値の分類を取得する。

    internal Func<string, string?> BizTypeLabel => Labels.BizType;
    /// <summary>
    /// These properties read the matching member of Labels on each access and keep nothing
    /// themselves. Since Labels is get-only and set once in the constructor, they always reflect
    /// the labels object given at construction.
    /// </summary>
    internal Func<string, string?> KyCalcLabel => Labels.KyCalc;
    internal Func<string, string?> KonenTekiyoLabel => Labels.KonenTekiyo;
    internal Func<string, string?> RoundLegalLabel => Labels.RoundLegal;
    internal Func<string, string?> RoundSiteiLabel => Labels.RoundSitei;

    /// <summary>DTO から値を組み立てる。</summary>
    public static OfficeVisibilitySource For(OfficeVisibilityLabels labels, OfficeDto r)
        => new(labels)
        {
            事業形態区分 = r.事業形態区分,
            給与計算有無 = r.給与計算有無,
            有給_有給管理区分 = r.有給_有給管理区分,
            有給_付与月_区分 = r.有給_付与月_区分,
            有給_付与日数_区分 = r.有給_付与日数_区分,
            健保_保険者区分 = r.健保_保険者区分,
            厚年_適用区分 = r.厚年_適用区分,
            社保_健保_端数処理法令区分 = r.社保_健保_端数処理法令区分,
            社保_健保_端数処理区分 = r.社保_健保_端数処理区分,
            社保_厚年_端数処理法令区分 = r.社保_厚年_端数処理法令区分,
            社保_厚年_端数処理区分 = r.社保_厚年_端数処理区分
        };

    /// <summary>復元済みの import 行 DTO から値を組み立てる。対象フィールドは対応する行型からのみ取得する。</summary>
    public static OfficeVisibilitySource For(OfficeVisibilityLabels labels,
        OfficeImportRowDto? basic = null, OfficeSettingImportRowDto? setting = null, OfficeSyahoImportRowDto? syaho = null)
        => new(labels)
        {
            事業形態区分 = basic?.事業形態区分,
            給与計算有無 = setting?.給与計算有無,
            有給_有給管理区分 = setting?.有給_有給管理区分,
            有給_付与月_区分 = setting?.有給_付与月_区分,
            有給_付与日数_区分 = setting?.有給_付与日数_区分,
            健保_保険者区分 = syaho?.健保_保険者区分,
            厚年_適用区分 = syaho?.厚年_適用区分,
            社保_健保_端数処理法令区分 = setting?.社保_健保_端数処理法令区分,
            社保_健保_端数処理区分 = setting?.社保_健保_端数処理区分,
            社保_厚年_端数処理法令区分 = setting?.社保_厚年_端数処理法令区分,
            社保_厚年_端数処理区分 = setting?.社保_厚年_端数処理区分
        };

    /// <summary>事業場詳細ページのフォーム作業値（<see cref="Services.Office.OfficeDetailWork"/>）から値を組み立てる。</summary>
    public static OfficeVisibilitySource For(OfficeVisibilityLabels labels, Services.Office.OfficeDetailWork w)
        => new(labels)
        {
            事業形態区分 = w.Basic.事業形態区分,
            給与計算有無 = w.Setting.給与計算有無,
            有給_有給管理区分 = w.Setting.有給_有給管理区分,
            有給_付与月_区分 = w.Setting.有給_付与月_区分,
            有給_付与日数_区分 = w.Setting.有給_付与日数_区分,
            健保_保険者区分 = w.Syaho.健保_保険者区分,
            厚年_適用区分 = w.Syaho.厚年_適用区分,
            社保_健保_端数処理法令区分 = w.Setting.社保_健保_端数処理法令区分,
            社保_健保_端数処理区分 = w.Setting.社保_健保_端数処理区分,
            社保_厚年_端数処理法令区分 = w.Setting.社保_厚年_端数処理法令区分,
            社保_厚年_端数処理区分 = w.Setting.社保_厚年_端数処理区分
        };
}
