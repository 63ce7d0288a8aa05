/*
 * Finds the first field with an error in display order and moves keyboard focus into its input
 * through a JavaScript call. A form calls Request when results arrive. From its after-render step
 * it then calls FocusIfRequestedAsync with the field name picked by FirstInDisplayOrder. The
 * pending flag lets each request lead to at most one focus attempt. The selectors target input,
 * textarea or select elements under an element tagged with the field name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// 結果の 1 件目へのフォーカス。
/// 受け取った項目キーの表示順に走査し、エラーのある最初の項目を求める。
/// </summary>
public static class FirstErrorFocus
{
    /// <summary>
    /// 表示順に並んだ項目キーのうち、エラーのある項目で最も手前のものを返す。
    /// リストが空、またはエラー項目が無ければ null。
    /// </summary>
    public static T? FirstInDisplayOrder<T>(IReadOnlyList<T> orderedKeys, Func<T, bool> hasError)
        where T : struct
    {
        // The order of orderedKeys decides the winner. For example, keys [A, B, C] with errors on
        // C and B return B.
        foreach (T key in orderedKeys)
        {
            if (hasError(key))
            {
                return key;
            }
        }
        return null;
    }

    /// <summary>
    /// エラー項目のラッパー要素（<c>data-ns-field="FieldName"</c>）直下の入力要素を探すクエリ。
    /// </summary>
    public static string Selector(string fieldName)
        => $"[data-ns-field=\"{fieldName}\"] input, [data-ns-field=\"{fieldName}\"] textarea, [data-ns-field=\"{fieldName}\"] select";

    /// <summary>
    /// 特殊コントロール用に <c>data-ns-focus-target="FieldName"</c> で定義した要素直下の入力要素を探すクエリ。
    /// </summary>
    public static string FocusTargetSelector(string fieldName)
        => $"[data-ns-focus-target=\"{fieldName}\"] input, [data-ns-focus-target=\"{fieldName}\"] textarea, [data-ns-focus-target=\"{fieldName}\"] select";
}

/// <summary>
/// フォーカス起動の待機状態を保持する。呼び出し側（フォーム）が結果受け取り時に
/// <see cref="Request"/> を呼び、OnAfterRenderAsync から
/// <see cref="FocusIfRequestedAsync"/> を呼ぶ。
/// </summary>
public sealed class FirstErrorFocusController
{
    private readonly IJSRuntime _js;
    private readonly int _sectionExpandDelayMs;

    /// <summary>
    /// Set by Request and cleared by the next FocusIfRequestedAsync, so later renders do not
    /// refocus.
    /// </summary>
    private bool _pending;
    private bool _expandedForError;

    /// <param name="sectionExpandDelayMs">
    /// セクション展開後、描画完了を待つ遅延（ミリ秒）。
    /// </param>
    public FirstErrorFocusController(IJSRuntime js, int sectionExpandDelayMs = 250)
    {
        _js = js;
        _sectionExpandDelayMs = sectionExpandDelayMs;
    }

    /// <summary>先頭のエラー項目にフォーカスしてよいタイミングを記録する。</summary>
    public void Request(bool sectionWasExpanded)
    {
        _expandedForError = sectionWasExpanded;
        _pending = true;
    }

    /// <summary>
    /// 待機状態であれば、必要に応じて展開後の遅延を挟んでからフォーカスする。
    /// 待機状態でなければ何もしない。
    /// </summary>
    public async Task FocusIfRequestedAsync(ElementReference formRoot, string? fieldName)
    {
        if (!_pending)
        {
            return;
        }
        // Cleared before the null check, so a request with no error field is used up and not
        // retried on the next render.
        _pending = false;
        if (fieldName is null)
        {
            return;
        }

        if (_expandedForError)
        {
            _expandedForError = false;
            // Waits the configured delay (250 ms by default) so that a section opened to show the
            // error can finish rendering before its input is looked up.
            await Task.Delay(_sectionExpandDelayMs);
        }

        try
        {
            await _js.InvokeVoidAsync("nsForm.focusFirst", formRoot, FirstErrorFocus.Selector(fieldName));
        }
        catch (Exception)
        {
            // フォーカスは補助的な動作。要素が描画前・表示不能でも画面側を落とさない
        }
    }
}
