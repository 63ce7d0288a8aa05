namespace Lanletro.Shared.Services.AddressSearch;

/// <summary>
/// 郵便番号・住所検索サービス。
/// </summary>
public interface IAddressSearchService
{
    /// <summary>
    /// キーワードを検索モードに応じて抽出し、住所情報を返す。
    /// 該当なしの場合は空配列。
    /// </summary>
    /// <param name="keyword">検索キーワード（郵便番号7桁 / 市区町村名 / 町域名 / 両方のいずれか）</param>
    /// <param name="mode">検索モード（既定は "any"）</param>
    Task<IReadOnlyList<AddressDto>> SearchAsync(string keyword, string mode = "any");
}
