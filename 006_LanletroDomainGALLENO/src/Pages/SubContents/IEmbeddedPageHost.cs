namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>Embedded 子画面が Embedded ページ全体からの離脱や
/// 親画面の再読込を要求するための親画面インターフェイス。</summary>
public interface IEmbeddedPageHost
{
    /// <summary>現在アクティブな Embedded 子画面に保留中の変更があれば破棄し、
    /// 親タブを閉じて一覧 / 兄妹画面へ戻す。呼び出し側は離脱確認モーダルで
    /// OK された後にのみ本メソッドを呼び出す。</summary>
    Task LeaveCurrentPageAsync();

    /// <summary>Embedded 子画面から「対象レコードが作成/更新/削除された」通知を受け取り、
    /// 親画面がデータを再ロードする経路。子側で親を直接キャストせずに済むよう抽象化する。</summary>
    void RequestOfficeDetailReload();
}
