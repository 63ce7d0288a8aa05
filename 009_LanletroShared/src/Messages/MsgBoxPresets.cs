/*
 * Extension methods on IMessageBoxService for shared confirmation and notification dialogs, each
 * with a fixed title, text from MsgText, and No as the default button for discard and delete
 * warnings. The import helpers first log a grouped digest built by ImportFailureDigest and only
 * then show the dialog, so the log entry exists even if the dialog never completes.
 * ShowImportFailuresAsync and ShowImportInterruptedAsync await their dialog and catch any
 * exception from it instead of rethrowing. The confirm helpers and ShowImportValidationErrorsAsync
 * return the service task directly, so their exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.MessageBox;

namespace Lanletro.Shared.Messages;

/// <summary>
/// 各画面で共通する確認・通知ダイアログ
/// （破棄確認・保存確認・削除確認・住所上書き確認・取込失敗明細 等）を切り出した共通イディオム。
/// </summary>
public static class MsgBoxPresets
{
    /// <summary>
    /// 編集中データを破棄する確認ダイアログ（警告）。「いいえ」をフォーカス既定とし、
    /// 誤って破棄しない安全側に倒す。
    /// メッセージは「編集中の内容は破棄されます。よろしいですか？」を用いる。
    /// </summary>
    public static Task<bool> ConfirmDiscardChanges(this IMessageBoxService msgBox)
    {
        return msgBox.ConfirmWarning(
            "編集中の内容は破棄されます。よろしいですか？",
            "警告",
            new MessageBoxOptions { DefaultFocusButton = MessageBoxResult.No });
    }

    /// <summary>
    /// 保存してよいかの確認ダイアログ（情報）。
    /// メッセージは「変更を保存します。よろしいですか？」を用いる。
    /// </summary>
    public static Task<bool> ConfirmSave(this IMessageBoxService msgBox)
    {
        return msgBox.Confirm("変更を保存します。よろしいですか？", "確認");
    }

    /// <summary>
    /// 複数行の一括登録/反映前に件数を含めて確認するダイアログ（情報）。
    /// 単件保存の <see cref="ConfirmSave(IMessageBoxService)"/> の件数付き版。
    /// メッセージは <see cref="MsgText.ConfirmSaveCount"/> で生成する。
    /// </summary>
    /// <param name="msgBox">確認ダイアログを表示するサービス。</param>
    /// <param name="count">登録/反映する件数。</param>
    public static Task<bool> ConfirmSave(this IMessageBoxService msgBox, int count)
    {
        return msgBox.Confirm(MsgText.ConfirmSaveCount(count), "確認");
    }

    /// <summary>
    /// 削除してよいかの確認ダイアログ（警告）。破壊的操作のためアイコンは警告を用いる。
    /// 「いいえ」をフォーカス既定とし、誤って削除してしまう事故を防ぐ。
    /// メッセージは対象を引数で差し込んで生成する（<see cref="MsgText.ConfirmDelete(string)"/>）。
    /// </summary>
    /// <param name="msgBox">確認ダイアログを表示するサービス。</param>
    /// <param name="target">削除対象の名称（例: 取込条件名）。</param>
    public static Task<bool> ConfirmDelete(this IMessageBoxService msgBox, string target)
    {
        return msgBox.ConfirmWarning(
            MsgText.ConfirmDelete(target),
            "警告",
            new MessageBoxOptions { DefaultFocusButton = MessageBoxResult.No });
    }

    /// <summary>
    /// 既に入力されている住所を郵便番号の引き当て結果で上書きしてよいかの確認ダイアログ（情報）。
    /// 文言は <see cref="MsgText.ConfirmOverwriteAddress"/> に入力済みの住所を差し込んで生成する。
    /// </summary>
    /// <param name="msgBox">確認ダイアログを表示するサービス。</param>
    /// <param name="addressBlock">入力済みの住所（文言に差し込む）。</param>
    public static Task<bool> ConfirmOverwriteAddress(this IMessageBoxService msgBox, string addressBlock)
    {
        return msgBox.Confirm(MsgText.ConfirmOverwriteAddress(addressBlock), "確認");
    }

    /// <summary>
    /// 既に入力されている住所を住所検索の選択結果で上書きしてよいかの確認ダイアログ（情報）。
    /// 文言は <see cref="MsgText.ConfirmOverwriteAddressFromManualSearch"/> に入力済みの住所を差し込んで生成する。
    /// </summary>
    /// <param name="msgBox">確認ダイアログを表示するサービス。</param>
    /// <param name="addressBlock">入力済みの住所（文言に差し込む）。</param>
    public static Task<bool> ConfirmOverwriteAddressFromManualSearch(this IMessageBoxService msgBox, string addressBlock)
    {
        return msgBox.Confirm(MsgText.ConfirmOverwriteAddressFromManualSearch(addressBlock), "確認");
    }

    /// <summary>
    /// 一覧インポートのクライアント側判定でエラーがあったときに出す共通ダイアログ。
    /// <paramref name="errors"/> を重複グループ要約として <c>LogWarning</c> し、
    /// エラー件数の見出しと明細（<see cref="ImportFailureDetail.ForValidationErrors(IReadOnlyList{ImportError})"/>）を
    /// エラーダイアログで出す。
    /// </summary>
    /// <param name="msgBox">共通メッセージボックス。</param>
    /// <param name="errors">判定で得たエラー一覧。</param>
    /// <param name="logger">要約を出力するロガー。</param>
    /// <param name="scope">ログタグ（画面・処理の識別子）。</param>
    public static Task ShowImportValidationErrorsAsync(
        this IMessageBoxService msgBox,
        IReadOnlyList<ImportError> errors,
        ILogger logger,
        string scope)
    {
        LogValidationDigest(logger, scope, errors);

        // The header uses errors.Count, while the detail HTML from ImportFailureDetail goes into
        // MarkupString as is and is rendered as markup. Exceptions from Error are not caught here,
        // unlike in the two async import helpers below.
        return msgBox.Error(
            MsgText.ImportValidationErrorsHeader(errors.Count),
            "エラー",
            new MessageBoxOptions
            {
                Detail = new MarkupString(ImportFailureDetail.ForValidationErrors(errors))
            });
    }

    /// <summary>
    /// 取込の失敗件数と失敗明細を共通メッセージボックスで出す共通イディオム。
    /// 全件失敗（<paramref name="succeeded"/> が 0）はエラー、一部失敗（1 件以上成功）は警告とする。
    /// 失敗コード一覧が空のときは明細を出さない。
    /// ダイアログの待機が例外で落ちた場合はクラッシュさせずログへ記録する。
    /// 既知の破棄時例外は <c>LogWarning</c>、それ以外は <c>LogError</c> とし、
    /// <c>UnhandledError Op=ShowImportFailuresAsync</c> を出す。
    /// </summary>
    /// <param name="msgBox">共通メッセージボックス。</param>
    /// <param name="logger">要約を出力するロガー。</param>
    /// <param name="scope">ログタグ（画面・処理の識別子）。</param>
    /// <param name="succeeded">成功件数。</param>
    /// <param name="failed">失敗件数。</param>
    /// <param name="failedCodes">失敗したコードの一覧。</param>
    /// <param name="failedRows">失敗行別の原因（任意）。</param>
    /// <param name="rowNumbers">失敗行の行番号（任意）。</param>
    public static async Task ShowImportFailuresAsync(
        this IMessageBoxService msgBox,
        ILogger logger,
        string scope,
        int succeeded,
        int failed,
        IReadOnlyList<string>? failedCodes,
        IReadOnlyList<MasterImportFailedRow>? failedRows = null,
        IReadOnlyList<int>? rowNumbers = null)
    {
        // A null code list is treated as empty, which drops the detail and selects the header
        // variant for no codes.
        IReadOnlyList<string> codes = failedCodes ?? Array.Empty<string>();
        // Only the success count decides the dialog: succeeded=0, failed=5 gives an error dialog
        // and succeeded=3, failed=2 a warning. Even succeeded=0, failed=0 counts as all failed.
        bool allFailed = succeeded == 0;

        // The digest is built from failedRows and rowNumbers, not from failedCodes, so the log and
        // the dialog detail can come from different lists.
        LogServerFailureDigest(logger, scope, succeeded, failed, failedRows, rowNumbers);

        // Example: succeeded=3, failed=2 gives the completed-with-failures line, a newline, then
        // the rows header chosen by whether any failed codes exist.
        string message = (allFailed
            ? MsgText.ImportFailedCount(failed)
            : MsgText.ImportCompletedWithFailures(succeeded, failed))
            + "\n" + MsgText.ImportFailedRowsHeaderFor(codes.Count > 0);

        // With no codes the detail is an empty MarkupString, so no per-row list is shown.
        var options = new MessageBoxOptions
        {
            Detail = new MarkupString(
                codes.Count > 0 ? ImportFailureDetail.ForFailedRows(codes) : string.Empty),
        };

        // ダイアログ表示中に破棄されて待機が例外で落ちても、クラッシュさせずログへ記録する。
        try
        {
            if (allFailed)
            {
                await msgBox.Error(message, "エラー", options);
                // This return keeps the warning dialog from being shown after the error dialog.
                return;
            }
            await msgBox.Warning(message, "警告", options);
        }
        catch (Exception ex)
        {
            // Kind and trace ID are computed before the branch so both log levels carry the same
            // fields, and Op is a fixed name for this method.
            string kind = UnhandledError.KindOf(ex);
            string traceId = UnhandledError.CurrentTraceId();
            // Known teardown exceptions end with a warning. Any other exception is logged as an
            // error and also swallowed, so the returned task completes normally in both cases.
            if (UnhandledError.IsKnownTeardownException(ex))
            {
                logger.LogWarning(ex, "UnhandledError Scope={Scope} Op={Op} Kind={Kind} TraceId={TraceId}",
                    scope, "ShowImportFailuresAsync", kind, traceId);
                return;
            }
            logger.LogError(ex, "UnhandledError Scope={Scope} Op={Op} Kind={Kind} TraceId={TraceId}",
                scope, "ShowImportFailuresAsync", kind, traceId);
        }
    }

    /// <summary>
    /// チャンク送信の途中失敗を正常完了（<see cref="ShowImportFailuresAsync"/>）と混ぜない、分割送信の中断専用の共通ダイアログ。
    /// 処理済み N／全体 M と失敗 V、中断理由を出す。ダイアログの待機が例外で落ちた場合はログへ記録する。
    /// </summary>
    /// <param name="msgBox">共通メッセージボックス。</param>
    /// <param name="logger">ログ出力先。</param>
    /// <param name="scope">ログタグ（画面・処理の識別子）。</param>
    /// <param name="processed">処理済み行数 N（失敗も含む）。</param>
    /// <param name="total">全体行数 M。</param>
    /// <param name="failed">失敗行数 V。</param>
    /// <param name="reason">中断理由（例: ネットワーク障害）。</param>
    public static async Task ShowImportInterruptedAsync(
        this IMessageBoxService msgBox,
        ILogger logger,
        string scope,
        int processed,
        int total,
        int failed,
        string reason)
    {
        // The interruption is logged before the dialog, so it is recorded even if the dialog
        // throws. The reason goes only into the message, not into the log entry.
        logger.LogWarning("取込の分割送信が中断 Scope={Scope} Processed={Processed} Total={Total} Failed={Failed}", scope, processed, total, failed);
        try
        {
            // No options are passed, so this dialog has no detail section, unlike the failure
            // dialog above.
            await msgBox.Error(MsgText.ImportInterruptedAt(processed, total, failed, reason), "エラー");
        }
        catch (Exception ex)
        {
            string kind = UnhandledError.KindOf(ex);
            string traceId = UnhandledError.CurrentTraceId();
            // Same handling as in ShowImportFailuresAsync: teardown exceptions are logged as
            // warnings and others as errors, and neither is rethrown.
            if (UnhandledError.IsKnownTeardownException(ex))
            {
                logger.LogWarning(ex, "UnhandledError Scope={Scope} Op={Op} Kind={Kind} TraceId={TraceId}",
                    scope, "ShowImportInterruptedAsync", kind, traceId);
                return;
            }
            logger.LogError(ex, "UnhandledError Scope={Scope} Op={Op} Kind={Kind} TraceId={TraceId}",
                scope, "ShowImportInterruptedAsync", kind, traceId);
        }
    }

    private static void LogValidationDigest(ILogger logger, string scope, IReadOnlyList<ImportError> errors)
    {
        // An empty error list writes no log entry, but the calling method still shows its dialog
        // with a zero count.
        if (errors.Count == 0)
        {
            return;
        }

        // Errors are grouped before logging, so the entry holds the raw error count, the number of
        // groups and a formatted summary rather than one line per error.
        var groups = ImportFailureDigest.Summarize(errors);
        logger.LogWarning("ImportValidationErrors Scope={Scope} Errors={Errors} Groups={Groups} Detail={Detail}",
            scope, errors.Count, groups.Count, ImportFailureDigest.Format(groups));
    }

    private static void LogServerFailureDigest(
        ILogger logger,
        string scope,
        int succeeded,
        int failed,
        IReadOnlyList<MasterImportFailedRow>? failedRows,
        IReadOnlyList<int>? rowNumbers)
    {
        var rows = failedRows ?? Array.Empty<MasterImportFailedRow>();
        // Without failed rows the grouping is skipped and Groups is logged as 0. Unlike the
        // validation digest, this entry is always written, even when nothing failed. rowNumbers is
        // passed through and may be null.
        var groups = rows.Count > 0
            ? ImportFailureDigest.SummarizeServerRows(rows, rowNumbers)
            : Array.Empty<ImportFailureGroup>();

        logger.LogWarning(
            "ImportServerFailures Scope={Scope} Succeeded={Succeeded} Failed={Failed} Groups={Groups} Detail={Detail}",
            scope, succeeded, failed, groups.Count, ImportFailureDigest.FormatServerGroups(groups));
    }
}
