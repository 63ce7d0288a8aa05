/*
 * Holds the editable state of one 事務組合: the master columns, the split 法人番号 inputs, and the 労保 and
 * bank collections. LoadMaster replaces the master mirror from a record and refills the 法人番号
 * parts. JimuUnionMasterEdit converts the record into editable strings and back again through
 * ToDto. The master keeps its own 法人番号 pair alongside Houjin, and the shown code does not link the
 * two.
 */
using Lanletro.Shared.Domain;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>
/// 事務組合編集作業用集約（作成／編集／参照のいずれにも同じ型を使う全入力ボディ）。
/// </summary>
public sealed class JimuUnionEditWork : IAggregateRoot
{
    /// <summary>事務組合マスタ.csv の各カラムに対応する入力値を保持する。</summary>
    public JimuUnionMasterEdit Master { get; set; } = new();

    /// <summary>事業者情報: 法人番号登録有無(0/1) と 法人番号(13桁) の UI 上の分割表示用編集値。</summary>
    public JimuUnionHoujinEdit Houjin { get; } = new();

    /// <summary>労保番号一覧（事務組合労保マスタ.csv）。</summary>
    public JimuUnionRohoEdit Roho { get; } = new();

    /// <summary>銀行口座一覧（事務組合銀行口座マスタ.csv）。</summary>
    public JimuUnionBankEdit Bank { get; } = new();

    /// <summary>事務組合マスタ.csv から読み込んだレコードを編集用のミラーに反映する。</summary>
    public void LoadMaster(JimuUnionDto d)
    {
        // Assigns a new instance rather than updating fields, so any reference still held to the
        // previous Master no longer follows the aggregate.
        Master = JimuUnionMasterEdit.FromDto(d);
        // Passes the raw record values, so null becomes empty parts and Registered is true only
        // for exactly "1".
        Houjin.SplitFrom(d.法人番号登録有無, d.法人番号);
    }
}

/// <summary>
/// 事務組合マスタ.csv の各カラムに対応する入力値保持クラス。
/// </summary>
public sealed class JimuUnionMasterEdit
{
    /// <summary>
    /// Defaults to a code built from an empty raw string, so a new work item starts with a non-null
    /// code.
    /// </summary>
    public JimuUnionCode 事務組合コード { get; set; } = JimuUnionCode.FromRaw("");
    public string 事務組合名称 { get; set; } = "";
    public string 都道府県コード { get; set; } = "";
    public string 郵便番号 { get; set; } = "";
    public string 住所1 { get; set; } = "";
    public string 住所2 { get; set; } = "";
    public string 住所3 { get; set; } = "";
    public string 電話番号 { get; set; } = "";
    public string FAX番号 { get; set; } = "";
    public string 代表者職名 { get; set; } = "";
    public string 代表者氏名 { get; set; } = "";
    public string 担当者氏名 { get; set; } = "";
    public string 登録番号 { get; set; } = "";
    public string 予備欄01 { get; set; } = "";
    public string 予備欄02 { get; set; } = "";
    public string 予備欄03 { get; set; } = "";

    /// <summary>法人番号登録有無は「0/1」、法人番号は13桁単一。</summary>
    public string 法人番号登録有無 { get; set; } = "";
    /// <summary>
    /// Unsplit value that edits made through Houjin do not update; ToDto sends it as it stands.
    /// FromDto maps null columns to "", while ToDto copies values with no further conversion.
    /// </summary>
    public string 法人番号 { get; set; } = "";

    /// <summary>読み込んだレコードから編集値を作る。</summary>
    public static JimuUnionMasterEdit FromDto(JimuUnionDto d) => new()
    {
        事務組合コード = JimuUnionCode.FromRaw(d.事務組合コード ?? ""),
        事務組合名称 = d.事務組合名称 ?? "",
        都道府県コード = d.都道府県コード ?? "",
        郵便番号 = d.郵便番号 ?? "",
        住所1 = d.住所1 ?? "",
        住所2 = d.住所2 ?? "",
        住所3 = d.住所3 ?? "",
        電話番号 = d.電話番号 ?? "",
        FAX番号 = d.FAX番号 ?? "",
        代表者職名 = d.代表者職名 ?? "",
        代表者氏名 = d.代表者氏名 ?? "",
        担当者氏名 = d.担当者氏名 ?? "",
        法人番号登録有無 = d.法人番号登録有無 ?? "",
        法人番号 = d.法人番号 ?? "",
        登録番号 = d.登録番号 ?? "",
        予備欄01 = d.予備欄01 ?? "",
        予備欄02 = d.予備欄02 ?? "",
        予備欄03 = d.予備欄03 ?? "",
    };

    /// <summary>更新 usecase へ渡す DTO を構築する。</summary>
    public JimuUnionDto ToDto() => new()
    {
        事務組合コード = (string)事務組合コード,
        事務組合名称 = 事務組合名称,
        都道府県コード = 都道府県コード,
        郵便番号 = 郵便番号,
        住所1 = 住所1,
        住所2 = 住所2,
        住所3 = 住所3,
        電話番号 = 電話番号,
        FAX番号 = FAX番号,
        代表者職名 = 代表者職名,
        代表者氏名 = 代表者氏名,
        担当者氏名 = 担当者氏名,
        法人番号登録有無 = 法人番号登録有無,
        法人番号 = 法人番号,
        登録番号 = 登録番号,
        予備欄01 = 予備欄01,
        予備欄02 = 予備欄02,
        予備欄03 = 予備欄03,
    };

    /// <summary>編集スナップショット用の浅いコピー（値は意味的に不変扱い）。</summary>
    public JimuUnionMasterEdit Clone() => (JimuUnionMasterEdit)MemberwiseClone();
}
