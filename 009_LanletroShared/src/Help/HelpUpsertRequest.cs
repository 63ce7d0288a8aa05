/*
 * Request bodies for the debug help endpoints. The upsert request carries a full help row, with
 * Seq choosing between update and insert. The mutate request identifies one version by page, key
 * and Seq for logical delete or restore.
 */
namespace Lanletro.Shared.Help;

/// <summary>ヘルプの新規登録 / 更新リクエスト (ページ (画面) 単位)。</summary>
public class HelpUpsertRequest
{
    /// <summary>ページ ID。</summary>
    public string PageId { get; set; } = string.Empty;

    /// <summary>項目キー。</summary>
    public string HelpKey { get; set; } = string.Empty;

    /// <summary>指定時は既存行の更新、未指定は新規登録。</summary>
    public int? Seq { get; set; }

    /// <summary>1:モーダル 2:URL 3:添付ファイルパス。</summary>
    public string? DisplayType { get; set; }

    public string? Subject { get; set; }
    public string? Content { get; set; }
    public string? LinkUrl { get; set; }
    public string? ModalWidth { get; set; }
    public string? ModalHeight { get; set; }
    public DateTime? PublishAt { get; set; }

    /// <summary>公開終了日時 (任意)。</summary>
    public DateTime? EndAt { get; set; }

    public string? Remark { get; set; }
    public int? SortOrder { get; set; }
    /// <summary>
    /// Flag kept as a string, like DisplayType, rather than a bool.
    /// </summary>
    public string? ActiveFlag { get; set; }

    /// <summary>操作者 ID (任意)。</summary>
    public string? OperatorId { get; set; }
}

/// <summary>ヘルプ履歴行の論理削除/復活リクエスト (SEQ 単位)。</summary>
public class HelpMutateRequest
{
    /// <summary>
    /// Together with HelpKey and Seq, this identifies the single version row to delete or restore.
    /// </summary>
    public string PageId { get; set; } = string.Empty;
    public string HelpKey { get; set; } = string.Empty;

    /// <summary>対象版の連番。</summary>
    public int Seq { get; set; }

    /// <summary>操作者 ID (任意)。</summary>
    public string? OperatorId { get; set; }
}
