/*
 * Holds a copy job's id together with the code and name of its source office and its target
 * office.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

public sealed class OfficeActiveCopyJob
{
    public Guid JobId { get; set; }
    public string SourceCode { get; set; } = "";
    public string SourceName { get; set; } = "";
    public string TargetCode { get; set; } = "";
    public string TargetName { get; set; } = "";
}
