namespace Lanletro.Domain.DataMigration.Services.Api.Dtos;

/// <summary>POST start の応答。</summary>
public sealed class StartResponse
{
    public Guid JobId { get; set; }
}

/// <summary>POST import の応答。</summary>
public sealed class ImportResponse
{
    public int TotalTables { get; set; }
}

/// <summary>POST verify/begin の応答。</summary>
public sealed class VerifyBeginResponse
{
    public Guid VerifyJobId { get; set; }
}

/// <summary>
/// GET status の応答（最後の移送ジョブ）。記録が無ければ応答自体が null。
/// </summary>
public sealed class MigrationStatus
{
    /// <summary>uploading / importing / completed / failed / cancelled。</summary>
    public string Status { get; set; } = "";

    public DateTime? CompletedAt { get; set; }

    public string? Error { get; set; }
}
