namespace Lanletro.Shared.Startup;

/// <summary>
/// バージョンチェックサービスのインターフェース
/// </summary>
public interface IVersionCheckService
{
    /// <summary>
    /// サーバーのバージョンを確認し、現在のアプリバージョンと比較する
    /// </summary>
    /// <param name="currentVersion">現在のアプリバージョン（例: "Ver.9.0.4"）</param>
    Task<VersionCheckResult> CheckForUpdateAsync(string currentVersion);
}
