/*
 * Plain data for one address search hit. Every string defaults to empty, so callers can
 * concatenate or compare fields without null checks.
 */
namespace Lanletro.Shared.Services.AddressSearch;

/// <summary>住所検索 WEB API の返却項目 1 件。</summary>
public class AddressDto
{
    public string 郵便番号 { get; set; } = "";
    public string 都道府県コード { get; set; } = "";
    public string 都道府県名 { get; set; } = "";
    public string 住所1 { get; set; } = "";
    public string 住所2 { get; set; } = "";
    public string 住所カナ1 { get; set; } = "";
    public string 住所カナ2 { get; set; } = "";
}
