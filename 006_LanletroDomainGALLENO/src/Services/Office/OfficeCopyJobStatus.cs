/*
 * Progress snapshot for a copy job: its state, total and completed step counts, current step name,
 * the new office SEQ, and any warning or error text.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

public sealed class OfficeCopyJobStatus
{
    public Guid JobId { get; set; }
    public string 状態 { get; set; } = "";
    public int 全ステップ数 { get; set; }
    public int 完了ステップ数 { get; set; }
    public string? 進捗ステップ名 { get; set; }
    public Lanletro.Shared.ValueObjects.GallenoSeq? 新事業所SEQ { get; set; }
    public string? 警告 { get; set; }
    public string? エラーメッセージ { get; set; }
}
