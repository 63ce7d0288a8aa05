using System.Collections.Generic;
using Lanletro.Domain.GALLENO.Services;

namespace Lanletro.Domain.GALLENO.Components.MasterList;

/// <summary>
/// 保存の結果。創建・更新・削除の件数に加え、復原候補も保持する。
/// </summary>
public readonly record struct GallenoMasterSaveResult(
    int Created,
    int Updated,
    int Deleted,
    IReadOnlyList<GallenoMasterRestoredEntry>? Restored = null
);
