/*
 * Adds one-line extension methods to ISnackbarService so screens can show common notifications
 * without composing text themselves. Each method takes its wording from MsgText and picks a fixed
 * severity. Info is used for no-change and already-open notices, and Success for completed saves,
 * updates, deletes, applies and exports. Warning covers partial, not-found or unavailable
 * outcomes, and Error covers failures. The methods keep no state and need no call order.
 */
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Services.Snackbar;

namespace Lanletro.Shared.Messages;

/// <summary>使用頻度の高いメッセージ表示のショートカット拡張。文面は <see cref="MsgText"/> から取る。</summary>
public static class SnackbarPresets
{
    /// <summary>
    /// Uses Info severity because nothing failed; the message only states that there was nothing to
    /// save.
    /// </summary>
    public static void NoChanges(this ISnackbarService snackbar) =>
        snackbar.Info(MsgText.NoChanges);

    /// <summary>入力欄での確定時に、内容に変化がなかったことを伝える。
    /// <see cref="NoChanges"/> は保存ボタン全体の未変更。本メソッドはフィールド単位の確定操作を対象とする。</summary>
    public static void NoInputChanges(this ISnackbarService snackbar) =>
        snackbar.Info(MsgText.NoInputChanges);

    /// <summary>
    /// A generic input error with no field name; per-field wording comes from MsgText's input-check
    /// builders.
    /// </summary>
    public static void ErrorInputInvalid(this ISnackbarService snackbar) =>
        snackbar.Error(MsgText.InputInvalid);

    public static void ErrorSaveFailed(this ISnackbarService snackbar) =>
        snackbar.Error(MsgText.SaveFailed);

    /// <summary>インポートファイルの取込に失敗したとき(失敗理由は <see cref="MsgText.ImportFailed(string)"/> で文面化)。</summary>
    public static void ErrorImportFailed(this ISnackbarService snackbar, string reason) =>
        snackbar.Error(MsgText.ImportFailed(reason));

    /// <summary>インポートファイルの取込で例外が発生したとき。<see cref="ApiUserFacingException"/> はサーバ側の<br/>
    /// 個別メッセージ(ユニーク違反・NOT NULL 違反など)を、それ以外は <see cref="MsgText.ImportFailedNoReason"/> を伝える。</summary>
    public static void ErrorImportFailed(this ISnackbarService snackbar, Exception ex) =>
        snackbar.Error(MsgText.ImportFailed(ex is ApiUserFacingException uef ? uef.Message : null));

    public static void ErrorBulkSaveFailed(this ISnackbarService snackbar) =>
        snackbar.Error(MsgText.BulkSaveFailed);

    public static void Deleted(this ISnackbarService snackbar) =>
        snackbar.Success(MsgText.Deleted);

    public static void ErrorDeleteFailed(this ISnackbarService snackbar) =>
        snackbar.Error(MsgText.DeleteFailed);

    public static void Saved(this ISnackbarService snackbar) =>
        snackbar.Success(MsgText.Saved);

    public static void Applied(this ISnackbarService snackbar) =>
        snackbar.Success(MsgText.Applied);

    public static void ExportCompleted(this ISnackbarService snackbar) =>
        snackbar.Success(MsgText.ExportCompleted);

    public static void ErrorCodeDuplicated(this ISnackbarService snackbar) =>
        snackbar.Error(MsgText.CodeDuplicated);

    public static void AlreadyOpen(this ISnackbarService snackbar) =>
        snackbar.Info(MsgText.AlreadyOpen);

    // 対象名付きの文面は MsgText から組み立てる。

    public static void SavedFor(this ISnackbarService snackbar, string target) =>
        snackbar.Success(MsgText.SavedFor(target));

    /// <summary>
    /// Each target-named variant passes the caller's text straight into the MsgText builder.
    /// Because C# string concatenation treats null as empty, a null target simply contributes
    /// nothing to the sentence.
    /// </summary>
    public static void UpdatedFor(this ISnackbarService snackbar, string target) =>
        snackbar.Success(MsgText.UpdatedFor(target));

    public static void DeletedFor(this ISnackbarService snackbar, string target) =>
        snackbar.Success(MsgText.DeletedFor(target));

    public static void ErrorSaveFailedFor(this ISnackbarService snackbar, string target) =>
        snackbar.Error(MsgText.SaveFailedFor(target));

    public static void ErrorDeleteFailedFor(this ISnackbarService snackbar, string target) =>
        snackbar.Error(MsgText.DeleteFailedFor(target));

    public static void ErrorLoadFailedFor(this ISnackbarService snackbar, string target) =>
        snackbar.Error(MsgText.LoadFailedFor(target));

    public static void ErrorChangeFailedFor(this ISnackbarService snackbar, string target) =>
        snackbar.Error(MsgText.ChangeFailedFor(target));

    /// <summary>管理者権限を確認できず、管理者向けの操作が一時的に利用できない旨を伝える。</summary>
    public static void AdminStatusUnavailable(this ISnackbarService snackbar) =>
        snackbar.Warning(MsgText.AdminStatusUnavailable + MsgText.ActionRetryLater);

    public static void NotFound(this ISnackbarService snackbar, string target) =>
        snackbar.Warning(MsgText.NotFound(target));

    /// <summary>
    /// Overload of Saved that reports a count, e.g. 4 gives "4件を保存しました。"; the parameterless Saved
    /// shows the plain saved message.
    /// </summary>
    public static void Saved(this ISnackbarService snackbar, int count) =>
        snackbar.Success(MsgText.SavedCount(count));

    /// <summary>
    /// Shown as a Warning rather than a Success because some rows were skipped. Saved 8 and skipped
    /// 2 give "8件を保存しました。2件は他のユーザーにより削除されていたためスキップしました。" as one notification.
    /// </summary>
    public static void SavedWithSkips(this ISnackbarService snackbar, int saved, int skipped) =>
        snackbar.Warning(MsgText.SavedCount(saved) + MsgText.SkippedByOthers(skipped));

    /// <summary>保存対象がすべて削除されていたため保存を見送ったとき。</summary>
    public static void NothingSavedAllDeleted(this ISnackbarService snackbar) =>
        snackbar.Warning(MsgText.NothingSavedAllDeleted);
}
