namespace Lanletro.Shared.Export;

/// <summary>出力ファイルの形式。</summary>
public enum ExportFormat
{
    Csv,
    /// <summary>タブ区切りテキスト。</summary>
    Txt,
    /// <summary>Excel ブック (.xlsx)。</summary>
    Excel,
}
