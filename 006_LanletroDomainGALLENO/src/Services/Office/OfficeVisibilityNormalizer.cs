/*
 * Runs office records through visibility tables for the save, bulk-edit and import paths, clearing
 * fields through per-type clearer dictionaries. Each entry point builds a visibility source from
 * the labels and the data. It then hands a table, the target object and the matching dictionary of
 * field key to clearing action to VisibilityNormalizer.Apply. Save, display and bulk paths work on
 * copies and return them. Import paths change the row they are given in place, return the list
 * Apply produces, and pass a gate predicate built from the set of bound column names. Rouho
 * entries use their own table, source type and clearers, separate from the office-level ones.
 */
using System.Text.Json;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Shared.Visibility;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>事業所 項目制御の保存・一括・インポート共通（正規値 §22 / 有効区分 §8.1.B）。</summary>
public static class OfficeVisibilityNormalizer
{
    /// <summary>
    /// Works only on a copy, so the caller's work is left unchanged. Round-legal defaults are
    /// filled first, and only then is the source built from the copy. So the source is created from
    /// settings that already hold the filled values. Passing false skips the filling and builds the
    /// source from the settings as they came in.
    /// </summary>
    public static OfficeDetailWork NormalizeForSave(
        OfficeDetailWork work,
        OfficeVisibilityLabels labels,
        bool fillMissingRoundLegal = true)
    {
        // The JSON round trip builds a new object graph, so the clearers below mutate only the
        // copy. Only members that System.Text.Json serializes survive into the copy.
        var copy = CloneWork(work);
        if (fillMissingRoundLegal)
        {
            OfficeSettingDefaults.FillMissingRoundLegalDivision(copy.Setting);
        }

        var source = OfficeVisibilitySource.For(labels, copy);
        VisibilityNormalizer.Apply(OfficeVisibility.Table, source, copy, WorkClearers);
        // Each rouho entry of the copy is normalized on its own, against the rouho table and a
        // source built from that entry alone. The office-level source plays no part in these
        // entries.
        foreach (var entry in copy.RouhoList)
        {
            NormalizeRouho(entry);
        }

        return copy;
    }

    /// <summary>
    /// Mutates the entry in place. Callers pass either an entry of an already cloned work or the
    /// result of Clone, so the caller's own entry is not modified.
    /// </summary>
    private static void NormalizeRouho(OfficeRouhoEntry entry)
    {
        var source = RouhoVisibilitySource.For(entry);
        VisibilityNormalizer.Apply(RouhoEntryVisibility.Table, source, entry, RouhoWorkClearers);
    }

    /// <summary>
    /// Normalizes entry.Clone() rather than entry, so a list shown on screen can be normalized
    /// without touching the stored entries.
    /// </summary>
    public static OfficeRouhoEntry NormalizeRouhoForDisplay(OfficeRouhoEntry entry)
    {
        var copy = entry.Clone();
        NormalizeRouho(copy);
        return copy;
    }

    /// <summary>
    /// If deserialization yields null, an InvalidOperationException is thrown. For example, a null
    /// work serializes to "null", which deserializes back to null.
    /// </summary>
    private static OfficeDetailWork CloneWork(OfficeDetailWork work) =>
        JsonSerializer.Deserialize<OfficeDetailWork>(JsonSerializer.Serialize(work))
        ?? throw new InvalidOperationException("事業所詳細ワークのクローンに失敗しました。");

    /// <summary>
    /// Any list that Apply returns is discarded here; only the cleared clone is returned.
    /// </summary>
    public static OfficeDto NormalizeForBulk(OfficeDto row, OfficeVisibilityLabels labels)
    {
        // The source is built from the original row before cloning. Visibility is therefore
        // decided from the row's incoming values, while clearing happens on the clone.
        var source = OfficeVisibilitySource.For(labels, row);
        var working = row.Clone();
        // No bound gate is passed in this call.
        VisibilityNormalizer.Apply(OfficeVisibility.Table, source, working, BulkClearers);
        return working;
    }

    /// <summary>
    /// Clears fields directly on the import row and returns Apply's list. Only gates whose inputs
    /// are all present in bound take part.
    /// </summary>
    public static IReadOnlyList<string> ApplyImportBasic(
        OfficeImportRowDto row,
        IReadOnlySet<string> bound,
        OfficeVisibilityLabels labels)
    {
        var source = OfficeVisibilitySource.For(labels, row);
        return VisibilityNormalizer.Apply(
            OfficeVisibility.Table,
            source,
            row,
            ImportBasicClearers,
            BoundGate(bound));
    }

    /// <summary>
    /// The optional syaho row is passed into the source so that gates in the shared table can also
    /// read social-insurance values. The syaho bound names are merged in, so those gates count as
    /// bound.
    /// </summary>
    public static IReadOnlyList<string> ApplyImportSetting(
        OfficeSettingImportRowDto row,
        IReadOnlySet<string> bound,
        OfficeVisibilityLabels labels,
        OfficeSyahoImportRowDto? syaho = null,
        IReadOnlySet<string>? boundSyaho = null)
    {
        var source = OfficeVisibilitySource.For(labels, setting: row, syaho: syaho);
        // When boundSyaho is null or empty, bound itself is used unchanged; otherwise a new merged
        // set is built.
        var combinedBound = UnionBound(bound, boundSyaho);
        return VisibilityNormalizer.Apply(
            OfficeVisibility.Table,
            source,
            row,
            ImportSettingClearers,
            BoundGate(combinedBound));
    }

    /// <summary>
    /// Returns the original set when there is nothing to add, which avoids an allocation. Otherwise
    /// it returns a new ordinal HashSet, e.g. bound {"A"} with other {"B"} gives {"A","B"}. The
    /// merged set always compares ordinally, while an unmerged bound keeps whatever comparer it
    /// already had.
    /// </summary>
    private static IReadOnlySet<string> UnionBound(IReadOnlySet<string> bound, IReadOnlySet<string>? other)
    {
        if (other is null || other.Count == 0)
        {
            return bound;
        }

        // Copying into a new set keeps the caller's bound set unmodified by UnionWith.
        var merged = new HashSet<string>(bound, StringComparer.Ordinal);
        merged.UnionWith(other);
        return merged;
    }

    /// <summary>
    /// A gate passes only if every one of its input names is in bound. For example, inputs
    /// ["X","Y"] with bound {"X"} gives false. A gate with no inputs gives true, because All over
    /// an empty sequence is true.
    /// </summary>
    internal static Func<VisibilityGate<OfficeVisibilitySource>, bool> BoundGate(IReadOnlySet<string> bound) =>
        gate => gate.Inputs.All(bound.Contains);

    /// <summary>
    /// Same pattern as the basic and setting imports, with the source built only from the syaho
    /// row.
    /// </summary>
    public static IReadOnlyList<string> ApplyImportSyaho(
        OfficeSyahoImportRowDto row,
        IReadOnlySet<string> bound,
        OfficeVisibilityLabels labels)
    {
        var source = OfficeVisibilitySource.For(labels, syaho: row);
        return VisibilityNormalizer.Apply(
            OfficeVisibility.Table,
            source,
            row,
            ImportSyahoClearers,
            BoundGate(bound));
    }

    /// <summary>
    /// Rouho rows need no labels. Their source is built from the row alone, and the rouho table and
    /// gate type are used.
    /// </summary>
    public static IReadOnlyList<string> ApplyImportRouho(OfficeRouhoImportRowDto row, IReadOnlySet<string> bound)
    {
        var source = RouhoVisibilitySource.For(row);
        return VisibilityNormalizer.Apply(
            RouhoEntryVisibility.Table,
            source,
            row,
            RouhoImportClearers,
            RouhoBoundGate(bound));
    }

    /// <summary>
    /// Same all-inputs-bound rule as BoundGate, typed for the rouho source so it can be passed with
    /// the rouho table.
    /// </summary>
    internal static Func<VisibilityGate<RouhoVisibilitySource>, bool> RouhoBoundGate(IReadOnlySet<string> bound) =>
        gate => gate.Inputs.All(bound.Contains);

    /// <summary>画面・保存ワーク（§8.2 table-driven）。</summary>
    public static IReadOnlyDictionary<string, Action<OfficeDetailWork>> WorkClearers { get; } =
        new Dictionary<string, Action<OfficeDetailWork>>(StringComparer.Ordinal)
        {
            ["法人番号"] = w => w.Basic.法人番号 = null,
            ["賃金入力方法区分"] = w => w.Setting.賃金入力方法区分 = null,
            ["社保_健保_端数処理区分"] = w => w.Setting.社保_健保_端数処理区分 = null,
            ["社保_健保_切上額"] = w => w.Setting.社保_健保_切上額 = null,
            ["社保_厚年_端数処理区分"] = w => w.Setting.社保_厚年_端数処理区分 = null,
            ["社保_厚年_切上額"] = w => w.Setting.社保_厚年_切上額 = null,
            ["社保_健保_介護保険料調整方法"] = w => w.Setting.社保_健保_介護保険料調整方法 = null,
            ["有給_繰越区分"] = w => w.Setting.有給_繰越区分 = null,
            ["有給_管理簿作成区分"] = w => w.Setting.有給_管理簿作成区分 = null,
            ["有給_基準日区分"] = w => w.Setting.有給_基準日区分 = null,
            ["有給_付与月_区分"] = w => w.Setting.有給_付与月_区分 = null,
            ["有給_付与月_開始月_事業所単位"] = w => w.Setting.有給_付与月_開始月_事業所単位 = null,
            ["有給_付与月_初年度"] = w => w.Setting.有給_付与月_初年度 = null,
            ["有給_付与日数_区分"] = w => w.Setting.有給_付与日数_区分 = null,
            ["有給_付与日数_初年度"] = w => w.Setting.有給_付与日数_初年度 = null,
            ["有給_付与日数_次年度増加日数"] = w => w.Setting.有給_付与日数_次年度増加日数 = null,
            ["有給_付与日数_次次年度増加日数"] = w => w.Setting.有給_付与日数_次次年度増加日数 = null,
            ["有給_付与日数_上限"] = w => w.Setting.有給_付与日数_上限 = null,
            ["健保_協会支部コード"] = w => w.Syaho.健保_協会支部コード = null,
            ["健保_適用年月日"] = w => w.Syaho.健保_適用年月日 = null,
            ["健保_自動採番"] = w => w.Syaho.健保_自動採番 = null,
            ["健保組合SEQ"] = w => w.Syaho.健保組合SEQ = Lanletro.Shared.ValueObjects.KenpoUnionSeq.FromRaw(0),
            ["健組_編入年月日"] = w => w.Syaho.健組_編入年月日 = null,
            ["健組_社会保険事業所整理記号_前"] = w => w.Syaho.健組_社会保険事業所整理記号_前 = null,
            ["健組_社会保険事業所整理記号_後"] = w => w.Syaho.健組_社会保険事業所整理記号_後 = null,
            ["健組_社会保険事業所番号"] = w => w.Syaho.健組_社会保険事業所番号 = null,
            ["厚年_適用年月日"] = w => w.Syaho.厚年_適用年月日 = null,
            ["基金_団体SEQ"] = w => w.Syaho.基金_団体SEQ = Lanletro.Shared.ValueObjects.KikinOrgSeq.FromRaw(0),
            ["基金_加入年月日"] = w => w.Syaho.基金_加入年月日 = null,
            ["基金_事業所整理記号_前"] = w => w.Syaho.基金_事業所整理記号_前 = null,
            ["基金_事業所整理記号_後"] = w => w.Syaho.基金_事業所整理記号_後 = null,
            ["基金_事業所番号"] = w => w.Syaho.基金_事業所番号 = null,
            ["健保_社会保険事業所整理記号_漢字"] = w => w.Syaho.健保_社会保険事業所整理記号_漢字 = null,
            ["健保_社会保険事業所整理記号_カナ"] = w => w.Syaho.健保_社会保険事業所整理記号_カナ = null,
            ["健保_社会保険事業所整理記号_協会けんぽ_前"] = w => w.Syaho.健保_社会保険事業所整理記号_協会けんぽ_前 = null,
            ["健保_社会保険事業所整理記号_協会けんぽ_後"] = w => w.Syaho.健保_社会保険事業所整理記号_協会けんぽ_後 = null,
            ["健保_社会保険事業所整理記号_CSV用_数字"] = w => w.Syaho.健保_社会保険事業所整理記号_CSV用_数字 = null,
            ["健保_社会保険事業所整理記号_CSV用_カナ"] = w => w.Syaho.健保_社会保険事業所整理記号_CSV用_カナ = null,
            ["健保_社会保険事業所番号"] = w => w.Syaho.健保_社会保険事業所番号 = null,
            ["管轄年金事務所コード"] = w => w.Syaho.管轄年金事務所コード = null,
            ["特定適用事業所区分"] = w => w.Syaho.特定適用事業所区分 = null
        };

    /// <summary>
    /// Has only six keys, the visibility-controlled columns that OfficeDto carries. Each entry
    /// nulls the same-named property on the cloned row.
    /// </summary>
    public static IReadOnlyDictionary<string, Action<OfficeDto>> BulkClearers { get; } =
        new Dictionary<string, Action<OfficeDto>>(StringComparer.Ordinal)
        {
            ["法人番号"] = r => r.法人番号 = null,
            ["賃金入力方法区分"] = r => r.賃金入力方法区分 = null,
            ["健保_適用年月日"] = r => r.健保_適用年月日 = null,
            ["厚年_適用年月日"] = r => r.厚年_適用年月日 = null,
            ["管轄年金事務所コード"] = r => r.管轄年金事務所コード = null,
            ["特定適用事業所区分"] = r => r.特定適用事業所区分 = null
        };

    /// <summary>
    /// The basic import row has a single clearable key. It shares key names with the other
    /// dictionaries, so one table can drive every target type.
    /// </summary>
    public static IReadOnlyDictionary<string, Action<OfficeImportRowDto>> ImportBasicClearers { get; } =
        new Dictionary<string, Action<OfficeImportRowDto>>(StringComparer.Ordinal)
        {
            ["法人番号"] = r => r.法人番号 = null
        };

    /// <summary>
    /// Mirrors the settings part of WorkClearers key for key, but writes to the flat import row
    /// instead of w.Setting.
    /// </summary>
    public static IReadOnlyDictionary<string, Action<OfficeSettingImportRowDto>> ImportSettingClearers { get; } =
        new Dictionary<string, Action<OfficeSettingImportRowDto>>(StringComparer.Ordinal)
        {
            ["賃金入力方法区分"] = r => r.賃金入力方法区分 = null,
            ["社保_健保_端数処理区分"] = r => r.社保_健保_端数処理区分 = null,
            ["社保_健保_切上額"] = r => r.社保_健保_切上額 = null,
            ["社保_厚年_端数処理区分"] = r => r.社保_厚年_端数処理区分 = null,
            ["社保_厚年_切上額"] = r => r.社保_厚年_切上額 = null,
            ["社保_健保_介護保険料調整方法"] = r => r.社保_健保_介護保険料調整方法 = null,
            ["有給_繰越区分"] = r => r.有給_繰越区分 = null,
            ["有給_管理簿作成区分"] = r => r.有給_管理簿作成区分 = null,
            ["有給_基準日区分"] = r => r.有給_基準日区分 = null,
            ["有給_付与月_区分"] = r => r.有給_付与月_区分 = null,
            ["有給_付与月_開始月_事業所単位"] = r => r.有給_付与月_開始月_事業所単位 = null,
            ["有給_付与月_初年度"] = r => r.有給_付与月_初年度 = null,
            ["有給_付与日数_区分"] = r => r.有給_付与日数_区分 = null,
            ["有給_付与日数_初年度"] = r => r.有給_付与日数_初年度 = null,
            ["有給_付与日数_次年度増加日数"] = r => r.有給_付与日数_次年度増加日数 = null,
            ["有給_付与日数_次次年度増加日数"] = r => r.有給_付与日数_次次年度増加日数 = null,
            ["有給_付与日数_上限"] = r => r.有給_付与日数_上限 = null
        };

    /// <summary>
    /// Keys match WorkClearers, but two of them target different members. 健保組合SEQ clears 健保組合コード,
    /// and 基金_団体SEQ clears 基金団体コード. The import row holds these as nullable codes and sets them to
    /// null, while the work form resets its SEQ value objects via FromRaw(0).
    /// </summary>
    public static IReadOnlyDictionary<string, Action<OfficeSyahoImportRowDto>> ImportSyahoClearers { get; } =
        new Dictionary<string, Action<OfficeSyahoImportRowDto>>(StringComparer.Ordinal)
        {
            ["健保_協会支部コード"] = r => r.健保_協会支部コード = null,
            ["健保_適用年月日"] = r => r.健保_適用年月日 = null,
            ["健保_自動採番"] = r => r.健保_自動採番 = null,
            ["健保組合SEQ"] = r => r.健保組合コード = null,
            ["健組_編入年月日"] = r => r.健組_編入年月日 = null,
            ["健組_社会保険事業所整理記号_前"] = r => r.健組_社会保険事業所整理記号_前 = null,
            ["健組_社会保険事業所整理記号_後"] = r => r.健組_社会保険事業所整理記号_後 = null,
            ["健組_社会保険事業所番号"] = r => r.健組_社会保険事業所番号 = null,
            ["厚年_適用年月日"] = r => r.厚年_適用年月日 = null,
            ["基金_団体SEQ"] = r => r.基金団体コード = null,
            ["基金_加入年月日"] = r => r.基金_加入年月日 = null,
            ["基金_事業所整理記号_前"] = r => r.基金_事業所整理記号_前 = null,
            ["基金_事業所整理記号_後"] = r => r.基金_事業所整理記号_後 = null,
            ["基金_事業所番号"] = r => r.基金_事業所番号 = null,
            ["健保_社会保険事業所整理記号_漢字"] = r => r.健保_社会保険事業所整理記号_漢字 = null,
            ["健保_社会保険事業所整理記号_カナ"] = r => r.健保_社会保険事業所整理記号_カナ = null,
            ["健保_社会保険事業所整理記号_協会けんぽ_前"] = r => r.健保_社会保険事業所整理記号_協会けんぽ_前 = null,
            ["健保_社会保険事業所整理記号_協会けんぽ_後"] = r => r.健保_社会保険事業所整理記号_協会けんぽ_後 = null,
            ["健保_社会保険事業所整理記号_CSV用_数字"] = r => r.健保_社会保険事業所整理記号_CSV用_数字 = null,
            ["健保_社会保険事業所整理記号_CSV用_カナ"] = r => r.健保_社会保険事業所整理記号_CSV用_カナ = null,
            ["管轄年金事務所コード"] = r => r.管轄年金事務所コード = null,
            ["特定適用事業所区分"] = r => r.特定適用事業所区分 = null
        };

    /// <summary>
    /// Keyed by the rouho table's field names. Several keys reset a SEQ value object to Unset
    /// instead of nulling the property the key names.
    /// </summary>
    public static IReadOnlyDictionary<string, Action<OfficeRouhoEntry>> RouhoWorkClearers { get; } =
        new Dictionary<string, Action<OfficeRouhoEntry>>(StringComparer.Ordinal)
        {
            ["事業場コード"] = e =>
            {
                // One key clears three members together, so no location SEQ is left pointing at a
                // location whose code and name have been blanked.
                e.事業場SEQ = Lanletro.Shared.ValueObjects.LocationSeq.Unset;
                e.事業場コード = null;
                e.事業場名称 = null;
            },
            ["労保番号1"] = e => e.労保番号1 = null,
            ["労保番号2"] = e => e.労保番号2 = null,
            ["労保番号3"] = e => e.労保番号3 = null,
            ["労保番号4"] = e => e.労保番号4 = null,
            ["労保枝番号"] = e => e.労保枝番号 = null,
            ["労保末尾番号"] = e => e.労保末尾番号 = null,
            ["労保関係適用区分"] = e => e.労保関係適用区分 = null,
            ["労保関係計算区分"] = e => e.労保関係計算区分 = null,
            ["労保関係成立年月日"] = e => e.労保関係成立年月日 = null,
            ["労保関係消滅年月日"] = e => e.労保関係消滅年月日 = null,
            ["労保関係消滅理由"] = e => e.労保関係消滅理由 = null,
            ["労保保険料支払区分"] = e => e.労保保険料支払区分 = null,
            ["労保担当者氏名"] = e => e.労保担当者氏名 = null,
            ["事務組合コード"] = e => e.事務組合SEQ = Lanletro.Shared.ValueObjects.JimuUnionSeq.Unset,
            ["取引銀行コード"] = e => e.取引銀行SEQ = Lanletro.Shared.ValueObjects.TransBankSeq.Unset,
            ["事務組合銀行コード"] = e => e.事務組合銀行SEQ = Lanletro.Shared.ValueObjects.JimuUnionBankSeq.Unset,
            ["監督署コード"] = e => e.監督署コード = null,
            ["事業概要"] = e => e.事業概要 = null,
            ["事業種類コード"] = e => e.事業種類コード = null,
            ["事業種類細目コード"] = e => e.事業種類細目コード = null,
            ["雇保事業所番号1"] = e => e.雇保事業所番号1 = null,
            ["雇保事業所番号2"] = e => e.雇保事業所番号2 = null,
            ["雇保事業所番号3"] = e => e.雇保事業所番号3 = null,
            ["雇保区分"] = e => e.雇保区分 = null,
            ["安定所コード"] = e => e.安定所コード = null
        };

    /// <summary>
    /// Import counterpart of RouhoWorkClearers with the same keys. Here 事業場コード, 事務組合コード, 取引銀行コード
    /// and 事務組合銀行コード are plain code columns set to null, not SEQ values.
    /// </summary>
    public static IReadOnlyDictionary<string, Action<OfficeRouhoImportRowDto>> RouhoImportClearers { get; } =
        new Dictionary<string, Action<OfficeRouhoImportRowDto>>(StringComparer.Ordinal)
        {
            ["事業場コード"] = r => r.事業場コード = null,
            ["労保番号1"] = r => r.労保番号1 = null,
            ["労保番号2"] = r => r.労保番号2 = null,
            ["労保番号3"] = r => r.労保番号3 = null,
            ["労保番号4"] = r => r.労保番号4 = null,
            ["労保枝番号"] = r => r.労保枝番号 = null,
            ["労保末尾番号"] = r => r.労保末尾番号 = null,
            ["労保関係適用区分"] = r => r.労保関係適用区分 = null,
            ["労保関係計算区分"] = r => r.労保関係計算区分 = null,
            ["労保関係成立年月日"] = r => r.労保関係成立年月日 = null,
            ["労保関係消滅年月日"] = r => r.労保関係消滅年月日 = null,
            ["労保関係消滅理由"] = r => r.労保関係消滅理由 = null,
            ["労保保険料支払区分"] = r => r.労保保険料支払区分 = null,
            ["労保担当者氏名"] = r => r.労保担当者氏名 = null,
            ["事務組合コード"] = r => r.事務組合コード = null,
            ["取引銀行コード"] = r => r.取引銀行コード = null,
            ["事務組合銀行コード"] = r => r.事務組合銀行コード = null,
            ["監督署コード"] = r => r.監督署コード = null,
            ["事業概要"] = r => r.事業概要 = null,
            ["事業種類コード"] = r => r.事業種類コード = null,
            ["事業種類細目コード"] = r => r.事業種類細目コード = null,
            ["雇保事業所番号1"] = r => r.雇保事業所番号1 = null,
            ["雇保事業所番号2"] = r => r.雇保事業所番号2 = null,
            ["雇保事業所番号3"] = r => r.雇保事業所番号3 = null,
            ["雇保区分"] = r => r.雇保区分 = null,
            ["安定所コード"] = r => r.安定所コード = null
        };
}
