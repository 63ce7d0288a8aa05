namespace Lanletro.Shared.Context;

/// <summary>
/// サイドメニューの折りたたみ状態を保持する最小コントローラ。
/// UI が利用する IsCollapsed と Toggle のみ。
/// </summary>
public sealed class SideMenuCollapseState
{
	private string? _domainId;

	/// <summary>サイドメニューが折りたたみ表示なら true。</summary>
	public bool IsCollapsed { get; private set; }

	/// <summary>折りたたみ／展開を切り替える。</summary>
	public void Toggle() => IsCollapsed = !IsCollapsed;

	/// <summary>
	/// ドメインが代わったら展開へ戻す。
	/// 同じドメインのままなら状態を維持する。
	/// </summary>
	public void SyncDomain(string? domainId)
	{
		// Comparison ignores case, so "HR" and "hr" keep the current state; two nulls also count
		// as the same domain.
		if (string.Equals(_domainId, domainId, StringComparison.OrdinalIgnoreCase))
		{
			return;
		}

		_domainId = domainId;
		// Any real domain change always reopens the menu, whatever the user chose before.
		IsCollapsed = false;
	}
}

/// <summary>Scoped なサイドメニュー状態サービス。折りたたみ状態の実装を提供する。</summary>
public class SideMenuStateService : ISideMenuStateService
{
	/// <summary>
	/// One state object per service instance, so the collapse state lives as long as the scoped
	/// service.
	/// </summary>
	private readonly SideMenuCollapseState _state = new();

	/// <summary>機能リスト部分を折りたたんだ状態なら true。展開中なら false。</summary>
	public bool IsCollapsed => _state.IsCollapsed;

	/// <summary>折りたたみ状態を反転させる。IsCollapsed が false なら true に、true なら false に変更する。</summary>
	public void Toggle() => _state.Toggle();

	/// <summary>
	/// ドメインが代わったら展開へ戻す。
	/// 同じドメインのままなら状態を維持する。
	/// </summary>
	public void SyncDomain(string? domainId) => _state.SyncDomain(domainId);
}
