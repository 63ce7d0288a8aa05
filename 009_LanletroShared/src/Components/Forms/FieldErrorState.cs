/*
 * Holds the error messages of one form, keyed by an enum of field identifiers. The stored
 * dictionary is never edited in place. Set and Clear each build a new copy and swap it in. Replace
 * adopts the caller's dictionary as given. So a dictionary already read from Current is not
 * changed by later calls on this class.
 */
namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// フォーム項目のエラー状態保持。
/// 項目キー enum 型ごとの型付きの容器として置く。
/// Replace は項目別エラー辞書の受け渡しに使う。
/// </summary>
public sealed class FieldErrorState<TField> where TField : struct, Enum
{
    private IReadOnlyDictionary<TField, IReadOnlyList<string>> _errors = new Dictionary<TField, IReadOnlyList<string>>();

    public IReadOnlyDictionary<TField, IReadOnlyList<string>> Current => _errors;

    public bool HasErrors => _errors.Count > 0;

    /// <summary>受け取った項目別エラー辞書を丸ごと差し替える。</summary>
    public void Replace(IReadOnlyDictionary<TField, IReadOnlyList<string>> errors)
        => _errors = errors;

    /// <summary>項目にメッセージを設定する。<c>null</c>・空文字は無視、空になれば Clear する。</summary>
    public void Set(TField field, params string[] messages)
    {
        // A null array, null entries and empty strings are all dropped. For example, Set(f, "",
        // null) leaves nothing, so the field is removed rather than stored with an empty list.
        string[] cleaned = (messages ?? Array.Empty<string>()).Where(m => !string.IsNullOrEmpty(m)).ToArray();
        if (cleaned.Length == 0)
        {
            Clear(field);
            return;
        }
        _errors = new Dictionary<TField, IReadOnlyList<string>>(_errors) { [field] = cleaned };
    }

    /// <summary>項目のエラーを返す。無ければ null。</summary>
    public IEnumerable<string>? Errors(TField field)
        => _errors.TryGetValue(field, out IReadOnlyList<string>? messages) ? messages : null;

    public void Clear(TField field)
    {
        // Returns early so that clearing a field with no errors does not copy the dictionary.
        if (_errors.Count == 0 || !_errors.ContainsKey(field))
        {
            return;
        }
        var next = new Dictionary<TField, IReadOnlyList<string>>(_errors);
        next.Remove(field);
        _errors = next;
    }
}
