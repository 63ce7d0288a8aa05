namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 事業所住所都道府県コード参照 DTO
/// </summary>
public class OfficeAddressPrefDto
{
    /// <summary>
    /// Holds only the prefecture code, so a query can read an office's address prefecture without
    /// loading the full office.
    /// </summary>
    public string 都道府県コード { get; set; }
}
