/*
 * Maps one imported row to its three columns. Code and name are required, while the allowance is
 * optional and kept as raw text rather than a number.
 */
using Lanletro.Shared.Import;

namespace Lanletro.Domain.GALLENO.Services.Housing;

/// <summary>住居マスタインポートの 1 行 DTO。</summary>
/// <remarks>住居は事業所ごとに保持するためインポートは事業所付き。</remarks>
public class HousingImportRowDto
{
    [ImportColumn("住居コード", Required = true)]
    public string 住居コード { get; set; } = null!;

    [ImportColumn("住居名称", Required = true)]
    public string 住居名称 { get; set; } = null!;

    [ImportColumn("住居手当")]
    public string? 住居手当 { get; set; }
}
