namespace Lanletro.Shared.Models.Import;

/// <summary>
/// プレビュー表の項目列の直後に注入する仮想列の定義。
/// 呼び出し元は <see cref="ResolveAsync"/> に解決ロジックを注入することだけが責務であり、
/// 共通ウィザードはこの列の存在を知らない。
/// <see cref="ImportMasterTable.PreviewColumns"/> に並べて使用する。
/// </summary>
public record ImportPreviewColumn(
    string Label,
    string AfterFieldId,
    Func<IReadOnlyList<IReadOnlyDictionary<string, string>>, Task<IReadOnlyList<string>>> ResolveAsync)
{
    /// <summary>解決結果が0件・解決不能な場合の表示文言。呼び出し元もこれを使用する。</summary>
    public const string NotFoundText = "該当なし";
}
