/*
 * Reflects public instance properties, keeps those with an ImportColumnAttribute and keys them by
 * its Header; a duplicate Header makes ToDictionary throw.
 */
using System.Reflection;

namespace Lanletro.Shared.Import;

/// <summary>取込行の型について、[ImportColumn] の見出し（項目 Id）→ プロパティの対応を返す。</summary>
public static class ImportRowProperties
{
    public static Dictionary<string, PropertyInfo> Resolve(Type rowType) =>
        rowType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => (Property: p, Column: p.GetCustomAttribute<ImportColumnAttribute>()))
            .Where(x => x.Column is not null)
            .ToDictionary(x => x.Column!.Header, x => x.Property);
}
