/*
 * Draws an empty div used as a horizontal rule. Its CSS class depends on HasSideMargin, and its
 * inline height and top and bottom margins come from string parameters inserted as given.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lanletro.Shared.Components.Display;

/// <summary>
/// 水平線を表示するコンポーネント
/// </summary>
public class NsHorizontalBar : ComponentBase
{
    /// <summary>
    /// 左右8pxマージンの有無
    /// </summary>
    [Parameter]
    public bool HasSideMargin { get; set; } = true;

    /// <summary>
    /// HasSideMarginに応じた水平線のスタイルクラス
    /// </summary>
    private string _cssClass
    {
        get
        {
            // HasSideMargin is true by default, so the margin class applies unless a caller passes
            // false.
            if (HasSideMargin) return "horizontal-line-margin";
            else return "horizontal-line-full";
        }
    }

    /// <summary>
    /// 水平線の太さ
    /// </summary>
    [Parameter]
    public string Height { get; set; } = "1px";

    /// <summary>
    /// 上の間隔
    /// </summary>
    [Parameter]
    public string TopMargin { get; set; } = "10px";

    /// <summary>
    /// 下の間隔
    /// </summary>
    [Parameter]
    public string BottomMargin { get; set; } = "10px";

    /// <summary>
    /// スタイル生成
    /// </summary>
    private string _style
    {
        get
        {
            // Values are not validated or given units. The defaults produce "height: 1px;
            // margin-top: 10px; margin-bottom: 10px;".
            return $"height: {Height}; margin-top: {TopMargin}; margin-bottom: {BottomMargin};";
        }
    }

    /// <summary>
    /// 表示する
    /// </summary>
    /// <param name="__builder"></param>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The div has no content, so its visible line comes from the class and the inline height.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", _cssClass);
        __builder.AddAttribute(2, "style", _style);
        __builder.AddAttribute(3, "b-vdylp6tv9w");
        __builder.CloseElement();
    }
}
