/*
 * One stored version of a help row as the debug endpoint returns it, with audit columns and
 * logical-delete fields. Deleted rows are included and are told apart only through IsDeleted.
 */
namespace Lanletro.Shared.Help;

/// <summary>ヘルプデータの履歴行 1 件 (論理削除行を含む)。Debug 画面用。</summary>
public class HelpVersion
{
    /// <summary>SEQ: 版連番。</summary>
    public int Seq { get; set; }

    public string PageId { get; set; } = string.Empty;
    public string HelpKey { get; set; } = string.Empty;
    public string? DisplayType { get; set; }
    public string? Subject { get; set; }
    public string? Content { get; set; }
    public string? LinkUrl { get; set; }
    public string? ModalWidth { get; set; }
    public string? ModalHeight { get; set; }
    public DateTime? PublishAt { get; set; }
    public DateTime? EndAt { get; set; }
    public string? Remark { get; set; }
    public int? SortOrder { get; set; }

    /// <summary>有効フラグ。</summary>
    public string? ActiveFlag { get; set; }

    /// <summary>
    /// Compared as text by IsDeleted rather than parsed.
    /// </summary>
    public string? DeleteFlag { get; set; }
    public DateTime? DeletedAt { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string? UpdatedBy { get; set; }

    /// <summary>
    /// True only when the trimmed flag is exactly "1"; null or any other value counts as not
    /// deleted.
    /// </summary>
    public bool IsDeleted => DeleteFlag?.Trim() == "1";
}
