using System.Threading;

namespace Lanletro.Menu.Wpf;

/// <summary>
/// 2重起動防止。アップデーターと同じ名前付き Mutex を、プロセスの終了まで保持する。
/// </summary>
public static class SingleInstanceGuard
{
    /// <summary>Lunoma 本体とアップデーターが共有する Mutex 名(ログオンセッション内)。</summary>
    public const string MutexName = @"Local\Lunoma.SingleInstance";

    private static Mutex? _mutex;

    /// <summary>Mutex を取得できたら true。本体またはアップデーターが既に保持していれば false。</summary>
    public static bool TryEnter()
    {
        var mutex = new Mutex(initiallyOwned: true, MutexName, out var createdNew);
        if (!createdNew)
        {
            mutex.Dispose();
            return false;
        }

        // Kept in a static field so the mutex lives (and stays owned) until the process exits.
        _mutex = mutex;
        return true;
    }
}
