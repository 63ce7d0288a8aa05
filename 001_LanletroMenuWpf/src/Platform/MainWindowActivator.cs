using System.Windows;
using Lanletro.Shared.Startup;

namespace Lanletro.Menu.Wpf.Platform;

/// <summary><see cref="IMainWindowActivator"/> の WPF 実装。最小化されていれば元に戻してから前面へ出す。</summary>
public sealed class MainWindowActivator : IMainWindowActivator
{
    public void Activate()
    {
        // With no running application there is nothing to activate.
        if (Application.Current is not { } app) return;
        // Invoke blocks the caller until the UI thread has restored the window.
        app.Dispatcher.Invoke(() =>
        {
            if (app.MainWindow is not { } window) return;
            if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Activate();
        });
    }
}
