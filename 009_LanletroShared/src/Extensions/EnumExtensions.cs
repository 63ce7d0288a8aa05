/*
 * Reads the DescriptionAttribute on the enum member matching a value, falling back to the value's
 * ToString text.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Lanletro.Shared.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// Enum値からDescription属性を取得します
    /// </summary>
    /// <param name="value">Enum値</param>
    /// <returns>Description属性の値、または属性がない場合はToString()の結果</returns>
    public static string GetDescription(this Enum value)
    {
        // A value with no single named member, such as an undefined number, finds no field and
        // returns its ToString text.
        var field = value.GetType().GetField(value.ToString());
        if (field == null)
        {
            return value.ToString();
        }

        var attribute = field.GetCustomAttribute<DescriptionAttribute>();
        return attribute?.Description ?? value.ToString();
    }
}
