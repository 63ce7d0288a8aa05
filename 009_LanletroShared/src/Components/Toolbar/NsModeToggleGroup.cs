/*
 * Renders one outlined `NsButton` per entry in `Modes`, in list order, inside an `NsButtonGroup`.
 * The entry whose `Value` equals `ActiveMode` gets the active class and a white icon. A click only
 * reports that mode's value through `OnModeClick`. The highlight changes only when the parent
 * passes a new `ActiveMode` back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Lanletro.Shared.Components.Forms;
using MudBlazor;

namespace Lanletro.Shared.Components.Toolbar;

/// <summary>
/// マスター画面ツールバーのモード切替ボタン群。
/// 「複数モードから 1 つを選ぶ」パターンを本コンポーネントに集約する。
/// </summary>
/// <typeparam name="TMode">モードを表す型（enum 想定）。</typeparam>
public class NsModeToggleGroup<TMode> : ComponentBase
{
    /// <summary>ボタンの表示順に並べたモード定義。</summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<NsModeDefinition<TMode>> Modes { get; set; } = Array.Empty<NsModeDefinition<TMode>>();
    [Parameter] public TMode? ActiveMode { get; set; }
    [Parameter] public EventCallback<TMode?> OnModeClick { get; set; }

    /// <summary>
    /// When `TMode` is a value type such as an enum, `TMode?` is `TMode` itself. An unset
    /// `ActiveMode` then equals `default(TMode)` and highlights any mode whose `Value` is that
    /// default.
    /// </summary>
    private bool IsActive(TMode? value)
        => EqualityComparer<TMode?>.Default.Equals(ActiveMode, value);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-mode-toggle-group");

        builder.OpenComponent<NsButtonGroup>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            foreach (var m in Modes)
            {
                var active = IsActive(m.Value);
                content.OpenComponent<NsButton>(4);
                content.AddComponentParameter(5, "Variant", Variant.Outlined);
                content.AddComponentParameter(6, "Color", Color.Default);
                content.AddComponentParameter(7, "ButtonType", ButtonType.Button);
                content.AddComponentParameter(8, "Class", active ? "ns-mode-active" : "");
                content.AddComponentParameter(9, "CollapsibleLabel", true);
                content.AddComponentParameter(10, "Text", m.Text);
                content.AddComponentParameter(11, "IconKey", m.IconKey);
                content.AddComponentParameter(12, "IconColor", active ? "#FFFFFF" : "#416DBF");
                content.AddComponentParameter(13, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OnModeClick.InvokeAsync(m.Value)));
                // Keying by `Value` keeps each button matched to its mode when `Modes` is
                // reordered. Blazor throws if two siblings share a key, so `Values` must be
                // distinct.
                content.SetKey(m.Value);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
