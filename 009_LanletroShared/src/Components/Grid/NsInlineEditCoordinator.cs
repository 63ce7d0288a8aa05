/*
 * Keeps at most one inline edit open among the grids registered with a coordinator. A grid calls
 * TryBeginEditAsync with a begin callback. Every other grid that is editing is then asked to leave
 * through TryLeaveEditRequestAsync, and begin runs only if all of them close. TryLeaveAllAsync and
 * HasAnyUnsavedEdit act on every registered grid at once.
 */
namespace Lanletro.Shared.Components.Grid;

/// <summary>インライン編集に参加するグリッド（同時に編集できるのは 1 つだけ）。</summary>
public interface INsInlineEditParticipant
{
    bool IsEditing { get; }
    bool HasUnsavedEdit { get; }

    /// <summary>編集の終了を求める。確定か破棄で閉じたら true、利用者が留まったら false。</summary>
    Task<bool> TryLeaveEditRequestAsync();
}

/// <summary>インライン編集の確定要求（編集前の行・編集中の複製・新規か）。</summary>
public sealed class NsInlineEditCommit<TRow>
{
    /// <summary>編集前の行。新規のときは default。</summary>
    public TRow Original { get; init; } = default!;
    public TRow Buffer { get; init; } = default!;
    public bool IsNew { get; init; }
}

/// <summary>確定の結果。失敗時は編集を開いたまま Errors のセルを示す。</summary>
public sealed record NsInlineEditCommitResult(bool Success, IReadOnlyList<NsInlineEditError> Errors)
{
    public static NsInlineEditCommitResult Committed { get; } = new(true, Array.Empty<NsInlineEditError>());
}

/// <summary>
/// 同じ範囲（NsInlineEditScope）のグリッド間で編集を 1 つに保つ。
/// 別のグリッドが編集を始める前に、編集中のグリッドへ終了を求める。
/// </summary>
public sealed class NsInlineEditCoordinator
{
    /// <summary>
    /// Registration order is the order in which editing grids are asked to leave.
    /// </summary>
    private readonly List<INsInlineEditParticipant> _participants = new();

    public void Register(INsInlineEditParticipant participant)
    {
        // A grid registered twice is kept once, so it is asked to leave only once.
        if (!_participants.Contains(participant))
        {
            _participants.Add(participant);
        }
    }

    public void Unregister(INsInlineEditParticipant participant) => _participants.Remove(participant);

    /// <summary>他の参加者の編集を閉じられたときだけ begin を実行する。</summary>
    public async Task<bool> TryBeginEditAsync(INsInlineEditParticipant participant, Func<Task> begin)
    {
        // ToList snapshots the editing grids first, so a grid that registers or unregisters during
        // an awaited leave request does not break the loop. The calling grid is skipped.
        foreach (var other in _participants.Where(p => !ReferenceEquals(p, participant) && p.IsEditing).ToList())
        {
            // The first grid that stays stops the loop. Grids asked before it stay closed, and
            // begin never runs.
            if (!await other.TryLeaveEditRequestAsync())
            {
                return false;
            }
        }

        await begin();
        return true;
    }

    /// <summary>全参加者の編集を閉じる。1 つでも留まったら false。</summary>
    public async Task<bool> TryLeaveAllAsync()
    {
        foreach (var p in _participants.Where(p => p.IsEditing).ToList())
        {
            if (!await p.TryLeaveEditRequestAsync())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Unlike the leave methods, this checks every grid, not only those with IsEditing set.
    /// </summary>
    public bool HasAnyUnsavedEdit() => _participants.Any(p => p.HasUnsavedEdit);
}
