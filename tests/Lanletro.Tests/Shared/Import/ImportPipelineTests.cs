/*
 * Runs a housing CSV through the whole import chain: parse, match columns to fields, classify rows
 * against existing keys, map to DTOs, validate, exclude the failing row and import. Fields binds
 * each import field to HousingValidation, and KeyFieldIds makes 住居コード the row key. A second test
 * covers a header that appears twice.
 */
using System.Text;
using Lanletro.Domain.GALLENO.Services.Housing;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.ValueObjects;
using Xunit;

namespace Lanletro.Tests.Shared.Import;

public class ImportPipelineTests
{
    /// <summary>The housing screen's import fields (GallenoNsj011Page), each checked by HousingValidation.</summary>
    private static readonly List<ImportMasterField> Fields = ImportFieldRules.Bind(
        HousingValidation.ValidateImportField,
        new ImportMasterField { Id = "住居コード", Label = "住居コード", BindingRequirement = ImportBindingRequirement.Required },
        new ImportMasterField { Id = "住居名称", Label = "住居名称", BindingRequirement = ImportBindingRequirement.Recommended },
        new ImportMasterField { Id = "住居手当", Label = "住居手当" });

    private static readonly string[] KeyFieldIds = ["住居コード"];

    [Fact]
    public async Task Csv_is_mapped_classified_validated_and_imported_once_the_bad_row_is_excluded()
    {
        // Three data rows with codes 1, 6 and 7; row 6's allowance "abc" is not a number, and the
        // 備考 column matches no field.
        const string csv = "住居コード,住居名称,住居手当,備考\r\n1,社有社宅（新）,35000,\r\n6,寮,abc,\r\n7,新築,5000,\r\n";
        var data = ImportFileParser.Parse(new MemoryStream(Encoding.UTF8.GetBytes(csv)), "住居.csv");
        var match = ImportBindingMapper.MatchColumnsDetailed(Fields, data);
        Assert.Equal(["備考"], match.UnmatchedColumnHeaders);

        var seq = GallenoSeq.Existing(1);
        var service = new InMemoryHousingService();
        var existing = ImportRowClassifier.BuildExistingKeys(Fields, KeyFieldIds, await service.GetListAsync(seq), r => r.住居コード);
        // The counts move from (2, 1) to (1, 1) once code 6 is excluded, and the import later
        // inserts code 7 and updates code 1, which fits code 1 being the one existing key.
        Assert.Equal(new ImportRowCensus(true, 2, 1), ImportRowClassifier.Classify(data, match.Bind, KeyFieldIds, existing, null, Fields));
        // With nothing bound, the key column cannot be found, so the census is Unknown.
        Assert.Equal(ImportRowCensus.Unknown, ImportRowClassifier.Classify(data, new Dictionary<string, string>(), KeyFieldIds, existing, null, Fields));

        IImportBindingMapper mapper = new ImportBindingMapper();
        var rows = mapper.Map<HousingImportRowDto>(data, match.Bind);
        var bound = match.Bind.Keys.ToHashSet();
        var error = Assert.Single(ImportRowValidator.Validate(Fields, rows, data.DataRowNumbers(), bound));
        Assert.Equal((3, "住居手当"), (error.Row, error.Column));

        // The user excludes the reported row on the done screen and confirms again.
        var excluded = new HashSet<int> { 1 };
        Assert.Equal(new ImportRowCensus(true, 1, 1), ImportRowClassifier.Classify(data, match.Bind, KeyFieldIds, existing, excluded, Fields));
        var selected = rows.Where((_, i) => !excluded.Contains(i)).ToList();
        // 2 and 4 are the file lines of the rows kept, codes 1 and 7.
        Assert.Empty(ImportRowValidator.Validate(Fields, selected, [2, 4], bound));

        var result = await service.ImportAsync(selected, seq.Value, DuplicateHandling.Overwrite, [.. bound]);
        Assert.Equal((1, 1, 0), (result.Inserted, result.Updated, result.Failed));
        var list = await service.GetListAsync(seq);
        // Overwrite replaced code 1's record, so its allowance is the imported 35000.
        Assert.Equal(35000, list.Single(r => r.住居コード == "1").住居手当);
        Assert.Equal("新築", list.Single(r => r.住居コード == "7").住居名称);
    }

    [Fact]
    public void Detail_file_with_a_repeated_header_is_mapped_from_the_first_such_column()
    {
        // 住居名称 appears twice; mapping must take the first column, 寮, not 旧寮.
        const string csv = "住居コード,住居名称,住居名称\r\n8,寮,旧寮\r\n";
        var data = ImportFileParser.Parse(new MemoryStream(Encoding.UTF8.GetBytes(csv)), "住居.csv");
        var row = Assert.Single(new ImportBindingMapper().MapFromFile<HousingImportRowDto>(data));
        Assert.Equal(("8", "寮"), (row.住居コード, row.住居名称));
    }
}
