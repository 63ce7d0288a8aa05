using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.LayoutSize;

/// <summary>
/// 利用者ごとに保存したレイアウトサイズ（表示倍率）の適用と保存。
/// </summary>
public interface ILayoutSizeService
{
    /// <summary>ログイン中の利用者の保存値を読み、そのプリセットの倍率を適用する。未保存なら今の倍率のまま。</summary>
    Task ApplyAsync();

    /// <summary>プリセットの保存値（<see cref="Models.LayoutSizePreset.StoredValue"/>）を保存する。</summary>
    Task SaveAsync(UserId userId, int value);
}
