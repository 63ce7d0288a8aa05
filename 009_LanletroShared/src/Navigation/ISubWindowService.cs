namespace Lanletro.Shared.Navigation;

/// <summary>
/// 子画面ウィンドウの管理サービスインターフェース
/// </summary>
public interface ISubWindowService
{
    /// <summary>
    /// 子画面ウィンドウを開く
    /// </summary>
    /// <param name="pageType">表示するページ（Page型）</param>
    /// <param name="layoutType">使用するレイアウト（LayoutComponentBase型、省略時はSubWindowLayout）</param>
    /// <param name="parameters">ページに渡すパラメータ</param>
    /// <param name="title">ウィンドウタイトル（省略時はデフォルト）</param>
    /// <param name="sizeRatio">デスクトップに対する比率（0.1～1.0、省略時は 0.8）</param>
    /// <param name="singleInstanceKey">単数起動キー（null の場合は単数起動なし）。同一キーのウィンドウが存在する場合はアクティブ化して返す</param>
    /// <param name="width">ウィンドウ幅（ピクセル、省略時は sizeRatio に基づく）</param>
    /// <param name="height">ウィンドウ高さ（ピクセル、省略時は sizeRatio に基づく）</param>
    /// <param name="ownerless">オーナーレス起動フラグ。true の場合カスケード追従をスキップし、画面中央に配置する</param>
    /// <param name="ownerWindowId">起動元ウィンドウのID。指定された場合、そのウィンドウに追従する。null の場合は現在のアクティブウィンドウに追従</param>
    /// <param name="clientWidth">コンテンツ実描画幅（ピクセル）。指定した場合 width には clientWidth + ウィンドウ枠幅 が自動計算される</param>
    /// <param name="clientHeight">コンテンツ実描画高さ（ピクセル）。指定した場合 height には clientHeight + 枠＋タイトルバー高さ が自動計算される</param>
    /// <returns>起動結果（<see cref="SubWindowOpenOutcome.Opened"/> または <see cref="SubWindowOpenOutcome.Reactivated"/>）</returns>
    SubWindowOpenOutcome OpenWindow(Type pageType, Type? layoutType = null, Dictionary<string, object?>? parameters = null, string? title = null, double? sizeRatio = null, string? singleInstanceKey = null, double? width = null, double? height = null, bool ownerless = false, Guid? ownerWindowId = null, double? clientWidth = null, double? clientHeight = null);

    /// <summary>
    /// 現在のウィンドウを閉じる
    /// </summary>
    void CloseCurrentWindow();

    /// <summary>
    /// 指定したウィンドウを閉じる
    /// </summary>
    /// <param name="windowId">ウィンドウID</param>
    void CloseWindow(Guid windowId);

    /// <summary>
    /// 条件に一致するウィンドウを一括クローズする（アクティブウィンドウ含む全対象）。
    /// ウィンドウ持ち越し方式の画面遷移で、遷移元ページに対応する子画面・ダイアログをまとめて閉じるために使う。
    /// <paramref name="pageTypeMatches"/> は各ウィンドウのページ型を受け取り、true を返したものがクローズ対象。
    /// </summary>
    /// <param name="pageTypeMatches">ページ型でマッチング判定する述語。型一致（<c>pt == typeof(X)</c>）と、
    /// 派生名前空間一致（<c>pt?.Namespace?.StartsWith("...Foo.")</c>）の両パターンを呼び出し側で表現する。</param>
    void CloseWindowsWhere(Func<Type?, bool> pageTypeMatches);

    /// <summary>
    /// 指定したウィンドウのタイトルを更新する
    /// </summary>
    /// <param name="windowId">ウィンドウID</param>
    /// <param name="title">新しいタイトル</param>
    void UpdateWindowTitle(Guid windowId, string title);

    /// <summary>
    /// 指定したウィンドウのSingleInstanceKeyを更新する
    /// </summary>
    /// <param name="windowId">ウィンドウID</param>
    /// <param name="newKey">新しいSingleInstanceKey（null で解除）</param>
    void UpdateSingleInstanceKey(Guid windowId, string? newKey);

    /// <summary>
    /// 指定したSingleInstanceKeyを持つウィンドウのパラメータを更新する
    /// </summary>
    /// <param name="singleInstanceKey">対象ウィンドウのSingleInstanceKey</param>
    /// <param name="parameters">新しいパラメータ</param>
    void RefreshWindowParameters(string singleInstanceKey, Dictionary<string, object?>? parameters);

    /// <summary>
    /// 指定した SingleInstanceKey のウィンドウを closeReply なしで閉じる
    /// </summary>
    /// <param name="singleInstanceKey">単数起動キー</param>
    void CloseWindowByKey(string singleInstanceKey);

    /// <summary>
    /// IsShuttingDown が true かどうか（アプリ終了処理中）
    /// </summary>
    bool IsShuttingDown { get; }

    /// <summary>
    /// アプリ終了処理を開始する。
    /// </summary>
    void BeginShutdown();

    /// <summary>
    /// 指定したウィンドウのクローズハンドラを登録する
    /// </summary>
    /// <param name="windowId">ウィンドウID</param>
    /// <param name="handler">クローズハンドラ</param>
    void RegisterCloseHandler(Guid windowId, ISubWindowCloseHandler handler);

    /// <summary>
    /// 指定したウィンドウのクローズハンドラを登録解除する
    /// </summary>
    /// <param name="windowId">ウィンドウID</param>
    void UnregisterCloseHandler(Guid windowId);

    /// <summary>
    /// 親ウィンドウ→子ウィンドウの所属関係を登録する。
    /// </summary>
    /// <param name="parentId">親ウィンドウの ID</param>
    /// <param name="childId">子ウィンドウの ID</param>
    void RegisterChildWindow(Guid parentId, Guid childId);
}
