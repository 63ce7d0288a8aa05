/*
 * Helpers for a value split across fixed-capacity input segments: spreading typed or pasted text
 * forward, finding where the caret lands, stepping back on Backspace, and sizing maxlength so
 * overflow is accepted.
 */
using Microsoft.AspNetCore.Components.Web;

namespace Lanletro.Shared.Components.Forms;

/// <summary>分割入力の配分（断片 index へ打たれた文字を、あふれた分だけ後続の断片へ流す）。</summary>
public static class NsSegmentDistribute
{
    /// <summary>
    /// 断片 index に typed を入れ、容量を超えた分を後続の断片へ順に詰めた値の一覧を返す。
    /// あふれを受けた断片は受けた文字で置き換わり、全容量を超えた分は捨てる。届かない断片は元の値のまま。
    /// </summary>
    public static List<string> Distribute(IReadOnlyList<int> capacities, IReadOnlyList<string?> current, int index, string typed)
    {
        // Works on a copy with nulls turned into empty strings, so current is left untouched.
        var result = current.Select(v => v ?? "").ToList();
        var rest = typed ?? "";
        for (var k = index; k < capacities.Count; k++)
        {
            var take = Math.Min(capacities[k], rest.Length);
            // Example: capacities 3,4,4 from index 0 with 12345678 give 123, 4567, 8. An empty
            // typed value clears the segment at index and stops.
            result[k] = rest[..take];
            rest = rest[take..];
            if (rest.Length == 0)
            {
                break;
            }
        }
        return result;
    }

    /// <summary>typed の最後の文字が入る断片（全容量を超えるときは最後の断片）。</summary>
    public static int LandingIndex(IReadOnlyList<int> capacities, int index, string typed)
    {
        var rest = (typed ?? "").Length;
        var k = index;
        // Same example: 8 exceeds 3, then 5 exceeds 4, so the caret lands on 2. A length exactly
        // equal to a capacity stays in that segment.
        while (k < capacities.Count - 1 && rest > capacities[k])
        {
            rest -= capacities[k];
            k++;
        }
        return k;
    }
}

/// <summary>空の断片で Backspace を押したとき、前の断片の末尾 1 文字を消してそこへ戻る。</summary>
public static class NsSegmentBackspace
{
    /// <summary>移動しないキーなら null。</summary>
    public static (int TargetIndex, string TargetValue)? Resolve(KeyboardEventArgs e, int index, IReadOnlyList<string?> values)
    {
        if (e.Key != "Backspace" || e.CtrlKey || e.AltKey || e.MetaKey)
        {
            return null;
        }
        if (index <= 0 || index >= values.Count || !string.IsNullOrEmpty(values[index]))
        {
            return null;
        }

        var previous = values[index - 1] ?? "";
        // A previous value of 12 becomes 1 and focus moves back; an empty previous value stays
        // empty.
        return (index - 1, previous.Length > 0 ? previous[..^1] : "");
    }
}

/// <summary>分割断片のネイティブ maxlength（貼り付けのあふれを受けられるよう、以降の断片の容量の合計）。</summary>
public static class NsSegmentMaxLength
{
    /// <summary>後続の断片がない・index が範囲外なら null（断片自身の容量を使う）。</summary>
    public static int? From(IReadOnlyList<int> capacities, int index)
    {
        if (index < 0 || index >= capacities.Count - 1)
        {
            return null;
        }
        // For capacities 3,4,4, index 0 gives 11, index 1 gives 8, and index 2 gives null as the
        // last segment.
        return capacities.Skip(index).Sum();
    }
}
