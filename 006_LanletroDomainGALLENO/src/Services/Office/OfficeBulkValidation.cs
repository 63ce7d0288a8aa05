/*
 * Checks one grid row of office data for errors during bulk editing, from two sources: required
 * columns that NsGridRequiredValidator reports as missing, and format checks that OfficeValidation
 * runs on three dates, fiscal month, district and industry codes, and the two round-up amounts.
 * HasError gives a yes or no, and FindErrorItemIds turns the same failures into column ItemIds
 * that the grid can mark. The round-up checks depend on visibility state built from the labels and
 * the row, so the same amount can pass or fail depending on the other settings.
 */
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Shared.Components.Grid;

namespace Lanletro.Domain.GALLENO.Services.Office;

public static class OfficeBulkValidation
{
    public static bool HasError(
        IReadOnlyList<NsGridColumn<OfficeDto>> columns,
        OfficeDto row,
        OfficeVisibilityLabels labels)
    {
        // The check short-circuits, so the format checks run only when no required column is
        // missing.
        return NsGridRequiredValidator.FindMissingRequired(columns, row).Count > 0
               || InvalidFormatFieldNames(row, labels).Count > 0;
    }

    public static IReadOnlyList<string> FindErrorItemIds(
        IReadOnlyList<NsGridColumn<OfficeDto>> columns,
        OfficeDto row,
        OfficeVisibilityLabels labels)
    {
        var result = new List<string>();
        // Missing-required columns are added first and format errors second, so the ids keep that
        // order with duplicates dropped.
        foreach (var column in NsGridRequiredValidator.FindMissingRequired(columns, row))
        {
            AddItemId(result, column.ItemId);
        }

        foreach (var fieldName in InvalidFormatFieldNames(row, labels))
        {
            AddFieldItemId(result, columns, fieldName);
        }

        return result;
    }

    private static IReadOnlyList<string> InvalidFormatFieldNames(
        OfficeDto row,
        OfficeVisibilityLabels labels)
    {
        var invalid = new List<string>();

        // A non-null return from any OfficeValidation call is an error message, but only the field
        // name is kept here and the message is discarded.
        if (OfficeValidation.ValidateYmd("設立年月日", row.事業開始年月日) is not null)
        {
            invalid.Add("事業開始年月日");
        }

        if (OfficeValidation.ValidateYmd("健保適用年月日", row.健保_適用年月日) is not null)
        {
            invalid.Add("健保_適用年月日");
        }

        if (OfficeValidation.ValidateYmd("厚年適用年月日", row.厚年_適用年月日) is not null)
        {
            invalid.Add("厚年_適用年月日");
        }

        if (OfficeValidation.ValidateFiscalMonth(row.決算月) is not null)
        {
            invalid.Add("決算月");
        }

        if (OfficeValidation.ValidateDistrictCode(row.地区コード) is not null)
        {
            invalid.Add("地区コード");
        }

        if (OfficeValidation.ValidateIndustryClassCode(row.産業分類コード) is not null)
        {
            invalid.Add("産業分類コード");
        }

        // The round-up amounts are checked against whether the designated round-up option applies
        // to this row, which is read from this visibility source.
        var source = OfficeVisibilitySource.For(labels, row);

        if (OfficeValidation.ValidateRoundUpSen(
                OfficeValidation.RoundUpSenKenpoLabel,
                row.社保_健保_切上額,
                OfficeVisibility.HasuKenkoSiteiKiriage(source)) is not null)
        {
            invalid.Add("社保_健保_切上額");
        }

        if (OfficeValidation.ValidateRoundUpSen(
                OfficeValidation.RoundUpSenKonenLabel,
                row.社保_厚年_切上額,
                OfficeVisibility.HasuKonenSiteiKiriage(source)) is not null)
        {
            invalid.Add("社保_厚年_切上額");
        }

        return invalid;
    }

    private static void AddFieldItemId(
        List<string> result,
        IReadOnlyList<NsGridColumn<OfficeDto>> columns,
        string fieldName)
    {
        // A failing field with no matching column is skipped, so it still counts in HasError but
        // adds no ItemId.
        var column = columns.FirstOrDefault(c => c.FieldName == fieldName);
        if (column is not null)
        {
            AddItemId(result, column.ItemId);
        }
    }

    private static void AddItemId(List<string> result, string itemId)
    {
        // Contains keeps each ItemId only once, for example when one column is reported missing
        // and also fails a format check.
        if (!result.Contains(itemId))
        {
            result.Add(itemId);
        }
    }
}
