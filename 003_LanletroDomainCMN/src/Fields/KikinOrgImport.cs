/*
 * Declares the fund organization master import with inline string Ids and labels rather than a
 * separate fields class. It is bound to KikinOrgValidation.ValidateImportField and keyed only by
 * CodeKey, which also serves as that field's label.
 */
using Lanletro.Domain.CMN.Services.KikinOrg;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Domain.CMN.Fields;

/// <summary>
/// 基金団体マスタのインポート宣言（<see cref="Fields"/> / <see cref="Tables"/> が単一の真実）。
/// </summary>
public static class KikinOrgImport
{
    public const string CodeKey = "基金団体コード";
    public const string MasterName = "基金団体マスタ";

    /// <summary>
    /// Unlike the union import, PrefectureCode is called here without arguments. 共済区分 is a kubun
    /// field under yes_no_flg, limited to the codes 0 and 1 and labelled 共済組合.
    /// </summary>
    public static readonly List<ImportMasterField> Fields = ImportFieldRules.Bind(
        KikinOrgValidation.ValidateImportField,
        new ImportMasterField
        {
            Id = CodeKey,
            Label = CodeKey,
            BindingRequirement = ImportBindingRequirement.Required,
            KeyCanonicalizer = KikinOrgValidation.CanonicalizeCode,
        },
        new ImportMasterField { Id = "基金団体名称", Label = "基金団体名称", BindingRequirement = ImportBindingRequirement.Ignored },
        new ImportMasterField { Id = "基金番号", Label = "基金番号" },
        CommonImportFields.PrefectureCode(),
        new ImportMasterField { Id = "郵便番号", Label = "郵便番号", Normalization = ImportValueNormalization.PostalCode },
        new ImportMasterField { Id = "住所1", Label = "住所1", IsConcat = true },
        new ImportMasterField { Id = "住所2", Label = "住所2", IsConcat = true },
        new ImportMasterField { Id = "電話番号", Label = "電話番号", IsConcat = true },
        new ImportMasterField { Id = "FAX番号", Label = "FAX番号", IsConcat = true },
        new ImportMasterField { Id = "共済区分", Label = "共済組合", IsKubun = true, KubunCodeKey = "yes_no_flg", AllowedCodes = ["0", "1"] });

    public static readonly IReadOnlyList<string> KeyFieldIds = [CodeKey];

    /// <summary>
    /// Fields is declared above, so it is already built when this single table, named MasterName
    /// twice, is created.
    /// </summary>
    public static readonly List<ImportMasterTable> Tables = [new(MasterName, MasterName, Fields)];
}
