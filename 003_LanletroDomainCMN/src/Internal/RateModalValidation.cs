/*
 * Holds the validation state for the rate modal: the cells to mark, the message list and an
 * optional start error. Set replaces all of it at once and notifies through OnChanged, and Reset
 * empties it and detaches both delegates.
 */
namespace Lanletro.Domain.CMN.Internal;
/// <summary>
/// 料率モーダルの入力チェック結果。
///
/// セル単位のエラー、メッセージ、入力開始エラーを保持する。
/// </summary>
public sealed class RateModalValidation
{
    /// <summary>KonenRate 欄のセルキー。</summary>
    public const string CellKonenRate = "KonenRate";

    public HashSet<string> ErrorCells { get; } = new();
    public List<string> Messages { get; } = new();
    public string? StartError { get; private set; }

    /// <summary>入力開始エラーを列挙形式で返す。未設定なら null。</summary>
    public IEnumerable<string>? StartErrorTexts
        => StartError is null ? null : new[] { StartError };

    /// <summary>エラー状態を置き換えた時に呼ぶ再描画通知。</summary>
    public Action? OnChanged { get; set; }

    /// <summary>日付の不正有無を非同期で判定するデリゲート。</summary>
    public Func<Task<bool>>? HasInvalidDatesAsync { get; set; }
    /// <summary>
    /// Only messages count here, so cells marked without any message, or a StartError alone, do not
    /// make HasErrors true.
    /// </summary>
    public bool HasErrors => Messages.Count > 0;
    public bool IsError(string cellKey) => ErrorCells.Contains(cellKey);

    /// <summary>エラー状態を置き換える。</summary>
    public void Set(IEnumerable<string> cells, IEnumerable<string> messages, string? startError = null)
    {
        ErrorCells.Clear();
        // Set replaces the old state rather than merging, and fires OnChanged only after all three
        // parts are updated.
        foreach (var c in cells) ErrorCells.Add(c);
        Messages.Clear();
        Messages.AddRange(messages);
        StartError = startError;
        OnChanged?.Invoke();
    }

    /// <summary>入力開始エラーを解除する。</summary>
    public void ClearStartError() => StartError = null;

    /// <summary>
    /// Reset does not invoke OnChanged, and it clears that delegate.
    /// </summary>
    public void Reset() { ErrorCells.Clear(); Messages.Clear(); StartError = null; OnChanged = null; HasInvalidDatesAsync = null; }
}
