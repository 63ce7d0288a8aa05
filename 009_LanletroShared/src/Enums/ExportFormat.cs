namespace Lanletro.Shared.Export;

/// <summary>出力ファイルの形式。</summary>
public enum ExportFormat
{
    Csv,
}
