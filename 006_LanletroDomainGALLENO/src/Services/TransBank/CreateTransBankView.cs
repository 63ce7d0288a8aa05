/*
 * Turns raw string input for a bank account entry into a request record: TransBankEdit carries the
 * values as typed, and FromInput copies them into CreateTransBankRequest, converting only the
 * 取引銀行コード.
 */
using MudBlazor;
using Lanletro.Domain.GALLENO;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.TransBank;

/// <summary>
/// Every field is a plain string, so this record does no checking of its own.
/// </summary>
public readonly record struct TransBankEdit(
    string 取引銀行コード, 
    string 全銀コード, 
    string 全銀支店コード, 
    string 預金種別, 
    string 口座番号, 
    string 口座名義, 
    string 口座名義カナ, 
    string FB会社コード);

public sealed record CreateTransBankRequest
{
    /// <summary>
    /// If TransBankCode.FromInput throws, the exception leaves this method and no request is built.
    /// </summary>
    public static CreateTransBankRequest FromInput(TransBankEdit input)
    {
        return new CreateTransBankRequest
        {
            取引銀行コード = TransBankCode.FromInput(input.取引銀行コード),
            全銀コード = input.全銀コード,
            全銀支店コード = input.全銀支店コード,
            預金種別 = input.預金種別,
            口座番号 = input.口座番号,
            口座名義 = input.口座名義,
            口座名義カナ = input.口座名義カナ,
            FB会社コード = input.FB会社コード
        };
    }

    public TransBankCode 取引銀行コード { get; init; }
    /// <summary>
    /// null! only silences nullable warnings, so a request created without FromInput can still hold
    /// null here.
    /// </summary>
    public string 全銀コード { get; init; } = null!;
    public string 全銀支店コード { get; init; } = null!;
    public string 預金種別 { get; init; } = null!;
    public string 口座番号 { get; init; } = null!;
    public string 口座名義 { get; init; } = null!;
    public string 口座名義カナ { get; init; } = null!;
    public string FB会社コード { get; init; } = null!;
}
