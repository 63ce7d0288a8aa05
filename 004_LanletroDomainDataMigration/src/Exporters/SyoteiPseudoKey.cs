using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 所定労働系テーブルに混入する年月 <b>100001</b> のレコードの識別。
/// </summary>
internal static class SyoteiPseudoKey
{
    /// <summary>疑似キー（年月）。</summary>
    public const string PseudoYearMonth = "100001";

    /// <summary>指定の年月が疑似キー（100001）か。SyoteiWork* から参照する。</summary>
    public static bool IsPseudo(string? yearMonth)
        => yearMonth is not null
           && string.Equals(yearMonth.Trim(), PseudoYearMonth, StringComparison.Ordinal);
}
