/*
 * Declares the import columns for local-government organisation rows and the column that
 * identifies a row. The code column is required and canonicalised before matching, the
 * agent-number column is optional, and ImportFieldRules.Bind attaches
 * LocalGovOrgValidation.ValidateImportField to the list.
 */
namespace Lanletro.Domain.GALLENO.Fields;

using System.Collections.Generic;
using Lanletro.Domain.GALLENO.Services.LocalGovOrg;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.ValueObjects;

public static class LocalGovOrgImport
{
    public static readonly IReadOnlyList<ImportMasterField> Fields =
        ImportFieldRules.Bind(
            LocalGovOrgValidation.ValidateImportField,
            [
                new ImportMasterField
                {
                    // Keys are compared after conversion through LocalGovOrgCode.FromInput, so two
                    // inputs that yield the same Value count as one row.
                    Id = LocalGovOrgFields.Keys.Code,
                    Label = LocalGovOrgFields.Code.Display,
                    BindingRequirement = ImportBindingRequirement.Required,
                    KeyCanonicalizer = static code =>
                        LocalGovOrgCode.FromInput(code).Value,
                },
                new()
                {
                    Id = LocalGovOrgFields.Keys.CollAgentNo,
                    Label = LocalGovOrgFields.CollAgentNo.Display,
                },
            ]);

    /// <summary>
    /// Only the code identifies a row; this Id must stay the same as the Required column's Id
    /// above.
    /// </summary>
    public static readonly IReadOnlyList<string> KeyFieldIds =
        [LocalGovOrgFields.Keys.Code];
}
