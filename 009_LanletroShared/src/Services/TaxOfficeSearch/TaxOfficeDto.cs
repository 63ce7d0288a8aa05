namespace Lanletro.Shared.Services.TaxOfficeSearch;

/// <summary>
/// 管轄税務署マスタ検索結果の1行。
/// </summary>
public class TaxOfficeDto
{
    /// <summary>税務署コード（5 桁）</summary>
    public string 税務署コード { get; set; } = "";

    /// <summary>税務署名称</summary>
    public string 税務署名称 { get; set; } = "";

    /// <summary>都道府県コード</summary>
    public string 都道府県コード { get; set; } = "";

    /// <summary>都道府県名</summary>
    public string 都道府県名 { get; set; } = "";
}
