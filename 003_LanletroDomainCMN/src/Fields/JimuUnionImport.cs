/*
 * Defines how NSC004 reads rows into the one 事務組合マスタ table. An ordered list of column definitions
 * is passed to ImportFieldRules.Bind together with JimuUnionValidation.ValidateImportField, and
 * the result is exposed both as Fields and wrapped in Tables. 事務組合コード is the sole key: it is
 * required and canonicalized. The registration flag column accepts only "0" or "1".
 */
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Domain.CMN.Fields;

/// <summary>事務組合マスタ入力取込定義（NSC004）。</summary>
public static class JimuUnionImport
{
    /// <summary>一意キー。</summary>
    public const string CodeKey = "事務組合コード";

    /// <summary>マスタテーブル名。</summary>
    public const string MasterName = "事務組合マスタ";

    /// <summary>
    /// The 法人番号登録有無 entry shows the label 法人番号有無, so its Id and Label differ, unlike the other
    /// columns.
    /// </summary>
    public static readonly List<ImportMasterField> Fields = ImportFieldRules.Bind(
        JimuUnionValidation.ValidateImportField,
        [
            new()
            {
                // Id and Label both reuse CodeKey, so this column matches the single entry in
                // KeyFieldIds.
                Id = CodeKey, Label = CodeKey,
                BindingRequirement = ImportBindingRequirement.Required,
                KeyCanonicalizer = JimuUnionValidation.CanonicalizeCode,
            },
            new()
            {
                Id = "事務組合名称", Label = "事務組合名称",
                BindingRequirement = ImportBindingRequirement.Recommended,
            },
            CommonImportFields.PrefectureCode(),
            // 郵便番号は区切り文字を除いて取り込む。
            new() { Id = "郵便番号", Label = "郵便番号", Normalization = ImportValueNormalization.StripPostalSeparator },
            new() { Id = "住所1", Label = "住所1", IsConcat = true },
            new() { Id = "住所2", Label = "住所2", IsConcat = true },
            new() { Id = "電話番号", Label = "電話番号", IsConcat = true },
            new() { Id = "FAX番号", Label = "FAX番号", IsConcat = true },
            new() { Id = "代表者職名", Label = "代表者職名" },
            new() { Id = "代表者氏名", Label = "代表者氏名", IsConcat = true },
            new() { Id = "担当者氏名", Label = "担当者氏名", IsConcat = true },
            // 法人番号登録有無 は固定値 "0"/"1"（exist_flg）。
            new()
            {
                Id = "法人番号登録有無", Label = "法人番号有無", IsKubun = true,
                KubunCodeKey = "exist_flg",
                AllowedCodes = ["0", "1"],
            },
            new() { Id = "法人番号", Label = "法人番号" },
            new() { Id = "登録番号", Label = "登録番号" },
            new() { Id = "予備欄01", Label = "予備欄01" },
            new() { Id = "予備欄02", Label = "予備欄02" },
            new() { Id = "予備欄03", Label = "予備欄03" },
        ]);

    public static readonly IReadOnlyList<string> KeyFieldIds = [CodeKey];

    /// <summary>
    /// Static initializers run in textual order, so Fields must stay declared above this line, or
    /// the table would be built from a null list.
    /// </summary>
    public static readonly List<ImportMasterTable> Tables =
    [
        new(MasterName, MasterName, Fields),
    ];
}
