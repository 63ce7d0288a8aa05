using Lanletro.Shared.Models;

namespace Lanletro.Shared.Services.SpreadItem;

/// <summary>
/// 画面単位（PGM + 一覧IDの組）の一覧表示項目設定を永続化する API。
/// </summary>
public interface ISpreadItemSettingService
{
    /// <summary>
    /// 画面の最新保存ブロックを取得する。
    /// </summary>
    Task<SpreadItemSettingData> GetAsync(string programId, string listId);

    /// <summary>
    /// 設定を保存する。
    /// </summary>
    Task SaveAsync(string programId, string listId, SpreadItemSaveRequest request);

    /// <summary>
    /// 選択された SEQ を「適用中」としてマークする。
    /// </summary>
    Task SetAppliedAsync(string programId, string listId, int seq);

    /// <summary>
    /// 別名保存画面でユーザーが削除ボタンを押下した時の呼出。
    /// </summary>
    Task DeletePresetAsync(string programId, string listId, int seq);

    /// <summary>
    /// 別名保存画面でユーザーが保存済リストの編集アイコンから名称を変更した時の呼出。
    /// </summary>
    Task RenamePresetAsync(string programId, string listId, int seq, string name);
}
