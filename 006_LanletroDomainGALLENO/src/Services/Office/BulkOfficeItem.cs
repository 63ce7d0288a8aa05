/*
 * Immutable data carrier for one office entry in a bulk registration. It is a sealed record whose
 * properties can be set only in an object initializer, so an entry cannot change after it is
 * built, and two entries compare equal when every property value matches. Apart from 事業所SEQ and
 * 代表者生年月日, every value is a nullable string, so no format, length or code range is enforced here.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

using Lanletro.Shared.ValueObjects;

/// <summary>
/// 一括登録用事業所エントリー
/// </summary>
public sealed record BulkOfficeItem
{
    /// <summary>事業所SEQ</summary>
    public GallenoSeq 事業所SEQ { get; init; }

    /// <summary>事業所名称</summary>
    public string? 事業所名称 { get; init; }

    /// <summary>事業所カナ名</summary>
    public string? 事業所カナ名 { get; init; }

    /// <summary>事業所略称</summary>
    public string? 事業所略称 { get; init; }

    /// <summary>事業所カナ略称</summary>
    public string? 事業所カナ略称 { get; init; }

    /// <summary>事業形態</summary>
    public string? 事業形態区分 { get; init; }

    /// <summary>法人番号</summary>
    public string? 法人番号 { get; init; }

    /// <summary>郵便番号</summary>
    public string? 郵便番号 { get; init; }

    /// <summary>都道府県コード</summary>
    public string? 都道府県コード { get; init; }

    public string? 住所1 { get; init; }
    public string? 住所2 { get; init; }
    public string? 住所カナ1 { get; init; }
    public string? 住所カナ2 { get; init; }
    public string? 電話番号 { get; init; }
    public string? FAX番号 { get; init; }
    public string? 代表者氏名 { get; init; }
    public string? 代表者カナ名 { get; init; }
    public string? 代表者職名 { get; init; }
    /// <summary>
    /// 代表者生年月日 is the only property typed as a date, and null marks it as absent.
    /// </summary>
    public DateTime? 代表者生年月日 { get; init; }

    /// <summary>代表者郵便番号</summary>
    public string? 代表者郵便番号 { get; init; }

    /// <summary>代表者都道府県コード</summary>
    public string? 代表者都道府県コード { get; init; }

    public string? 代表者住所1 { get; init; }
    public string? 代表者住所2 { get; init; }
    public string? 代表者住所1カナ { get; init; }
    public string? 代表者住所2カナ { get; init; }
    public string? 代表者電話番号 { get; init; }
    public string? 代表者FAX番号 { get; init; }
    public string? 代表者携帯電話番号 { get; init; }
    public string? 代表者メールアドレス { get; init; }
    /// <summary>
    /// 事業開始年月日 is held as text, unlike 代表者生年月日, so any text is accepted as given and nothing is
    /// parsed here.
    /// </summary>
    public string? 事業開始年月日 { get; init; }
    /// <summary>決算月</summary>
    public string? 決算月 { get; init; }
    /// <summary>処理コード</summary>
    public string? 処理コード { get; init; }
    /// <summary>
    /// These codes are strings, so a value with leading zeros keeps its exact text.
    /// </summary>
    public string? 地区コード { get; init; }
    public string? 産業分類コード { get; init; }
    public string? メモ { get; init; }

    /// <summary>給与計算有無</summary>
    public string? 給与計算有無 { get; init; }

    /// <summary>
    /// The payroll and social insurance settings below, including their dates, are plain text, and
    /// null and empty strings both pass through unchanged.
    /// </summary>
    public string? 賃金入力方法区分 { get; init; }
    public string? 所得税_年末調整有無 { get; init; }
    public string? 所得税_計算区分 { get; init; }
    public string? 部門使用有無 { get; init; }
    public string? 所得税_徴収義務者番号 { get; init; }
    public string? 健保_保険者区分 { get; init; }
    public string? 健保_適用年月日 { get; init; }
    public string? 厚年_適用区分 { get; init; }
    public string? 厚年_適用年月日 { get; init; }
    public string? 管轄年金事務所コード { get; init; }
    public string? 特定適用事業所区分 { get; init; }
    public string? 主となる労災業種 { get; init; }
}
