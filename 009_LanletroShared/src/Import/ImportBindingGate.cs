using System;
using System.Collections.Generic;
using System.Linq;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Import;

/// <summary>
/// 列束縛ゲートの純判定。束縛対象集合（ImportMasterField の集合）を
/// データ駆動で受け、「束縛が必要」「未束縛の必須項目」を返す。
/// 呼出側は <see cref="Func{T, TResult}"/> で束縛判定と束縛ロック判定を渡す。
/// </summary>
public static class ImportBindingGate
{
    /// <summary>
    /// 現在の場面で束縛が必要か。Required は常時、RequiredOnNew は新規追加行がある場合のみ。
    /// </summary>
    public static bool IsRequiredNow(ImportMasterField field, bool hasNewRows) =>
        field.BindingRequirement switch
        {
            ImportBindingRequirement.Required => true,
            ImportBindingRequirement.RequiredOnNew => hasNewRows,
            _ => false
        };

    /// <summary>
    /// 現在の場面で未束縛の必須項目の表示名を、宣言順のまま返す。
    /// <paramref name="isLocked"/> が真の項目は除外する。
    /// </summary>
    public static List<string> MissingRequired(
        IEnumerable<ImportMasterField> fields, bool hasNewRows,
        Func<ImportMasterField, bool> isBound, Func<ImportMasterField, bool> isLocked) =>
        fields.Where(f => IsRequiredNow(f, hasNewRows) && !isBound(f) && !isLocked(f))
              .Select(f => f.Label).ToList();

    /// <summary>
    /// Required 項目のうち未束縛の表示名。RequiredOnNew は挿入発生時のみ必須のため含めない。
    /// </summary>
    public static List<string> MissingAlways(
        IEnumerable<ImportMasterField> fields,
        Func<ImportMasterField, bool> isBound, Func<ImportMasterField, bool> isLocked) =>
        fields.Where(f => f.BindingRequirement == ImportBindingRequirement.Required
                          && !isBound(f) && !isLocked(f))
              .Select(f => f.Label).ToList();
}
