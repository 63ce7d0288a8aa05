/*
 * Editable master row whose string properties default to empty, so comparisons and validation
 * never have to handle null. FromDto replaces each null DTO field with empty and wraps the code
 * through KikinOrgCode.FromRaw. ToDto turns the code back into a string through its explicit
 * conversion. Clone produces the baseline copy that KikinOrgEditSnapshot keeps.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KikinOrg
{
    /// <summary>基金団体マスタの既定値付き作業行（KikinOrgDtoと相互変換する）。</summary>
    public sealed class KikinOrgMasterEdit
    {
        public KikinOrgCode 基金団体コード { get; set; } = KikinOrgCode.FromRaw("");
        public string 基金団体名称 { get; set; } = "";
        public string 基金番号 { get; set; } = "";
        public string 都道府県コード { get; set; } = "";
        public string 郵便番号 { get; set; } = "";
        public string 住所1 { get; set; } = "";
        public string 住所2 { get; set; } = "";
        public string 住所3 { get; set; } = "";
        public string 電話番号 { get; set; } = "";
        public string FAX番号 { get; set; } = "";
        public string 厚年料率設定区分 { get; set; } = "";
        public string 六五歳以上設定区分 { get; set; } = "";
        public string 賞与設定区分 { get; set; } = "";
        public string 共済区分 { get; set; } = "";

        /// <summary>
        /// Every null in the DTO becomes an empty string, so a loaded row and a new default row
        /// compare equal on blank fields.
        /// </summary>
        public static KikinOrgMasterEdit FromDto(KikinOrgDto d) => new KikinOrgMasterEdit
        {
            基金団体コード = KikinOrgCode.FromRaw(d.基金団体コード ?? ""), 基金団体名称 = d.基金団体名称 ?? "", 基金番号 = d.基金番号 ?? "",
            都道府県コード = d.都道府県コード ?? "", 郵便番号 = d.郵便番号 ?? "", 住所1 = d.住所1 ?? "", 住所2 = d.住所2 ?? "",
            住所3 = d.住所3 ?? "", 電話番号 = d.電話番号 ?? "", FAX番号 = d.FAX番号 ?? "", 厚年料率設定区分 = d.厚年料率設定区分 ?? "",
            六五歳以上設定区分 = d.六五歳以上設定区分 ?? "", 賞与設定区分 = d.賞与設定区分 ?? "", 共済区分 = d.共済区分 ?? ""
        };

        public KikinOrgDto ToDto() => new KikinOrgDto
        {
            基金団体コード = (string)基金団体コード, 基金団体名称 = 基金団体名称, 基金番号 = 基金番号, 都道府県コード = 都道府県コード,
            郵便番号 = 郵便番号, 住所1 = 住所1, 住所2 = 住所2, 住所3 = 住所3, 電話番号 = 電話番号, FAX番号 = FAX番号,
            厚年料率設定区分 = 厚年料率設定区分, 六五歳以上設定区分 = 六五歳以上設定区分, 賞与設定区分 = 賞与設定区分, 共済区分 = 共済区分
        };

        /// <summary>
        /// MemberwiseClone is a shallow copy; the baseline stays independent only as long as edits
        /// assign new property values rather than mutating shared objects.
        /// </summary>
        public KikinOrgMasterEdit Clone() => (KikinOrgMasterEdit)MemberwiseClone();
    }
}
