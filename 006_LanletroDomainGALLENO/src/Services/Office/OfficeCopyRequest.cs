/*
 * Input for an office copy: the new code, which defaults to empty, plus optional names and kana
 * names.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

public sealed class OfficeCopyRequest
{
    public string 事業所コード { get; set; } = string.Empty;
    public string? 事業所名称 { get; set; }
    public string? 事業所カナ名 { get; set; }
    public string? 事業所略称 { get; set; }
    public string? 事業所カナ略称 { get; set; }
}
