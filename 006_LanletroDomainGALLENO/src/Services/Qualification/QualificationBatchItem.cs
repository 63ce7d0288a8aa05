/*
 * Builds batch items from list rows through two factories that differ only in how the 資格コード string
 * becomes a QualificationCode; both trim 資格名称 and copy 資格SEQ and 資格手当 unchanged.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Qualification;

/// <summary>
/// バッチ送信1件分（一時作成SEQ または 編集行のDB SEQ＋入力値）。C_バッチ保存リクエストの明細要素に変換されます。
/// </summary>
public sealed record QualificationBatchItem
{
    public QualificationSeq 資格SEQ { get; init; }

    public QualificationCode 資格コード { get; init; }

    public string 資格名称 { get; init; }

    public int 資格手当 { get; init; }

    /// <summary>
    /// Passes 資格コード to FromInput untrimmed.
    /// </summary>
    public static QualificationBatchItem FromNewRow(QualificationListRow row) =>
        new()
        {
            資格SEQ = row.資格SEQ,
            資格コード = QualificationCode.FromInput(row.資格コード),
            資格名称 = row.資格名称.Trim(),
            資格手当 = row.資格手当
        };

    /// <summary>
    /// Trims 資格コード itself before handing it to FromRaw.
    /// </summary>
    public static QualificationBatchItem FromExistingRow(QualificationListRow row) =>
        new()
        {
            資格SEQ = row.資格SEQ,
            資格コード = QualificationCode.FromRaw(row.資格コード.Trim()),
            資格名称 = row.資格名称.Trim(),
            資格手当 = row.資格手当
        };
}
