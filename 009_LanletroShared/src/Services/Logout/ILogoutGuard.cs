namespace Lanletro.Shared.Services.Logout;

/// <summary>
/// ログアウト直前のダーティチェック + 確認ダイアログを統合する交渉役。
/// </summary>
public interface ILogoutGuard
{
    /// <summary>共通ヘッダー等が呼び出す唯一のロジック入口。</summary>
    /// <returns>
    /// Proceed=true … ログアウト続行可能（未編集 or ユーザーが「続ける」を選択）。
    /// ShowedConfirm=true … ユーザーが確認ダイアログに応答したルート（続ける/キャンセル）。
    /// 入力編集フォーム画面のロジック例: await Guard?.ConfirmIfDirtyAsync()
    /// </returns>
    Task<(bool Proceed, bool ShowedConfirm)> ConfirmIfDirtyAsync();
}
