/*
 * Holds an immutable copy of the staged location changes: new locations, edits to existing
 * locations keyed by 事業場SEQ, and the deletions for each kind. It reduces them to one normalized
 * fingerprint string. Comparing a captured snapshot's Fingerprint() with the static Fingerprint
 * computed over the live state tells whether anything watched has changed. Capture clones each
 * DTO, so later edits to the live objects do not alter the snapshot. Sorting by SEQ makes the
 * fingerprint ignore input order.
 */
using System.Text;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Location;

/// <summary>
/// 事業場編集モーダルの「内容が変わったか」判定に使う、感知フィールド集合の正規化スナップショット。
///
/// 感知対象は 事業場SEQ 事業場コード 事業場名称 事業場カナ名 郵便番号 都道府県コード 住所1/2/3 住所カナ1/2/3
/// 電話番号 FAX番号 代表者氏名/ｶﾅ/職名 の計 17 項目だが、判定は 1 つの正規化文字列に畳む
/// （項目の区切りは制御文字 U+001F、行の終端は U+001E）。
/// </summary>
public sealed class LocationStageSnapshot {
    /// <summary>感知フィールド 17 項目を結合するセパレーター（制御文字 U+001F）。</summary>
    private const char Us = '\x1F';

    /// <summary>行終端（制御文字 U+001E）。</summary>
    private const char Rs = '\x1E';

    /// <summary>現在 staging 中の新規事業場（全件総置き換え）。</summary>
    public IReadOnlyList<LocationDto> ProvisionalLocations { get; }

    /// <summary>現在 staging 中の既存事業場編集（Key=事業場SEQ）。</summary>
    public IReadOnlyDictionary<int, LocationDto> ExistingLocationEdits { get; }

    /// <summary>現在 staging 中の既存事業場削除。</summary>
    public IReadOnlyCollection<int> ExistingLocationDeletes { get; }

    /// <summary>現在 staging 中の新規事業場削除（事業場SEQ で照合）。</summary>
    public IReadOnlyCollection<int> ProvisionalLocationDeletes { get; }

    /// <summary>
    /// Private, so Capture is the only way to build a snapshot.
    /// </summary>
    private LocationStageSnapshot(
        IReadOnlyList<LocationDto> provisionalLocations,
        IReadOnlyDictionary<int, LocationDto> existingLocationEdits,
        IReadOnlyCollection<int> existingLocationDeletes,
        IReadOnlyCollection<int> provisionalLocationDeletes) {
        ProvisionalLocations = provisionalLocations;
        ExistingLocationEdits = existingLocationEdits;
        ExistingLocationDeletes = existingLocationDeletes;
        ProvisionalLocationDeletes = provisionalLocationDeletes;
    }

    /// <summary>現状値を Clone してスナップショットを取る。</summary>
    public static LocationStageSnapshot Capture(
        IEnumerable<LocationDto> provisionalLocations,
        IReadOnlyDictionary<int, LocationDto> existingLocationEdits,
        IEnumerable<int> existingLocationDeletes,
        IEnumerable<int> provisionalLocationDeletes) {
        // Deletes become HashSets, so duplicate SEQs collapse. For example, deletes [3,3]
        // fingerprint the same as [3].
        return new LocationStageSnapshot(
            provisionalLocations.Select(l => l.Clone()).ToList(),
            existingLocationEdits.ToDictionary(kv => kv.Key, kv => kv.Value.Clone()),
            existingLocationDeletes.ToHashSet(),
            provisionalLocationDeletes.ToHashSet());
    }

    /// <summary>感知対象データ全体の正規化文字列（保存ボタンの活性判定に使う）。</summary>
    public string Fingerprint() => Fingerprint(ProvisionalLocations, ExistingLocationEdits, ExistingLocationDeletes, ProvisionalLocationDeletes);

    /// <summary>
    /// 感知対象データ全体の正規化文字列。順序は入力順ではなく事業場SEQ 昇順に正規化する。
    /// </summary>
    public static string Fingerprint(
        IEnumerable<LocationDto> provisionalLocations,
        IReadOnlyDictionary<int, LocationDto> existingLocationEdits,
        IEnumerable<int> existingLocationDeletes,
        IEnumerable<int> provisionalLocationDeletes) {
        // Section tags keep sections apart: SEQ 5 moved from the existing-delete set to the
        // provisional-delete set changes "|exdel|5|prdel|" to "|exdel||prdel|5".
        var sb = new StringBuilder();
        sb.Append("prov|");
        // Rows are sorted by SEQ. OrderBy is stable, so rows with equal SEQ keep their input
        // order, and reordering those rows changes the fingerprint.
        foreach (var l in provisionalLocations.OrderBy(l => l.事業場SEQ)) AppendDto(sb, l);
        sb.Append("|edits|");
        foreach (var kv in existingLocationEdits.OrderBy(kv => kv.Key)) {
            // The dictionary key is written before the row, so the same DTO filed under a
            // different key yields different text.
            sb.Append(kv.Key).Append(':');
            AppendDto(sb, kv.Value);
        }
        // Sorting means {3,1} and {1,3} both produce "3" and "1" joined as "1,3".
        sb.Append("|exdel|").AppendJoin(',', existingLocationDeletes.OrderBy(x => x));
        sb.Append("|prdel|").AppendJoin(',', provisionalLocationDeletes.OrderBy(x => x));
        return sb.ToString();
    }

    /// <summary>単一行のフィンガープリント。感知行は 事業場SEQ〜代表者職名。</summary>
    public static string Fingerprint(LocationDto location) {
        var sb = new StringBuilder();
        AppendDto(sb, location);
        return sb.ToString();
    }

    private static void AppendDto(StringBuilder sb, LocationDto l) {
        // Writes the 17 watched fields separated by Us and closed by Rs. A null field appends
        // nothing, so null and an empty string fingerprint the same. Fields outside this list
        // never affect change detection.
        sb.Append((int)l.事業場SEQ).Append(Us)
          .Append(l.事業場コード).Append(Us).Append(l.事業場名称).Append(Us)
          .Append(l.事業場カナ名).Append(Us).Append(l.郵便番号).Append(Us).Append(l.都道府県コード).Append(Us)
          .Append(l.住所1).Append(Us).Append(l.住所2).Append(Us).Append(l.住所3).Append(Us)
          .Append(l.住所カナ1).Append(Us).Append(l.住所カナ2).Append(Us).Append(l.住所カナ3).Append(Us)
          .Append(l.電話番号).Append(Us).Append(l.FAX番号).Append(Us).Append(l.代表者氏名).Append(Us)
          .Append(l.代表者カナ氏名).Append(Us).Append(l.代表者職名).Append(Rs);    // 行終端
    }
}
