namespace Lanletro.Domain.DataMigration.Shaping;

/// <summary>
/// 移送データの列監査結果を保持する。
/// </summary>
public interface IMigrationColumnAuditLog
{
    /// <summary>
    /// 最後に公開された監査結果。未公開なら null。
    /// </summary>
    MigrationColumnAudit? LastRun { get; }

    /// <summary>監査結果を公開する。</summary>
    void Publish(MigrationColumnAudit audit);
}
