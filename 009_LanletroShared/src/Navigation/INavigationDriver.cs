namespace Lanletro.Shared.Navigation;

/// <summary>
/// 履歴駆動のナビゲーション（戻る／進む）。
/// </summary>
public interface INavigationDriver
{
    /// <summary>履歴を戻る。戻り先が無ければ false。</summary>
    Task<bool> GoBackAsync();

    /// <summary>履歴を進む。進み先が無ければ false。</summary>
    Task<bool> GoForwardAsync();
}
