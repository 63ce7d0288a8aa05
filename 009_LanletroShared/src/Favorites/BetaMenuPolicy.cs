/*
 * Treats a menu id as beta when its prefix before the first underscore, or the whole id, exactly
 * matches a fixed domain list; "KY_X" is beta, while "ky_X" and empty ids are not.
 */
using System;
using System.Collections.Generic;

namespace Lanletro.Shared.Favorites;

public static class BetaMenuPolicy
{
    private static readonly HashSet<string> BetaDomainIds = new(StringComparer.Ordinal)
    {
        "GALLENO",
        "KJN",
        "KY",
        "CMN",
    };

    public static bool IsBeta(string? menuId)
    {
        if (string.IsNullOrEmpty(menuId)) return false;
        var idx = menuId.IndexOf('_');
        var domain = idx >= 0 ? menuId.Substring(0, idx) : menuId;
        return BetaDomainIds.Contains(domain);
    }
}
