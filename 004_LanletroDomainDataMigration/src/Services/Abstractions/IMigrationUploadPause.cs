namespace Lanletro.Domain.DataMigration.Services.Abstractions;

/// <summary>
/// チャンク送信ループが次のチャンクへ進む前に確認する、UI と共有する一時停止の合図。
/// </summary>
public interface IMigrationUploadPause
{
    /// <summary>一時停止を記録する。</summary>
    void Pause();

    /// <summary>一時停止を解除する。待機中のチャンク送信を進ませる。</summary>
    void Resume();

    /// <summary>新しい移送の実行を始める前に、前回の状態を除く。</summary>
    void Reset();

    /// <summary>
    /// 一時停止が解除されるまで、チャンク送信を先へ進めず待つ。
    /// </summary>
    Task WaitWhilePausedAsync(CancellationToken ct);
}
