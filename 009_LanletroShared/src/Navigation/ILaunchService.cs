namespace Lanletro.Shared.Navigation;

/// <summary>
/// 起動サービス。ページ遷移と外部起動の入口。
/// </summary>
public interface ILaunchService
{
    /// <summary>起動先へ遷移・起動する。ページは履歴へ積む。</summary>
    Task LaunchAsync(LaunchTarget target);

    /// <summary>現在の履歴を置き換えて遷移・起動する。</summary>
    Task LaunchReplacingCurrentAsync(LaunchTarget target);

    /// <summary>履歴を戻る。戻り先が無ければ false。</summary>
    Task<bool> GoBackAsync();

    /// <summary>履歴を進む。進み先が無ければ false。</summary>
    Task<bool> GoForwardAsync();
}
