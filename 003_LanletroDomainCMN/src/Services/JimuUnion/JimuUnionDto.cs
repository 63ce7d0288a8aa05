/*
 * Plain DTOs for the 事務組合 master, its roho number rows and its bank accounts, with one property
 * per column. Only the roho and bank types offer Clone, a MemberwiseClone copy that the bank edit
 * buffer uses to keep its rows apart from the loaded and saved objects.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>労働保険事務組合マスタの1行（事務組合マスタ.csv の列）。</summary>
public class JimuUnionDto
{
    public JimuUnionSeq 事務組合SEQ { get; set; }
    /// <summary>
    /// The null! initializers promise non-null values without supplying them, so a new instance
    /// holds null here until the caller assigns one.
    /// </summary>
    public string 事務組合コード { get; set; } = null!;
    public string 事務組合名称 { get; set; } = null!;
    public string? 都道府県コード { get; set; }
    public string? 郵便番号 { get; set; }
    public string? 住所1 { get; set; }
    public string? 住所2 { get; set; }
    public string? 住所3 { get; set; }
    public string? 電話番号 { get; set; }
    public string? FAX番号 { get; set; }
    public string? 代表者職名 { get; set; }
    public string? 代表者氏名 { get; set; }
    public string? 担当者氏名 { get; set; }
    public string? 法人番号登録有無 { get; set; }
    public string? 法人番号 { get; set; }
    public string? 登録番号 { get; set; }
    public string? 予備欄01 { get; set; }
    public string? 予備欄02 { get; set; }
    public string? 予備欄03 { get; set; }
}

/// <summary>
/// 事務組合労保番号の1行（事務組合労保マスタ.csv）。設定区分 0=標準 / 1=拡張① / 2=拡張② / 3=拡張③、
/// 末尾区分は <see cref="JimuUnionRoho"/> の各欄の行 ID（拡張②③の共通 No. は "@" / "$"）。
/// </summary>
public class JimuUnionRohoDto
{
    /// <summary>
    /// Both keys default to empty strings rather than null.
    /// </summary>
    public string 事務組合労働保険設定区分 { get; set; } = "";
    public string 事務組合労働保険末尾区分 { get; set; } = "";
    public string? 労保番号1 { get; set; }
    public string? 労保番号2 { get; set; }
    public string? 労保番号3 { get; set; }
    public string? 労保番号4 { get; set; }

    /// <summary>
    /// A shallow copy. Assigning properties on the clone leaves the original untouched, and the
    /// string values themselves are immutable.
    /// </summary>
    public JimuUnionRohoDto Clone() => (JimuUnionRohoDto)MemberwiseClone();
}

/// <summary>事務組合の銀行口座（事務組合銀行口座マスタ.csv）。銀行・支店の名称も持つ。</summary>
public class JimuUnionBankAccountDto
{
    public JimuUnionBankSeq 事務組合口座SEQ { get; set; }
    public string? 事務組合口座コード { get; set; }
    public string? 全銀銀行コード { get; set; }
    public string? 銀行名称 { get; set; }
    public string? 全銀支店コード { get; set; }
    public string? 支店名称 { get; set; }
    public string? 預金種別 { get; set; }
    public string? 口座番号 { get; set; }
    public string? 口座名義 { get; set; }

    /// <summary>
    /// A shallow copy, like the roho row's. BuildForSave relies on it when it overwrites 事務組合口座SEQ
    /// on the copy.
    /// </summary>
    public JimuUnionBankAccountDto Clone() => (JimuUnionBankAccountDto)MemberwiseClone();
}
