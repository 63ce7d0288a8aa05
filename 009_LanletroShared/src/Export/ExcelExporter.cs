/*
 * Builds an in-memory .xlsx workbook with one sheet, the header row first and the data rows after
 * it. The workbook is then written to the caller's stream in one synchronous step.
 */
using NPOI.XSSF.UserModel;

namespace Lanletro.Shared.Export;

/// <summary>Excel ブック（.xlsx、NPOI）。1 枚目のシートに見出しと行を書く。数値は数値セル、ほかは文字列セル。</summary>
public sealed class ExcelExporter : IDataExporter
{
    public ExportFormat Format => ExportFormat.Excel;
    public string Extension => ".xlsx";
    public string FilterName => "Excel ブック";

    public Task WriteAsync(Stream stream, ExportFileEntry entry)
    {
        using var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet("Sheet1");
        var header = sheet.CreateRow(0);
        for (var c = 0; c < entry.Headers.Count; c++)
            header.CreateCell(c).SetCellValue(entry.Headers[c]);
        for (var r = 0; r < entry.Rows.Count; r++)
        {
            // Data row r goes to sheet row r + 1 because row 0 holds the headers. Each row writes
            // as many cells as it has values, whatever the header count.
            var row = sheet.CreateRow(r + 1);
            var values = entry.Rows[r];
            for (var c = 0; c < values.Length; c++)
            {
                var cell = row.CreateCell(c);
                // Only these numeric types become number cells, converted to double. Everything
                // else goes through CsvExporter.CellText as text, so null becomes an empty string
                // and a date becomes yyyy/MM/dd text.
                if (values[c] is int or long or short or decimal or double or float)
                    cell.SetCellValue(Convert.ToDouble(values[c]));
                else
                    cell.SetCellValue(CsvExporter.CellText(values[c]));
            }
        }
        // 呼出側のストリームは閉じない（呼出側が破棄する）。
        workbook.Write(stream, leaveOpen: true);
        return Task.CompletedTask;
    }
}
