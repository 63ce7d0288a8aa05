namespace Lanletro.Shared.Navigation;

/// <summary>
/// サブウィンドウを閉じる際の確認判定フック。
///
/// 閉じるボタンを配置するコンポーネント自身が本インターフェースを実装し、
/// 閉じてよいかの判定と、閉じた後の処理を提供する。
/// </summary>
public interface ISubWindowCloseHandler
{
    /// <summary>
    /// 確認が必要なら確認ダイアログを表示し、閉じてよい場合に true を返す。
    /// </summary>
    Task<bool> CanCloseAsync();

    /// <summary>
    /// 閉じることが確定した後に呼ばれる（任意）。
    /// </summary>
    void OnClosed() { }
}
