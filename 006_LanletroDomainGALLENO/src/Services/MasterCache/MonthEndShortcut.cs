namespace Lanletro.Domain.GALLENO.Services.MasterCache;

/// <summary>
/// コード一覧から「月末」を表す1件を探し、ショートカットキー <see cref="Key"/> に対応付けて返す共通ヘルパ。
/// </summary>
public static class MonthEndShortcut
{
    public const string Key = "-";

    /// <summary>月末行のラベル。完全一致を優先し、無ければこの文字列を含むものを探す。</summary>
    private const string MonthEndLabel = "月末";

    /// <summary>
    /// <paramref name="codes"/> から月末行を表すコードを1つ探し、見つかれば <c>{ "-" => コード }</c> を返す。
    /// 見つからなければ null（<paramref name="toLabel"/> = コード→表示名）。
    /// </summary>
    public static IReadOnlyDictionary<string, string>? Build(IEnumerable<string> codes, Func<string, string> toLabel)
    {
        // Materialises the sequence only when it is not already a list, so that both searches
        // below enumerate the same items.
        var list = (codes as IReadOnlyList<string>) ?? codes.ToList();
        // An exact "月末" label wins over a partial match. For example, with labels {"月末締め", "月末"},
        // the code labelled "月末" is picked. Among matches of equal rank, the first one in order
        // wins.
        var monthEnd = list.FirstOrDefault(c => toLabel(c) == MonthEndLabel)
            ?? list.FirstOrDefault(c => toLabel(c).Contains(MonthEndLabel, StringComparison.Ordinal));
        return monthEnd is null ? null : new Dictionary<string, string> { [Key] = monthEnd };
    }
}
