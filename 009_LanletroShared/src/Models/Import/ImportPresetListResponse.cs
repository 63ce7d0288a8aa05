using System.Collections.Generic;

namespace Lanletro.Shared.Models.Import;

/// <summary>登録済み取込条件（名称）の一覧レスポンス。</summary>
public class ImportPresetListResponse
{
    /// <summary>取込条件一覧。</summary>
    public List<ImportPresetDto> Presets { get; set; } = new();
}
