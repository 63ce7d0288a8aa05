namespace Lanletro.Domain.DataMigration.Services.Abstractions;

/// <summary>
/// 変換ウィンドウとサイドバーが読む画面状態。<see cref="IMigrationCoordinator.StateChanged"/> のたびに差し替わる。
/// </summary>
/// <param name="Phase">画面フェーズ。</param>
/// <param name="Message">ウィンドウに出す文言（改行可）。</param>
/// <param name="Completed">進捗バーの済み件数（テーブル数）。無ければ null。</param>
/// <param name="Total">進捗バーの総件数（テーブル数）。無ければ null。</param>
/// <param name="CompletedAt">変換が完了した日時（完了フェーズのみ）。</param>
public sealed record MigrationUiState(
    MigrationUiPhase Phase,
    string Message,
    int? Completed = null,
    int? Total = null,
    DateTime? CompletedAt = null);

/// <summary>
/// データ変換ロックの切替。
/// </summary>
/// <param name="Active">ロック中になったなら true、解除なら false。</param>
/// <param name="BySelf">この利用者の実行によるものなら true。</param>
/// <param name="Success">解除時に結果が分かれば成否、分からなければ null。</param>
public sealed record MigrationLockoutChanged(bool Active, bool BySelf, bool? Success = null);
