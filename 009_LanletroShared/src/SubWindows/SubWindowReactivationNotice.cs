/*
 * Decides how a reactivated sub window is reported by looking for the opt-out attribute on the
 * page type, including attributes declared on base types.
 */
using Lanletro.Shared.Navigation;

namespace Lanletro.Shared.SubWindows;

/// <summary>
/// 再アクティブ化した子ウィンドウの報告結果を決める判定。<br/>
/// <see cref="SubWindowNoReactivationNoticeAttribute"/> を宣言した画面は
/// <see cref="SubWindowOpenOutcome.ReactivatedQuietly"/>、それ以外は
/// <see cref="SubWindowOpenOutcome.Reactivated"/> を受け取る。
/// </summary>
public static class SubWindowReactivationNotice
{
    /// <summary>
    /// 画面の型から再アクティブ化の報告結果を求める。
    /// </summary>
    public static SubWindowOpenOutcome OutcomeFor(Type? pageType)
    {
        // A null page type makes the null-conditional chain yield null, and null > 0 is false, so
        // it counts as not opted out.
        var optedOut = pageType?
            .GetCustomAttributes(typeof(SubWindowNoReactivationNoticeAttribute), inherit: true)
            .Length > 0;

        return optedOut
            ? SubWindowOpenOutcome.ReactivatedQuietly
            : SubWindowOpenOutcome.Reactivated;
    }
}
