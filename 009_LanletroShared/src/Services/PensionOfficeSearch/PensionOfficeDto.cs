using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.PensionOfficeSearch;

/// <summary>
/// 管轄社会保険事務所（年金事務所）マスタ検索結果の1行。
/// </summary>
public class PensionOfficeDto
{
    /// <summary>管轄年金事務所コード</summary>
    public string 年金事務所コード { get; set; } = "";

    /// <summary>年金事務所名称</summary>
    public string 年金事務所名称 { get; set; } = "";

    /// <summary>都道府県コード</summary>
    public string 都道府県コード { get; set; } = "";

    /// <summary>都道府県名</summary>
    public string 都道府県名 { get; set; } = "";
}
