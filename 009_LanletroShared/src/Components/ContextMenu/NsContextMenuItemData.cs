/*
 * One context-menu entry; defaults are empty text, no icon, enabled, and no click handler (OnClick
 * null).
 */
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Components.ContextMenu;

/// <summary>NsContextMenu の項目 1 つ（表示文字・アイコン・有効／無効・押下時の処理）。</summary>
public class NsContextMenuItemData
{
    public string Text { get; set; } = "";
    public IconKey IconKey { get; set; } = IconKey.None;
    public bool IsEnabled { get; set; } = true;
    public Func<Task>? OnClick { get; set; }
}
