/*
 * Contract for bank and branch lookups keyed by 全銀コード. It offers keyword searches with a mode that
 * defaults to "any", single-name lookups with nullable results, and batch name maps.
 */
namespace Lanletro.Shared.Services.FinanceInst;

public interface IFinanceInstService
{
    Task<IReadOnlyList<BankOptionDto>> SearchBanksAsync(string keyword, string mode = "any");
    Task<string?> GetBankNameAsync(string 全銀コード);
    /// <summary>
    /// throwOnFailure defaults to false; the result is keyed by code.
    /// </summary>
    Task<IReadOnlyDictionary<string, string>> GetBankNamesAsync(IEnumerable<string> 全銀コード群, bool throwOnFailure = false);
    Task<IReadOnlyList<BranchOptionDto>> SearchBranchesAsync(string 全銀コード, string keyword, string mode = "any");
    Task<string?> GetBranchNameAsync(string 全銀コード, string 全銀支店コード);
    /// <summary>
    /// Each branch is requested as a pair of bank code and branch code.
    /// </summary>
    Task<IReadOnlyDictionary<string, string>> GetBranchNamesAsync(
        IEnumerable<(string zCode, string bCode)> ペア群,
        bool throwOnFailure = false);
}
