namespace Lanletro.Shared.Models;

/// <summary>
/// メニュー項目の起動種別（MenuItems の第 1 引数）。
/// </summary>
public enum MenuActionType
{
    /// <summary>旧システムのプログラム（Destination はプログラムコード）。</summary>
    ProgramCode,
    /// <summary>ドメインのページ（Destination はページキー）。</summary>
    Page,
    /// <summary>PDF ファイル（Destination はファイル名）。</summary>
    ProgramPdf,
}
