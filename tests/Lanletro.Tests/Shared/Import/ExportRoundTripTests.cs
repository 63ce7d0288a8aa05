/*
 * Writes rows to a temporary folder through FolderExportService in CSV and Excel form, then reads
 * the file back with ImportFileParser. The check is that headers, awkward text, numbers, dates and
 * nulls come back as the expected strings. The folder is removed in finally whether or not an
 * assertion fails.
 */
using Lanletro.Shared.Export;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.Import;
using Xunit;

namespace Lanletro.Tests.Shared.Import;

public class ExportRoundTripTests
{
    private sealed record Row(string Code, string Name, int? Count, DateTime? Date);

    [Theory]
    [InlineData(ExportFormat.Csv, ".csv")]
    [InlineData(ExportFormat.Excel, ".xlsx")]
    public async Task Folder_export_writes_each_entry_and_the_file_reads_back(ExportFormat format, string extension)
    {
        // The first name holds a comma, double quotes and a line break to test quoting; the second
        // row's count and date are null.
        var rows = new[]
        {
            new Row("0001", "本社, \"東京\"\n別館", 12, new DateTime(2024, 4, 1)),
            new Row("0002", "大阪", null, null),
        };
        var definition = new ExportDefinition<Row>()
            .AddColumn("コード", r => r.Code)
            .AddColumn("名称", r => r.Name)
            .AddColumn("人数", r => r.Count)
            .AddColumn("開始日", r => r.Date);
        // All three exporters are passed in; the theory's format decides which file and extension
        // are expected.
        var exporters = new IDataExporter[] { new CsvExporter(), new TxtExporter(), new ExcelExporter() };
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // The entry names a subfolder and no extension: the folder is made and the format's extension added.
            await new FolderExportService(exporters).WriteAsync(folder, [ExportFileEntry.Of("事業所/一覧", rows, definition)], format);

            var path = Path.Combine(folder, "事業所", "一覧" + extension);
            using var stream = File.OpenRead(path);
            var data = ImportFileParser.Parse(stream, path, ImportHeadMode.AsName);

            Assert.Equal(["コード", "名称", "人数", "開始日"], data.Columns.Select(c => c.Header));
            // The count 12 reads back as "12" and the date as "2024/04/01".
            Assert.Equal(["0001", "本社, \"東京\"\n別館", "12", "2024/04/01"], data.Rows[0]);
            // Null values read back as empty strings.
            Assert.Equal(["0002", "大阪", "", ""], data.Rows[1]);
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }
}
