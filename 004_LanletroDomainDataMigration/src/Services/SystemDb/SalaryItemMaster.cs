/*
 * Builds a read-only lookup over three fetched master tables: item base rows, item set rows and
 * set detail rows. Build drops rows whose 削除フラグ is exactly "1" and indexes base and detail rows by
 * (項目分類, 項目タイプ). It then joins each base row to every set row that shares its 項目セットID, but only
 * when a detail row with the same set id, kind and type exists. The joined list is sorted, and
 * FixedItems is filtered from it. The raw Bases, Sets and SetDetails lists are kept as passed,
 * deleted rows included.
 */
using System.Linq;

namespace Lanletro.Domain.DataMigration.Services.SystemDb;

/// <summary>
/// システムDB の **給与項目基礎マスタ**（項目基礎テーブル / 項目セットテーブル / 項目セット明細テーブル）を
/// エラーチェック・データ変換で参照するための **取得専用キャッシュ**。
///
/// キャッシュの性質:
///   - 読み取り専用。システムDB 側の行を GET したものをそのまま保持する。
///   - 削除フラグ=1（論理削除済み）の行はインデックス・結合ビューから除外する。
///   - 項目分類 + 項目タイプ をキーにした Base / SetDetail のインデックスと、
///     Base・Set・SetDetail の結合ビュー（全件 / 項目固定有無=1 のみ）を提供する。
/// </summary>
public sealed class SalaryItemMaster
{
    public IReadOnlyList<SalaryItemBaseRow> Bases { get; }
    public IReadOnlyList<SalaryItemSetRow> Sets { get; }
    public IReadOnlyList<SalaryItemSetDetailRow> SetDetails { get; }

    /// <summary>項目分類 + 項目タイプ をキーにした Base インデックス（参照用）。</summary>
    public IReadOnlyDictionary<(string ItemKind, string ItemType), SalaryItemBaseRow> BasisByClassType { get; }

    /// <summary>項目分類 + 項目タイプ をキーにした SetDetail インデックス（項目セット分類・固定有無 参照用）。</summary>
    public IReadOnlyDictionary<(string ItemKind, string ItemType), SalaryItemSetDetailRow> SetDetailByClassType { get; }

    /// <summary>Base・Set・SetDetail を項目セットIDで結合したビュー。</summary>
    public IReadOnlyList<JoinedItem> JoinedItems { get; }

    /// <summary>項目固定有無=1 のみ抜き出したビュー。</summary>
    public IReadOnlyList<JoinedItem> FixedItems { get; }

    /// <summary>
    /// Private, so instances come only from Build, which computes every index and view.
    /// </summary>
    private SalaryItemMaster(
        IReadOnlyList<SalaryItemBaseRow> bases,
        IReadOnlyList<SalaryItemSetRow> sets,
        IReadOnlyList<SalaryItemSetDetailRow> setDetails,
        IReadOnlyDictionary<(string, string), SalaryItemBaseRow> basisByClassType,
        IReadOnlyDictionary<(string, string), SalaryItemSetDetailRow> setDetailByClassType,
        IReadOnlyList<JoinedItem> joinedItems,
        IReadOnlyList<JoinedItem> fixedItems)
    {
        Bases = bases;
        Sets = sets;
        SetDetails = setDetails;
        BasisByClassType = basisByClassType;
        SetDetailByClassType = setDetailByClassType;
        JoinedItems = joinedItems;
        FixedItems = fixedItems;
    }

    /// <summary>
    /// 取得済みの 3 テーブルから結合ビューを組み立てたインスタンスを生成する。
    /// Base の項目セットID で Set を引き、(項目セットID, 項目分類, 項目タイプ) で SetDetail を結合する
    /// （削除フラグ=1 は除外）。
    /// </summary>
    public static SalaryItemMaster Build(
        IReadOnlyList<SalaryItemBaseRow>? bases,
        IReadOnlyList<SalaryItemSetRow>? sets,
        IReadOnlyList<SalaryItemSetDetailRow>? setDetails)
    {
        // Null inputs become empty lists, giving a master with empty indexes and views instead of
        // a NullReferenceException.
        bases ??= Array.Empty<SalaryItemBaseRow>();
        sets ??= Array.Empty<SalaryItemSetRow>();
        setDetails ??= Array.Empty<SalaryItemSetDetailRow>();

        // 削除フラグ=1 は「論理削除済み」。インデックスから除外する。
        var basisByClassType = new Dictionary<(string, string), SalaryItemBaseRow>();
        foreach (var b in bases)
        {
            // Only the exact string "1" counts as deleted; null, "0" or any other value keeps the
            // row.
            if (b.削除フラグ == "1") continue;
            // Keys use 項目分類 and 項目タイプ as stored, untrimmed, so lookups must pass the same form.
            var key = (b.項目分類, b.項目タイプ);
            // When two rows share a key, the first one in input order is kept.
            if (!basisByClassType.ContainsKey(key)) basisByClassType[key] = b;
        }

        var setDetailByClassType = new Dictionary<(string, string), SalaryItemSetDetailRow>();
        foreach (var sd in setDetails)
        {
            if (sd.削除フラグ == "1") continue;
            var key = (sd.項目分類, sd.項目タイプ);
            // This index ignores 項目セットID, so across sets the first detail row for a kind and type
            // wins.
            if (!setDetailByClassType.ContainsKey(key)) setDetailByClassType[key] = sd;
        }

        // Several set rows can share one 項目セットID, one per セット連番, so each id maps to a list.
        var setsById = sets
            .Where(s => s.削除フラグ != "1")
            .GroupBy(s => s.項目セットID)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<SalaryItemSetRow>)g.ToList());

        // (項目セットID, 項目分類, 項目タイプ) → SetDetail
        var setDetailByKey = new Dictionary<(string, string, string), SalaryItemSetDetailRow>();
        foreach (var sd in setDetails)
        {
            if (sd.削除フラグ == "1") continue;
            var key = (sd.項目セットID, sd.項目分類, sd.項目タイプ);
            if (!setDetailByKey.ContainsKey(key)) setDetailByKey[key] = sd;
        }

        var joined = new List<JoinedItem>();
        foreach (var b in bases)
        {
            if (b.削除フラグ == "1") continue;
            var setId = b.項目セットID ?? "";
            // Bases without a set id are left out of the joined views but remain in
            // BasisByClassType.
            if (setId.Length == 0) continue;
            if (!setsById.TryGetValue(setId, out var matched)) continue;
            foreach (var s in matched)
            {
                // The detail key does not depend on s, so a base joins either every set row of its
                // id or none. For example, set id A with 連番 1 and 2 and one matching detail yields
                // two joined items.
                if (!setDetailByKey.TryGetValue((setId, b.項目分類, b.項目タイプ), out var sd)) continue;
                joined.Add(new JoinedItem(
                    Base: b,
                    セット連番: s.項目セット連番,
                    項目固定有無: s.項目固定有無,
                    複数連番文字: s.複数連番文字,
                    項目セット分類: sd.項目セット分類));
            }
        }
        // Ordinal comparison keeps the order independent of culture: set id first, then セット連番,
        // then kind and type.
        joined = joined
            .OrderBy(j => j.Base.項目セットID, StringComparer.Ordinal)
            .ThenBy(j => j.セット連番)
            .ThenBy(j => j.Base.項目分類, StringComparer.Ordinal)
            .ThenBy(j => j.Base.項目タイプ, StringComparer.Ordinal)
            .ToList();

        // Requires exactly "1"; Where keeps the sorted order.
        var fixedItems = joined.Where(j => j.項目固定有無 == "1").ToList();
        return new SalaryItemMaster(bases, sets, setDetails, basisByClassType, setDetailByClassType, joined, fixedItems);
    }

    /// <summary>
    /// Base × Set × SetDetail 結合の射影。
    /// </summary>
    public sealed record JoinedItem(
        SalaryItemBaseRow Base,
        int セット連番,
        string? 項目固定有無,
        string? 複数連番文字,
        string? 項目セット分類);
}
