/*
 * Names the import-mappable fields; declaration order sets their integer values, from Code as 0
 * through FbCorpCode as 7.
 */
namespace Lanletro.Domain.GALLENO.Services.TransBank;

/// <summary>取引銀行 Excel インポートで紐付け可能な項目。</summary>
public enum TransBankField
{
    Code,
    Zengin,
    Branch,
    Deposit,
    AccountNo,
    AccountName,
    AccountKana,
    FbCorpCode,
}
