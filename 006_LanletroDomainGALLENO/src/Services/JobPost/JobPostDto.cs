/*
 * Two classes with the same four properties: JobPostDto as returned by the services, and
 * JobPostListRow built from it by FromDto. Both copy themselves with MemberwiseClone, a shallow
 * copy.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.JobPost;

public class JobPostDto
{
    public JobPostSeq 役職SEQ { get; set; }
    public string 役職コード { get; set; } = "";
    public string 役職名称 { get; set; } = "";
    public int 役職手当 { get; set; }

    public JobPostDto Clone() => (JobPostDto)MemberwiseClone();
}

public sealed class JobPostListRow
{
    public JobPostSeq 役職SEQ { get; set; }
    public string 役職コード { get; set; } = "";
    public string 役職名称 { get; set; } = "";
    public int 役職手当 { get; set; }

    public static JobPostListRow FromDto(JobPostDto d) => new()
    {
        役職SEQ = d.役職SEQ,
        役職コード = d.役職コード,
        役職名称 = d.役職名称,
        役職手当 = d.役職手当
    };

    public JobPostListRow Clone() => (JobPostListRow)MemberwiseClone();
}
