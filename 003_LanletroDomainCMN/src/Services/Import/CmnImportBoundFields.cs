/*
 * Translates import-bound field IDs into TRow property names through the map from
 * ImportRowProperties.Resolve, keeping input order; an ID with no entry passes through unchanged,
 * and a null collection returns null rather than an empty list.
 */
using System.Reflection;
using Lanletro.Shared.Import;

namespace Lanletro.Domain.CMN.Services.Import;

/// <summary>
/// 取込でバインドされた項目IDを <typeparamref name="TRow" /> のプロパティ名へ写す。
/// </summary>
public static class CmnImportBoundFields
{
  /// <summary>
  /// 項目IDを取込行のプロパティ名へ変換する。解決できない項目IDはそのまま返す。null なら null を返す。
  /// </summary>
  public static List<string>? ToRowProperties<TRow>(IReadOnlyCollection<string>? boundFieldIds)
  {
    if (boundFieldIds == null)
      return null;
    Dictionary<string, PropertyInfo> dictionary = ImportRowProperties.Resolve(typeof (TRow));
    return Enumerable.ToList<string>(Enumerable.Select<string, string>(boundFieldIds, id =>
    {
      PropertyInfo propertyInfo;
      return dictionary.TryGetValue(id, out propertyInfo) ? propertyInfo.Name : id;
    }));
  }
}
