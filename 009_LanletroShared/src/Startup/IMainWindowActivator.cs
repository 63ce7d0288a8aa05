namespace Lanletro.Shared.Startup;

/// <summary>
/// プラットフォーム別の Main ウィンドウ前面化抽象。
/// </summary>
public interface IMainWindowActivator
{
    /// <summary>
    /// Main ウィンドウを前面化する。
    /// </summary>
    void Activate();
}
