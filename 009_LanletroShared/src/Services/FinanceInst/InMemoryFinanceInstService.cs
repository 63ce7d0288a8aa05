/*
 * Serves the same bank and branch lookups from fixed static sample lists, with no network and no
 * caching. Searches split the keyword on half- and full-width spaces and keep a row only if every
 * token matches at least one of its columns. Matching is by prefix when mode is "all" and by
 * substring otherwise, both ignoring case. Name lookups return null for unknown codes, and batch
 * lookups map such codes to null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanletro.Shared.Services.FinanceInst
{
    /// <summary>
    /// <see cref="IFinanceInstService"/> の in-memory 実装 (API 不要)。
    /// mode = "all" のときは前方一致、それ以外は部分一致で、全トークンに合致する行を返す。
    /// </summary>
    public class InMemoryFinanceInstService : IFinanceInstService
    {
        /// <summary>
        /// Static, so every instance shares the same rows; bank searches match on code, name and
        /// kana.
        /// </summary>
        private static readonly List<BankOptionDto> _banks = new()
        {
            new BankOptionDto { 全銀コード = "0001", 金融機関名称 = "みずほ銀行", 金融機関カナ名 = "ﾐｽﾞﾎ" },
            new BankOptionDto { 全銀コード = "0005", 金融機関名称 = "三菱ＵＦＪ銀行", 金融機関カナ名 = "ﾐﾂﾋﾞｼﾕｰｴﾌｼﾞｪｲ" },
            new BankOptionDto { 全銀コード = "0009", 金融機関名称 = "三井住友銀行", 金融機関カナ名 = "ﾐﾂｲｽﾐﾄﾓ" },
            new BankOptionDto { 全銀コード = "0033", 金融機関名称 = "ＰａｙＰａｙ銀行", 金融機関カナ名 = "ﾍﾟｲﾍﾟｲ" },
        };

        private static readonly List<BranchOptionDto> _branches = new()
        {
            new BranchOptionDto { 全銀コード = "0001", 全銀支店コード = "001", 金融機関支店名称 = "東京営業部", 金融機関支店カナ名 = "ﾄｳｷｮｳ" },
            new BranchOptionDto { 全銀コード = "0001", 全銀支店コード = "100", 金融機関支店名称 = "丸の内中央支店", 金融機関支店カナ名 = "ﾏﾙﾉｳﾁ" },
            new BranchOptionDto { 全銀コード = "0005", 全銀支店コード = "100", 金融機関支店名称 = "本店", 金融機関支店カナ名 = "ﾎﾝﾃﾝ" },
            new BranchOptionDto { 全銀コード = "0005", 全銀支店コード = "200", 金融機関支店名称 = "大阪支店", 金融機関支店カナ名 = "ｵｵｻｶ" },
            new BranchOptionDto { 全銀コード = "0009", 全銀支店コード = "001", 金融機関支店名称 = "本店営業部", 金融機関支店カナ名 = "ﾎﾝﾃﾝ" },
        };

        public Task<IReadOnlyList<BankOptionDto>> SearchBanksAsync(string keyword, string mode = "any")
        {
            IEnumerable<BankOptionDto> query = _banks;
            // Trim plus RemoveEmptyEntries turn a null, empty or all-space keyword into zero
            // tokens, which skips filtering and returns every row.
            var tokens = (keyword ?? "").Trim().Split(new[] { ' ', '　' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length > 0)
            {
                var isPrefix = string.Equals(mode, "all", System.StringComparison.OrdinalIgnoreCase);
                // Tokens are ANDed and columns ORed. With mode "any" and keyword "ﾐﾂ 住友", 0009
                // matches because its kana contains ﾐﾂ and its name contains 住友, while 0005 has ﾐﾂ
                // but no 住友 and is dropped.
                query = query.Where(b => tokens.All(t => MatchesBank(b, t, isPrefix)));
            }
            return Task.FromResult<IReadOnlyList<BankOptionDto>>(query.ToList());
        }

        private static bool MatchesBank(BankOptionDto b, string token, bool prefix)
        {
            return M(b.全銀コード, prefix) || M(b.金融機関名称, prefix) || M(b.金融機関カナ名, prefix);

            // The local function reads token from the enclosing method; a null column never
            // matches.
            bool M(string? col, bool isPrefix)
                => col != null && (isPrefix
                    ? col.StartsWith(token, System.StringComparison.OrdinalIgnoreCase)
                    : col.Contains(token, System.StringComparison.OrdinalIgnoreCase));
        }

        public Task<string?> GetBankNameAsync(string 全銀コード)
            => Task.FromResult(_banks.FirstOrDefault(b => b.全銀コード == 全銀コード)?.金融機関名称);

        public Task<IReadOnlyDictionary<string, string?>> GetBankNamesAsync(
            IEnumerable<string> 全銀コード群, bool throwOnFailure = false)
        {
            var r = new Dictionary<string, string?>();
            // Codes are deduplicated and empty ones skipped, and an unknown code maps to null, as
            // in the API version.
            foreach (var c in 全銀コード群.Where(c => !string.IsNullOrEmpty(c)).Distinct())
                r[c] = _banks.FirstOrDefault(b => b.全銀コード == c)?.金融機関名称;
            return Task.FromResult<IReadOnlyDictionary<string, string?>>(r);
        }

        public Task<IReadOnlyList<BranchOptionDto>> SearchBranchesAsync(string 全銀コード, string keyword, string mode = "any")
        {
            // Branches are first restricted to the exact bank code, so an unknown or null bank
            // yields an empty list whatever the keyword.
            IEnumerable<BranchOptionDto> query = _branches.Where(b => b.全銀コード == 全銀コード);
            var tokens = (keyword ?? "").Trim().Split(new[] { ' ', '　' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length > 0)
            {
                var isPrefix = string.Equals(mode, "all", System.StringComparison.OrdinalIgnoreCase);
                query = query.Where(b => tokens.All(t => MatchesBranch(b, t, isPrefix)));
            }
            return Task.FromResult<IReadOnlyList<BranchOptionDto>>(query.ToList());
        }

        private static bool MatchesBranch(BranchOptionDto b, string token, bool prefix)
        {
            // Branch tokens are tested against branch code, name and kana, not against the bank
            // code.
            return M(b.全銀支店コード, prefix) || M(b.金融機関支店名称, prefix) || M(b.金融機関支店カナ名, prefix);

            bool M(string? col, bool isPrefix)
                => col != null && (isPrefix
                    ? col.StartsWith(token, System.StringComparison.OrdinalIgnoreCase)
                    : col.Contains(token, System.StringComparison.OrdinalIgnoreCase));
        }

        public Task<string?> GetBranchNameAsync(string 全銀コード, string 全銀支店コード)
            => Task.FromResult(_branches.FirstOrDefault(b => b.全銀コード == 全銀コード && b.全銀支店コード == 全銀支店コード)?.金融機関支店名称);

        public Task<IReadOnlyDictionary<string, string?>> GetBranchNamesAsync(
            IEnumerable<(string zCode, string bCode)> ペア群, bool throwOnFailure = false)
        {
            var r = new Dictionary<string, string?>();
            foreach (var p in ペア群.Where(p => !string.IsNullOrEmpty(p.zCode) && !string.IsNullOrEmpty(p.bCode)).Distinct())
                r[$"{p.zCode}-{p.bCode}"] = _branches.FirstOrDefault(b => b.全銀コード == p.zCode && b.全銀支店コード == p.bCode)?.金融機関支店名称;
            return Task.FromResult<IReadOnlyDictionary<string, string?>>(r);
        }
    }
}
