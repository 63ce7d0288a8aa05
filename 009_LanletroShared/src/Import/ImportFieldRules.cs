/*
 * Wraps one validation delegate, which takes a field id and a value, as an IImportFieldRules, and
 * Bind attaches that wrapper to field definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Import;

// 検証デリゲート (validate(fieldId, value)) を IImportFieldRules へ写像する適応器。
public sealed class ImportFieldRules : IImportFieldRules
{
    private readonly Func<string, string, IReadOnlyList<string>> _validate;

    public ImportFieldRules(Func<string, string, IReadOnlyList<string>> validate)
    {
        // A null delegate is rejected here, so Validate never has to check it.
        _validate = validate ?? throw new ArgumentNullException(nameof(validate));
    }

    public IReadOnlyList<string> Validate(string fieldId, string value)
        => _validate(fieldId, value);

    // 項目定義列の各項目に同じ検証規則 (validate(fieldId, value)) を結合した写しを返す。
    public static List<ImportMasterField> Bind(
        Func<string, string, IReadOnlyList<string>> validate,
        params IReadOnlyList<ImportMasterField> fields)
    {
        var rules = new ImportFieldRules(validate);
        // The with expression makes a new record for each field, and all of them share the same
        // rules instance.
        return fields.Select(f => f with { Rules = rules }).ToList();
    }
}
