/*
 * Keeps display-item presets per (programId, listId) pair, all under one lock. New presets are
 * numbered from a single counter shared by every screen. GetAsync returns deep copies and
 * SaveAsync copies the incoming details, so changes on either side never reach the other's
 * objects. A screen is created empty the first time any method touches it.
 */
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Services.SpreadItem;

/// <summary>
/// 表示項目設定の InMemory 実装（SkipLogin 用）。画面（PGM + 一覧 ID）ごとにプリセットを保持し、
/// 保存内容はプロセス内でだけ生きる。返す値は写しなので、呼出側が変えても保持内容は変わらない。
/// </summary>
public class InMemorySpreadItemSettingService : ISpreadItemSettingService
{
    private readonly Dictionary<(string ProgramId, string ListId), List<SpreadPresetDto>> _screens = new();
    private readonly object _gate = new();
    /// <summary>
    /// Shared across screens, so Seq values are unique process-wide: one new preset saved on screen
    /// A and then one on screen B get 1 and 2.
    /// </summary>
    private int _nextSeq = 1;

    public Task<SpreadItemSettingData> GetAsync(string programId, string listId)
    {
        lock (_gate)
            return Task.FromResult(new SpreadItemSettingData { Presets = [.. Presets(programId, listId).Select(Copy)] });
    }

    /// <summary>削除 SEQ を消し、Seq 0 は新規採番、ほかは上書きする。適用中は要求の IsApplied に従う。</summary>
    public Task SaveAsync(string programId, string listId, SpreadItemSaveRequest request)
    {
        lock (_gate)
        {
            var presets = Presets(programId, listId);
            // Deletions run first, so a Seq listed both as deleted and in Presets finds no match
            // below and is re-added under a new number.
            presets.RemoveAll(p => request.DeletedSeqs.Contains(p.Seq));
            // Clears every applied flag first. Afterwards only presets that the request marks
            // IsApplied are applied, and presets missing from the request lose their flag.
            presets.ForEach(p => p.IsApplied = false);
            foreach (var saved in request.Presets)
            {
                // A Seq of 0 or less, or one not found, adds a new preset with the next counter
                // value; the request's own Seq is not kept.
                var preset = saved.Seq > 0 ? presets.FirstOrDefault(p => p.Seq == saved.Seq) : null;
                if (preset is null) presets.Add(preset = new SpreadPresetDto { Seq = _nextSeq++ });
                preset.Name = saved.Name;
                preset.IsApplied = saved.IsApplied;
                preset.Details = [.. saved.Details.Select(Copy)];
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>seq 0 は標準（どのプリセットも適用しない）。</summary>
    public Task SetAppliedAsync(string programId, string listId, int seq)
    {
        lock (_gate)
            Presets(programId, listId).ForEach(p => p.IsApplied = p.Seq == seq);
        return Task.CompletedTask;
    }

    public Task DeletePresetAsync(string programId, string listId, int seq)
    {
        lock (_gate)
            Presets(programId, listId).RemoveAll(p => p.Seq == seq);
        return Task.CompletedTask;
    }

    public Task RenamePresetAsync(string programId, string listId, int seq, string name)
    {
        lock (_gate)
        {
            // An unknown seq is ignored without error.
            if (Presets(programId, listId).FirstOrDefault(p => p.Seq == seq) is { } preset)
                preset.Name = name;
        }
        return Task.CompletedTask;
    }

    private List<SpreadPresetDto> Presets(string programId, string listId)
        => _screens.TryGetValue((programId, listId), out var presets) ? presets : _screens[(programId, listId)] = [];

    /// <summary>
    /// Details are copied too, so the result shares no list with the stored preset.
    /// </summary>
    private static SpreadPresetDto Copy(SpreadPresetDto p) => new()
    {
        Seq = p.Seq, Name = p.Name, IsApplied = p.IsApplied, IsDefault = p.IsDefault, Details = [.. p.Details.Select(Copy)],
    };

    private static SpreadPresetDetailDto Copy(SpreadPresetDetailDto d) => new()
    {
        ItemId = d.ItemId, SortOrder = d.SortOrder, IsChecked = d.IsChecked,
    };
}
