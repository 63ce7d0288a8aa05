/*
 * Turns one job-post list row into a batch item. The two factories differ only in the code: new
 * rows pass it through JobPostCode.FromInput, while existing rows keep the stored code and only
 * trim its ends. Both trim the name and copy SEQ and allowance as they are.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.JobPost;

/// <summary>
/// バッチ送信1件分（一時作成SEQ または 編集行のDB SEQ＋入力値）。C_バッチ保存リクエストの明細要素に変換されます。
/// </summary>
public sealed record JobPostBatchItem
{
    public JobPostSeq 役職SEQ { get; init; }

    public JobPostCode 役職コード { get; init; }

    public string 役職名称 { get; init; } = "";

    public int 役職手当 { get; init; }

    /// <summary>新規行はコードを入力値として正規化する。</summary>
    public static JobPostBatchItem FromNewRow(JobPostListRow row) =>
        new()
        {
            役職SEQ = row.役職SEQ,
            役職コード = JobPostCode.FromInput(row.役職コード),
            役職名称 = row.役職名称.Trim(),
            役職手当 = row.役職手当
        };

    /// <summary>既存行は保存済みのコードを前後空白だけ除いて渡す。</summary>
    public static JobPostBatchItem FromExistingRow(JobPostListRow row) =>
        new()
        {
            役職SEQ = row.役職SEQ,
            役職コード = JobPostCode.FromRaw(row.役職コード.Trim()),
            役職名称 = row.役職名称.Trim(),
            役職手当 = row.役職手当
        };
}
