namespace Lanletro.Shared.Startup;

/// <summary>
/// 起動フェーズの駆動を担うホストが実装する契約。
/// </summary>
public interface IStartupPhaseHost
{
    /// <summary>現在の起動フェーズ。</summary>
    StartupPhase CurrentPhase { get; }

    /// <summary>フェーズ状態変化（＝再レンダリング要求）通知。</summary>
    event Action? StateChanged;

    /// <summary>
    /// フェーズと関連情報を書き込んでからレンダリングを要求する。
    /// <paramref name="errorMessage"/> は必要時のみ設定される。
    /// </summary>
    void ApplyPhase(StartupPhase phase, string? errorMessage);
}
