using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Lanletro.Shared.Import;

// WARN/ERROR 明細をメッセージの詳細欄に表示する HTML を組み立てる (Design.md §13.9)。
// BE と FE が同じ見せ方をするよう、双方が本クラスを経由する。
// 各行は Escape 済みの値と HTML タグのみで構成するため、出力は意図した
// HTML だけになる。
public static class ImportFailureDetail
{
    /// <summary>
    /// Lines are joined with an HTML break, so the detail area shows one entry per line; the tab
    /// inside each line separates the columns.
    /// </summary>
    private const string LineSeparator = "<br>";

    // ImportException.Errors (行・項目・理由) を 1 件 1 行で表示する。
    public static string ForValidationErrors(IReadOnlyList<ImportError> errors)
    {
        var lines = errors.Select(e =>
            Escape(e.Row.ToString()) + "\t"
            + Escape(e.Column) + "\t"
            + Escape(e.Message));

        // The header row is prepended after the data lines are built, so an empty error list still
        // yields the header alone.
        return string.Join(LineSeparator, lines.Prepend("行番号\t項目名\tエラー内容"));
    }

    // 取込失敗行を 1 件 1 行で表示する。
    public static string ForFailedRows(IReadOnlyList<string> items)
        => string.Join(LineSeparator, items.Select(Escape));

    // 値の有無を保証できない必須項目を 1 件 1 行で表示する。
    public static string ForUnboundRequiredFields(IReadOnlyList<string> labels)
        => string.Join(LineSeparator, labels.Select(Escape));

    // 値を HTML エンコードする (null は空文字として扱う)。
    private static string Escape(string value) => WebUtility.HtmlEncode(value ?? string.Empty);
}
