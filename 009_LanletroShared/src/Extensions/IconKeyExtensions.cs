/*
 * Finds the IconKey member named like the value and returns its ResourceNameAttribute Name, or an
 * empty string when the member or attribute is absent.
 */
using System.Linq;
using System.Reflection;
using Lanletro.Shared.Attributes;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Extensions;

public static class IconKeyExtensions
{
    public static string GetResourceName(this IconKey key)
    {
        var member = typeof(IconKey).GetMember(key.ToString()).FirstOrDefault();
        var attr = member?.GetCustomAttributes(typeof(ResourceNameAttribute), false).FirstOrDefault()
            as ResourceNameAttribute;
        return attr?.Name ?? "";
    }
}
