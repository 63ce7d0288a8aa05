/*
 * Filters a fixed list of sample addresses by keyword without any I/O. The keyword is split on
 * half-width and full-width spaces. In mode "all" (case-insensitive), an address must match every
 * token; in any other mode it must match at least one. Match checks the postal digits first, then
 * the kanji address, then the kana.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanletro.Shared.Services.AddressSearch;

/// <summary>
/// <see cref="IAddressSearchService"/> の開発/デモ用インメモリ実装。
/// 代表的な住所サンプルを条件で絞る。
/// </summary>
public class InMemoryAddressSearchService : IAddressSearchService
{
    /// <summary>
    /// Two entries share 999-9999, so a search on those digits returns two hits.
    /// </summary>
    private static readonly IReadOnlyList<AddressDto> Samples = new List<AddressDto>
    {
        new() { 郵便番号 = "100-0001", 都道府県コード = "13", 都道府県名 = "東京都", 住所1 = "千代田区", 住所2 = "千代田", 住所カナ1 = "チヨダク", 住所カナ2 = "チヨダ" },
        new() { 郵便番号 = "100-0005", 都道府県コード = "13", 都道府県名 = "東京都", 住所1 = "千代田区", 住所2 = "丸の内", 住所カナ1 = "チヨダク", 住所カナ2 = "マルノウチ" },
        new() { 郵便番号 = "999-9999", 都道府県コード = "13", 都道府県名 = "東京都", 住所1 = "テスト区", 住所2 = "一丁目", 住所カナ1 = "テストク", 住所カナ2 = "イッチョウメ" },
        new() { 郵便番号 = "999-9999", 都道府県コード = "13", 都道府県名 = "東京都", 住所1 = "テスト区", 住所2 = "二丁目", 住所カナ1 = "テストク", 住所カナ2 = "ニチョウメ" },
        new() { 郵便番号 = "150-0001", 都道府県コード = "13", 都道府県名 = "東京都", 住所1 = "渋谷区", 住所2 = "神宮前", 住所カナ1 = "シブヤク", 住所カナ2 = "ジングウマエ" },
        new() { 郵便番号 = "220-0011", 都道府県コード = "14", 都道府県名 = "神奈川県", 住所1 = "横浜市西区", 住所2 = "高島", 住所カナ1 = "ヨコハマシニシク", 住所カナ2 = "タカシマ" },
        new() { 郵便番号 = "260-0013", 都道府県コード = "12", 都道府県名 = "千葉県", 住所1 = "千葉市中央区", 住所2 = "中央", 住所カナ1 = "チバシチュウオウク", 住所カナ2 = "チュウオウ" },
        new() { 郵便番号 = "460-0008", 都道府県コード = "23", 都道府県名 = "愛知県", 住所1 = "名古屋市中区", 住所2 = "栄", 住所カナ1 = "ナゴヤシナカク", 住所カナ2 = "サカエ" },
        new() { 郵便番号 = "530-0001", 都道府県コード = "27", 都道府県名 = "大阪府", 住所1 = "大阪市北区", 住所2 = "梅田", 住所カナ1 = "オオサカシキタク", 住所カナ2 = "ウメダ" },
    };

    /// <inheritdoc />
    public Task<IReadOnlyList<AddressDto>> SearchAsync(string keyword, string mode = "any")
    {
        if (string.IsNullOrWhiteSpace(keyword)) return Task.FromResult<IReadOnlyList<AddressDto>>(System.Array.Empty<AddressDto>());
        // RemoveEmptyEntries with TrimEntries drops runs of spaces, so "千代田  丸の内" gives exactly
        // two tokens.
        var tokens = keyword!.Trim().Split(new[] { ' ', '　' }, System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
        if (tokens.Length == 0) return Task.FromResult<IReadOnlyList<AddressDto>>(System.Array.Empty<AddressDto>());

        var isAll = string.Equals(mode, "all", System.StringComparison.OrdinalIgnoreCase);

        var result = Samples.Where(a =>
        {
            if (isAll)
            {
                return tokens.All(t => Match(a, t));
            }
            return tokens.Any(t => Match(a, t));
        }).ToList();

        return Task.FromResult<IReadOnlyList<AddressDto>>(result);
    }

    internal static bool Match(AddressDto a, string token)
    {
        // トークン中の数字は郵便番号（ハイフン除去）の部分一致に使う
        var digits = new string(token.Where(char.IsDigit).ToArray());
        // Digits are taken from anywhere in the token, so "1000" matches both 100-0001 and
        // 100-0005 through "1000001" and "1000005". A token with no digits skips this check.
        if (digits.Length > 0 && a.郵便番号.Replace("-", "").Contains(digits)) return true;

        var pref = a.都道府県名 + a.住所1 + a.住所2;
        // The token is matched as a substring of prefecture plus both address parts, so it may
        // span them, e.g. "東京都千代田区".
        if (pref.Contains(token)) return true;

        var kana = a.住所カナ1 + a.住所カナ2;
        // Contains is ordinal here, so hiragana or half-width kana tokens do not match these
        // full-width katakana values.
        return kana.Contains(token);
    }
}
