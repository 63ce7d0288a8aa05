using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Import;

/// <summary>
/// 取込項目と見出しの照合結果。Bind は項目 Id → 列 Id、SkippedFieldLabels は値が許可外のため外した区分項目名。
/// </summary>
public record ImportColumnMatchResult(
    Dictionary<string, string> Bind,
    List<ImportMasterField> UnmatchedFields,
    List<string> UnmatchedColumnHeaders)
{
    public IReadOnlyList<string> SkippedFieldLabels { get; init; } = [];
}

/// <summary>詳細画面へ 1 件取り込んだ行と、その照合結果。</summary>
public record DetailImportResult<TRow>(TRow Row, ImportColumnMatchResult Match);
