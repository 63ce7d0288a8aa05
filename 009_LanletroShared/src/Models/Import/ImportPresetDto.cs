using System.Collections.Generic;

namespace Lanletro.Shared.Models.Import;

/// <summary>取込条件（名称）。</summary>
public class ImportPresetDto
{
    /// <summary>識別キー（新規は <c>0</c>）。</summary>
    public int Seq { get; set; }

    /// <summary>作成者のユーザー ID。</summary>
    public string CreatorUserId { get; set; } = string.Empty;

    /// <summary><c>true</c> なら共有用、<c>false</c> なら専用。</summary>
    public bool IsShared { get; set; }

    /// <summary>取込条件名。</summary>
    public string PresetName { get; set; } = string.Empty;

    /// <summary>定義明細。</summary>
    public List<ImportPresetDetailDto> Details { get; set; } = new();
}
