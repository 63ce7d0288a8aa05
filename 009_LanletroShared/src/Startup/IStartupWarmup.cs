namespace Lanletro.Shared.Startup;

/// <summary>
/// スタートアップシーケンス中のウォームアップ処理を担うインターフェース
/// </summary>
public interface IStartupWarmup
{
    /// <summary>
    /// ウォームアップ処理を実行する
    /// </summary>
    /// <param name="cancellationToken">キャンセルトークン</param>
    Task WarmUpAsync(CancellationToken cancellationToken = default);
}
