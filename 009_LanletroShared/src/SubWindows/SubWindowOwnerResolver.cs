namespace Lanletro.Shared.SubWindows;

/// <summary>
/// 子ウィンドウの親ウィンドウを解決する純粋ロジック。
/// </summary>
public static class SubWindowOwnerResolver
{
    /// <summary>
    /// 親ウィンドウを解決する。
    /// </summary>
    /// <typeparam name="TWindow">
    /// ウィンドウの型。Windows 固有の型へ依存させないためジェネリック化している。
    /// </typeparam>
    /// <param name="ownerless">呼出し側の明示指定。<c>true</c> は親なしのトップレベル窓。</param>
    /// <param name="ownerWindowId">明示された親ウィンドウの ID。null なら指定なし。</param>
    /// <param name="findById">ID から窓を引く。見つからなければ null を返す。</param>
    /// <param name="openWindows">開いている窓 (列挙順の前が前面)。</param>
    /// <param name="isForeground">前面の窓から親として採用できる窓かの判定。</param>
    /// <param name="mainWindow">他に親が見つからないときに返す窓。</param>
    /// <returns>親ウィンドウ。null は親なし。</returns>
    public static TWindow? Resolve<TWindow>(
        bool ownerless,
        Guid? ownerWindowId,
        Func<Guid, TWindow?> findById,
        IEnumerable<TWindow>? openWindows,
        Func<TWindow, bool> isForeground,
        TWindow? mainWindow)
        where TWindow : class
    {
        // An explicit ownerless request wins over every other input, including a valid owner ID.
        if (ownerless)
        {
            return null;
        }

        if (ownerWindowId is { } ownerId)
        {
            // If the ID refers to a window that has since closed, the lookup returns null and
            // resolution falls through to the foreground search instead of failing.
            var explicitOwner = findById(ownerId);
            if (explicitOwner != null)
            {
                return explicitOwner;
            }
        }

        if (openWindows != null)
        {
            // The first match in enumeration order wins, so the caller must order windows front to
            // back.
            foreach (var window in openWindows)
            {
                if (isForeground(window))
                {
                    return window;
                }
            }
        }

        // This may still be null when no main window is given, which produces an ownerless window.
        return mainWindow;
    }
}
