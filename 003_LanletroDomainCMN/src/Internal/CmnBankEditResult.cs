/*
 * Carries a confirmed bank-account dialog result: the edited account, a delete flag and the target
 * row.
 */
using Lanletro.Domain.CMN.Services.JimuUnion;

namespace Lanletro.Domain.CMN.Internal;

/// <summary>銀行口座ダイアログの確定結果。RowId が null なら新規行。</summary>
public sealed class CmnBankEditResult
{
    public int? RowId { get; init; }
    public JimuUnionBankAccountDto Account { get; init; } = new();
    public bool Deleted { get; init; }
}
