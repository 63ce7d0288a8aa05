/*
 * Carries the outcome of the labour-insurance edit panel back to its caller, apart from the
 * screen's own form state.
 */
namespace Lanletro.Domain.GALLENO.Internal;

using Lanletro.Domain.GALLENO.Services.Office;

/// <summary>労保編集パネルの結果。画面の EditContext とは分離する。</summary>
public sealed class GallenoRouhoEditResult
{
    public int? RowId { get; init; }

    public bool Deleted { get; init; }

    /// <summary>追加（RowId なし）・更新・削除要求時はそのときの入力値。</summary>
    public OfficeRouhoEntry Entry { get; init; } = new();
}
