/*
 * Carries one trading-bank row between service and callers. Its stored strings default to "".
 * 預金種別名 is computed from 預金種別 on each read, and 銀行名 and 支店名 stay "" in the in-memory service.
 * Clone gives the shallow copy that service hands out.
 */
using Lanletro.Shared.Definitions;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.TransBank;

public class TransBankDto
{
    public TransBankSeq 取引銀行SEQ       { get; set; }
    public string       取引銀行コード     { get; set; } = "";
    public string       全銀コード         { get; set; } = "";
    public string       全銀支店コード     { get; set; } = "";
    public string       預金種別           { get; set; } = "";
    public string       口座番号           { get; set; } = "";
    public string       口座名義           { get; set; } = "";
    public string       口座名義カナ       { get; set; } = "";
    public string       FB会社コード       { get; set; } = "";

    // 表示用
    public string 銀行名   { get; set; } = "";
    public string 支店名   { get; set; } = "";
    public string 預金種別名 => DepositType.Label(預金種別);

    public TransBankDto Clone() => (TransBankDto)MemberwiseClone();
}
