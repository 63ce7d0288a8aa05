/*
 * Enums for menu layout, for the office selection system and its confirmation method, and for bulk
 * edit input style.
 */
namespace Lanletro.Shared.Enums;

/// <summary>メニューの並べ方。</summary>
public enum MenuLayoutPattern
{
    /// <summary>
    /// Default is the zero value, so an unset MenuLayoutPattern uses it.
    /// </summary>
    Default,
    Grid,
    Columns,
    FlexWrap,
    AlignedGrid,
    AlignedGridColumns,
}

/// <summary>事業所選択の仕組み（旧システム／次世代）。</summary>
public enum OfficeSelectSystem
{
    Legacy,
    Migration,
}

/// <summary>事業所選択を確定する方法。</summary>
public enum OfficeSelectConfirmMethod
{
    Button,
    Immediate,
}

/// <summary>一括編集の入力方式。</summary>
public enum NsBulkEditMode
{
    /// <summary>表示用セルの上に入力欄を重ねる（既定値）。</summary>
    Facade,
    /// <summary>セルごとに入力欄を置く。</summary>
    Cell,
}
