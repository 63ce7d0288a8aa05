/*
 * Provides an ambient MigrationColumnAudit through AsyncLocal so that code such as AccessRow.Cell
 * can record missing columns without being handed the audit. Begin installs an audit and returns a
 * handle whose Dispose restores whatever was current before.
 */
using System.Threading;

namespace Lanletro.Domain.DataMigration.Shaping;

/// <summary>
/// 引数でコンテキストを渡せない場所から <see cref="MigrationColumnAudit"/> へ
/// 届かせるための環境スコープ。
/// </summary>
/// <remarks>
/// 非同期フローをまたぐため <see cref="AsyncLocal{T}"/> を使う。
/// </remarks>
public static class MigrationColumnAuditScope
{
    /// <summary>
    /// AsyncLocal values flow into async continuations started after they are set, while changes
    /// made inside a child async flow do not leak back to the caller.
    /// </summary>
    private static readonly AsyncLocal<MigrationColumnAudit?> Ambient = new();

    /// <summary>現在のスコープの記録先。<see cref="Begin"/> の外では <c>null</c>。</summary>
    public static MigrationColumnAudit? Current => Ambient.Value;

    /// <summary>スコープを開く。破棄 (using 終了) で直前の記録先へ戻る (入れ子可)。</summary>
    public static IDisposable Begin(MigrationColumnAudit audit)
    {
        ArgumentNullException.ThrowIfNull(audit);
        // Saving the previous value allows nesting: Begin(A) then Begin(B) makes B current, and
        // disposing B's handle makes A current again.
        var previous = Ambient.Value;
        Ambient.Value = audit;
        return new Restore(previous);
    }

    private sealed class Restore : IDisposable
    {
        private readonly MigrationColumnAudit? _previous;
        private bool _disposed;

        public Restore(MigrationColumnAudit? previous) => _previous = previous;

        public void Dispose()
        {
            // A second Dispose is ignored so a stale handle cannot overwrite a value that an outer
            // scope has since set.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Ambient.Value = _previous;
        }
    }
}
