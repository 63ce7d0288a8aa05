using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;

/// <summary>
/// 体系グループ一括処理の処理アイテム
/// </summary>
public sealed record PayrollSystemGroupBatchItem
{
    /// <summary>体系グループSEQ</summary>
    public PayrollSystemGroupSeq 体系グループSEQ { get; init; }
    /// <summary>体系グループコード（値オブジェクト）</summary>
    public PayrollSystemGroupCode 体系グループコード { get; init; }
    /// <summary>体系グループ名称</summary>
    public string 体系グループ名称 { get; init; }
    /// <summary>締日</summary>
    public string 締日 { get; init; }
    /// <summary>支払日</summary>
    public string 支払日 { get; init; }
    /// <summary>支払月区分</summary>
    public string 支払月区分 { get; init; }
    /// <summary>支払休日区分</summary>
    public string 支払休日区分 { get; init; }
    /// <summary>月度表示</summary>
    public string 月度表示 { get; init; }

    /// <summary>
    /// 新規行 → PayrollSystemGroupBatchItem 変換
    /// </summary>
    public static PayrollSystemGroupBatchItem FromNewRow(PayrollSystemGroupListRow row)
        => new()
        {
            体系グループSEQ = row.体系グループSEQ,  // ← DTOから引き継ぐ
            体系グループコード = PayrollSystemGroupCode.FromInput(row.体系グループコード),
            体系グループ名称 = row.体系グループ名称.Trim(),
            締日 = row.締日,
            支払日 = row.支払日,
            支払月区分 = row.支払月区分,
            支払休日区分 = row.支払休日区分,
            月度表示 = row.月度表示,
        };

    /// <summary>
    /// 修正行 → PayrollSystemGroupBatchItem 変換
    /// </summary>
    public static PayrollSystemGroupBatchItem FromExistingRow(PayrollSystemGroupListRow row)
        => new()
        {
            体系グループSEQ = row.体系グループSEQ,  // ← DTOから引き継ぐ
            体系グループコード = PayrollSystemGroupCode.FromRaw(row.体系グループコード.Trim()),
            体系グループ名称 = row.体系グループ名称.Trim(),
            締日 = row.締日,
            支払日 = row.支払日,
            支払月区分 = row.支払月区分,
            支払休日区分 = row.支払休日区分,
            月度表示 = row.月度表示,
        };
}
