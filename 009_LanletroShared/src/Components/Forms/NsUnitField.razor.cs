/*
 * Lays out caller-supplied input content next to a unit label in one row, with NsErrorText
 * underneath unless HideErrorText is set. The error flag passed to ChildContent comes from the
 * same ErrorMessages list that feeds the text below, so the input and the message agree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lanletro.Shared.Components.Display;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// 数値入力＋単位表示の複合フィールド。エラーメッセージは下部に表示する
/// </summary>
public class NsUnitField : ComponentBase
{
    /// <summary>
    /// 数値入力部分（ふつうは NsTextField）。引数はエラーの有無
    /// </summary>
    [Parameter] public RenderFragment<bool>? ChildContent { get; set; }

    /// <summary>
    /// 単位の表示文字列
    /// </summary>
    [Parameter][EditorRequired] public string Unit { get; set; } = "";

    /// <summary>
    /// 数値入力と単位の間隔（CSS 変数 --ns-unit-field-gap に設定する）
    /// </summary>
    [Parameter] public string? Gap { get; set; } = "0.5rem";

    /// <summary>
    /// 表示するエラーメッセージ
    /// </summary>
    [Parameter] public IEnumerable<string>? ErrorMessages { get; set; }

    /// <summary>
    /// エラーメッセージを折りたたんで表示する場合は true
    /// </summary>
    [Parameter] public bool CollapseErrors { get; set; }

    /// <summary>
    /// エラーメッセージ表示を、ChildContent 側に任せる場合は true
    /// </summary>
    [Parameter] public bool HideErrorText { get; set; }

    /// <summary>
    /// A null Gap produces an empty value for the custom property.
    /// </summary>
    private string GapStyle => $"--ns-unit-field-gap: {Gap};";

    /// <summary>
    /// True only when at least one message is non-empty; whitespace-only messages count as errors,
    /// but a list of empty strings does not.
    /// </summary>
    private bool HasError => ErrorMessages != null &&
                             ErrorMessages.Any(m => !string.IsNullOrEmpty(m));

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-unit-field");
        builder.AddAttribute(2, "style", GapStyle);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ns-unit-field-row");
        // The input is rendered with the computed error flag; a null ChildContent leaves only the
        // unit in the row.
        builder.AddContent(5, ChildContent?.Invoke(HasError));
        builder.AddMarkupContent(6, " ");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "ns-unit-field-unit");
        builder.AddContent(9, Unit);
        builder.CloseElement();
        builder.CloseElement();

        // When the text is hidden, ErrorMessages still sets the flag passed to ChildContent.
        if (!HideErrorText)
        {
            builder.OpenComponent<NsErrorText>(10);
            // The list is passed as given, empty entries included; how they are shown is left to
            // NsErrorText.
            builder.AddComponentParameter(11, "Messages", ErrorMessages);
            builder.AddComponentParameter(12, "Collapse", CollapseErrors);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
