/*
 * Renders a list page frame by hand with RenderTreeBuilder. A domain frame fixed to GALLENO wraps
 * a flex column holding the toolbar bands, the page's own content and, only in select mode, a
 * footer. Every button and field here only forwards events to callbacks the page passes in. The
 * page keeps all state, and this component exposes only the root element reference after render.
 * Each render method uses its own range of sequence numbers so Blazor can diff by position.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Filter;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Filtering;

namespace Lanletro.Domain.GALLENO.Components.MasterList;

/// <summary>
/// <see cref="GallenoMasterListPageBase{TRow, TSeq}"/> 系一覧ページの外枠。GALLENO のドメイン枠の中に
/// ツールバー（モード切替・新規作成／キーワード検索）、一覧本体（<see cref="ChildContent"/>）、
/// 選択モード中のフッタ（キャンセル・「選択結果を出力」）を並べる。
/// </summary>
public class GallenoMasterListShell : ComponentBase
{
    [Parameter] public string? ActiveMenuId { get; set; }
    [Parameter] public bool Embedded { get; set; }
    /// <summary>一覧ルート要素の id（キー操作スクリプトの起点）。</summary>
    [Parameter] public string RootId { get; set; } = "";
    /// <summary>実行ボタンを包む要素の id（基底の ExecButtonSelector と一致させる）。</summary>
    [Parameter] public string ExecHostId { get; set; } = "";
    /// <summary>
    /// Turns on the footer and sets data-cursor-select on the root.
    /// </summary>
    [Parameter] public bool IsSelectMode { get; set; }
    /// <summary>
    /// While this is true the add button is disabled; the execute button ignores it.
    /// </summary>
    [Parameter] public bool Saving { get; set; }
    [Parameter] public string SearchText { get; set; } = "";
    [Parameter] public EventCallback<string?> SearchTextChanged { get; set; }
    [Parameter] public NsKeywordMode SearchMode { get; set; }
    [Parameter] public EventCallback<NsKeywordMode> SearchModeChanged { get; set; }
    /// <summary>
    /// Defaults to GallenoMasterListModes.Default when the page passes no list.
    /// </summary>
    [Parameter] public IReadOnlyList<NsModeDefinition<GallenoMasterListMode>> Modes { get; set; } = GallenoMasterListModes.Default;
    [Parameter] public GallenoMasterListMode ActiveMode { get; set; }
    [Parameter] public EventCallback<GallenoMasterListMode> OnModeClick { get; set; }
    [Parameter] public bool AddDisabled { get; set; }
    [Parameter] public EventCallback OnAdd { get; set; }
    [Parameter] public EventCallback OnCancelMode { get; set; }
    [Parameter] public EventCallback OnExecute { get; set; }
    [Parameter] public bool ExecuteDisabled { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>一覧ルート要素（ウィンドウのキー操作の登録先）。</summary>
    public ElementReference RootElement { get; private set; }

    /// <summary>
    /// Sequence numbers 0 to 4 belong here. The other methods use 5 to 17, 20 to 34, 40 to 47 and
    /// 50 to 58, so no two methods emit the same number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // DomainId is always "GALLENO"; ActiveMenuId and Embedded pass through unchanged.
        builder.OpenComponent<DomainFrameShell>(0);
        builder.AddComponentParameter(1, "DomainId", "GALLENO");
        builder.AddComponentParameter(2, "ActiveMenuId", ActiveMenuId);
        builder.AddComponentParameter(3, "Embedded", Embedded);
        // The body is passed as the frame's ChildContent fragment, so it renders inside the frame.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "id", RootId);
        builder.AddAttribute(7, "class", "galleno-master-list-root");
        // The shared cursor script reads this to decide whether Space and clicks toggle selection.
        builder.AddAttribute(8, "data-cursor-select", IsSelectMode ? "1" : "0");
        builder.AddAttribute(9, "style", "display:flex; flex-direction:column; height:100%; gap:0.75rem; padding-bottom:10px; box-sizing:border-box;");
        // RootElement is set only after rendering, so it can be used from OnAfterRender onward but
        // not during the first BuildRenderTree.
        builder.AddElementReferenceCapture(10, r => RootElement = r);

        builder.OpenComponent<NsToolbarBands>(11);
        // The two bands are passed as fragments built by the methods below, and NsToolbarBands
        // decides where each one appears.
        builder.AddAttribute(12, "ActionsBand", (RenderFragment)RenderActionsBand);
        builder.AddAttribute(13, "FilterBand", (RenderFragment)RenderFilterBand);
        builder.CloseComponent();

        // Content from the page goes between the toolbar and the footer, so its place in the
        // column is fixed.
        builder.AddContent(14, ChildContent);

        // The footer with cancel and execute exists only while the selection (export) mode is on.
        if (IsSelectMode)
        {
            builder.OpenComponent<NsModeFooter>(15);
            builder.AddComponentParameter(16, "OnCancel", OnCancelMode);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)RenderExecHost);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private void RenderActionsBand(RenderTreeBuilder builder)
    {
        // An empty element set to grow comes first, ahead of the mode toggles and the add button.
        builder.AddMarkupContent(20, "<div style=\"flex:1 1 auto;\"></div>");

        builder.OpenComponent<NsModeToggleGroup<GallenoMasterListMode>>(21);
        builder.AddComponentParameter(22, "Modes", Modes);
        builder.AddComponentParameter(23, "ActiveMode", ActiveMode);
        builder.AddComponentParameter(24, "OnModeClick", OnModeClick);
        builder.CloseComponent();

        builder.OpenComponent<NsButton>(25);
        builder.AddComponentParameter(26, "Variant", Variant.Filled);
        builder.AddComponentParameter(27, "Color", Color.Primary);
        builder.AddComponentParameter(28, "ButtonType", ButtonType.Button);
        builder.AddComponentParameter(29, "Disabled", AddDisabled || Saving);
        builder.AddComponentParameter(30, "CollapsibleLabel", true);
        builder.AddComponentParameter(31, "Text", "新規作成");
        builder.AddComponentParameter(32, "IconKey", IconKey.Add);
        builder.AddComponentParameter(33, "IconColor", "#FFFFFF");
        // The click arguments are dropped and OnAdd is invoked; because this component is the
        // receiver, the shell re-renders after the handler runs.
        builder.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAdd.InvokeAsync()));
        builder.CloseComponent();
    }

    private void RenderFilterBand(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsFilterKeyword>(40);
        builder.AddComponentParameter(41, "Value", SearchText);
        // NsFilterKeyword gets a string callback, which passes the text on to the page's string?
        // callback; ModeChanged is passed through as is.
        builder.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SearchTextChanged.InvokeAsync(v)));
        builder.AddComponentParameter(43, "Mode", SearchMode);
        builder.AddComponentParameter(44, "ModeChanged", SearchModeChanged);
        builder.AddComponentParameter(45, "Collapsible", true);
        builder.AddComponentParameter(46, "MaxWidth", "24rem");
        builder.AddComponentParameter(47, "Placeholder", "検索");
        builder.CloseComponent();
    }

    private void RenderExecHost(RenderTreeBuilder builder)
    {
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "id", ExecHostId);
        builder.OpenComponent<NsButton>(52);
        builder.AddComponentParameter(53, "Variant", Variant.Filled);
        builder.AddComponentParameter(54, "Color", Color.Primary);
        builder.AddComponentParameter(55, "ButtonType", ButtonType.Button);
        builder.AddComponentParameter(56, "Disabled", ExecuteDisabled);
        builder.AddComponentParameter(57, "Text", "選択結果を出力");
        builder.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnExecute.InvokeAsync()));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
