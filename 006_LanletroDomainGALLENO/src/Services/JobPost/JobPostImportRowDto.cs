/*
 * Holds one raw import row as nullable strings; code and name are flagged Required on
 * ImportColumn.
 */
using Lanletro.Shared.Import;

namespace Lanletro.Domain.GALLENO.Services.JobPost;

public class JobPostImportRowDto
{
    [ImportColumn("役職コード", Required = true)]
    public string? 役職コード { get; set; }

    [ImportColumn("役職名称", Required = true)]
    public string? 役職名称 { get; set; }

    [ImportColumn("役職手当")]
    public string? 役職手当 { get; set; }
}
