namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 事業所（労保）キー DTO
/// </summary>
public class OfficeRouhoKeyDto
{
    /// <summary>
    /// Pair of 事業所コード and 事業所労保コード used as the key of a labour insurance record.
    /// </summary>
    public string 事業所コード { get; set; }

    public string 事業所労保コード { get; set; }
}
