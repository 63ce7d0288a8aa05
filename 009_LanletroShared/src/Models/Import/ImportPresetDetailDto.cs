namespace Lanletro.Shared.Models.Import;

/// <summary>定義明細。</summary>
public class ImportPresetDetailDto
{
    /// <summary>項目 ID。</summary>
    public string FieldId { get; set; } = string.Empty;

    /// <summary>表示列名。</summary>
    public string ColHeader { get; set; } = string.Empty;

    /// <summary>条件結合方法（既定は <c>And</c>）。</summary>
    public string LinkMethod { get; set; } = "And";

    /// <summary>条件結合順。</summary>
    public int LinkOrder { get; set; }
}
