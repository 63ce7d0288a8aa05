namespace Lanletro.Shared.Startup;

/// <summary>
/// バージョンチェックの結果。
/// </summary>
public class VersionCheckResult
{
    /// <summary>更新が必要（現在のバージョンでは利用できない）なら true。</summary>
    public bool IsUpdateRequired { get; set; }

    /// <summary>サーバの最新バージョン（例: "Ver.9.0.5"）。</summary>
    public string LatestVersion { get; set; } = string.Empty;
}
