/*
 * Holds the side menu's collapsed flag, flipped by Toggle and reset per domain.
 */
namespace Lanletro.Shared.Context;

/// <summary>
/// サイドメニューの折りたたみ状態。
/// </summary>
public interface ISideMenuStateService
{
    bool IsCollapsed { get; }

    void Toggle();

    /// <summary>ドメインが代わったら展開へ戻す。</summary>
    void SyncDomain(string? domainId);
}
