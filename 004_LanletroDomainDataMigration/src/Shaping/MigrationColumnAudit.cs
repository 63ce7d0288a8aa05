/*
 * Collects, for one migration or verification run, each distinct table/column pair that was looked
 * up but absent in the Access source, and turns the pairs into an ordered list or a report text.
 * MigrationColumnAuditLog keeps the audit of the latest published run so the result display can
 * read it after the run finishes.
 */
using System.Collections.Concurrent;

namespace Lanletro.Domain.DataMigration.Shaping;

/// <summary>
/// 1回の移行/検証実行の間に集めた「移行元 Access に存在しなかった列」。
/// </summary>
public sealed class MigrationColumnAudit
{
    /// <summary>テーブル名が <see cref="System.Data.DataTable.TableName"/> から得られない場合の表記。</summary>
    public const string UnknownTable = "(テーブル名不明)";

    /// <summary>
    /// Used as a thread-safe set: only the keys matter and the byte value is unused, so repeated
    /// misses of the same column keep a single entry.
    /// </summary>
    private readonly ConcurrentDictionary<MigrationMissingColumn, byte> _missing = new();

    /// <summary>
    /// <paramref name="table"/> に <paramref name="column"/> が無いことを記録する。
    /// </summary>
    public void RecordMissing(string table, string column)
    {
        // A blank table name is recorded as UnknownTable and a null column as an empty string, so
        // no key is built from null.
        MigrationMissingColumn key = new(string.IsNullOrWhiteSpace(table) ? UnknownTable : table, column ?? "");
        _missing.TryAdd(key, 0);
    }

    /// <summary>存在しなかった列が 1つでも記録されていたか。</summary>
    public bool HasFindings => !_missing.IsEmpty;

    /// <summary>
    /// 記録された列 ── テーブル名→列名の順で決定的に並べる。
    /// </summary>
    public IReadOnlyList<MigrationMissingColumn> MissingColumns =>
        _missing.Keys.OrderBy(k => k.Table, StringComparer.Ordinal)
                     .ThenBy(k => k.Column, StringComparer.Ordinal)
                     .ToList();

    /// <summary>
    /// 記録された列の報告文を返す。<b>記録が無い場合は <c>null</c></b>。
    /// </summary>
    public string? BuildReport()
    {
        var missing = MissingColumns;
        if (missing.Count == 0)
        {
            return null;
        }

        // Each entry is rendered with MigrationMissingColumn.ToString and the entries are joined
        // with " / ".
        return "移行元 Access に存在しない列を参照しました。該当項目は空 (または 0) として移行されています: "
            + string.Join(" / ", missing.Select(i => i.ToString()));
    }
}

/// <summary>実行間の <see cref="MigrationColumnAudit"/> を結果表示側へ受け渡す受け皿。</summary>
public sealed class MigrationColumnAuditLog : IMigrationColumnAuditLog
{
    /// <summary>
    /// volatile makes a reference written by Publish visible to readers on other threads; each
    /// Publish replaces the previous run's audit.
    /// </summary>
    private volatile MigrationColumnAudit? _lastRun;

    /// <summary>最後に発行された実行の監査。未発行なら <c>null</c>。</summary>
    public MigrationColumnAudit? LastRun => _lastRun;

    public void Publish(MigrationColumnAudit audit) => _lastRun = audit;
}
