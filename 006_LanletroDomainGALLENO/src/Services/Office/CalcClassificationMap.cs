using System.Collections.Generic;
using System.Linq;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// OFFICE-004（社保情報「算定区分」）で使う純粋ロジック。
/// <para>
/// <c>OfficeCalcClassification</c> の行のうち、労保関係計算区分が空でなく、
/// 労保関係消滅年月日による消滅判定で除外されないものを、事業所SEQ 単位に <c>HashSet</c> へまとめる。
/// 選択肢は全事業所の区分値を重複除外し、大小文字を区別する順（<c>Ordinal</c>）で並べたもの。
/// </para>
/// </summary>
public static class CalcClassificationMap
{
    /// <summary>
    /// 事業所SEQ ごとの有効な計算区分と、選択肢一覧を組み立てる。
    /// <paramref name="rows"/> が null のときは空の結果を返す。
    /// </summary>
    /// <param name="rows">訪問時点の DB スナップショット。</param>
    /// <param name="today">消滅判定の基準日。</param>
    public static Result Build(IReadOnlyList<OfficeCalcClassification> rows, DateTime today)
    {
        var byOffice = new Dictionary<int, HashSet<string>>();
        // A null snapshot yields an empty map and an empty option list rather than throwing, so
        // callers can bind the result directly.
        if (rows is null)
        {
            return new Result(byOffice, new List<string>());
        }

        foreach (var row in rows)
        {
            // Rows with an empty category or an extinct relationship as of today are dropped
            // before grouping, so an office whose rows are all excluded gets no key at all.
            if (string.IsNullOrEmpty(row.労保関係計算区分) || RouhoExtinction.IsExtinct(row.労保関係消滅年月日, today))
            {
                continue;
            }
            var key = (int)row.事業所SEQ;
            if (!byOffice.TryGetValue(key, out var values))
            {
                values = new HashSet<string>();
                byOffice[key] = values;
            }
            // HashSet ignores a repeated category for the same office, e.g. two rows with the same
            // value under office 5 leave one entry.
            values.Add(row.労保関係計算区分);
        }

        // Distinct merges values shared across offices; Ordinal sorting compares by code unit, so
        // uppercase letters sort before lowercase and the order does not depend on culture.
        var options = byOffice.Values
            .SelectMany(values => values)
            .Distinct()
            .OrderBy(value => value, System.StringComparer.Ordinal)
            .ToList();

        return new Result(byOffice, options);
    }

    /// <summary>
    /// <see cref="Build"/> の結果。
    /// </summary>
    /// <param name="ByOffice">事業所SEQ ごとの有効な計算区分。</param>
    /// <param name="Options">全事業所の計算区分を重複除外し Ordinal 順に並べた選択肢。</param>
    public readonly record struct Result(Dictionary<int, HashSet<string>> ByOffice, List<string> Options);
}
