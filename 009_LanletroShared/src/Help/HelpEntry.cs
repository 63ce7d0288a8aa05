namespace Lanletro.Shared.Help;

/// <summary>ヘルプデータの行。ページ内への表示用。</summary>
public class HelpEntry
{
    /// <summary>項目キー。</summary>
    public string HelpKey { get; set; } = string.Empty;

    /// <summary>表示方式 1:モーダル 2:URL 3:添付ファイルパス。</summary>
    public string? DisplayType { get; set; }

    /// <summary>件名。</summary>
    public string? Subject { get; set; }

    /// <summary>内容/メッセージ。</summary>
    public string? Content { get; set; }

    /// <summary>URL (表示方式が 2 の場合)。</summary>
    public string? LinkUrl { get; set; }

    /// <summary>モーダルの幅。</summary>
    public string? ModalWidth { get; set; }

    /// <summary>モーダルの高さ。</summary>
    public string? ModalHeight { get; set; }

    /// <summary>表示方式の解釈済み値。</summary>
    public HelpDisplayType Type => DisplayType.ToDisplayType();
}
