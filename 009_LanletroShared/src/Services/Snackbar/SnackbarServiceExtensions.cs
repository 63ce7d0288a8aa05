/*
 * Records the office-not-selected usage event and then shows a clickable warning snackbar. A click
 * asks officeSelect to open office selection with NotSelectedSnackbar as the source.
 */
using MudBlazor;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;
using Lanletro.Shared.OfficeSelect;

namespace Lanletro.Shared.Services.Snackbar;

public static class SnackbarServiceExtensions
{
    /// <summary>
    /// NextGen（β版）を使用する画面で、事業所が未選択のときに「事業所未選択」操作ログを記録し、
    /// クリックすると事業所選択ダイアログを開く警告スナックバーを表示します。
    /// </summary>
    /// <param name="snackbar">スナックバー表示サービス。</param>
    /// <param name="officeSelect">事業所選択ダイアログの呼び出し経路を持つ操作。</param>
    /// <param name="usageLog">業務操作ログ。</param>
    /// <param name="menuId">メニューID。</param>
    public static void WarnNextGenOfficeNotSelected(this ISnackbarService snackbar, INextGenOfficeSelectRequest officeSelect, IUsageLog usageLog, string menuId)
    {
        // The log entry is written on every call, before the snackbar is shown.
        usageLog.OfficeNotSelected(menuId);
        // With DuplicatesBehavior set to Allow, repeated calls each add a snackbar even when the
        // message is the same.
        snackbar.Warning(
            "事業所(β版)が選択されていません。\n選択したい場合、こちらをクリック。",
            options: new NsSnackbarOptions
            {
                SnackbarTypeClass = "ns-snackbar-clickable",
                OnClick = async _ => await officeSelect.RequestAsync(OfficeSelectSource.NotSelectedSnackbar),
                DuplicatesBehavior = SnackbarDuplicatesBehavior.Allow
            });
    }
}
