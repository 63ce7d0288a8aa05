/*
 * Provides the same search and name-lookup contract from a fixed in-memory list, with no network,
 * cache or mutation. Search splits the keyword into tokens and keeps rows where every token
 * matches the code or the name. Name lookups scan the list for an exact code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanletro.Domain.GALLENO.Services.Geography;

/// <summary>地方公共団体マスタのメモリ内実装（デモ・テスト用）。東京都の一部の区・主要政令市のみ。</summary>
public class InMemoryGeographyService : IGeographyService
{
    /// <summary>
    /// The list is static and shared by every instance, and no member writes to it.
    /// </summary>
    private static readonly List<GeographyOptionDto> _master = new()
    {
        new GeographyOptionDto { 団体コード = "13101", 団体名 = "東京都千代田区" },
        new GeographyOptionDto { 団体コード = "13102", 団体名 = "東京都中央区" },
        new GeographyOptionDto { 団体コード = "13103", 団体名 = "東京都港区" },
        new GeographyOptionDto { 団体コード = "14100", 団体名 = "横浜市" },
        new GeographyOptionDto { 団体コード = "23100", 団体名 = "名古屋市" },
        new GeographyOptionDto { 団体コード = "27100", 団体名 = "大阪市" },
        new GeographyOptionDto { 団体コード = "40130", 団体名 = "福岡市" },
    };

    public Task<IReadOnlyList<GeographyOptionDto>> SearchAsync(string keyword, string mode = "any")
    {
        IEnumerable<GeographyOptionDto> q = _master;
        // The keyword is split on ASCII and full-width spaces, e.g. "東京 港" becomes ["東京","港"] and
        // matches only 東京都港区. A blank or null keyword returns every row.
        var tokens = (keyword ?? "").Trim().Split(new[] { ' ', '　' }, StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length > 0)
        {
            // A mode of "all" (in any case) switches to prefix matching, and any other mode uses
            // substring matching. E.g. token "100" matches 14100, 23100 and 27100 under "any" but
            // none under "all".
            var prefix = string.Equals(mode, "all", StringComparison.OrdinalIgnoreCase);
            q = q.Where(o => tokens.All(t => Matches(o, t, prefix)));
        }
        return Task.FromResult<IReadOnlyList<GeographyOptionDto>>(q.ToList());
    }

    private static bool Matches(GeographyOptionDto o, string token, bool prefix)
    {
        static bool hit(string? col, string token, bool prefix)
        {
            if (col is null) return false;
            return prefix
                ? col.StartsWith(token, StringComparison.OrdinalIgnoreCase)
                : col.Contains(token, StringComparison.OrdinalIgnoreCase);
        }
        // A token counts when either column matches. A null name never matches.
        return hit(o.団体コード, token, prefix) || hit(o.団体名, token, prefix);
    }

    /// <summary>
    /// The comparison is exact and ordinal, and an unknown, empty or null code gives null.
    /// </summary>
    public Task<string?> GetNameAsync(string 団体コード)
        => Task.FromResult(_master.FirstOrDefault(o => o.団体コード == 団体コード)?.団体名);

    public Task<IReadOnlyDictionary<string, string?>> GetNamesAsync(IEnumerable<string> 団体コード群)
    {
        var dict = new Dictionary<string, string?>();
        // Empty codes are skipped, and each distinct remaining code becomes a key, with null for
        // unknown codes.
        foreach (var c in System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Where(団体コード群, x => !string.IsNullOrEmpty(x))))
            dict[c] = _master.FirstOrDefault(o => o.団体コード == c)?.団体名;
        return Task.FromResult<IReadOnlyDictionary<string, string?>>(dict);
    }
}
