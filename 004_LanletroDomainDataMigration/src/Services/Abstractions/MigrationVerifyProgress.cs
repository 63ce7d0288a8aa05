namespace Lanletro.Domain.DataMigration.Services.Abstractions;

/// <summary>
/// 移行完了後のサーバ照合の進捗。
/// </summary>
/// <param name="Completed">照合済みの件数。</param>
/// <param name="Total">照合対象の総件数。</param>
/// <param name="CurrentTable">いま照合しているテーブルの表示名。</param>
/// <param name="Running">照合がまだ進行中なら true。</param>
public readonly record struct MigrationVerifyProgress(int Completed, int Total, string? CurrentTable, bool Running);
