/*
 * Holds the gate list for one screen and builds ordinal lookup sets of gate names and field names
 * at construction. Construction fails if two gates share a name, and that check runs before any
 * set is built.
 */
namespace Lanletro.Shared.Visibility;

/// <summary>
/// 画面1つ分の表示ゲート定義。画面ごとに静的な1個を持つ。
/// </summary>
/// <typeparam name="TSource">表示・非表示を判定する側の行のクラス</typeparam>
public sealed class VisibilityTable<TSource>
{
    public VisibilityTable(string screenId, IReadOnlyList<VisibilityGate<TSource>> gates)
    {
        ScreenId = screenId;
        Gates = gates;

        // Names are compared ordinally, so names that differ only in case are not duplicates.
        // Every repeated name is collected, so one exception lists all conflicts.
        var duplicated = gates.GroupBy(g => g.Name, StringComparer.Ordinal)
            .Where(g => g.Count() > 1).Select(g => g.Key).ToList();

        if (duplicated.Count > 0)
        {
            throw new ArgumentException(
                $"{screenId}: ゲート名が重複しています ({string.Join(", ", duplicated)})。", nameof(gates));
        }

        GateNames = gates.Select(g => g.Name).ToHashSet(StringComparer.Ordinal);
        // This is the union of all gates' fields, so a field listed by several gates appears once.
        Fields = gates.SelectMany(g => g.Fields).ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>画面識別子</summary>
    public string ScreenId { get; }

    /// <summary>
    /// The order of this list sets the order in which HiddenFields reports fields.
    /// </summary>
    public IReadOnlyList<VisibilityGate<TSource>> Gates { get; }

    /// <summary>このテーブルが定義しているゲート名の集合</summary>
    public IReadOnlySet<string> GateNames { get; }

    /// <summary>
    /// 各ゲートの項目の物理名の集合（和集合）。
    /// </summary>
    public IReadOnlySet<string> Fields { get; }

    /// <summary>Kind が Conditional のゲート名集合</summary>
    public IReadOnlySet<string> ConditionalGateNames =>
        Gates.Where(g => g.Kind == VisibilityGateKind.Conditional)
             .Select(g => g.Name)
             .ToHashSet(StringComparer.Ordinal);
}
