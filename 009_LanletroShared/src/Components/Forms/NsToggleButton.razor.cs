/*
 * Renders a MudSwitch bound to a bool Value, with an optional clickable annotation line beneath
 * it. OnInitialized builds one fixed suffix of width, padding and height rules, and each render
 * appends it to the caller's Style. OnParametersSet rejects ChildContent together with non-blank
 * Text, and the switch label then shows whichever one was given. A toggle stores the new value on
 * this component before raising ValueChanged. The switch receives OnClick directly, while
 * annotation clicks reach it through HandleClick.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Components.Display;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// NsToggleButton Component
///
/// 概要:
/// - MudBlazor の MudSwitch をラップした2値トグルコンポーネント
/// - 準拠: application-simple-design.md セクション 7.1 共通部品の標準形 (NsXxx 接頭辞)
///
/// 主な仕様:
/// - Value (bool): スイッチの値。初期値: false
/// - ChildContent: スイッチラベル内のコンテンツ (優先)
/// - Text: 指定時は ChildContent が無ければ Text を表示
/// - Placement: ラベル位置。初期値: Start
/// - Color: チェック時の色。初期値: Primary
/// - UncheckedColor: 未チェック時の色。既定値: Default
/// - Disabled: true で非活性 (半透明・操作不可)。既定値: false
/// - ReadOnly: true で見た目は有効だが操作を受け付けない。既定値: false
/// - OnClick: MouseEventArgs を伴うクリック時コールバック (注釈クリック時も発火する)
/// - Annotation: パネル下に表示される注釈テキスト (ラベルではない)
/// - AnnotationColor: 注釈テキストの色。初期値: Primary
/// - Size: MudSwitch のサイズ。初期値: Medium
/// - Style / Height: 横幅自動・高さ指定を可能にする。初期 Height は 2.3rem
/// </summary>
public partial class NsToggleButton : ComponentBase
{
    //-----------------------------------------------------------------------
    // パラメータ
    //-----------------------------------------------------------------------
    #region コンポーネントパラメータ (Value)
    [Parameter]
    public bool Value { get; set; } = false;

    [Parameter]
    public EventCallback<bool> ValueChanged { get; set; }
    #endregion

    #region コンポーネントパラメータ (Text / Placement)
    [Parameter]
    public string Text { get; set; } = "";

    [Parameter]
    public Placement Placement { get; set; } = Placement.Start;
    #endregion

    #region コンポーネントパラメータ (Color / UncheckedColor)
    [Parameter]
    public Color Color { get; set; } = Color.Primary;

    [Parameter]
    public Color UncheckedColor { get; set; }
    #endregion

    #region コンポーネントパラメータ (Annotation / AnnotationColor)
    [Parameter]
    public Color AnnotationColor { get; set; } = Color.Primary;

    [Parameter]
    public string Annotation { get; set; } = "";
    #endregion

    #region コンポーネントパラメータ (Disabled / ReadOnly)
    [Parameter]
    public bool Disabled { get; set; } = false;

    [Parameter]
    public bool ReadOnly { get; set; } = false;
    #endregion

    #region コンポーネントパラメータ (Class / OnClick / ChildContent)
    [Parameter]
    public string Class { get; set; } = "";

    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }
    #endregion

    #region コンポーネントパラメータ (Size / Style / Height)
    [Parameter]
    public Size Size { get; set; } = Size.Medium;

    [Parameter]
    public string Style { get; set; } = "";

    /// <summary>
    /// Read only in OnInitialized, so a Height that changes after initialization does not alter the
    /// rendered style.
    /// </summary>
    [Parameter]
    public string Height { get; set; } = "2.3rem";

    /// <summary>
    /// Built once and appended after Style on every render.
    /// </summary>
    private string _styleRules = "";
    #endregion

    //-----------------------------------------------------------------------
    // ライフサイクル
    //-----------------------------------------------------------------------
    #region OnInitialized
    protected override void OnInitialized()
    {
        // When Color is Primary, any AnnotationColor passed by the caller is replaced with
        // Primary.
        if (Color == Color.Primary)
        {
            AnnotationColor = Color.Primary;
        }

        // These rules are appended once, at initialisation. With the default Height they add "
        // min-width:30px; padding:5px;height:2.3rem;" to Style when rendering.
        _styleRules += " min-width:30px;";
        _styleRules += " padding:5px;";

        // An empty Height adds no height rule, so the suffix then holds only the width and padding
        // rules.
        if (!string.IsNullOrEmpty(Height))
        {
            _styleRules += $"height:{Height};";
        }
    }
    #endregion

    #region OnParametersSet (conflict check)
    protected override void OnParametersSet()
    {
        // Runs on every parameter update, and whitespace-only Text counts as absent, so
        // ChildContent with Text "  " is accepted.
        if (ChildContent is not null && !string.IsNullOrWhiteSpace(Text))
        {
            throw new InvalidOperationException(
                "NsButton: ChildContent と Text は同時に指定できません。");
        }
    }
    #endregion

    //-----------------------------------------------------------------------
    // 処理
    //-----------------------------------------------------------------------
    private async Task HandleClick(MouseEventArgs e)
    {
        // With no handler bound the click is ignored.
        if (OnClick.HasDelegate)
        {
            await OnClick.InvokeAsync(e);
        }
    }

    //-----------------------------------------------------------------------
    // 描画
    //-----------------------------------------------------------------------
    #region render
    // スイッチ本体と、注釈指定時のみ注釈領域 (クリックで OnClick を発火) を描画する。
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "button-area");

        __builder.OpenComponent<MudSwitch<bool>>(3);
        __builder.AddComponentParameter(4, "LabelPlacement", Placement);
        __builder.AddComponentParameter(5, "Color", Color);
        __builder.AddComponentParameter(6, "UncheckedColor", UncheckedColor);
        __builder.AddComponentParameter(7, "Disabled", Disabled);
        // With Style "color:red;" and the default Height, the switch gets "color:red;
        // min-width:30px; padding:5px;height:2.3rem;".
        __builder.AddComponentParameter(8, "Style", Style + _styleRules);
        __builder.AddComponentParameter(9, "Class", Class);
        __builder.AddComponentParameter(10, "Size", Size);
        __builder.AddComponentParameter(11, "ReadOnly", ReadOnly);
        // The switch passes its own clicks straight to the caller's callback, without going
        // through HandleClick.
        __builder.AddAttribute(12, "OnClick", OnClick);
        __builder.AddComponentParameter(13, "Value", Value);
        // The toggled value is stored on this component and passed to the parent through
        // ValueChanged.
        __builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<bool>(this, async __value => { Value = __value; await ValueChanged.InvokeAsync(__value); }));
        __builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // ChildContent takes priority, and when neither ChildContent nor non-blank Text is
            // given the label is empty.
            if (ChildContent is not null)
            {
                __builder2.AddContent(16, ChildContent);
                return;
            }
            if (!string.IsNullOrWhiteSpace(Text))
            {
                __builder2.AddContent(17, Text);
            }
        }));
        __builder.CloseComponent();

        // The annotation block is rendered only for a non-empty Annotation, so without one OnClick
        // can fire only from the switch.
        if (!string.IsNullOrEmpty(Annotation))
        {
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "annotation-area");
            // Created through the factory and bound to this component, so this component
            // re-renders after the click has been handled.
            __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            __builder.AddAttribute(21, "style", "cursor: pointer;");

            __builder.OpenComponent<NsLabel>(23);
            __builder.AddComponentParameter(24, "Class", "annotation-text");
            __builder.AddComponentParameter(25, "Typo", Typo.button);
            __builder.AddComponentParameter(26, "Text", Annotation);
            __builder.CloseComponent();

            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
    #endregion
}
