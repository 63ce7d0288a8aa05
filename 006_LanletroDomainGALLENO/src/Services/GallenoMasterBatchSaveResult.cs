namespace Lanletro.Domain.GALLENO.Services;

/// <summary>マスター一括保存の結果（追加・更新・削除・据置の件数と、復元された参照の一覧）。</summary>
public sealed record GallenoMasterBatchSaveResult(
    int Created,
    int Updated,
    int Deleted,
    int Skipped,
    IReadOnlyList<GallenoMasterRestoredEntry> Restored);

/// <summary>保存で復元された参照 1 種類分（表示名と件数）。</summary>
public sealed record GallenoMasterRestoredEntry(string Label, int Count);
