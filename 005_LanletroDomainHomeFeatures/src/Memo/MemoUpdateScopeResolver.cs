/*
 * Picks the scope choices, the default scope and the message for the update dialog, based on what
 * changed in a repeating memo.
 */
namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>繰返しメモ更新時のスコープ選択ダイアログの内容。</summary>
public sealed record MemoUpdateScopePresentation(string Description, IReadOnlyList<MemoUpdateScopeType> AllowedScopes, MemoUpdateScopeType DefaultScope);

/// <summary>
/// 変更内容から、繰返しメモ更新で選べるスコープを決める。
/// 繰返しの変更は 1 回分だけには適用できないので「この予定のみ」を除き、
/// 初回の予定では「以降の予定」が「すべての予定」と同じになるので除く（削除の選択肢と同じ）。
/// </summary>
public static class MemoUpdateScopeResolver
{
    public static MemoUpdateScopePresentation Resolve(
        bool isRepeatPatternChanged,
        bool isDateChanged,
        bool isCategoryChanged,
        bool isTargetOccurrenceFirst,
        bool shouldShowAnchorShiftMessage)
    {
        var scopes = new List<MemoUpdateScopeType> { MemoUpdateScopeType.Single, MemoUpdateScopeType.Future, MemoUpdateScopeType.All };
        if (isRepeatPatternChanged) scopes.Remove(MemoUpdateScopeType.Single);
        if (isTargetOccurrenceFirst) scopes.Remove(MemoUpdateScopeType.Future);

        var description = "繰り返しメモです。どの予定を更新しますか？";
        if (isDateChanged || isCategoryChanged)
            description += "\n「すべての予定」を選ぶと、過去の予定も変わります。";
        if (shouldShowAnchorShiftMessage)
            description += "\n開始日が繰り返しの開始日より前のため、繰り返しの開始日もこの日に変わります。";
        // The default is the first scope left in the list. If nothing is removed it is Single, a
        // changed pattern gives Future, and a changed pattern on the first occurrence leaves only
        // All. All is never removed, so the list is never empty.
        return new MemoUpdateScopePresentation(description, scopes, scopes[0]);
    }
}
