/*
 * Holds one office record from the API: office code, office name, prefecture code and prefecture
 * name. Each value defaults to an empty string.
 */
namespace Lanletro.Shared.Services.HelloWorkOfficeSearch;

/// <summary>
/// 管轄安定所コード入力でAPIから取得する安定所情報。
/// </summary>
public class HelloWorkOfficeDto
{
    public string 安定所コード { get; set; } = string.Empty;
    public string 安定所名称 { get; set; } = string.Empty;
    public string 都道府県コード { get; set; } = string.Empty;
    public string 都道府県名 { get; set; } = string.Empty;
}
