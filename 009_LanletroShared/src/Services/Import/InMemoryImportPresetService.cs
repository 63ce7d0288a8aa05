/*
 * Keeps import presets in a list inside this instance, all owned by one fixed user ID. Saving
 * looks up a preset by master, user and trimmed name and updates it in place if found; otherwise
 * it adds one with a new sequence number. Deleting only flags an entry, and listing filters out
 * flagged entries. Sequence numbers come from one counter shared across all masters and only ever
 * increase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Services.Import;

/// <summary>
/// 取込時の取込条件設定 API の配線前スタブ。保存はセッション内保持(端末間共有なし)。
/// GetPresetsAsync はマスタ単位で有効な設定の一覧を返す。
/// - 削除:論理削除(Deleted)を立て一覧の対象外にする。物理削除は行わない。
/// </summary>
public class InMemoryImportPresetService : IImportPresetService
{
    /// <summary>スタブで使う固定の職員ID。</summary>
    private static readonly UserId StubUserId = UserId.FromRaw("local-user");

    /// <summary>
    /// One stored preset; Seq identifies it for deletion and is returned from saves.
    /// </summary>
    private sealed class PresetEntry
    {
        public UserId UserId { get; set; }
        public string MasterName { get; set; } = string.Empty;
        public int Seq { get; set; }
        public string PresetName { get; set; } = string.Empty;
        public bool IsShared { get; set; }
        public bool Deleted { get; set; }
        public List<ImportPresetDetailDto> Details { get; set; } = new();
    }

    private readonly List<PresetEntry> _presets = new();
    /// <summary>
    /// Starts at 1 and increases with each newly added preset.
    /// </summary>
    private int _nextSeq = 1;

    /// <inheritdoc />
    public Task<ImportPresetListResponse> GetPresetsAsync(string masterName)
    {
        // Details is copied into a new list, so changes the caller makes to it do not alter the
        // stored list.
        var presets = _presets
            .Where(p => p.MasterName == masterName && !p.Deleted)
            .Select(p => new ImportPresetDto
            {
                CreatorUserId = p.UserId.Value ?? "",
                Seq = p.Seq,
                PresetName = p.PresetName,
                IsShared = p.IsShared,
                Details = p.Details.ToList()
            })
            .ToList();
        return Task.FromResult(new ImportPresetListResponse { Presets = presets });
    }

    /// <inheritdoc />
    public Task<int> SavePresetAsync(string masterName, SaveImportPresetRequest request)
    {
        // Names are compared after Trim, so " A " updates the preset named "A". Deleted entries
        // are ignored, so a deleted name can be saved again under a new Seq.
        var existing = _presets.FirstOrDefault(p =>
            p.MasterName == masterName
            && p.UserId == StubUserId
            && p.PresetName == request.PresetName.Trim()
            && !p.Deleted);
        if (existing is not null)
        {
            existing.IsShared = request.IsShared;
            existing.Details = request.Details.ToList();
            return Task.FromResult(existing.Seq);
        }

        // The limit counts only non-deleted presets of this master, so the 100th new one throws;
        // updating an existing preset does not count against it.
        var count = _presets.Count(p => p.MasterName == masterName && p.UserId == StubUserId && !p.Deleted);
        if (count >= 99)
            throw new InvalidOperationException("同一マスタの設定保存上限（99件）に達しています。");

        var seq = _nextSeq++;
        _presets.Add(new PresetEntry
        {
            UserId = StubUserId,
            Seq = seq,
            MasterName = masterName,
            PresetName = request.PresetName.Trim(),
            IsShared = request.IsShared,
            Details = request.Details.ToList()
        });
        return Task.FromResult(seq);
    }

    /// <inheritdoc />
    public Task DeletePresetAsync(string masterName, int seq)
    {
        // An unknown or already deleted seq is a silent no-op.
        var entry = _presets.FirstOrDefault(p =>
            p.MasterName == masterName && p.Seq == seq && p.UserId == StubUserId && !p.Deleted);
        if (entry is not null)
            entry.Deleted = true;
        return Task.CompletedTask;
    }
}
