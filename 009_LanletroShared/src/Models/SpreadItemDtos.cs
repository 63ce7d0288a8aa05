/*
 * Data shapes for a list screen's column settings. They cover a catalog of available columns,
 * saved presets with per-column order and visibility, and a save request that carries changed
 * presets plus the sequence numbers to delete.
 */
namespace Lanletro.Shared.Models;

/// <summary>一覧の表示項目カタログの 1 項目（列）。CategoryId と CategoryName が揃えばフォルダにまとめる。</summary>
public class SpreadCatalogItemDto
{
    public string ItemId { get; set; } = "";
    public string Name { get; set; } = "";
    public string? FieldName { get; set; }
    public string? CategoryId { get; set; }
    public string? CategoryName { get; set; }
    /// <summary>
    /// Orders columns in the catalog; each preset keeps its own order in
    /// SpreadPresetDetailDto.SortOrder.
    /// </summary>
    public int SortOrder { get; set; }
    public bool IsChecked { get; set; }

    /// <summary>並べ替え・非表示にできない固定列。</summary>
    public bool IsStatic { get; set; }
}

/// <summary>保存済みの表示項目プリセット。</summary>
public class SpreadPresetDto
{
    public int Seq { get; set; }
    public string Name { get; set; } = "";
    public bool IsApplied { get; set; }
    /// <summary>
    /// IsApplied and IsDefault are separate flags. The save DTO carries IsApplied but has no
    /// IsDefault.
    /// </summary>
    public bool IsDefault { get; set; }
    public IReadOnlyList<SpreadPresetDetailDto> Details { get; set; } = [];
}

/// <summary>プリセット内の 1 項目の並び順と表示有無。</summary>
public class SpreadPresetDetailDto
{
    /// <summary>
    /// Identifies the column by the catalog's ItemId.
    /// </summary>
    public string ItemId { get; set; } = "";
    public int SortOrder { get; set; }
    public bool IsChecked { get; set; }
}

/// <summary>画面（PGM + 一覧 ID）の表示項目設定。</summary>
public class SpreadItemSettingData
{
    public IReadOnlyList<SpreadPresetDto> Presets { get; set; } = [];
}

/// <summary>表示項目設定の保存要求（保存するプリセットと削除した SEQ）。</summary>
public class SpreadItemSaveRequest
{
    public IReadOnlyList<SpreadPresetSaveDto> Presets { get; set; } = [];
    /// <summary>
    /// Sequence numbers of presets removed in the dialog.
    /// </summary>
    public IReadOnlyList<int> DeletedSeqs { get; set; } = [];
}

/// <summary>保存するプリセット 1 件。Seq が 0 のものは新規。</summary>
public class SpreadPresetSaveDto
{
    public int Seq { get; set; }
    public string Name { get; set; } = "";
    public bool IsApplied { get; set; }
    public IReadOnlyList<SpreadPresetDetailDto> Details { get; set; } = [];
}
