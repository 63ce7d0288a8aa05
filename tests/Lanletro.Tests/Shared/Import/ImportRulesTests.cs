/*
 * Checks pure import helpers. ImportValueNormalizer must rewrite only values it recognises and
 * leave anything else for the validator. ImportRowSkipMerger folds rows skipped on the client into
 * the server's import result.
 */
using Lanletro.Shared.Import;
using Lanletro.Shared.Models.Import;
using Xunit;

namespace Lanletro.Tests.Shared.Import;

public class ImportRulesTests
{
    [Theory]
    [InlineData(ImportValueNormalization.PostalCode, "123-4567", "1234567")]
    [InlineData(ImportValueNormalization.ZipAutoHyphen, "１２３－４５６７", "1234567")]
    [InlineData(ImportValueNormalization.StripPostalSeparator, "12-345", "12-345")]   // not a postal code: left for the validator
    [InlineData(ImportValueNormalization.FourDigitsToMonthDay, "401", "0401")]        // the leading zero a spreadsheet dropped
    [InlineData(ImportValueNormalization.FourDigitsToMonthDay, "4月1日", "0401")]
    [InlineData(ImportValueNormalization.TimeTextToMinutesString, "7時間45分", "465")]
    [InlineData(ImportValueNormalization.TimeTextToMinutesString, "7:75", "7:75")]    // minutes over 59 stay a format error
    [InlineData(ImportValueNormalization.TimeTextToMinutesString, "465", "465")]      // bare numbers are already minutes
    [InlineData(ImportValueNormalization.None, " 123-4567 ", " 123-4567 ")]
    public void Normalize_rewrites_only_values_it_recognises(ImportValueNormalization normalization, string value, string expected)
        => Assert.Equal(expected, ImportValueNormalizer.Normalize(normalization, value));

    [Fact]
    public void Skip_merger_maps_sent_positions_back_and_reports_skips_as_client_failures()
    {
        var server = new MasterImportResult
        {
            Inserted = 1, Failed = 1, FailedCodes = ["C3"],
            FailedRows = [new MasterImportFailedRow(1, "必須項目が未設定です")],   // second sent row = original row 2
        };
        // Only original rows 0 and 2 were sent, so the server's failed sent row 1 maps back to
        // original row 2; row 1 was skipped on the client as C2.
        var merged = ImportRowSkipMerger.Merge(server, [new ImportRowSkip(1, "C2", "月に存在しない日付です。")], [0, 2], [5, 6, 7]);

        // Failed adds the one client skip to the server's one failure: 2; codes list the server's
        // before the client's, and failed rows come out ordered by original index.
        Assert.Equal(2, merged.Failed);
        Assert.Equal(["C3", "C2"], merged.FailedCodes);
        Assert.Equal([(1, true), (2, false)], merged.FailedRows.Select(r => (r.Index, r.FromClient)));
    }
}
