/*
 * Merges applied and provisional location records into one display list, and flags each entry as
 * provisional or not. Null inputs count as empty. Each record is paired with a canonicalized code,
 * which comes from its pending edit when one exists for its SEQ. The list is then sorted by that
 * code's sort key, then by the ordinal code, then applied before provisional, then by SEQ.
 */
namespace Lanletro.Domain.GALLENO.Services.Location;

/// <summary>
/// 事業場一覧の表示順（コード昇順）を組み立てる純粋ロジック。
/// <para>
/// 並べ替えは コード → provisional 後 → SEQ の順で行う。
/// 編集中の値がある適用済みレコードは、編集中のコードで並べ替える。
/// </para>
/// </summary>
public static class LocationDisplayOrder
{
	/// <summary>
	/// 一覧を表示順に並べた結果を返す。
	/// </summary>
	/// <param name="existing">適用済みレコード。</param>
	/// <param name="provisional">発番予定のレコード。</param>
	/// <param name="existingEdits">編集中の適用済みで置き換えるレコード（事業場SEQ → 編集中モデル）。</param>
	public static IReadOnlyList<LocationDisplayEntry> Arrange(
		IEnumerable<LocationDto> existing,
		IEnumerable<LocationDto> provisional,
		IReadOnlyDictionary<int, LocationDto>? existingEdits = null)
	{
		// Each entry carries its own sort code, so an edited record keeps its original data in the
		// entry but sorts by the edited code.
		var items = new List<(LocationDisplayEntry Entry, string Code)>();
		foreach (var e in existing ?? Enumerable.Empty<LocationDto>())
		{
			// 編集中の値があればそちらで並べ替える（並べ替え鍵のコードは編集中のもの）。
			var display = existingEdits is not null && existingEdits.TryGetValue((int)e.事業場SEQ, out var ed)
				? ed : e;
			// The entry wraps the original record e, not the edit, so only the ordering reflects
			// pending edits.
			items.Add((new LocationDisplayEntry(e, false), LocationValidation.CanonicalizeCode(display.事業場コード)));
		}
		foreach (var p in provisional ?? Enumerable.Empty<LocationDto>())
			items.Add((new LocationDisplayEntry(p, true), LocationValidation.CanonicalizeCode(p.事業場コード)));

		// The ordinal comparison breaks ties between codes that share a sort key. If an applied
		// and a provisional record end up with the same code, the applied one comes first (false
		// sorts before true), and equal pairs fall back to lower SEQ.
		return items
			.OrderBy(r => LocationValidation.CodeSortKey(r.Code))
			.ThenBy(r => r.Code, StringComparer.Ordinal)
			.ThenBy(r => r.Entry.Provisional)                     // 同一コード: 適用済みを先
			.ThenBy(r => (int)r.Entry.Location.事業場SEQ)         // 最後は SEQ 順
			.Select(r => r.Entry)
			.ToList();
	}
}
