/*
 * Receives navigation key names raised from JavaScript and turns Back and Forward into history
 * moves on a navigation driver. Initialize stores that driver in static fields, so the last
 * Initialize call applies to every caller, and before it runs Back and Forward do nothing.
 */
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Navigation;

namespace Lanletro.Menu.Wpf.Navigation;

/// <summary>
/// JS 側で捕捉したナビゲーションキー（Back / Forward / F5）を受け取るブリッジ。
/// Back / Forward は INavigationDriver 経由で画面履歴を移動する。
/// どのキーでも false を返す。
/// </summary>
public static class NavKeyJsBridge
{
    private static INavigationDriver? _navigationDriver;
    private static ILogger? _logger;

    /// <summary>
    /// JS からコールバックを受ける前に初期化する。
    /// </summary>
    public static void Initialize(INavigationDriver navigationDriver, ILogger logger)
    {
        _navigationDriver = navigationDriver;
        _logger = logger;
    }

    /// <summary>
    /// JSInvokable exposes this method to JavaScript interop under its method name. The result is
    /// false in every case, including after an exception, which is logged and swallowed.
    /// </summary>
    [Microsoft.JSInterop.JSInvokable]
    public static async Task<bool> OnNavKey(string keyName)
    {
        try
        {
            switch (keyName)
            {
                case "Back":
                    if (_navigationDriver is not null) await _navigationDriver.GoBackAsync();
                    return false;
                case "Forward":
                    if (_navigationDriver is not null) await _navigationDriver.GoForwardAsync();
                    return false;
                case "F5":
                    return false;
                default:
                    _logger?.LogDebug("未知の NavKey: {KeyName}", keyName);
                    return false;
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "OnNavKey で例外 keyName={KeyName}", keyName);
            return false;
        }
    }
}
