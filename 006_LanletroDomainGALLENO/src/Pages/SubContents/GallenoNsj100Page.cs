/*
 * Validates imported 労保 detail rows for offices and returns every error it finds instead of
 * stopping at the first one. The shared ImportRowValidator runs the field-level checks first. Each
 * row is then checked against the set of registered 事業所コード and against conditional-mandatory
 * rules, whose scope comes from the flags that RouhoVisibility.Resolve derives from the row's own
 * values. A conditional rule runs only when its target column and every column it depends on were
 * bound in the import, so unmapped columns never raise errors.
 */
using System.Collections.Generic;
using System.Linq;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

public partial class GallenoNsj100Page
{
    /// <summary>
    /// Rows whose 労保関係成立区分 equals this value skip the 適用区分, 計算区分 and 消滅 checks below; the match is
    /// an exact string comparison, so padded input does not match.
    /// </summary>
    private const string 労保労保関係成立区分 = "0";

    /// <summary>
    /// Detail-import validation for the Office 労保 (詳細情報) form.  Uses
    /// the shared <see cref="ImportRowValidator"/> for the field checks, then
    /// checks each row's 事業所コード against the registered 事業所コード set
    /// and applies the conditional-mandatory checks of the 労保 tab.
    /// </summary>
    private static List<ImportError> ValidateGallenoDetailRouhoImportRows(
        IReadOnlyList<OfficeRouhoImportRowDto> rows,
        IReadOnlyList<OfficeDto> allOffices,
        IReadOnlyList<int> rowNumbers,
        IReadOnlySet<string> boundFieldIds)
    {
        // Blank codes are dropped, so a row can never match an office through a blank code, and
        // duplicate codes collapse into one set entry.
        var officeByCd = allOffices
            .Select(o => o.事業所コード)
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .ToHashSet();

        // Errors from the shared validator start the list that later checks append to, so they
        // come first in the result.
        var errors = ImportRowValidator.Validate(
            OfficeRouhoImportFields, rows, rowNumbers, boundFieldIds);

        // Guards each conditional rule. For example, Ask("労保末尾番号", "労保関係成立区分") is true only when
        // both ids are bound, because an unimported governing column gives nothing to judge the
        // rule by.
        bool Ask(string target, params string[] governing)
            => boundFieldIds.Contains(target) && governing.All(boundFieldIds.Contains);

        for (var i = 0; i < rows.Count; i++)
        {
            var r = rows[i];
            // Maps the loop index to the row number that is reported to the user.
            var rowNo = ImportRowNumbers.At(rowNumbers, i);

            // A blank 事業所コード skips this lookup, so only non-blank codes missing from the set are
            // reported here.
            if (!string.IsNullOrWhiteSpace(r.事業所コード) && !officeByCd.Contains(r.事業所コード))
                errors.Add(new ImportError(rowNo, nameof(r.事業所コード), "指定された事業所コードが存在しません"));

            var department = r.労保関係成立区分;
            // Required only when the column is bound; a blank value is still passed on to Resolve
            // below.
            if (boundFieldIds.Contains(nameof(r.労保関係成立区分)) && string.IsNullOrWhiteSpace(department))
                errors.Add(new ImportError(rowNo, nameof(r.労保関係成立区分), "必須入力"));

            var flags = RouhoVisibility.Resolve(department, r.労保関係適用区分, r.労保保険料支払区分);
            var notEnrolled = department == 労保労保関係成立区分;

            // Only the flag from Resolve decides whether these three fields are required;
            // department is not tested again here.
            if (flags.ShowAdmin)
            {
                if (Ask(nameof(r.労保末尾番号), nameof(r.労保関係成立区分)) && string.IsNullOrWhiteSpace(r.労保末尾番号))
                    errors.Add(new ImportError(rowNo, nameof(r.労保末尾番号),
                        "必須入力(労保関係成立区分が事務組合の場合)"));

                if (Ask(nameof(r.事務組合コード), nameof(r.労保関係成立区分)) && string.IsNullOrWhiteSpace(r.事務組合コード))
                    errors.Add(new ImportError(rowNo, nameof(r.事務組合コード),
                        "必須入力(労保関係成立区分が事務組合の場合)"));

                if (Ask(nameof(r.労保保険料支払区分), nameof(r.労保関係成立区分)) && string.IsNullOrWhiteSpace(r.労保保険料支払区分))
                    errors.Add(new ImportError(rowNo, nameof(r.労保保険料支払区分),
                        "必須入力(労保関係成立区分が事務組合の場合)"));
            }

            // A blank department skips this block, since the field-required error above already
            // covers that case.
            if (!string.IsNullOrWhiteSpace(department) && !notEnrolled)
            {
                if (Ask(nameof(r.労保関係適用区分), nameof(r.労保関係成立区分)) && string.IsNullOrWhiteSpace(r.労保関係適用区分))
                    errors.Add(new ImportError(rowNo, nameof(r.労保関係適用区分),
                        "必須入力(労保関係成立区分が非加入以外の場合)"));

                if (Ask(nameof(r.労保関係計算区分), nameof(r.労保関係成立区分)) && string.IsNullOrWhiteSpace(r.労保関係計算区分))
                    errors.Add(new ImportError(rowNo, nameof(r.労保関係計算区分),
                        "必須入力(労保関係成立区分が非加入以外の場合)"));

                // The date and reason must be given together: exactly one present adds an error on
                // the missing one, while both or neither pass; 消滅理由 must also be bound.
                if (Ask(nameof(r.労保関係消滅年月日), nameof(r.労保関係成立区分), nameof(r.労保関係消滅理由)))
                {
                    var hasExtinguish = !string.IsNullOrWhiteSpace(r.労保関係消滅年月日);
                    var hasReason = !string.IsNullOrWhiteSpace(r.労保関係消滅理由);
                    if (hasReason && !hasExtinguish)
                        errors.Add(new ImportError(rowNo, nameof(r.労保関係消滅年月日),
                            "必須入力(労保関係消滅理由が入力されている場合)"));
                    if (hasExtinguish && !hasReason)
                        errors.Add(new ImportError(rowNo, nameof(r.労保関係消滅理由),
                            "必須入力(労保関係消滅年月日が入力されている場合)"));
                }
            }

            if (flags.ShowRosai)
            {
                // Each row yields at most one 事業種類コード error here: the missing-value error comes
                // first, and the construction-industry check runs only for a non-blank code when
                // 計算区分 is bound and equals "2".
                if (Ask(nameof(r.事業種類コード),
                        nameof(r.労保関係成立区分), nameof(r.労保関係適用区分)))
                {
                    if (string.IsNullOrWhiteSpace(r.事業種類コード))
                    {
                        errors.Add(new ImportError(rowNo, nameof(r.事業種類コード),
                            "必須入力(労保関係適用区分が労災を含む場合)"));
                    }
                    else if (boundFieldIds.Contains(nameof(r.労保関係計算区分))
                             && r.労保関係計算区分 == "2"
                             && !RosaiConstructionIndustry.IsConstruction(r.事業種類コード))
                    {
                        errors.Add(new ImportError(rowNo, nameof(r.事業種類コード),
                            RouhoEntryValidation.RosaiNotConstructionMessage));
                    }
                }

                if (Ask(nameof(r.事業種類細目コード),
                        nameof(r.労保関係成立区分), nameof(r.労保関係適用区分))
                    && string.IsNullOrWhiteSpace(r.事業種類細目コード))
                    errors.Add(new ImportError(rowNo, nameof(r.事業種類細目コード),
                        "必須入力(労保関係適用区分が労災を含む場合)"));
            }

            // All four 雇保 fields use the same gating, which depends on both 成立区分 and 適用区分 being
            // bound.
            if (flags.ShowKoyo)
            {
                if (Ask(nameof(r.雇保事業所番号1),
                        nameof(r.労保関係成立区分), nameof(r.労保関係適用区分))
                    && string.IsNullOrWhiteSpace(r.雇保事業所番号1))
                    errors.Add(new ImportError(rowNo, nameof(r.雇保事業所番号1),
                        "必須入力(労保関係適用区分が雇用を含む場合)"));

                if (Ask(nameof(r.雇保事業所番号2),
                        nameof(r.労保関係成立区分), nameof(r.労保関係適用区分))
                    && string.IsNullOrWhiteSpace(r.雇保事業所番号2))
                    errors.Add(new ImportError(rowNo, nameof(r.雇保事業所番号2),
                        "必須入力(労保関係適用区分が雇用を含む場合)"));

                if (Ask(nameof(r.雇保事業所番号3),
                        nameof(r.労保関係成立区分), nameof(r.労保関係適用区分))
                    && string.IsNullOrWhiteSpace(r.雇保事業所番号3))
                    errors.Add(new ImportError(rowNo, nameof(r.雇保事業所番号3),
                        "必須入力(労保関係適用区分が雇用を含む場合)"));

                if (Ask(nameof(r.雇保区分),
                        nameof(r.労保関係成立区分), nameof(r.労保関係適用区分))
                    && string.IsNullOrWhiteSpace(r.雇保区分))
                    errors.Add(new ImportError(rowNo, nameof(r.雇保区分),
                        "必須入力(労保関係適用区分が雇用を含む場合)"));
            }
        }

        // The list is not sorted, so row errors appear in loop order after the validator's errors.
        return errors;
    }
}
