using System.Collections.Generic;

namespace Lanletro.Shared.Services.DomainMenu;

/// <summary>
/// 起動時にナビ / lifecycle / ページ直叩きの全てから読む非表示メニューの単一事実源。
/// 該当業務に実装が入ったら <see cref="HiddenMenuIds"/> から削除すればナビ表示と
/// デバッグルータ登録が同時に復活する。
/// </summary>
public static class UnimplementedMenuPolicy
{
    /// <summary>現在メニュー非表示となっているページ識別子。</summary>
    private static readonly HashSet<string> HiddenMenuIds = new(StringComparer.Ordinal) { "KJN_NSK014" };

    /// <summary>
    /// Null or empty IDs are never hidden; matching is ordinal, so case must match exactly.
    /// </summary>
    public static bool IsHidden(string menuId)
        => !string.IsNullOrEmpty(menuId) && HiddenMenuIds.Contains(menuId);

    /// <summary>全非表示 ID（監査ログ用）。</summary>
    public static IReadOnlyCollection<string> All => HiddenMenuIds;
}
