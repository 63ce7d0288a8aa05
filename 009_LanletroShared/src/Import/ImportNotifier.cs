/*
 * After an import, reloads the list and then reports the outcome. The reload always runs first; if
 * it throws, the error is logged and shown, and the result notice still follows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Microsoft.Extensions.Logging;

namespace Lanletro.Shared.Import;

// 取り込み完了後の一覧再読込と通知 (失敗件数の通知・全成功時の完了通知) の共通処理。
// 文言は Msg.* に集約する。
public static class ImportNotifier
{
    // 再読込と通知。再読込の例外は WARN ログと読込失敗の通知に留め、
    // 取込結果の通知へ進む (取込自体は完了済みのため取込を失敗扱いにしない)。
    // listLabel はエラー文言の対象名 (例: "一覧")。
    public static async Task ReloadAndNotifyAsync(
        MasterImportResult result,
        Func<Task> reloadAsync,
        ISnackbarService snackbar,
        IMessageBoxService msgBox,
        ILogger logger,
        string scope,
        string listLabel,
        IReadOnlyList<int> rowNumbers)
    {
        try
        {
            await reloadAsync();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "取り込み後の一覧再読込に失敗 Scope={Scope}", scope);
            SnackbarPresets.ErrorLoadFailedFor(snackbar, listLabel);
        }

        // Any failure shows the message box with inserted plus updated as the success count. The
        // completion snackbar appears only when nothing failed.
        if (result.Failed > 0)
        {
            await MsgBoxPresets.ShowImportFailuresAsync(
                msgBox, logger, scope, result.Inserted + result.Updated, result.Failed,
                result.FailedCodes, result.FailedRows, rowNumbers);
        }
        else
        {
            snackbar.Success(MsgText.ImportCompleted(result.Inserted, result.Updated), null, null);
        }
    }
}
