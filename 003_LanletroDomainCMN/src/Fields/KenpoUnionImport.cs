/*
 * Declares how a health insurance union master import maps incoming columns: each
 * ImportMasterField takes its Id from KenpoUnionFields.Keys and its label from the matching
 * FieldDef Display. ImportFieldRules.Bind attaches KenpoUnionValidation.ValidateImportField to
 * that list. KeyFieldIds and Tables then reuse it, giving one table keyed only by the union code.
 */
using Lanletro.Domain.CMN.Services.KenpoUnion;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models.Import;
using static Lanletro.Domain.CMN.Fields.KenpoUnionFields.Keys;

namespace Lanletro.Domain.CMN.Fields;

/// <summary>健保組合インポートの契約 — <see cref="Fields"/> / <see cref="Tables"/> が単一の真実。</summary>
public static class KenpoUnionImport
{
    /// <summary>
    /// Code must be bound and passes through CanonicalizeCode, and Name is marked Ignored. Address,
    /// phone, fax and memo are flagged IsConcat. The two adjustment methods are kubun fields under
    /// their own code keys. The prefecture field comes from the shared CommonImportFields helper,
    /// given this master's key and label.
    /// </summary>
    public static readonly List<ImportMasterField> Fields = ImportFieldRules.Bind(
        KenpoUnionValidation.ValidateImportField,
        new ImportMasterField
        {
            Id = Code,
            Label = KenpoUnionFields.Code.Display,
            BindingRequirement = ImportBindingRequirement.Required,
            KeyCanonicalizer = KenpoUnionValidation.CanonicalizeCode,
        },
        new ImportMasterField { Id = Name, Label = KenpoUnionFields.Name.Display, BindingRequirement = ImportBindingRequirement.Ignored },
        new ImportMasterField { Id = InsurerNumber, Label = KenpoUnionFields.InsurerNumber.Display },
        CommonImportFields.PrefectureCode(PrefectureCode, KenpoUnionFields.PrefectureCode.Display),
        new ImportMasterField { Id = PostalCode, Label = KenpoUnionFields.PostalCode.Display, Normalization = ImportValueNormalization.PostalCode },
        new ImportMasterField { Id = Address1, Label = KenpoUnionFields.Address1.Display, IsConcat = true },
        new ImportMasterField { Id = Address2, Label = KenpoUnionFields.Address2.Display, IsConcat = true },
        new ImportMasterField { Id = Tel, Label = KenpoUnionFields.Tel.Display, IsConcat = true },
        new ImportMasterField { Id = Fax, Label = KenpoUnionFields.Fax.Display, IsConcat = true },
        new ImportMasterField { Id = KaigoAdjustMethod, Label = KenpoUnionFields.KaigoAdjustMethod.Display, IsKubun = true, KubunCodeKey = "kaigo_adjust_method" },
        new ImportMasterField { Id = ChoseiAdjustMethod, Label = KenpoUnionFields.ChoseiAdjustMethod.Display, IsKubun = true, KubunCodeKey = "kenpo_union_adjust_method" },
        new ImportMasterField { Id = ShikakuShutokuName, Label = KenpoUnionFields.ShikakuShutokuName.Display },
        new ImportMasterField { Id = ShikakuSoushitsuName, Label = KenpoUnionFields.ShikakuSoushitsuName.Display },
        new ImportMasterField { Id = SanteiKisoName, Label = KenpoUnionFields.SanteiKisoName.Display },
        new ImportMasterField { Id = GetsugakuHenkouName, Label = KenpoUnionFields.GetsugakuHenkouName.Display },
        new ImportMasterField { Id = ShoyoShiharaiName, Label = KenpoUnionFields.ShoyoShiharaiName.Display },
        new ImportMasterField { Id = HifuyoshaIdouName, Label = KenpoUnionFields.HifuyoshaIdouName.Display },
        new ImportMasterField { Id = Memo, Label = KenpoUnionFields.Memo.Display, IsConcat = true });

    /// <summary><see cref="Code"/> のみ（健保組合マスタは単一キー）。</summary>
    public static readonly IReadOnlyList<string> KeyFieldIds = [Code];

    /// <summary>
    /// Static fields initialize in textual order, so Fields must stay declared above this line or
    /// the table would capture null. Both table strings are literals equal to
    /// KenpoUnionFields.MasterName.
    /// </summary>
    public static readonly List<ImportMasterTable> Tables = [new("健保組合マスタ", "健保組合マスタ", Fields)];
}
