/*
 * Renders the NSJ011 housing list page. A GallenoMasterListShell receives the toolbar state and
 * callbacks: search text and mode, list modes, add, cancel and execute. Inside it, a focusable div
 * holds an NsInlineEditGrid of HousingListRow with three columns. The grid gets its row behavior
 * as delegates from the page's other part (cloning, placeholder and new rows, signatures,
 * validation, commit and delete), and its selection is bound two ways to SelectedItems. Reference
 * captures store the grid in Grid and the shell in Shell once rendering has run.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lanletro.Domain.GALLENO.Components.MasterList;
using Lanletro.Domain.GALLENO.Services.Housing;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;
using MudBlazor;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

public partial class GallenoNsj011Page
{
    // =========================================================================
    // MasterListLayout（DetailFrame 相当）
    // =========================================================================

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The integer given with each frame is the Blazor sequence number, which the renderer uses
        // to match frames between renders, so each must stay a fixed, unique literal within this
        // method.
        __builder.OpenComponent<GallenoMasterListShell>(0);
        __builder.AddComponentParameter(1, "ActiveMenuId", MenuId);
        __builder.AddComponentParameter(2, "Embedded", Embedded);
        __builder.AddComponentParameter(3, "RootId", ListRootId);
        __builder.AddComponentParameter(4, "ExecHostId", ExecHostId);
        __builder.AddComponentParameter(5, "IsSelectMode", IsSelectMode);
        __builder.AddComponentParameter(6, "Saving", Saving);
        __builder.AddComponentParameter(7, "SearchText", SearchText);
        __builder.AddComponentParameter(8, "SearchTextChanged", EventCallback.Factory.Create<string>(this, OnSearchChanged));
        __builder.AddComponentParameter(9, "SearchMode", SearchMode);
        __builder.AddComponentParameter(10, "SearchModeChanged", EventCallback.Factory.Create<NsKeywordMode>(this, OnSearchModeChanged));
        __builder.AddComponentParameter(11, "Modes", ModeDefinitions);
        __builder.AddComponentParameter(12, "ActiveMode", Mode);
        __builder.AddComponentParameter(13, "OnModeClick", EventCallback.Factory.Create<GallenoMasterListMode>(this, ToggleModeAsync));
        // AddDisabled is the inverse of EditEnabled, the same flag that turns on inline editing in
        // the grid, so adding rows and editing rows are enabled together.
        __builder.AddComponentParameter(14, "AddDisabled", !EditEnabled);
        __builder.AddComponentParameter(15, "OnAdd", EventCallback.Factory.Create(this, BeginNewEditAsync));
        __builder.AddComponentParameter(16, "OnCancelMode", EventCallback.Factory.Create(this, CancelMode));
        __builder.AddComponentParameter(17, "OnExecute", EventCallback.Factory.Create(this, OnExportAsync));
        __builder.AddComponentParameter(18, "ExecuteDisabled", ExecuteDisabled);
        // The shell renders this fragment as its body; everything down to the grid's closing call
        // lives inside it.
        __builder.AddAttribute(19, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(20, "div");
            __builder2.AddAttribute(21, "id", GridHostId);
            // tabindex 0 makes the div keyboard-focusable, and the outline:none in the style below
            // hides its focus ring.
            __builder2.AddAttribute(22, "tabindex", "0");
            __builder2.AddAttribute(23, "class", "nsj011-grid-area");
            // In a flex column, min-height:0 lets this div shrink below its content size, so the
            // grid with Height 100% and a fixed header scrolls inside the area instead of
            // stretching the page.
            __builder2.AddAttribute(24, "style", "flex:1 1 auto; min-height:0; min-width:0; display:flex; flex-direction:column; outline:none;");
            __builder2.AddAttribute(25, "b-2cb2f6pu9r");
            __builder2.OpenComponent<NsInlineEditGrid<HousingListRow>>(26);
            __builder2.AddComponentParameter(27, "Rows", DisplayRows);
            __builder2.AddComponentParameter(28, "HostId", "galleno-nsj011-host");
            __builder2.AddComponentParameter(29, "RecordCursor", true);
            __builder2.AddComponentParameter(30, "RowKey", (System.Func<HousingListRow, string>)this.RowKeyOf);
            __builder2.AddComponentParameter(31, "FixedHeader", true);
            __builder2.AddComponentParameter(32, "Height", "100%");
            __builder2.AddComponentParameter(33, "GridClass", GridClass);
            __builder2.AddComponentParameter(34, "MultiSelection", true);
            __builder2.AddComponentParameter(35, "SelectOnRowClick", false);
            __builder2.AddComponentParameter(36, "EditEnabled", EditEnabled);
            // These delegates point at the page's own methods: PrepareNewEdit seeds a new row with
            // the next free one-character code, Signature joins code, name and allowance with "|",
            // and ValidateRowAsync canonicalizes the code before checking all three fields.
            __builder2.AddComponentParameter(37, "CloneRow", (System.Func<HousingListRow, HousingListRow>)CloneRow);
            __builder2.AddComponentParameter(38, "CreatePlaceholderRow", (System.Func<HousingListRow>)CreatePlaceholderRow);
            __builder2.AddComponentParameter(39, "PrepareNewEdit", (System.Func<HousingListRow>)PrepareNewEdit);
            __builder2.AddComponentParameter(40, "Signature", (System.Func<HousingListRow, string>)RowSignature);
            __builder2.AddComponentParameter(41, "ValidateAsync", (System.Func<HousingListRow, bool, Task<IReadOnlyList<NsInlineEditError>>>)ValidateRowAsync);
            __builder2.AddComponentParameter(42, "CommitAsync", (System.Func<NsInlineEditCommit<HousingListRow>, Task<NsInlineEditCommitResult>>)CommitRowAsync);
            __builder2.AddComponentParameter(43, "DeleteAsync", (System.Func<HousingListRow, Task<bool>>)DeleteRowAsync);
            __builder2.AddComponentParameter(44, "Loading", Loading);
            __builder2.AddComponentParameter(45, "LoadingProgressColor", Color.Primary);
            // Re-renders the page whenever the grid's edit state changes, so the values passed
            // into the shell and grid, such as AddDisabled and ExecuteDisabled, are read again.
            __builder2.AddComponentParameter(46, "OnEditStateChanged", EventCallback.Factory.Create(this, () => this.StateHasChanged()));
            __builder2.AddComponentParameter(47, "SelectedItems", SelectedItems);
            // The set the grid reports replaces SelectedItems directly; no copy is made here.
            __builder2.AddComponentParameter(48, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<HousingListRow>>(this, __value => { SelectedItems = __value; }));
            __builder2.AddAttribute(49, "ColumnDefinitions", (RenderFragment)delegate (RenderTreeBuilder __builder3)
            {
                __builder3.OpenComponent<NsGridTextColumn<HousingListRow>>(50);
                // CodeColumn ("HS0001") is also the item ID attached to code validation errors,
                // and "HS0002" and "HS0003" below match the name and allowance errors; changing an
                // ItemId here without changing ValidateRowAsync detaches those errors from their
                // columns.
                __builder3.AddComponentParameter(51, "ItemId", CodeColumn);
                __builder3.AddComponentParameter(52, "Title", "住居コード");
                __builder3.AddComponentParameter(53, "FieldName", "住居コード");
                __builder3.AddComponentParameter(54, "Get", (System.Func<HousingListRow, string>)((r) => r.住居コード));
                // Every cell edit goes through CanonicalizeCode, which returns "" when
                // HousingCode.FromInput yields no value, so this setter never stores a null code.
                __builder3.AddComponentParameter(55, "Set", (System.Action<HousingListRow, string>)((r, v) => r.住居コード = CanonicalizeCode(v)));
                __builder3.AddComponentParameter(56, "MaxLength", 1); // 半角 1 桁
                __builder3.AddComponentParameter(57, "LengthMode", NsTextLengthMode.Bytes);
                __builder3.AddComponentParameter(58, "ImeMode", ImeMode.Disabled);
                __builder3.AddComponentParameter(59, "Tooltip", UiText.FixedLenTip(1));
                __builder3.AddComponentParameter(60, "Required", true);
                __builder3.AddComponentParameter(61, "Align", NsGridAlign.Left);
                __builder3.AddComponentParameter(62, "CssClass", "galleno-col-code");
                __builder3.AddComponentParameter(63, "HelpKey", "住居コード登録_住居コード");
                __builder3.AddComponentParameter(64, "HelpPage", HelpPage);
                __builder3.AddComponentParameter(65, "SortBy", (System.Func<HousingListRow, object?>)((r) => r.住居コード));
                __builder3.CloseComponent();

                __builder3.AddMarkupContent(66, "\r\n\r\n                ");
                __builder3.OpenComponent<NsGridTextColumn<HousingListRow>>(67);
                __builder3.AddComponentParameter(68, "ItemId", "HS0002");
                __builder3.AddComponentParameter(69, "Title", "住居名称");
                __builder3.AddComponentParameter(70, "FieldName", "住居名称");
                __builder3.AddComponentParameter(71, "Get", (System.Func<HousingListRow, string>)((r) => r.住居名称));
                __builder3.AddComponentParameter(72, "Set", (System.Action<HousingListRow, string>)((r, v) => r.住居名称 = v));
                // Because the limit is counted in bytes and the IME is on, full-width input uses
                // up the 16 units faster than half-width input, so fewer than 16 full-width
                // characters fit.
                __builder3.AddComponentParameter(73, "MaxLength", 16); // 半角 16 桁
                __builder3.AddComponentParameter(74, "LengthMode", NsTextLengthMode.Bytes);
                __builder3.AddComponentParameter(75, "ImeMode", ImeMode.On);
                // Code and name are both required; the allowance column below is not.
                __builder3.AddComponentParameter(76, "Required", true);
                __builder3.AddComponentParameter(77, "CssClass", "galleno-col-name");
                __builder3.AddComponentParameter(78, "HelpKey", "住居コード登録_住居名称");
                __builder3.AddComponentParameter(79, "HelpPage", HelpPage);
                __builder3.AddComponentParameter(80, "SortBy", (System.Func<HousingListRow, object?>)((r) => r.住居名称));
                __builder3.CloseComponent();

                __builder3.AddMarkupContent(81, "\r\n\r\n                ");
                __builder3.OpenComponent<NsGridYenColumn<HousingListRow>>(82);
                __builder3.AddComponentParameter(83, "ItemId", "HS0003");
                __builder3.AddComponentParameter(84, "Title", "住居手当");
                __builder3.AddComponentParameter(85, "FieldName", "住居手当");
                __builder3.AddComponentParameter(86, "Get", (System.Func<HousingListRow, int>)((r) => r.住居手当));
                __builder3.AddComponentParameter(87, "Set", (System.Action<HousingListRow, int>)((r, v) => r.住居手当 = v));
                // Seven integer digits give a ceiling of 9,999,999, the same value the tooltip
                // shows; changing one without the other makes the hint disagree with the input.
                __builder3.AddComponentParameter(88, "IntegerDigits", 7); // 整数部最大 7 桁
                __builder3.AddComponentParameter(89, "Tooltip", UiText.AmountMaxTip(9999999));
                __builder3.AddComponentParameter(90, "HelpKey", "住居コード登録_住居手当");
                __builder3.AddComponentParameter(91, "HelpPage", HelpPage);
                __builder3.AddComponentParameter(92, "CssClass", "galleno-col-allow");
                __builder3.AddComponentParameter(93, "SortBy", (System.Func<HousingListRow, object?>)((r) => r.住居手当));
                __builder3.CloseComponent();
            });
            // Grid is assigned only when this render has run, so it is not yet set during the
            // first render or anything before OnAfterRender.
            __builder2.AddComponentReferenceCapture(94, (__value) => { Grid = (Lanletro.Shared.Components.Grid.NsInlineEditGrid<Lanletro.Domain.GALLENO.Services.Housing.HousingListRow>)__value; });
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }));
        // Shell is captured the same way and is likewise unset until the shell has rendered.
        __builder.AddComponentReferenceCapture(95, (__value) => { Shell = (GallenoMasterListShell)__value; });
        __builder.CloseComponent();
    }
}
