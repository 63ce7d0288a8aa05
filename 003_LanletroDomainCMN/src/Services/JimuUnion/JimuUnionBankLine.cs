/*
 * Wraps one bank account DTO with the screen's row number, SEQ and pending-delete flag, and
 * exposes display strings read from Account each time they are asked for. Null fields show as
 * empty strings, and the deposit type is turned into a label by DepositType.Label.
 */
using Lanletro.Shared.Definitions;
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Services;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>
/// 事務組合口座の明細行 ＝ JimuUnionBankAccountDto（口座本体）＋
/// 画面側で持つ 明細行 番号・事務組合口座SEQ・明細行 削除フラグ。
/// </summary>
public sealed class JimuUnionBankLine
{
    /// <summary>明細行 番号。</summary>
    public int RowId { get; init; }

    /// <summary>事務組合口座SEQ。</summary>
    public JimuUnionBankSeq Seq { get; set; }

    /// <summary>明細行 削除フラグ。</summary>
    public bool IsPendingDelete { get; set; }

    /// <summary>口座本体。</summary>
    public JimuUnionBankAccountDto Account { get; set; } = new();

    /// <summary>
    /// Seq is a separate property from Account.事務組合口座SEQ, and nothing here keeps the two equal.
    /// </summary>
    public string 口座コード => Account.事務組合口座コード ?? "";
    public string 銀行コード => Account.全銀銀行コード ?? "";
    public string 銀行名 => Account.銀行名称 ?? "";
    public string 支店コード => Account.全銀支店コード ?? "";
    public string 支店名 => Account.支店名称 ?? "";
    public string 預金種別名 => DepositType.Label(Account.預金種別);
    public string 口座番号 => Account.口座番号 ?? "";
    public string 口座名義 => Account.口座名義 ?? "";
}
