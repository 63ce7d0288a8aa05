namespace Lanletro.Shared.Navigation;

/// <summary>
/// 子画面ウィンドウ起動の結果。
/// </summary>
public enum SubWindowOpenOutcome
{
    /// <summary>新規に子画面を起動した。</summary>
    Opened,

    /// <summary>既存の同一種別子画面をアクティブ化した（SingleInstanceKey 一致）。</summary>
    Reactivated,

    /// <summary>
    /// 既存の同一種別子画面を目立たせずにアクティブ化した。
    /// </summary>
    ReactivatedQuietly,
}
