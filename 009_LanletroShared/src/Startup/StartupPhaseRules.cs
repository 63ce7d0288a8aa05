namespace Lanletro.Shared.Startup;

/// <summary>
/// 起動フェーズごとの可否判定。
/// </summary>
public static class StartupPhaseRules
{
    /// <summary>
    /// 復帰チェック（スリープ復帰・ロック解除後の再チェック）を走らせてよいか。
    /// 起動が完了している（Ready）時だけ許す。起動フローの途中や失敗で止まった画面はその処理に任せる。
    /// </summary>
    public static bool AllowsResumeCheck(StartupPhase phase) => phase == StartupPhase.Ready;
}
