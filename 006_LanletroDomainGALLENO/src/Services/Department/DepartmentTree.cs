/*
 * Holds the child-to-parent links of departments by SEQ and answers cycle questions over them. The
 * BySeq factories build the map once, and nothing changes it afterwards. WouldFormCycle and
 * WouldFormSelfCycle test a proposed parent change without applying it, and FindCycles reports
 * departments whose parent chain already loops. Every walk follows parents until it reaches an
 * unset SEQ, a SEQ with no entry, or a repeat.
 */
using Lanletro.Shared.Domain;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Department;

/// <summary>部門の親子関係（集約。リポジトリは持たない）</summary>
public sealed class DepartmentTree : IAggregateRoot
{
    private readonly Dictionary<DepartmentSeq, DepartmentSeq> _parentBySeq;

    private DepartmentTree(IEnumerable<KeyValuePair<DepartmentSeq, DepartmentSeq>> edges)
    {
        _parentBySeq = new Dictionary<DepartmentSeq, DepartmentSeq>();
        foreach (var e in edges)
        {
            // Rows with an unset SEQ are dropped; for a repeated SEQ the later edge wins.
            if (!e.Key.IsUnset())
            {
                _parentBySeq[e.Key] = e.Value;
            }
        }
    }

    /// <summary>SEQ の辺（子→親）から木を組む</summary>
    public static DepartmentTree BySeq(IEnumerable<KeyValuePair<DepartmentSeq, DepartmentSeq>> edges) => new(edges);

    /// <summary>部門の行から木を組む</summary>
    public static DepartmentTree BySeq(IEnumerable<DepartmentDto> rows)
        => BySeq(rows.Select(r => new KeyValuePair<DepartmentSeq, DepartmentSeq>(r.部門SEQ, r.親部門SEQ)));

    /// <summary>
    /// seq の親を newParent に付け替えたとき、seq から親をたどる道に循環ができるか。
    /// </summary>
    public bool WouldFormCycle(DepartmentSeq seq, DepartmentSeq newParent)
    {
        var seen = new HashSet<DepartmentSeq>();
        var cur = seq;
        // Uses newParent for seq and the stored links for every other SEQ. With B's parent A,
        // WouldFormCycle(A, B) visits A, B, then A again and returns true; a loop further up the
        // chain that does not pass through seq also counts.
        while (!cur.IsUnset() && TryGetParent(cur, seq, newParent, out var p))
        {
            if (!seen.Add(cur))
            {
                return true;
            }
            cur = p;
        }
        return false;
    }

    /// <summary>newParent から親をたどって seq に戻るか</summary>
    public bool WouldFormSelfCycle(DepartmentSeq seq, DepartmentSeq newParent)
    {
        if (seq.IsUnset())
        {
            return false;
        }
        var seen = new HashSet<DepartmentSeq>();
        var cur = newParent;
        // Follows stored links only. With B's parent A, WouldFormSelfCycle(A, B) steps from B to
        // A, finds seq and returns true.
        while (!cur.IsUnset())
        {
            if (cur == seq)
            {
                return true;
            }
            if (!seen.Add(cur)) // 既に循環している側（新親から先が seq を通らない）
            {
                return false;
            }
            cur = _parentBySeq.TryGetValue(cur, out var p) ? p : DepartmentSeq.Unset;
        }
        return false;
    }

    /// <summary>循環にかかわる行の SEQ を集める</summary>
    public IReadOnlySet<DepartmentSeq> FindCycles()
    {
        var sink = new HashSet<DepartmentSeq>();
        foreach (var start in _parentBySeq.Keys)
        {
            // A key already collected is skipped, and any other key is collected only when its
            // walk revisits some SEQ.
            if (sink.Contains(start) || !ReachesRevisit(start))
            {
                continue;
            }
            // Adds the whole chain from start up to the repeat. With A→B, B→C and C→B the result
            // is A, B and C, so A counts even though it only leads into the loop.
            CollectChain(start, sink);
        }
        return sink;
    }

    private bool TryGetParent(DepartmentSeq cur, DepartmentSeq overridden, DepartmentSeq overriddenParent, out DepartmentSeq parent)
    {
        if (cur == overridden)
        {
            parent = overriddenParent;
            return true;
        }
        return _parentBySeq.TryGetValue(cur, out parent);
    }

    /// <summary>start から親をたどって同じ SEQ に再び行き着くか</summary>
    private bool ReachesRevisit(DepartmentSeq start)
    {
        var seen = new HashSet<DepartmentSeq>();
        var cur = start;
        while (!cur.IsUnset() && _parentBySeq.TryGetValue(cur, out var p))
        {
            if (!seen.Add(cur))
            {
                return true;
            }
            cur = p;
        }
        return false;
    }

    private void CollectChain(DepartmentSeq start, HashSet<DepartmentSeq> sink)
    {
        var chain = new HashSet<DepartmentSeq>();
        var cur = start;
        while (!cur.IsUnset() && _parentBySeq.TryGetValue(cur, out var p))
        {
            if (!chain.Add(cur))
            {
                break;
            }
            sink.Add(cur);
            cur = p;
        }
    }
}
