/*
 * Builds the choice list for the insurer-type field, dropping withdrawn codes except one that
 * equals the record's current value.
 */
namespace Lanletro.Domain.GALLENO.Fields;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 適用区分の相談V2 候補（<see cref="OfficeFields.健保_保険者区分"/>）。
/// コード3/5 は相談V2に対応画面なしのため、新規選択候補から外し、現在値のみ注記付きで残す。
/// </summary>
public static class KenpoTekiyoChoices
{
    /// <summary>
    /// Ordinal comparison, so codes must match exactly; with all = 1, 3, 5 and current "3", Offer
    /// returns 1, 3 in input order.
    /// </summary>
    public static readonly IReadOnlySet<string> Withdrawn =
        new HashSet<string>(StringComparer.Ordinal) { "3", "5" };

    /// <summary>候補。<paramref name="current"/> が廃止項目なら保持する。</summary>
    public static List<string> Offer(IEnumerable<string> all, string current) =>
        all.Where(c => !Withdrawn.Contains(c) || c == current).ToList();
}
