using System.Collections.Generic;

namespace Lanletro.Shared.Models.Import;

/// <summary>取込条件の保存リクエスト。</summary>
public class SaveImportPresetRequest
{
    /// <summary>取込条件名。</summary>
    public string PresetName { get; set; } = string.Empty;

    /// <summary><c>true</c> なら共有用、<c>false</c> なら専用。</summary>
    public bool IsShared { get; set; }

    /// <summary>定義明細。</summary>
    public List<ImportPresetDetailDto> Details { get; set; } = new();
}
