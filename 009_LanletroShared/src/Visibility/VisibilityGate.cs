/*
 * Defines one named visibility gate: a predicate over a source row, the physical field names to
 * clear when it returns false, and the inputs it shows or hides. The constructor checks its
 * arguments once, so every gate that exists has a non-blank name and a non-null predicate, field
 * list and input list.
 */
namespace Lanletro.Shared.Visibility;

/// <summary>
/// 画面の表示ゲート1個分の定義。
/// <para>
/// 判定は「表示されているか」だけで行います。非表示と判定されたゲートの項目が、空にする対象になります。
/// </para>
/// </summary>
/// <typeparam name="TSource">表示・非表示を判定する側の行</typeparam>
/// <param name="Name">ゲート名（例: "ShowAmount"）</param>
/// <param name="IsVisible">表示されていれば true</param>
/// <param name="Fields">このゲートが非表示のとき空にする項目（物理名）</param>
/// <param name="Inputs">このゲートが出し分ける入力欄（物理名）</param>
public sealed class VisibilityGate<TSource>(
    string name,
    Func<TSource, bool> isVisible,
    IReadOnlyList<string> fields,
    IReadOnlyList<string> inputs,
    VisibilityGateKind kind = VisibilityGateKind.Conditional,
    IReadOnlyList<VisibilityRetainedField>? retained = null)
{
    /// <summary>
    /// A null, empty or whitespace-only name throws here, since tables tell gates apart by this
    /// name.
    /// </summary>
    public string Name { get; } = string.IsNullOrWhiteSpace(name)
        ? throw new ArgumentException("ゲート名は必須です。", nameof(name))
        : name;

    public Func<TSource, bool> IsVisible { get; } = isVisible
        ?? throw new ArgumentNullException(nameof(isVisible));

    public IReadOnlyList<string> Fields { get; } = fields
        ?? throw new ArgumentNullException(nameof(fields));

    public IReadOnlyList<string> Inputs { get; } = inputs
        ?? throw new ArgumentNullException(nameof(inputs));

    public VisibilityGateKind Kind { get; } = kind;

    /// <summary>
    /// A null retained list becomes an empty array, so Retained can be enumerated without a null
    /// check.
    /// </summary>
    public IReadOnlyList<VisibilityRetainedField> Retained { get; } = retained
        ?? Array.Empty<VisibilityRetainedField>();
}
