/*
 * Shares one NsInlineEditCoordinator with all descendants through a cascading value. The owning
 * page reaches the same coordinator through the scope's public members to check for or commit
 * pending edits.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// NsGrid のインライン編集コーディネーターを cascade で配る境界。
/// <code>
/// &lt;NsInlineEditScope @ref="scope"&gt;
///     &lt;NsGrid ... /&gt;
/// &lt;/NsInlineEditScope&gt;
/// </code>
/// 外部から <c>await scope.TryLeaveAllAsync()</c> を直接呼び出せる。
/// </summary>
public class NsInlineEditScope : ComponentBase
{
    /// <summary>
    /// Each scope instance owns one coordinator for its whole lifetime, so separate scopes do not
    /// interfere.
    /// </summary>
    private readonly NsInlineEditCoordinator _coordinator = new();

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<NsInlineEditCoordinator>>(0);
        builder.AddComponentParameter(1, "Value", _coordinator);
        // IsFixed is true because the readonly coordinator never changes, so descendants skip
        // change-notification subscriptions.
        builder.AddComponentParameter(2, "IsFixed", true);
        // The wrapper adds the caller's ChildContent inside the cascade. A null ChildContent
        // renders nothing.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddContent(4, ChildContent);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// 配下の全インライン編集の確定を試みる。
    /// 親コンポーネントから保存直前に呼ぶ。
    /// </summary>
    public Task<bool> TryLeaveAllAsync() => _coordinator.TryLeaveAllAsync();

    /// <summary>未確定の編集が 1 件でもあるか。</summary>
    public bool HasUnsavedEdit => _coordinator.HasAnyUnsavedEdit();
}
