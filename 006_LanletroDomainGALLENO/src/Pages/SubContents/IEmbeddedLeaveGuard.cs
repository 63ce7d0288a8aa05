namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>Embedded 子画面が削除等の意図的な遷移の前に
/// 離脱確認を求めるための契約。</summary>
public interface IEmbeddedLeaveGuard
{
    /// <summary>離脱確認モーダルを表示し、ユーザーが OK を選んだら
    /// `true`、キャンセルなら `false` を返す。
    /// 子側は戻り値 `true` のとき意図的な遷移を継続する。</summary>
    Task<bool> ConfirmLeaveAsync();
}
