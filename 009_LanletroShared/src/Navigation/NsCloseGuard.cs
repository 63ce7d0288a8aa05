namespace Lanletro.Shared.Navigation;

/// <summary>ウィンドウを閉じるときの破棄確認の要否。</summary>
public static class NsCloseGuard
{
    /// <summary>読込中はまだ編集が無いので、確認せずに閉じてよい（true を返す）。</summary>
    public static bool SkipConfirmWhileLoading(bool isLoading) => isLoading;
}
