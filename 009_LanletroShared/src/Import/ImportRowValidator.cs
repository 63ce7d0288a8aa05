/*
 * Checks each import row's values against the rules attached to the field definitions and collects
 * every violation as an ImportError. Fields are first narrowed to those that have rules, are bound
 * (when a bound set is given) and are backed by a property of the row type. Each row's property
 * value is then turned into invariant-culture text and handed to that field's rules.
 */
using System.Globalization;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Import;

/// <summary>取込行の各項目の値を、項目定義に結合した規則（<see cref="ImportMasterField.Rules"/>）で検証する。</summary>
public static class ImportRowValidator
{
    /// <summary>
    /// 規則を持ち、束縛された（boundFieldIds が null なら全項目）項目だけを検証する。
    /// 行型に無い項目は飛ばす。エラーの列名は項目の表示名、行はファイルの行番号。
    /// </summary>
    public static List<ImportError> Validate<T>(
        IReadOnlyList<ImportMasterField> fields,
        IReadOnlyList<T> rows,
        IReadOnlyList<int> rowNumbers,
        IReadOnlySet<string>? boundFieldIds = null)
    {
        var properties = ImportRowProperties.Resolve(typeof(T));
        // A field with no matching property on T is dropped here, so its rules never run and no
        // error is reported for it.
        var checkedFields = fields
            .Where(f => f.Rules is not null && (boundFieldIds is null || boundFieldIds.Contains(f.Id)))
            .Select(f => (Field: f, Property: properties.GetValueOrDefault(f.Id)))
            .Where(x => x.Property is not null)
            .ToList();

        var errors = new List<ImportError>();
        for (var i = 0; i < rows.Count; i++)
        {
            // The row number is looked up by list position through ImportRowNumbers.At, so errors
            // point at the file line rather than the list index.
            var rowNumber = ImportRowNumbers.At(rowNumbers, i);
            foreach (var (field, property) in checkedFields)
            {
                // The value is read by reflection and converted by Text; a null value reaches the
                // rules as an empty string.
                var value = Text(property!.GetValue(rows[i]));
                // Each message returned by the rules becomes its own error, and an empty result
                // adds nothing. Every row and field is checked, so one row can produce several
                // errors.
                errors.AddRange(field.Rules!.Validate(field.Id, value)
                    .Select(message => new ImportError(rowNumber, field.Label, message)));
            }
        }
        return errors;
    }

    /// <summary>検証に渡す文字列。日付は取込と同じ yyyyMMdd、数値は書式に依らない表記。</summary>
    private static string Text(object? value) => value switch
    {
        null => "",
        DateTime date => date.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? "",
    };
}
