/*
 * Describes how NsModal is drawn and which callbacks guard its buttons. NsModalService passes this
 * object and its callbacks to the dialog, and ContentStyleWith turns the size settings into an
 * inline style string.
 */
using Lanletro.Shared.Enums;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Helpers;
using MudBlazor;

namespace Lanletro.Shared.Models;

/// <summary>
/// INsModalService / NsModal の表示設定。
/// </summary>
public class NsModalOptions
{
    /// <summary>空文字のときはヘッダーを出さない（ShowHeadrForce で強制表示）。</summary>
    public string Title { get; set; } = "";
    /// <summary>
    /// CSS width text; ContentStyleWith lets a per-call override take its place.
    /// </summary>
    public string? Width { get; set; }
    public string? Height { get; set; }
    public IconKey? Icon { get; set; }

    /// <summary>Icon が無いときタイトル左に出すアクセント色。</summary>
    public string? TitleAccentColor { get; set; }
    public string? TitleHelpKey { get; set; }
    public string? TitleHelpPage { get; set; }

    public bool ShowCloseButton { get; set; }
    public bool ShowFooter { get; set; } = true;
    public bool ShowHeadrForce { get; set; }

    /// <summary>true のときボディを余白付きの枠で囲まず、そのまま描く。</summary>
    public bool DialogFullCreated { get; set; }
    public bool EnterNav { get; set; }
    /// <summary>
    /// Takes effect only when neither OnBackdropClick nor OnCancel is set; NsModalService turns
    /// MudBlazor's backdrop close off whenever either callback exists.
    /// </summary>
    public bool BackdropClick { get; set; }
    /// <summary>
    /// Passed straight to MudBlazor's CloseOnEscapeKey dialog option.
    /// </summary>
    public bool CloseOnEscapeKey { get; set; }

    public NsModalButtons Buttons { get; set; } = NsModalButtons.OkCancel;
    public string? ConfirmText { get; set; }
    public Variant ConfirmVariant { get; set; } = Variant.Filled;
    public string ConfirmButtonWidth { get; set; } = "Auto";
    public string? CancelText { get; set; }
    public string CancelButtonWidth { get; set; } = "Auto";
    public string? LeftButtonText { get; set; }
    public Color LeftButtonColor { get; set; } = Color.Default;
    public int? LeftButtonTabIndex { get; set; }
    public string LeftButtonWidth { get; set; } = "Auto";

    /// <summary>EnterNav で左ボタンを Ctrl+Delete の対象にする。</summary>
    public bool LeftButtonCtrlDelete { get; set; }
    public NsFooterJustify FooterJustify { get; set; }

    /// <summary>true を返すと閉じる（キャンセル）、false で阻止。</summary>
    public Func<Task<bool>>? OnCancel { get; set; }

    /// <summary>true を返すと確定、false で阻止。</summary>
    public Func<Task<bool>>? OnConfirmGuard { get; set; }

    /// <summary>左ボタン押下時。true を返すと閉じる。</summary>
    public Func<Task<bool>>? OnLeftButton { get; set; }

    /// <summary>設定すると外枠クリックで閉じず、この処理を呼ぶ。</summary>
    public Func<Task>? OnBackdropClick { get; set; }
    /// <summary>
    /// Unlike the guard callbacks, NsModalService wraps this in an EventCallback and passes it to
    /// NsModal only when it is set.
    /// </summary>
    public Func<Task>? OnConfirm { get; set; }

    /// <summary>
    /// ダイアログ本体の style。幅はボディから変更された値（widthOverride）を優先し、px は rem に直す。
    /// </summary>
    public string ContentStyleWith(string? widthOverride)
    {
        // Any non-null override wins, even an empty one. An empty result then adds no width rule
        // at all.
        var width = widthOverride ?? Width;
        var style = "";
        if (!string.IsNullOrEmpty(width)) style += $"width: {width};";
        if (!string.IsNullOrEmpty(Height)) style += $"height: {Height};";
        // Example: Width "480px" and no Height give "width: 480px;" before NsRem.PxToRem rewrites
        // the px units.
        return NsRem.PxToRem(style);
    }
}
