// MudBlazor (global using in _Imports.cs) has a MessageBoxOptions too; the project's own is the one meant.
global using MessageBoxOptions = Lanletro.Shared.Models.MessageBoxOptions;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Models;

/// <summary>
/// NsMessageBox の表示設定。MudBlazor にも同名の型があるため、両方が見える場所では
/// Lanletro.Shared.Models.MessageBoxOptions と書くか別名で参照する。
/// </summary>
public class MessageBoxOptions
{
    public MessageBoxType Type { get; set; }
    public MessageBoxIconType IconType { get; set; } = MessageBoxIconType.Default;
    public string Title { get; set; } = "";
    public MarkupString Message { get; set; } = new("");

    /// <summary>空のときは詳細欄を出さない。</summary>
    public MarkupString Detail { get; set; } = new("");

    /// <summary>null のボタンは表示しない。</summary>
    public string? YesButtonText { get; set; }
    public string? NoButtonText { get; set; }
    public string? CancelButtonText { get; set; }
    public MessageBoxResult? DefaultFocusButton { get; set; }

    /// <summary>null のときは Type に応じた色。</summary>
    public Color? IconColor { get; set; }

    /// <summary>IconType が Other のときの SVG パス。Custom で空ならアイコンを隠す。</summary>
    public string CustomeIcon { get; set; } = "";

    /// <summary>Type が Custom のとき標準ボタンの後ろに並ぶボタン。押下でその位置が結果になる。</summary>
    public List<MessageBoxCustomButton> CustomMudButtons { get; set; } = new();

    // null は MudBlazor のダイアログ既定値に従う。
    public bool? BackdropClick { get; set; }
    public bool? CloseButton { get; set; }
    public bool? CloseOnEscapeKey { get; set; }
    public bool? FullWidth { get; set; }
    public MaxWidth? MaxWidth { get; set; }
}

/// <summary>カスタムボタン 1 つ分の表示。</summary>
public record MessageBoxCustomButton(string Text, Variant Variant = Variant.Outlined, Color Color = Color.Primary);
