/*
 * Turns an uploaded CSV or Excel file into ImportFileData: columns with ids col_0, col_1 and so
 * on, and rows of strings. Parse chooses the path by file extension, and anything other than .xlsx
 * or .xls is read as CSV. CSV text is decoded as strict UTF-8, falls back to Shift_JIS, and is
 * split by a quote-aware parser. Excel input reads only the first sheet, limited to the rectangle
 * of cells that hold values, with numbers and dates turned into plain strings. Both paths skip
 * rows before startRow and hand the rest to Build, which applies the header mode and records the
 * physical row number of the first data row.
 */
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Text;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Services.Import;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 取込ファイル(CSV/Excel)の解析。Excel は NPOI で読む。
/// 対応拡張子: csv / xlsx / xls。
/// </summary>
public static class ImportFileParser
{
    private static readonly IReadOnlyList<string> ExcelExtensions = new[] { ".xlsx", ".xls" };
    /// <summary>
    /// The full accepted list is ".csv", ".xlsx" and ".xls", and IsSupportedFileName checks against
    /// it.
    /// </summary>
    public static readonly IReadOnlyList<string> AllowedExtensions = new[] { ".csv" }.Concat(ExcelExtensions).ToArray();

    private const char Bom = '\uFEFF';

    /// <summary>
    /// The static constructor runs before the type's first use, so code page 932 is registered
    /// before ReadCsvText can need it.
    /// </summary>
    static ImportFileParser()
    {
        // Shift_JIS(cp932) のデコードに必要
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    public static bool IsSupportedFileName(string fileName)
    {
        // The extension is lowercased, so "DATA.CSV" is accepted. A name with no extension gives
        // "" and is rejected.
        var ext = Path.GetExtension(fileName).ToLowerInvariant();
        return AllowedExtensions.Contains(ext);
    }

    /// <summary>
    /// ストリームを解析する。startRow は 1 始まりの物理行番号(ExcelのStartRow/CSVの開始行)で、
    /// 1 開始が先頭行、2 開始が 2 行目... startRow 未満の行は無視する。
    /// 戻り値の ImportFileData.FirstDataRowNumber は先頭データ行の物理行番号(エラー表示用)
    /// </summary>
    /// <exception cref="ImportFileFormatException">
    /// Excel として読み込めなかったときは、NPOI の生例外ではなくこれを送出する
    /// (画面側は ex.Message を案内メッセージに使う)。
    /// </exception>
    public static ImportFileData Parse(Stream stream, string fileName, ImportHeadMode headMode = ImportHeadMode.AsName, int startRow = 1)
    {
        var ext = Path.GetExtension(fileName).ToLowerInvariant();
        // Parse itself does not check the allowed list, so any extension other than .xlsx or .xls
        // is parsed as CSV.
        if (!ExcelExtensions.Contains(ext))
        {
            return ParseCsv(stream, headMode, startRow);
        }

        // Every exception from the Excel path, including NPOI errors, is wrapped with the original
        // as the inner exception. CSV errors are not wrapped.
        try
        {
            return ParseExcel(stream, headMode, startRow);
        }
        catch (Exception ex)
        {
            throw new ImportFileFormatException(
                "Excel ファイルとして読み込めませんでした。ファイルが破損している、"
                + "拡張子が .xls / .xlsx でも実体が Excel 形式でない"
                + "(システムからの出力ファイルなど)、パスワードで保護されている、"
                + "などの可能性があります。"
                + "Excel で開いて .xlsx 形式で保存し直してから取り込んでください。",
                ex);
        }
    }

    // ---- Excel (NPOI) ----
    private static ImportFileData ParseExcel(Stream stream, ImportHeadMode headMode, int startRow)
    {
        using var wb = WorkbookFactory.Create(stream); // xls(HSSF) / xlsx(XSSF) を自動判定
        // A workbook with no sheets yields empty data that still carries a first-row number.
        if (wb.NumberOfSheets == 0) return Build([], headMode, FirstRawRowNumber(startRow));
        var sheet = wb.GetSheetAt(0);

        // Every cell inside the range is read, so blank rows and columns between filled cells
        // become empty strings.
        var range = FindUsedRange(sheet);
        if (range is null) return Build([], headMode, FirstRawRowNumber(startRow));
        var (r0, r1, c0, c1) = range.Value;

        var raw = new List<string[]>();
        for (int r = r0; r <= r1; r++)
        {
            var row = sheet.GetRow(r);
            var values = new string[c1 - c0 + 1];
            for (int c = c0; c <= c1; c++)
                values[c - c0] = row == null ? "" : GetCellString(row.GetCell(c));
            raw.Add(values);
        }

        // 使用範囲の先頭行からの相対で startRow 未満の行を除き、
        // 使用範囲より上の行と除いた行の分を FirstDataRowNumber へ反映する
        // (エラー表示の行番号がシート上の実際の行と一致するように)。
        var dataRows = raw.Skip(Math.Max(0, startRow - 1)).ToList();
        int removed = Math.Max(0, startRow - 1);
        int firstRawRowNumber = r0 + 1 + removed;
        return Build(dataRows, headMode, firstRawRowNumber);
    }

    /// <summary>
    /// 使用範囲 = 値が入っているセルの行・列の最小・最大で囲む矩形。
    /// 書式だけの空セルは含めない。
    /// </summary>
    private static (int R0, int R1, int C0, int C1)? FindUsedRange(ISheet sheet)
    {
        // minC starts at int.MaxValue so the first content cell always sets it; minR of -1 means
        // no content has been found yet.
        int minR = -1, maxR = -1, minC = int.MaxValue, maxC = -1;
        for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
        {
            var row = sheet.GetRow(r);
            if (row == null) continue;
            // NPOI's LastCellNum is one past the last cell index, so the loop uses a strict
            // less-than.
            for (int c = row.FirstCellNum; c < row.LastCellNum; c++)
            {
                if (!HasContent(row.GetCell(c))) continue;
                if (minR < 0) minR = r;
                maxR = r;
                if (c < minC) minC = c;
                if (c > maxC) maxC = c;
            }
        }
        return minR < 0 ? null : (minR, maxR, minC, maxC);
    }

    /// <summary>
    /// Any non-blank, non-string cell type counts as content, including formulas whatever their
    /// result.
    /// </summary>
    private static bool HasContent(ICell? cell) => cell?.CellType switch
    {
        null or CellType.Blank => false,
        // 空文字の文字列セルは空セルとして扱う(書式だけ残ったセルで使用範囲が広がらないように)。
        CellType.String => cell.StringCellValue.Length > 0,
        _ => true
    };

    /// <summary>
    /// Booleans become "True" or "False"; error cells and unknown types become "".
    /// </summary>
    private static string GetCellString(ICell? cell) => cell?.CellType switch
    {
        null or CellType.Blank or CellType.Unknown => "",
        CellType.String => cell.StringCellValue,
        CellType.Boolean => cell.BooleanCellValue.ToString(),
        CellType.Numeric => NumericToString(cell),
        CellType.Formula => FormulaToString(cell),
        _ => ""
    };

    /// <summary>
    /// 数式セルはキャッシュされた結果型で分岐する。
    /// 日付セル判定は結果型が Numeric のときにだけ行う。
    /// </summary>
    private static string FormulaToString(ICell cell) => cell.CachedFormulaResultType switch
    {
        CellType.String => cell.StringCellValue,
        CellType.Boolean => cell.BooleanCellValue.ToString(),
        CellType.Numeric => NumericToString(cell),
        _ => "" // エラー結果など
    };

    /// <summary>
    /// The internal value is used, not the displayed text. Date-formatted cells become yyyyMMdd,
    /// and a missing date value becomes "".
    /// </summary>
    private static string NumericToString(ICell cell)
    {
        // 表示値ではなく内部数値でデータを取得する。
        // 日付書式のセルは yyyyMMdd に。
        return DateUtil.IsCellDateFormatted(cell)
            ? cell.DateCellValue?.ToString("yyyyMMdd") ?? ""
            : FormatNumber(cell.NumericCellValue);
    }

    /// <summary>
    /// 整数値で double が正確に表せる範囲(絶対値 2^53 以下)なら整数の文字列に、
    /// それ以外は小数表現の文字列にする。
    /// </summary>
    private static string FormatNumber(double value)
    {
        // Example: 123.0 gives "123", 12.50 gives "12.5", and an integer above 2^53 goes to the
        // decimal format because the cast to long could lose digits.
        const double MaxExactInteger = 9007199254740992d; // 2^53
        if (value == Math.Floor(value) && Math.Abs(value) <= MaxExactInteger)
            return ((long)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
        return value.ToString("0.#################", System.Globalization.CultureInfo.InvariantCulture);
    }

    // ---- CSV ----
    // 先頭の BOM を除き、startRow 未満の行を無視する。
    private static ImportFileData ParseCsv(Stream stream, ImportHeadMode headMode, int startRow)
    {
        // A leading U+FEFF left after decoding is removed so it cannot stick to the first header.
        var text = ReadCsvText(stream).TrimStart(Bom);
        var rows = ParseCsvRows(text);
        // A startRow of 1 or less skips nothing.
        rows = rows.Skip(Math.Max(0, startRow - 1)).ToList();
        return Build(rows, headMode, FirstRawRowNumber(startRow));
    }

    // ファイルは文字コードを判別してから読み込む。
    // UTF-8 strict でデコードを試み、不正バイト列で失敗した場合は
    // Shift_JIS(cp932 / CodePages プロバイダ登録済み)にフォールバックする。
    // 日本語 Windows 環境の一般的な出力形式(Excel の CSV 保存 = Shift_JIS)も読めるようにするため。
    // 再デコードできるよう、読み込んだバイトをメモリストリームにコピーしてからデコードする。
    private static string ReadCsvText(Stream stream)
    {
        using var memory = new MemoryStream();
        // The whole input is copied so the same bytes can be decoded a second time if UTF-8
        // decoding fails.
        stream.CopyTo(memory);
        try
        {
            memory.Position = 0;
            using var reader = new StreamReader(memory, StrictUtf8, detectEncodingFromByteOrderMarks: true, leaveOpen: true);
            return reader.ReadToEnd();
        }
        catch (DecoderFallbackException)
        {
            // GetBuffer can be larger than the written data, so decoding is limited to
            // memory.Length.
            return Encoding.GetEncoding(932).GetString(memory.GetBuffer(), 0, (int)memory.Length);
        }
    }

    /// <summary>
    /// throwOnInvalidBytes makes invalid UTF-8 throw DecoderFallbackException, which is what
    /// triggers the Shift_JIS fallback.
    /// </summary>
    private static readonly Encoding StrictUtf8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    // 先頭の読込行の物理行番号(1 以上)
    private static int FirstRawRowNumber(int startRow) => Math.Max(1, startRow);

    // ---- 共通: データ行の決定と列の決定 ----
    /// <summary>firstRawRowNumber は rawRows 先頭行の物理行番号。</summary>
    private static ImportFileData Build(List<string[]> rawRows, ImportHeadMode headMode, int firstRawRowNumber)
    {
        // AsName and Ignore both treat the first raw row as non-data, so for example a first raw
        // row of 1 gives a first data row of 2.
        int firstDataRawRowNumber = headMode == ImportHeadMode.AsData
            ? firstRawRowNumber                 // 1行目もデータとして取り込む
            : firstRawRowNumber + 1;            // 2行目がデータの先頭

        if (rawRows.Count == 0)
            return new ImportFileData { FirstDataRowNumber = firstDataRawRowNumber };

        // Column count comes from the widest row, so shorter rows can have fewer entries than
        // there are columns.
        int maxCols = rawRows.Max(r => r.Length);
        if (headMode == ImportHeadMode.AsName)
        {
            // 1行目を見出しとして使い、データには含めない。
            var hdr = rawRows[0];
            // Columns beyond the header row's length get an empty header.
            var cols = Enumerable.Range(0, maxCols)
                .Select(i => new ImportColumn { Id = $"col_{i}", Header = i < hdr.Length ? hdr[i] : "" })
                .ToList();
            return new ImportFileData { Columns = cols, Rows = rawRows.Skip(1).ToList(), FirstDataRowNumber = firstDataRawRowNumber };
        }

        // 見出しを参照しない
        // Ignore は1行目を読み飛ばし、それ以外は全行をデータとする
        List<string[]> dataRows = headMode == ImportHeadMode.Ignore
            ? rawRows.Skip(1).ToList()
            : rawRows;
        // Without header names, the headers are generated as 列1, 列2 and so on.
        var colDefs = Enumerable.Range(0, maxCols)
            .Select(i => new ImportColumn { Id = $"col_{i}", Header = $"列{i + 1}" })
            .ToList();
        return new ImportFileData { Columns = colDefs, Rows = dataRows, FirstDataRowNumber = firstDataRawRowNumber };
    }

    /// <summary>
    /// RFC 4180 準拠のCSV解析(クォート項目内の , と改行を含む) + 末尾の空行の除去。
    /// クォートが閉じられないまま終端に達した場合も、それまでの内容を取り込む。
    /// </summary>
    private static List<string[]> ParseCsvRows(string text)
    {
        var rows = new List<string[]>();
        var row = new List<string>();
        var field = new StringBuilder();
        bool inQuotes = false;

        void EndField() { row.Add(field.ToString()); field.Clear(); }
        void EndRow() { EndField(); rows.Add(row.ToArray()); row = new List<string>(); }

        int i = 0, n = text.Length;
        while (i < n)
        {
            char c = text[i];
            if (inQuotes)
            {
                if (c == '"')
                {
                    // A doubled quote inside a quoted field becomes one literal quote.
                    if (i + 1 < n && text[i + 1] == '"') { field.Append('"'); i += 2; }
                    else { inQuotes = false; i++; }
                }
                else { field.Append(c); i++; }
            }
            else
            {
                // A quote opens quoting only at the start of a field; elsewhere it is kept as is,
                // so a"b stays a"b.
                if (c == '"' && field.Length == 0) { inQuotes = true; i++; }
                else if (c == ',') { EndField(); i++; }
                else if (c == '\r') { if (i + 1 < n && text[i + 1] == '\n') i++; EndRow(); i++; }
                else if (c == '\n') { EndRow(); i++; }
                else { field.Append(c); i++; }
            }
        }
        // A last line without a trailing newline is still kept; empty text produces no rows.
        if (field.Length > 0 || row.Count > 0) EndRow();

        // 末尾の空行を除去
        while (rows.Count > 0)
        {
            // Trailing rows made only of empty fields, such as a final ",," line, are dropped;
            // empty rows between data rows stay.
            var lastIndex = rows.Count - 1;
            var last = rows[lastIndex];
            if (last.All(f => f.Length == 0))
                rows.RemoveAt(lastIndex);
            else
                break;
        }

        return rows;
    }
}
