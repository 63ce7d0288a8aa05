namespace Lanletro.Shared.Context;

/// <summary>
/// <see cref="GallenoJgywrkMstSelectControl"/> の事業所保存後に、<see cref="ISelectedGallenoSeqService"/> の内容と候補リストを同じ値へそろえるヘルパー。
/// 保存で渡した事業所シーケンスと現在の選択が一致する場合だけ <see cref="ISelectedGallenoSeqService.SetSelectedGallenoSeq"/> を呼ぶ。
/// 他事業所が先に確定していた場合は何もしない。
/// </summary>
public static class SelectedOfficeSync
{
	/// <summary>
	/// 保存済みの事業所に合わせて選択サービスを更新する。
	/// 現在の選択シーケンスが <paramref name="savedSeq"/> と一致するときだけ更新する（他事業所の確定を上書きしない）。
	/// </summary>
	/// <param name="selected">全ページ共有の選択状態サービス。</param>
	/// <param name="savedSeq">保存に使った GALLENO_SEQ。</param>
	/// <param name="code">選択候補行の事業所コード（<see cref="ISelectedGallenoSeqService.SetSelectedGallenoSeq"/> の引数）。</param>
	/// <param name="name">同上・事業所名。</param>
	/// <returns>
	/// 更新した場合は true。
	/// <paramref name="savedSeq"/> が null のとき、または現在の選択が <paramref name="savedSeq"/> と異なるときは false。
	/// </returns>
	public static bool ApplySavedOffice(
		ISelectedGallenoSeqService selected,
		int? savedSeq,
		string? code,
		string? name)
	{
		ArgumentNullException.ThrowIfNull(selected);

		if (savedSeq is null)
		{
			return false;
		}

		// Another office selected since the save is left untouched rather than overwritten.
		if (selected.SelectedGallenoSeq != savedSeq)
		{
			return false;
		}

		// The argument order is name then code, unlike this method's own parameters.
		selected.SetSelectedGallenoSeq(savedSeq, name, code);
		return true;
	}
}
