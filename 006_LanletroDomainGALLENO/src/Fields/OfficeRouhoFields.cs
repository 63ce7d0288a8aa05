/// <summary>労保情報（文書E-3）の表記・照合キー。取込は行わないためエイリアスなし。文書02.2に従う。</summary>
namespace Lanletro.Domain.GALLENO.Fields;

using Lanletro.Shared.Fields;

/// <summary>
/// Pairs each labour-insurance field key with its screen label, using the same constructor shape as
/// OfficeFields.
/// </summary>
public static class OfficeRouhoFields
{
    /// <summary>
    /// Same key and label as OfficeFields' 事業所コード.
    /// </summary>
    public static readonly FieldDef 事業所コード = new("事業所コード", "事業所コード");
    /// <summary>
    /// Key 事業所労保コード is shown as 労働保険コード.
    /// </summary>
    public static readonly FieldDef 事業所労保コード = new("事業所労保コード", "労働保険コード");
    public static readonly FieldDef 労働保険名称 = new("労働保険名称", "労働保険名称");
    public static readonly FieldDef 労保関係成立区分 = new("労保関係成立区分", "労保関係成立区分");
    public static readonly FieldDef 事務組合コード = new("事務組合コード", "事務組合コード");
    /// <summary>
    /// The only label in this class with an ASCII space.
    /// </summary>
    public static readonly FieldDef 労保末尾番号 = new("労保末尾番号", "労働保険 末尾番号");
    /// <summary>
    /// The insurance number is held as four part fields plus the branch number below.
    /// </summary>
    public static readonly FieldDef 労保番号1 = new("労保番号1", "労保番号1");
    public static readonly FieldDef 労保番号2 = new("労保番号2", "労保番号2");
    public static readonly FieldDef 労保番号3 = new("労保番号3", "労保番号3");
    public static readonly FieldDef 労保番号4 = new("労保番号4", "労保番号4");
    public static readonly FieldDef 労保枝番号 = new("労保枝番号", "労保枝番号");
    public static readonly FieldDef 労保関係適用区分 = new("労保関係適用区分", "労保関係適用区分");
    public static readonly FieldDef 労保関係成立年月日 = new("労保関係成立年月日", "労保関係成立年月日");
    public static readonly FieldDef 事業場コード = new("事業場コード", "事業場コード");
    public static readonly FieldDef 労保保険料支払区分 = new("労保保険料支払区分", "労保保険料支払区分");
    /// <summary>
    /// Key 労保関係計算区分 is labelled 保険料計算区分.
    /// </summary>
    public static readonly FieldDef 労保関係計算区分 = new("労保関係計算区分", "保険料計算区分");
    public static readonly FieldDef 取引銀行コード = new("取引銀行コード", "取引銀行コード");
    public static readonly FieldDef 事務組合銀行コード = new("事務組合銀行コード", "事務組合銀行コード");
    public static readonly FieldDef 労保関係消滅年月日 = new("労保関係消滅年月日", "労保関係消滅年月日");
    public static readonly FieldDef 労保関係消滅理由 = new("労保関係消滅理由", "労保関係消滅理由");
    public static readonly FieldDef 労保担当者氏名 = new("労保担当者氏名", "労保担当者氏名");
    /// <summary>
    /// Label adds 管轄 to the key wording; 安定所コード below does the same.
    /// </summary>
    public static readonly FieldDef 監督署コード = new("監督署コード", "管轄監督署コード");
    public static readonly FieldDef 事業概要 = new("事業概要", "事業概要");
    public static readonly FieldDef 事業種類コード = new("事業種類コード", "事業種類コード");
    public static readonly FieldDef 事業種類細目コード = new("事業種類細目コード", "事業種類細目コード");
    /// <summary>
    /// The employment-insurance office number is held as three part fields.
    /// </summary>
    public static readonly FieldDef 雇保事業所番号1 = new("雇保事業所番号1", "雇保事業所番号1");
    public static readonly FieldDef 雇保事業所番号2 = new("雇保事業所番号2", "雇保事業所番号2");
    public static readonly FieldDef 雇保事業所番号3 = new("雇保事業所番号3", "雇保事業所番号3");
    public static readonly FieldDef 雇保区分 = new("雇保区分", "雇保区分");
    public static readonly FieldDef 安定所コード = new("安定所コード", "管轄安定所コード");
}
