/*
 * Builds grid column specs in declaration order through a fluent builder, one method per column
 * kind, each fixing how Display is derived. Helper classes reorder columns by a saved ID order
 * (static columns first), clean an ID order of blanks, duplicates and unknown IDs, and list
 * required columns whose row value is empty.
 */
using System.Globalization;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Inputs;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// 列仕様を組み立てる入口。<c>NsGridColumns.For&lt;T&gt;().Text(...).Select(...).Build()</c>。
/// </summary>
public static class NsGridColumns
{
    public static NsGridColumnsBuilder<TRow> For<TRow>() => new();
}

/// <summary>列仕様を宣言順に積み上げる。</summary>
public sealed class NsGridColumnsBuilder<TRow>
{
    /// <summary>
    /// Columns accumulate in call order, and that order is the grid's declaration order.
    /// </summary>
    private readonly List<NsGridColumn<TRow>> _columns = new();

    public NsGridColumnsBuilder<TRow> Text(
        string itemId, string title, Func<TRow, string> get, Action<TRow, string>? set = null,
        string fieldName = "", int? maxLength = null, NsGridAlign align = NsGridAlign.Left,
        Func<NsGridEditContext<TRow>, bool>? editableWhen = null, string cssClass = "",
        Func<TRow, object?>? sortBy = null, ImeMode imeMode = ImeMode.NoControl, bool isStatic = false,
        bool required = false, string? tooltip = null, NsTextLengthMode lengthMode = NsTextLengthMode.Char,
        NsInputFilter? inputFilter = null)
    {
        _columns.Add(new NsGridColumn<TRow>
        {
            ItemId = itemId, Title = title, FieldName = fieldName,
            Get = get, Set = set, Display = r => get(r) ?? "",
            MaxLength = maxLength, Align = align, EditableWhen = editableWhen, CssClass = cssClass,
            SortBy = sortBy, ImeMode = imeMode, IsStatic = isStatic, Required = required,
            Tooltip = tooltip, LengthMode = lengthMode, InputFilter = inputFilter,
        });
        return this;
    }

    public NsGridColumnsBuilder<TRow> Select(
        string itemId, string title, Func<TRow, string> get, Action<TRow, string>? set,
        Func<IReadOnlyList<string>> itemsProvider, Func<string, string>? toLabel = null,
        string fieldName = "", NsGridAlign align = NsGridAlign.Left,
        Func<NsGridEditContext<TRow>, bool>? editableWhen = null, string cssClass = "",
        Func<TRow, object?>? sortBy = null, bool isStatic = false, bool required = false,
        IReadOnlyDictionary<string, string>? keyShortcuts = null, string? tooltip = null, bool searchable = false)
    {
        // With no label function, the stored value is shown as it is.
        var label = toLabel ?? (s => s);
        _columns.Add(new NsGridColumn<TRow>
        {
            ItemId = itemId, Title = title, FieldName = fieldName,
            Get = get, Set = set, Display = r => label(get(r) ?? ""),
            SelectItemsProvider = itemsProvider, SelectToLabel = toLabel, SelectKeyShortcuts = keyShortcuts,
            SelectSearchable = searchable, Align = align, EditableWhen = editableWhen, CssClass = cssClass,
            SortBy = sortBy, IsStatic = isStatic, Required = required, Tooltip = tooltip,
        });
        return this;
    }

    public NsGridColumnsBuilder<TRow> IntSelect(
        string itemId, string title, Func<TRow, int> get, Action<TRow, int>? set,
        Func<TRow, IReadOnlyList<NsGridIntOption>> options, Func<TRow, string> display,
        string fieldName = "", NsGridAlign align = NsGridAlign.Left,
        Func<NsGridEditContext<TRow>, bool>? editableWhen = null, string cssClass = "",
        Func<TRow, object?>? sortBy = null, bool isStatic = false, bool required = false)
    {
        _columns.Add(new NsGridColumn<TRow>
        {
            ItemId = itemId, Title = title, FieldName = fieldName,
            IntGet = get, IntSet = set, Display = display, IntSelectOptions = options,
            Align = align, EditableWhen = editableWhen, CssClass = cssClass,
            SortBy = sortBy, IsStatic = isStatic, Required = required,
        });
        return this;
    }

    public NsGridColumnsBuilder<TRow> Date(
        string itemId, string title, Func<TRow, DateTime?> get, Action<TRow, DateTime?>? set,
        string fieldName = "", string format = "yyyy/MM/dd", NsGridAlign align = NsGridAlign.Left,
        Func<NsGridEditContext<TRow>, bool>? editableWhen = null, string cssClass = "",
        Func<TRow, object?>? sortBy = null, bool isStatic = false, bool required = false)
    {
        // Invariant culture keeps the separators in the format exactly as written, whatever the
        // current culture.
        _columns.Add(new NsGridColumn<TRow>
        {
            ItemId = itemId, Title = title, FieldName = fieldName,
            DateGet = get, DateSet = set,
            Display = r => get(r)?.ToString(format, CultureInfo.InvariantCulture) ?? "",
            Align = align, EditableWhen = editableWhen, CssClass = cssClass,
            SortBy = sortBy, IsStatic = isStatic, Required = required,
        });
        return this;
    }

    /// <summary>円金額列（右寄せ・3 桁区切り）。</summary>
    public NsGridColumnsBuilder<TRow> Yen(
        string itemId, string title, Func<TRow, int> get, Action<TRow, int>? set,
        string fieldName = "", Func<NsGridEditContext<TRow>, bool>? editableWhen = null, string cssClass = "",
        Func<TRow, object?>? sortBy = null, bool isStatic = false, bool required = false,
        int? integerDigits = null, string? tooltip = null)
    {
        _columns.Add(new NsGridColumn<TRow>
        {
            ItemId = itemId, Title = title, FieldName = fieldName,
            IntGet = get, IntSet = set, Display = r => get(r).ToString("#,0", CultureInfo.InvariantCulture),
            Align = NsGridAlign.Right, EditableWhen = editableWhen, CssClass = cssClass,
            SortBy = sortBy, IsStatic = isStatic, Required = required,
            IntegerDigits = integerDigits, Tooltip = tooltip, ImeMode = ImeMode.Off,
        });
        return this;
    }

    /// <summary>
    /// Returns a copy, so later builder calls do not change a list already built.
    /// </summary>
    public IReadOnlyList<NsGridColumn<TRow>> Build() => _columns.ToList();
}

/// <summary>列を表示項目設定の列順に並べる。</summary>
public static class NsGridColumnOrder
{
    /// <summary>
    /// 列順が空なら宣言順のまま。列順があれば固定列（IsStatic）を宣言順で先頭に置き、
    /// 続けて列順に載った列をその順で並べる（列順にない非固定列は表示しない）。
    /// </summary>
    public static IReadOnlyList<NsGridColumn<TRow>> Apply<TRow>(IEnumerable<NsGridColumn<TRow>> columns, IReadOnlyList<string>? order)
    {
        var all = columns.ToList();
        // A null or empty order keeps every column in declaration order.
        if (order is null || order.Count == 0)
        {
            return all;
        }

        var byId = new Dictionary<string, NsGridColumn<TRow>>();
        foreach (var c in all)
        {
            // With duplicate ItemIds, the first declared column wins.
            byId.TryAdd(c.ItemId, c);
        }

        // Static columns always come first, in declaration order, whatever the saved order says.
        var result = all.Where(c => c.IsStatic).ToList();
        // Unknown, blank and repeated IDs are dropped. For example, columns A(static), B, C, D
        // with order [C, A, X, B, C] give [A, C, B], and D is hidden.
        foreach (var id in NsItemIdOrder.Normalize(order, byId.ContainsKey))
        {
            var c = byId[id];
            // Skips static columns already placed at the front.
            if (!result.Contains(c))
            {
                result.Add(c);
            }
        }
        return result;
    }
}

/// <summary>項目 ID の列順を整える。</summary>
public static class NsItemIdOrder
{
    /// <summary>受け入れる ID だけを初出順に残す（重複と空は落とす）。</summary>
    public static List<string> Normalize(IEnumerable<string> ids, Func<string, bool> accept)
    {
        var seen = new HashSet<string>();
        // Blank and rejected IDs are filtered out before seen.Add, so only accepted IDs are
        // recorded. Repeats are dropped because seen.Add returns false for them.
        return ids.Where(id => !string.IsNullOrEmpty(id) && accept(id) && seen.Add(id)).ToList();
    }
}

/// <summary>一括編集の行について必須列の未入力を探す。</summary>
public static class NsGridRequiredValidator
{
    /// <summary>必須列のうち値が空（空白のみ・日付なし・整数 0）の列を列順で返す。</summary>
    public static IReadOnlyList<NsGridColumn<TRow>> FindMissingRequired<TRow>(IEnumerable<NsGridColumn<TRow>> columns, TRow row)
    {
        // Keeps the order of the columns passed in.
        return columns.Where(c => c.Required && IsEmpty(c, row)).ToList();
    }

    private static bool IsEmpty<TRow>(NsGridColumn<TRow> c, TRow row)
    {
        // Whitespace-only text counts as empty. A date counts as empty when it is null, an integer
        // when it is zero, and a column with no getter is never reported.
        if (c.Get is not null) return string.IsNullOrWhiteSpace(c.Get(row));
        if (c.DateGet is not null) return c.DateGet(row) is null;
        if (c.IntGet is not null) return c.IntGet(row) == 0;
        return false;
    }
}
