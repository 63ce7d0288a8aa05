/*
 * Shared slots between the column-settings button and the dialog body. The button supplies
 * ReloadAppliedAsync, and the dialog fills the other delegates while it is shown. A null slot
 * means nothing is registered.
 */
namespace Lanletro.Shared.Models;

/// <summary>
/// 表示項目設定ボタンとダイアログ本体の受け渡し。ダイアログが表示中に自分の処理を入れ、
/// ボタン側はモーダルの確定・キャンセル時にそれを呼ぶ。
/// </summary>
public class SpreadItemSaveContext
{
    /// <summary>保存後に適用中プリセットを読み直す（ボタン側が設定）。</summary>
    public Func<Task>? ReloadAppliedAsync { get; set; }
    public Func<Task>? OnConfirmAsync { get; set; }
    public Func<bool>? IsDirty { get; set; }
    public Func<int>? GetSelectedSeq { get; set; }
    public Func<bool>? HasUnnamedPreset { get; set; }
    public Action? OnUnnamedPresetBlocked { get; set; }
}
