/*
 * Specifies one grid column: its ID and titles, typed getter and setter pairs, display and export
 * text, select options, and editing rules. Which getter pair is filled decides how the column
 * edits and how its emptiness is checked. A small context object carries the row and whether it is
 * new into the per-row editability check.
 */
using Lanletro.Shared.Enums;
using Lanletro.Shared.Inputs;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// NsSpreadDataGrid の 1 列の仕様。列定義コンポーネント（NsGridTextColumn など）が
/// <see cref="NsGridColumns"/> で作り、グリッドへ登録する。
/// 編集の型は設定された取得・反映の組（文字列 / 整数 / 日付）で決まる。
/// </summary>
public sealed class NsGridColumn<TRow>
{
    /// <summary>列の項目 ID（列順・表示項目設定のキー）。</summary>
    public string ItemId { get; init; } = "";
    public string Title { get; init; } = "";
    /// <summary>エラー/警告メッセージに使うフィールド名。</summary>
    public string FieldName { get; init; } = "";

    /// <summary>
    /// String pair. The required check reads Get first, then DateGet, then IntGet, so only one pair
    /// should be filled.
    /// </summary>
    public Func<TRow, string>? Get { get; init; }
    public Action<TRow, string>? Set { get; init; }
    public Func<TRow, int>? IntGet { get; init; }
    public Action<TRow, int>? IntSet { get; init; }
    public Func<TRow, DateTime?>? DateGet { get; init; }
    public Action<TRow, DateTime?>? DateSet { get; init; }

    /// <summary>セルの表示文字（ExportUsesDisplay の列はエクスポートもこれを使う）。</summary>
    public Func<TRow, string> Display { get; init; } = _ => "";

    /// <summary>整数 Select 列の行ごとの選択肢。</summary>
    public Func<TRow, IReadOnlyList<NsGridIntOption>>? IntSelectOptions { get; init; }
    /// <summary>文字列 Select 列の選択肢（読むたびに最新を返す）。</summary>
    public Func<IReadOnlyList<string>>? SelectItemsProvider { get; init; }
    /// <summary>
    /// May be null even for string select columns. Display already applies the label, falling back
    /// to the raw value.
    /// </summary>
    public Func<string, string>? SelectToLabel { get; init; }
    public IReadOnlyDictionary<string, string>? SelectKeyShortcuts { get; init; }
    /// <summary>インライン編集で検索付き（NsCombo）にするか。</summary>
    public bool SelectSearchable { get; init; }

    public NsGridAlign Align { get; init; }
    public string CssClass { get; init; } = "";
    public ImeMode ImeMode { get; init; }
    public NsInputFilter? InputFilter { get; init; }
    /// <summary>
    /// Set only by the Yen builder method.
    /// </summary>
    public int? IntegerDigits { get; init; }
    public NsTextLengthMode LengthMode { get; init; }
    /// <summary>
    /// Null means no length limit is given for the column.
    /// </summary>
    public int? MaxLength { get; init; }
    public bool Required { get; init; }
    public Func<TRow, object?>? SortBy { get; init; }
    public string? Tooltip { get; init; }
    /// <summary>固定列（表示項目設定でチェック・移動とも変更不可）。</summary>
    public bool IsStatic { get; init; }
    /// <summary>行ごとの編集可否。null は常に編集可。</summary>
    public Func<NsGridEditContext<TRow>, bool>? EditableWhen { get; init; }

    // 列定義コンポーネントの共通パラメータ（NsGridColumnDefinitionBase が登録前に写す）。
    public string? HelpKey { get; set; }
    public string? HelpPage { get; set; }
    /// <summary>エクスポートで表示文字の代わりに書く分割値。</summary>
    public IReadOnlyList<NsGridExportPart<TRow>>? ExportParts { get; set; }
    /// <summary>エクスポートでコード値でなく表示文字を書くか。</summary>
    public bool ExportUsesDisplay { get; set; }

    /// <summary>
    /// Null EditableWhen makes every row editable.
    /// </summary>
    public bool Editable(NsGridEditContext<TRow> context) => EditableWhen?.Invoke(context) ?? true;
}

/// <summary>編集可否の判定に渡す文脈（編集中の行と新規かどうか）。</summary>
public sealed class NsGridEditContext<TRow>
{
    /// <summary>
    /// Initialised with default!, so Row must be set when the context is created.
    /// </summary>
    public TRow Row { get; init; } = default!;
    public bool IsNew { get; init; }
}
