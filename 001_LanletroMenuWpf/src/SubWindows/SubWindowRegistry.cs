/*
 * Keeps the bookkeeping for open sub windows in one list, ordered front to back and keyed by a
 * Guid per window. Each entry holds the page type, an optional single-instance key, a close
 * handler, child window IDs and two close-confirmation flags. The confirmation methods form a
 * cycle. HandlerToAsk decides whether a close must be asked about, TryStartConfirm stops the same
 * window being asked twice, and EndConfirm or ConfirmClose records the answer so the repeated
 * close can pass. Remove hands back the handler and the children so the caller can finish the
 * close.
 */
using Lanletro.Shared.Navigation;

namespace Lanletro.Menu.Wpf.SubWindows;

/// <summary>
/// 開いているサブウィンドウの台帳（ID・ページ型・単数起動キー・クローズハンドラ・子ウィンドウ・前面順）。
/// </summary>
/// <typeparam name="TWindow">
/// ウィンドウの型。Windows 固有の型へ依存させないためジェネリック化している。
/// </typeparam>
public sealed class SubWindowRegistry<TWindow> where TWindow : class
{
    /// <summary>
    /// One record per open window. Key and Handler can change after opening. Confirming marks a
    /// close question in progress, and CloseConfirmed lets the next close pass without asking.
    /// Children holds the IDs of windows that belong to this one.
    /// </summary>
    private sealed class Entry(Guid id, TWindow window, Type pageType, string? key)
    {
        public Guid Id { get; } = id;
        public TWindow Window { get; } = window;
        public Type PageType { get; } = pageType;
        public string? Key { get; set; } = key;
        public ISubWindowCloseHandler? Handler { get; set; }
        public List<Guid> Children { get; } = [];
        public bool Confirming { get; set; }
        public bool CloseConfirmed { get; set; }
    }

    /// <summary>Front to back: the most recently activated window comes first.</summary>
    private readonly List<Entry> _entries = [];

    /// <summary>アプリの終了処理中。以後はクローズハンドラに確認しない。</summary>
    public bool IsShuttingDown { get; set; }

    /// <summary>開いているウィンドウ（前面から順）。</summary>
    public IEnumerable<TWindow> FrontToBack => _entries.Select(e => e.Window).ToList();

    /// <summary>
    /// Inserting at index 0 puts a new window ahead of all others until another one is activated.
    /// </summary>
    public void Add(Guid id, TWindow window, Type pageType, string? singleInstanceKey)
        => _entries.Insert(0, new Entry(id, window, pageType, singleInstanceKey));

    public TWindow? Find(Guid id) => Get(id)?.Window;

    /// <summary>単数起動キーが一致するウィンドウ。</summary>
    public (Guid Id, TWindow Window)? FindByKey(string singleInstanceKey)
        => _entries.FirstOrDefault(e => e.Key == singleInstanceKey) is { } e ? (e.Id, e.Window) : null;

    /// <summary>ページ型が一致するウィンドウの ID。</summary>
    public IReadOnlyList<Guid> Where(Func<Type?, bool> pageTypeMatches)
        => _entries.Where(e => pageTypeMatches(e.PageType)).Select(e => e.Id).ToList();

    /// <summary>
    /// Moving the entry to the front keeps the front-to-back order. Because FindByKey takes the
    /// first match, the most recently activated window wins when two entries share a key.
    /// </summary>
    public void MarkActivated(Guid id)
    {
        if (Get(id) is not { } entry) return;
        _entries.Remove(entry);
        _entries.Insert(0, entry);
    }

    public void SetKey(Guid id, string? singleInstanceKey)
    {
        if (Get(id) is { } entry) entry.Key = singleInstanceKey;
    }

    public void SetHandler(Guid id, ISubWindowCloseHandler? handler)
    {
        if (Get(id) is { } entry) entry.Handler = handler;
    }

    public void AddChild(Guid parentId, Guid childId)
    {
        // A child ID is stored only once, however often it is registered. If the parent is not
        // registered, nothing is recorded.
        if (Get(parentId) is { } parent && !parent.Children.Contains(childId)) parent.Children.Add(childId);
    }

    /// <summary>
    /// 閉じる前に確認するハンドラ。登録が無い、閉じることが確定済み、終了処理中なら null（そのまま閉じてよい）。
    /// </summary>
    public ISubWindowCloseHandler? HandlerToAsk(Guid id)
        => IsShuttingDown || Get(id) is not { CloseConfirmed: false } entry ? null : entry.Handler;

    /// <summary>確認を始める。既に確認中なら false（二重に確認しない）。</summary>
    public bool TryStartConfirm(Guid id)
    {
        // Returns false both for an unknown ID and for a window whose confirmation is already
        // running.
        if (Get(id) is not { Confirming: false } entry) return false;
        entry.Confirming = true;
        return true;
    }

    /// <summary>確認を終える。<paramref name="confirmed"/> なら次の閉じ要求は確認なしで通す。</summary>
    public void EndConfirm(Guid id, bool confirmed)
    {
        if (Get(id) is not { } entry) return;
        entry.Confirming = false;
        // A false answer clears CloseConfirmed, so a refused close is asked about again the next
        // time.
        entry.CloseConfirmed = confirmed;
    }

    /// <summary>確認なしで閉じてよい印を付ける（キー指定・一括クローズ・親と一緒に閉じる場合）。</summary>
    public void ConfirmClose(Guid id) => EndConfirm(id, true);

    /// <summary>閉じたウィンドウを外し、そのクローズハンドラと子ウィンドウを返す。</summary>
    public (ISubWindowCloseHandler? Handler, IReadOnlyList<Guid> Children) Remove(Guid id)
    {
        if (Get(id) is not { } entry) return (null, []);
        _entries.Remove(entry);
        // The entry's own Children list is returned; it can no longer be reached through the
        // registry.
        return (entry.Handler, entry.Children);
    }

    /// <summary>
    /// A linear search; an unknown ID gives null, which turns each ID-taking method here into a
    /// no-op or an empty result.
    /// </summary>
    private Entry? Get(Guid id) => _entries.FirstOrDefault(e => e.Id == id);
}
