namespace Lanletro.Shared.Startup;

/// <summary>
/// アプリ起動フローを管理するサービスのインターフェース
/// </summary>
public interface IStartupService
{
    /// <summary>
    /// 現在の起動フェーズ。
    /// </summary>
    StartupPhase CurrentPhase { get; }

    /// <summary>
    /// エラーメッセージ（Phase が Error/AuthFailed/TwoFactorFailed/ContractInvalid/UpdateRequired の場合）
    /// </summary>
    string? ErrorMessage { get; }

    /// <summary>
    /// メンテナンス情報（Phase が MaintenanceOngoing/UpdateRequired の場合）
    /// </summary>
    MaintenanceInfo? MaintenanceInfo { get; }

    /// <summary>
    /// バージョンチェック結果（Phase が UpdateRequired の場合）
    /// </summary>
    VersionCheckResult? VersionInfo { get; }

    /// <summary>
    /// 状態変更イベント（UI更新用）
    /// </summary>
    event Action? StateChanged;

    /// <summary>
    /// 通常起動フロー（全チェック実行）
    /// </summary>
    Task RunStartupAsync();

    /// <summary>
    /// アプリ復帰フロー（スリープ復帰等: 全チェック実行）
    /// </summary>
    Task RunResumeCheckAsync();
}
