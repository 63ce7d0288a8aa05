namespace Lanletro.Menu.Wpf.Models;

/// <summary>
/// レイアウトサイズプリセット情報（Label/Scale/StoredValue の 3 フィールドを含む record）。
/// </summary>
/// <param name="Label">表示名。</param>
/// <param name="scale">レイアウトサイズのスケール値。</param>
/// <param name="StoredValue">保存に使用する設定値。</param>
public record LayoutSizePreset(string Label, double scale, int StoredValue);
