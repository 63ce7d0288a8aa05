namespace Lanletro.Shared.Help;

/// <summary>
/// ページ単位のヘルプデータ（表示中ページの追従とキャッシュ）。
/// </summary>
public interface IHelpService
{
    /// <summary>表示中のページ ID（ドメインプレフィックスなし）。</summary>
    string? CurrentPageId { get; }

    /// <summary>ページ切替・読込完了で発火。</summary>
    event Action? OnStateChanged;

    bool IsLoaded(string pageId);

    /// <summary>ページ × Key の登録データ。無ければ null。</summary>
    HelpEntry? TryGet(string pageId, string helpKey);

    /// <summary>ページのヘルプを読み込む。force で再取得。</summary>
    Task LoadAsync(string pageId, bool force = false);
}
