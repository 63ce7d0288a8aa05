/*
 * Turns the rows of an imported file into objects of type T by reflecting over properties marked
 * with ImportColumnAttribute. The header-to-column binding comes from the caller, from exact
 * header equality in MapFromFile, or from MatchCore, which pairs master field definitions with
 * columns by label, Id and alias. Map then walks every row and bound property: it joins linked
 * columns onto the cell, maps the result through choices, converts it by column type and records
 * date failures in errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Import;

public sealed class ImportBindingMapper : IImportBindingMapper
{
    /// <summary>
    /// These Gregorian layouts are tried by TryParseExact with the invariant culture after era
    /// normalization; any other input depends on the era parser fallback.
    /// </summary>
    private static readonly string[] DateFormats =
    [
        "yyyyMMdd", "yyyy/MM/dd", "yyyy/M/d", "yyyy-MM-dd", "yyyy-M-d",
        "yyyy.MM.dd", "yyyy.M.d", "yyyy年MM月dd日", "yyyy年M月d日"
    ];

    // bind: 見出し名 → 取込データの ImportColumn.Id
    public IReadOnlyList<T> Map<T>(
        ImportFileData fileData,
        Dictionary<string, string> bind,
        Dictionary<string, Dictionary<string, string>>? choices = null,
        Dictionary<string, List<ImportLink>>? link = null,
        List<ImportError>? errors = null) where T : new()
    {
        // 型 T の [ImportColumn] プロパティを { 見出し名 → (プロパティ, 属性) }
        var schema = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => (p, attr: p.GetCustomAttribute<ImportColumnAttribute>()))
            .Where(x => x.attr != null)
            .ToDictionary(x => x.attr.Header, x => (x.p, x.attr));

        // 束縛先に存在する列だけを → { 見出し名 → 列インデックス }
        var colIndexByProp = bind
            .Where(kv => schema.ContainsKey(kv.Key))
            .Select(kv => (Prop: kv.Key, ColIndex: fileData.Columns.FindIndex(c => c.Id == kv.Value)))
            .Where(x => x.ColIndex >= 0)
            .ToDictionary(x => x.Prop, x => x.ColIndex);

        // Headers on T must be unique or the schema ToDictionary throws. Bind entries whose key is
        // not a header of T, or whose column Id is absent from the file, are dropped before this
        // loop, so such a property keeps its default value.
        var results = new List<T>(fileData.Rows.Count);
        for (var r = 0; r < fileData.Rows.Count; r++)
        {
            var row = fileData.Rows[r];
            var item = new T();
            foreach (var (prop, colIndex) in colIndexByProp)
            {
                var (p, attr) = schema[prop];
                // A row shorter than the bound column index reads as an empty string instead of
                // throwing.
                var raw = colIndex < row.Length ? row[colIndex] : string.Empty;

                // 連結: 基準値 + (符号 + 連結列値) を左から順に適用
                if (link != null && link.TryGetValue(prop, out var links) && links.Count > 0)
                {
                    // Example: cell "03" with links Add to a column holding "1234" and then Sub to
                    // one holding "5678" becomes "03+1234-5678". An unresolved link column still
                    // appends its operator with an empty value.
                    var sb = new StringBuilder(raw);
                    foreach (var lk in links)
                    {
                        var linkIdx = fileData.Columns.FindIndex(c => c.Id == lk.ColId);
                        var linkVal = linkIdx >= 0 && linkIdx < row.Length ? row[linkIdx] : string.Empty;
                        var op = lk.Method switch
                        {
                            ImportLinkMethod.Add => "+",
                            ImportLinkMethod.Sub => "-",
                            ImportLinkMethod.Slash => "/",
                            _ => ""
                        };
                        sb.Append(op).Append(linkVal);
                    }
                    raw = sb.ToString();
                }

                // 選択肢(値→コード)の適用。対応が無い値は空にする。
                if (choices != null && choices.TryGetValue(prop, out var ch))
                {
                    // This runs after linking, so the choices key must match the joined string; a
                    // value with no entry becomes empty, which ConvertValue turns into null.
                    raw = ch.TryGetValue(raw, out var mapped) ? mapped : string.Empty;
                }

                var value = ConvertValue(raw, attr.Type, p.PropertyType);
                // Only Date columns report errors, and only when non-blank input failed to parse;
                // failed Integer, Decimal or Boolean conversions silently leave null.
                if (errors != null && attr.Type == ImportColumnType.Date && value == null
                    && !string.IsNullOrWhiteSpace(raw))
                    errors.Add(
                        new ImportError(fileData.RowNumberAt(r), prop, $"日付の形式が正しくありません（値: {raw}）"));
                p.SetValue(item, value);
            }
            results.Add(item);
        }
        return results;
    }

    // MapFromFile: 属性の Header と file.Columns.Header を照合して Map に流す。
    public IReadOnlyList<T> MapFromFile<T>(
        ImportFileData fileData,
        Dictionary<string, Dictionary<string, string>>? choices = null,
        Dictionary<string, List<ImportLink>>? link = null,
        List<ImportError>? errors = null) where T : new()
    {
        var headerByProp = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => (p, attr: p.GetCustomAttribute<ImportColumnAttribute>()))
            .Where(x => x.attr != null)
            .Select(x => x.attr.Header)
            .ToHashSet();
        // Unlike MatchCore, this match is exact and case-sensitive with no trimming; when several
        // file columns share a header, GroupBy keeps the first in column order.
        var bind = fileData.Columns
            .Where(col => headerByProp.Contains(col.Header))
            .GroupBy(col => col.Header)
            .ToDictionary(g => g.Key, g => g.First().Id);
        return Map<T>(fileData, bind, choices, link, errors);
    }

    // マスタ項目定義と取込データの見出しを照合して束縛を作り、Map に流す。
    public IReadOnlyList<T> MapFromFile<T>(
        ImportFileData fileData,
        IReadOnlyList<ImportMasterField> fields,
        Dictionary<string, Dictionary<string, string>>? choices = null,
        Dictionary<string, List<ImportLink>>? link = null,
        List<ImportError>? errors = null) where T : new()
    {
        // The bind is keyed by field Id, so only fields whose Id equals a header on T reach a
        // property in Map.
        var bind = MatchColumns(fields, fileData);
        return Map<T>(fileData, bind, choices, link, errors);
    }

    /// <summary>
    /// 項目 Id ごとに束縛する列 Id を返す（表示名・Id・別名の順に見出しと照合）。
    /// </summary>
    public static Dictionary<string, string> MatchColumns(
        IReadOnlyList<ImportMasterField> fields, ImportFileData data) =>
        MatchCore(fields, data).Columns;

    /// <summary>同上。未束縛の項目・使われなかった列の見出しも返す。</summary>
    public static ImportColumnMatchResult MatchColumnsDetailed(
        IReadOnlyList<ImportMasterField> fields, ImportFileData data)
    {
        var (columns, unmatched, unusedHeaders) = MatchCore(fields, data);
        return new ImportColumnMatchResult(columns, unmatched, unusedHeaders);
    }

    /// <summary>見出し名の一致（前後空白を除き大小文字を区別しない）で項目と列を対応付ける。</summary>
    private static (Dictionary<string, string> Columns,
                    List<ImportMasterField> UnmatchedFields,
                    List<string> UnusedHeaders) MatchCore(
        IReadOnlyList<ImportMasterField> fields, ImportFileData data)
    {
        var columns = new Dictionary<string, string>();
        var usedColIds = new HashSet<string>();
        var boundHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var unmatched = new List<ImportMasterField>();

        // Fields claim columns in declaration order and later lookups skip a claimed column, so
        // each column binds at most once and an earlier field wins a contested header.
        foreach (var f in fields)
        {
            // Label is tried before Id and then the aliases in their order; a blank key returns
            // null in FindColumn, so the next key is tried.
            var col = FindColumn(data, f.Label, usedColIds)
                   ?? FindColumn(data, f.Id, usedColIds)
                   ?? FindByAlias(data, f.Aliases, usedColIds);
            if (col != null)
            {
                columns[f.Id] = col.Id;
                usedColIds.Add(col.Id);
                boundHeaders.Add(col.Header.Trim());
            }
            else
            {
                unmatched.Add(f);
            }
        }

        // A column counts as unused only if its trimmed header differs, ignoring case, from every
        // bound header; with two "Name" columns of which one is bound, the other is not listed.
        var unused = data.Columns
            .Where(c => !usedColIds.Contains(c.Id) && !string.IsNullOrWhiteSpace(c.Header)
                        && !boundHeaders.Contains(c.Header.Trim()))
            .Select(c => c.Header)
            .ToList();
        return (columns, unmatched, unused);
    }

    private static ImportColumn FindByAlias(ImportFileData data,
        IReadOnlyList<string> aliases, HashSet<string> usedColIds)
    {
        foreach (var alias in aliases)
        {
            var found = FindColumn(data, alias, usedColIds);
            if (found != null) return found;
        }
        return null;
    }

    private static ImportColumn FindColumn(ImportFileData data, string key, HashSet<string> usedColIds)
    {
        if (string.IsNullOrWhiteSpace(key))
            return null;

        var trimmedKey = key.Trim();
        return data.Columns.FirstOrDefault(c =>
            !usedColIds.Contains(c.Id)
            && !string.IsNullOrWhiteSpace(c.Header)
            && string.Equals(c.Header.Trim(), trimmedKey, StringComparison.OrdinalIgnoreCase));
    }

    // 空値は null。変換できない値も null にする。
    private static object ConvertValue(string raw, ImportColumnType type, Type targetType)
    {
        // Only null or empty input short-circuits; whitespace reaches the parsers, and any
        // exception they throw is caught and turned into null.
        if (string.IsNullOrEmpty(raw)) return null;
        try
        {
            var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
            // Integer, Decimal and Boolean parse regardless of the property type; other non-date
            // types keep strings as they are, parse enums ignoring case, or use
            // Convert.ChangeType.
            return type switch
            {
                ImportColumnType.Integer => int.Parse(raw),
                ImportColumnType.Decimal => decimal.Parse(raw),
                ImportColumnType.Date => ParseDate(raw, underlying),
                ImportColumnType.Boolean => bool.Parse(raw),
                _ => underlying == typeof(string) ? raw :
                     underlying.IsEnum ? Enum.Parse(underlying, raw, ignoreCase: true) :
                     Convert.ChangeType(raw, underlying)
            };
        }
        catch { return null; }
    }

    // 和暦は先に西暦へ正規化を試す（令和8年・R8.2.8 等）。
    // 日付として解釈できないものは null。
    private static object ParseDate(string raw, Type underlying)
    {
        var normalized = WarekiDateParser.Normalize(raw);
        if (!DateTime.TryParseExact(normalized, DateFormats,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)
            && !WarekiDateParser.TryParse(normalized, out dt))
            return null;

        // A string property receives the eight-digit yyyyMMdd form whatever the input layout;
        // other targets get the DateTime.
        return underlying == typeof(string) ? dt.ToString("yyyyMMdd") : dt;
    }
}
