/*
 * Renders the paid-leave settings block of an office detail form and writes each edit straight
 * into Work.Setting. On every render it asks Opts.VisibilityFor(Work) which rows apply. The manage
 * dropdown always shows; every other row appears only when paid leave is managed, and some
 * sub-rows depend on the chosen update method and grant-day mode. Each value change goes through
 * an EventCallback whose receiver is this component, so the section re-renders after the edit and
 * dependent rows appear or vanish at once. A parent can call FocusManageDropDownAsync once the
 * first render has captured the dropdown reference.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Messages;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using MudBlazor;

namespace Lanletro.Domain.GALLENO.Pages.SubContents.Sections;

/// <summary>
/// 有給休暇設定欄。
/// </summary>
public class GallenoOfficePaidLeaveSection : ComponentBase
{
    /// <summary>
    /// Help page key shared by the grant-days row and the ledger row. Each row pairs it with its
    /// own HelpKey, so changing this value moves both help links together.
    /// </summary>
    const string HelpPage = "NSJ100";

    /// <summary>
    /// Filled by the reference capture on the manage dropdown while rendering, so it stays null
    /// until the first render completes. That dropdown sits outside every condition in
    /// BuildRenderTree, so once set it keeps pointing at a live instance for as long as this
    /// section is rendered.
    /// </summary>
    NsDropDown<string>? _paidManageDropDown;
    /// <summary>
    /// 有給管理ドロップダウンへフォーカスを移す（新規モード展開時用）。
    /// 戻り値を待つことで、レンダー完了後にフォーカスする順序を保証する。
    /// </summary>
    public async ValueTask FocusManageDropDownAsync()
    {
        // If the method is called before the first render, the reference is still null and the
        // call returns without doing anything rather than throwing. Awaiting FocusAsync lets the
        // caller sequence further work after the focus has moved.
        if (_paidManageDropDown != null) await _paidManageDropDown.FocusAsync();
    }

    /// <summary>
    /// Recomputed on every access, with nothing cached. Each of the four flags below calls
    /// VisibilityFor again, so a render always sees the values as they stand after the latest edit
    /// to Work.
    /// </summary>
    OfficeVisibilitySource Vis => Opts.VisibilityFor(Work);

    /// <summary>
    /// Gate for every row after the manage dropdown. When it is false, the section collapses to
    /// that single dropdown row inside the outer container.
    /// </summary>
    bool PaidManaged => OfficeVisibility.PaidManaged(Vis);
    /// <summary>
    /// Checked before PaidGrantMonthByFiscalMonth in the render. If both were true, only the
    /// months-after-hire input would appear; if both are false, neither follow-up input is shown.
    /// </summary>
    bool PaidGrantMonthByMonths => OfficeVisibility.PaidGrantMonthByMonths(Vis);
    bool PaidGrantMonthByFiscalMonth => OfficeVisibility.PaidGrantMonthByFiscalMonth(Vis);
    /// <summary>
    /// Controls the four indented per-year day inputs that sit under the grant-days dropdown.
    /// </summary>
    bool PaidUnifiedByOffice => OfficeVisibility.PaidUnifiedByOffice(Vis);

    /// <summary>入社後の月数は整数のみとする。</summary>
    decimal? 入社後付与月
    {
        // The backing value is a string. TryParse uses the current culture, and a null, empty or
        // non-numeric value reads back as null, so the number box shows blank instead of failing.
        get => decimal.TryParse(Work.Setting.有給_付与月_初年度, out var dec) ? dec : null;
        // Clamps to 1..99 and formats with no decimals. For example, 0 is stored as "1", 150 as
        // "99", and 12.6 rounds to "13". Clearing the box stores null. This keeps the stored text
        // a whole number even if a fraction reaches the setter.
        set => Work.Setting.有給_付与月_初年度 = value.HasValue
            ? Math.Clamp(value.Value, 1m, 99m).ToString("F0")
            : null;
    }

    /// <summary>
    /// The defaults keep both parameters non-null before the parent supplies values. Edits write
    /// into Work.Setting directly, and no change callback is raised toward the parent here.
    /// </summary>
    [Parameter, EditorRequired] public OfficeDetailWork Work { get; set; } = new();
    /// <summary>
    /// Supplies the option dictionaries, code lists, label functions and the VisibilityFor rule
    /// that every row reads.
    /// </summary>
    [Parameter, EditorRequired] public OfficeDetailOptions Opts { get; set; } = new();

    /// <summary>
    /// Each call site has a fixed sequence number, and the numbers stay unique across the
    /// conditional branches. Blazor's diff uses them to match frames when rows appear or vanish
    /// between renders, so reusing a number in two branches would make it confuse unrelated rows.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Outer column container. It stays open across all the conditional blocks and is closed at
        // the very end.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:0.5rem; padding:0.25rem 0 0.75rem 0;");
        __builder.OpenComponent<NsFormRow>(2);
// Top row, rendered in every state. It is also the focus target for FocusManageDropDownAsync.
__builder.AddComponentParameter(3, "Label", (object?)("有給管理"));
__builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
{
    __builder2.OpenComponent<NsDropDown<string>>(5);
// Items are the dictionary keys, and ToLabel looks each code up in the same dictionary. The stored
// value is therefore the code, and the label is for display only.
__builder2.AddComponentParameter(6, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<string>?>(Opts.SuruShinaiOpts.Keys));
__builder2.AddComponentParameter(7, "ToLabel", (object?)((System.Func<System.String?, System.String?>)((c) => OfficeDetailOptions.LabelOf(Opts.SuruShinaiOpts, c))));
__builder2.AddComponentParameter(8, "Width", (object?)("10rem"));
__builder2.AddComponentParameter(9, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Work.Setting.有給_有給管理区分));
// Storing a new management code re-renders the section. Because Vis is recomputed, PaidManaged can
// flip and bring in or remove every row below.
__builder2.AddComponentParameter(10, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string?>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Work.Setting.有給_有給管理区分 = __value, Work.Setting.有給_有給管理区分))));
// Captures the dropdown instance used by FocusManageDropDownAsync. The capture runs again on each
// render of this component, so the field tracks the current instance.
__builder2.AddComponentReferenceCapture(11, (__value) => {
_paidManageDropDown = (Lanletro.Shared.Components.Forms.NsDropDown<System.String>)__value;
}
);
    __builder2.CloseComponent();
}
));
        __builder.CloseComponent();

        // When the setting is not managed, none of the carry-over, update, grant-day, ledger or
        // base-date rows are built. Their stored values are left untouched rather than cleared.
        if (PaidManaged)
        {
            __builder.OpenComponent<NsFormRow>(12);
__builder.AddComponentParameter(13, "Label", (object?)("次年度繰越"));
__builder.AddAttribute(14, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
{
    __builder2.OpenComponent<NsDropDown<string>>(15);
// Uses the same keys-plus-LabelOf pattern as the manage dropdown, here over the carry-over option
// dictionary.
__builder2.AddComponentParameter(16, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<string>?>(Opts.KurikoshiOpts.Keys));
__builder2.AddComponentParameter(17, "ToLabel", (object?)((System.Func<System.String?, System.String?>)((c) => OfficeDetailOptions.LabelOf(Opts.KurikoshiOpts, c))));
__builder2.AddComponentParameter(18, "Width", (object?)("10rem"));
__builder2.AddComponentParameter(19, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Work.Setting.有給_繰越区分));
// Writes 有給_繰越区分 only. No visibility flag reads this row, so changing it does not show or hide
// anything in this section.
__builder2.AddComponentParameter(20, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string?>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Work.Setting.有給_繰越区分 = __value, Work.Setting.有給_繰越区分))));
    __builder2.CloseComponent();
}
));
            __builder.CloseComponent();

            // 有給更新方法（+ 入社後/有給更新月度）
            __builder.OpenElement(21, "div");
// Flex-wrap row that holds the update method plus whichever follow-up input applies. The two sit
// side by side when the width allows and wrap otherwise.
__builder.AddAttribute(22, "style", "display:flex; flex-wrap:wrap; gap:1rem; align-items:flex-start;");
            __builder.OpenComponent<NsFormRow>(23);
__builder.AddComponentParameter(24, "Label", (object?)("更新方法"));
__builder.AddComponentParameter(25, "Inline", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
// InlineKeepLabelWidth keeps this label aligned with the stacked rows above while the row sits
// inline.
__builder.AddComponentParameter(26, "InlineKeepLabelWidth", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder.AddAttribute(27, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
{
    __builder2.OpenComponent<NsDropDown<string>>(28);
__builder2.AddComponentParameter(29, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<string>?>(Opts.KoushinWayCodes));
// The codes and the label function come straight from Opts here, rather than from a dictionary
// through LabelOf.
__builder2.AddComponentParameter(30, "ToLabel", (object?)(Opts.KoushinWayLabel));
__builder2.AddComponentParameter(31, "Width", (object?)("20rem"));
__builder2.AddComponentParameter(32, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Work.Setting.有給_付与月_区分));
// A new update method re-renders the section and re-evaluates which follow-up input, if any,
// appears beside it.
__builder2.AddComponentParameter(33, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string?>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Work.Setting.有給_付与月_区分 = __value, Work.Setting.有給_付与月_区分))));
    __builder2.CloseComponent();
}
));
            __builder.CloseComponent();
            // At most one follow-up input shows. The months branch wins when its flag is true, and
            // the fiscal-month branch is only tried otherwise.
            if (PaidGrantMonthByMonths)
            {
                __builder.OpenComponent<NsFormRow>(34);
__builder.AddComponentParameter(35, "Label", (object?)("入社後"));
__builder.AddComponentParameter(36, "Inline", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder.AddAttribute(37, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
{
    __builder2.OpenComponent<MudTooltip>(38);
// The tip's 1..99 range matches the min and max passed to the number box and the clamp in the
// 入社後付与月 setter.
__builder2.AddComponentParameter(39, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(UiText.NumberRangeTip(1, 99)));
__builder2.AddComponentParameter(40, "Placement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Placement>(MudBlazor.Placement.Right));
__builder2.AddComponentParameter(41, "Arrow", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder2.AddComponentParameter(42, "Inline", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
// With ShowOnFocus false, tabbing into the box does not open the tip.
__builder2.AddComponentParameter(43, "ShowOnFocus", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
__builder2.AddAttribute(44, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
{
    // Local bounds for this box. They mirror the literals in the property setter, so the two must
    // be changed together.
    const int min = 1, max = 99;
    __builder3.OpenComponent<NsNumber>(45);
__builder3.AddComponentParameter(46, "MinValue", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(min));
__builder3.AddComponentParameter(47, "MaxValue", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(max));
// Zero decimal places and no grouping match the whole-number rule the setter enforces.
__builder3.AddComponentParameter(48, "DecimalPlaces", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(0));
__builder3.AddComponentParameter(49, "Grouping", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
__builder3.AddComponentParameter(50, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(入社後付与月));
// Routes through the 入社後付与月 property rather than the setting field, so the parse, clamp and
// formatting apply on every read and write.
__builder3.AddComponentParameter(51, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.Decimal>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.Decimal>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => 入社後付与月 = __value, 入社後付与月))));
    __builder3.CloseComponent();
}
));
    __builder2.CloseComponent();
    // Whitespace markup between the number box and its unit text. It keeps the two apart when laid
    // out inline.
    __builder2.AddMarkupContent(52, "\r\n                    ");
    __builder2.OpenComponent<MudText>(53);
__builder2.AddComponentParameter(54, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body2));
__builder2.AddAttribute(55, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
{
    // Unit text shown after the months value.
    __builder3.AddMarkupContent(56, "ヶ月");
}
));
    __builder2.CloseComponent();
}
));
                __builder.CloseComponent();
            }
            else if (PaidGrantMonthByFiscalMonth)
            {
                // Shown only when the months-after-hire branch is not.
                __builder.OpenComponent<NsFormRow>(57);
__builder.AddComponentParameter(58, "Label", (object?)("有給更新月度"));
__builder.AddComponentParameter(59, "Inline", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder.AddAttribute(60, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
{
    __builder2.OpenComponent<NsDropDown<string>>(61);
__builder2.AddComponentParameter(62, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<string>?>(Opts.MonthOpts.Keys));
__builder2.AddComponentParameter(63, "ToLabel", (object?)((System.Func<System.String?, System.String?>)((c) => OfficeDetailOptions.LabelOf(Opts.MonthOpts, c))));
__builder2.AddComponentParameter(64, "Width", (object?)("8rem"));
// Writes 有給_付与月_開始月_事業所単位 only. Neither branch clears the other's field, so switching the update
// method leaves the hidden value as it was.
__builder2.AddComponentParameter(65, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Work.Setting.有給_付与月_開始月_事業所単位));
__builder2.AddComponentParameter(66, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string?>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Work.Setting.有給_付与月_開始月_事業所単位 = __value, Work.Setting.有給_付与月_開始月_事業所単位))));
    __builder2.CloseComponent();
}
));
                __builder.CloseComponent();
            }
            // Closes the flex row opened for the update method. This runs even when neither
            // follow-up branch was rendered.
            __builder.CloseElement();

            // Divider between the grant-timing rows and the grant-days rows.
            __builder.OpenComponent<NsHorizontalBar>(67);
__builder.AddComponentParameter(68, "TopMargin", (object?)("0.5rem"));
__builder.AddComponentParameter(69, "BottomMargin", (object?)("0.5rem"));
__builder.AddComponentParameter(70, "HasSideMargin", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
            __builder.CloseComponent();

            // 付与日数
            __builder.OpenComponent<NsFormRow>(71);
__builder.AddComponentParameter(72, "Label", (object?)("付与日数"));
// Help is looked up by this key on the shared help page, with the popup placed to the right.
__builder.AddComponentParameter(73, "HelpKey", (object?)("有給設定_付与日数"));
__builder.AddComponentParameter(74, "HelpPage", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(HelpPage));
__builder.AddComponentParameter(75, "HelpPlacement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Shared.Enums.NsHelpPlacement>(Lanletro.Shared.Enums.NsHelpPlacement.Right));
__builder.AddAttribute(76, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
{
    __builder2.OpenComponent<NsDropDown<string>>(77);
// The codes and labels come directly from Opts, as with the update method list.
__builder2.AddComponentParameter(78, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<string>?>(Opts.FuyoDayCodes));
__builder2.AddComponentParameter(79, "ToLabel", (object?)(Opts.FuyoDayLabel));
__builder2.AddComponentParameter(80, "Width", (object?)("16rem"));
__builder2.AddComponentParameter(81, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Work.Setting.有給_付与日数_区分));
// Changing the grant-days mode re-renders the section and can toggle PaidUnifiedByOffice, which
// shows or hides the four per-year inputs below.
__builder2.AddComponentParameter(82, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string?>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Work.Setting.有給_付与日数_区分 = __value, Work.Setting.有給_付与日数_区分))));
    __builder2.CloseComponent();
}
));
            __builder.CloseComponent();

            // The four indented rows are only built when the office-wide setting applies. Their
            // values stay stored when they are hidden.
            if (PaidUnifiedByOffice)
            {
                __builder.OpenComponent<NsFormRow>(83);
// The leading full-width spaces in these labels indent the four rows under 付与日数.
__builder.AddComponentParameter(84, "Label", (object?)("　　初年度付与日数"));
__builder.AddAttribute(85, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
{
    __builder2.OpenComponent<MudTooltip>(86);
// All four per-year inputs share the same tip text.
__builder2.AddComponentParameter(87, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(GallenoMsgText.TipPaidGrantDays));
__builder2.AddComponentParameter(88, "Placement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Placement>(MudBlazor.Placement.Right));
__builder2.AddComponentParameter(89, "Arrow", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder2.AddComponentParameter(90, "Inline", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
__builder2.AddComponentParameter(91, "ShowOnFocus", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
__builder2.AddAttribute(92, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
{
    __builder3.OpenComponent<NsNumber>(93);
__builder3.AddComponentParameter(94, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(Work.Setting.有給_付与日数_初年度));
// Stores v as given. Any range limit comes only from the NsNumber parameters that follow.
__builder3.AddComponentParameter(95, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.Decimal>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.Decimal>>(this, (v) => Work.Setting.有給_付与日数_初年度 = v)));
// Two integer digits and two decimals allow up to 99.99, and MinValue 0 rules out negatives. With
// PadDecimals true, a value of 10 is displayed as 10.00.
__builder3.AddComponentParameter(96, "IntegerDigits", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(2));
__builder3.AddComponentParameter(97, "DecimalPlaces", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(2));
__builder3.AddComponentParameter(98, "PadDecimals", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder3.AddComponentParameter(99, "MinValue", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(0m));
    __builder3.CloseComponent();
}
));
    __builder2.CloseComponent();
    // Whitespace markup separating the number box from the day unit.
    __builder2.AddMarkupContent(100, "\r\n                ");
    __builder2.OpenComponent<MudText>(101);
__builder2.AddComponentParameter(102, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body2));
__builder2.AddAttribute(103, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
{
    __builder3.AddMarkupContent(104, "日");
}
));
    __builder2.CloseComponent();
}
));
                __builder.CloseComponent();
                __builder.AddMarkupContent(105, "\r\n            ");
                __builder.OpenComponent<NsFormRow>(106);
__builder.AddComponentParameter(107, "Label", (object?)("　　次年度増加日数"));
__builder.AddAttribute(108, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
{
    __builder2.OpenComponent<MudTooltip>(109);
__builder2.AddComponentParameter(110, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(GallenoMsgText.TipPaidGrantDays));
__builder2.AddComponentParameter(111, "Placement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Placement>(MudBlazor.Placement.Right));
__builder2.AddComponentParameter(112, "Arrow", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder2.AddComponentParameter(113, "Inline", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
__builder2.AddComponentParameter(114, "ShowOnFocus", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
__builder2.AddAttribute(115, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
{
    __builder3.OpenComponent<NsNumber>(116);
// Next-year increase. The same digit, decimal and minimum settings apply as for the first-year
// days.
__builder3.AddComponentParameter(117, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(Work.Setting.有給_付与日数_次年度増加日数));
// Assigns the value directly, as the first-year row does, with no clamp in this component.
__builder3.AddComponentParameter(118, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.Decimal>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.Decimal>>(this, (v) => Work.Setting.有給_付与日数_次年度増加日数 = v)));
__builder3.AddComponentParameter(119, "IntegerDigits", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(2));
__builder3.AddComponentParameter(120, "DecimalPlaces", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(2));
__builder3.AddComponentParameter(121, "PadDecimals", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder3.AddComponentParameter(122, "MinValue", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(0m));
    __builder3.CloseComponent();
}
));
    __builder2.CloseComponent();
    __builder2.AddMarkupContent(123, "\r\n                ");
    __builder2.OpenComponent<MudText>(124);
__builder2.AddComponentParameter(125, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body2));
__builder2.AddAttribute(126, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
{
    __builder3.AddMarkupContent(127, "日");
}
));
    __builder2.CloseComponent();
}
));
                __builder.CloseComponent();
                __builder.AddMarkupContent(128, "\r\n            ");
                __builder.OpenComponent<NsFormRow>(129);
__builder.AddComponentParameter(130, "Label", (object?)("　　次々年度以降増加数"));
__builder.AddAttribute(131, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
{
    __builder2.OpenComponent<MudTooltip>(132);
__builder2.AddComponentParameter(133, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(GallenoMsgText.TipPaidGrantDays));
__builder2.AddComponentParameter(134, "Placement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Placement>(MudBlazor.Placement.Right));
__builder2.AddComponentParameter(135, "Arrow", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder2.AddComponentParameter(136, "Inline", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
__builder2.AddComponentParameter(137, "ShowOnFocus", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
__builder2.AddAttribute(138, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
{
    __builder3.OpenComponent<NsNumber>(139);
// Increase applied from the year after next onward. It uses the same input limits as the rows
// above.
__builder3.AddComponentParameter(140, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(Work.Setting.有給_付与日数_次次年度増加日数));
// The value is written straight into the setting, so the limits come from the NsNumber parameters
// alone.
__builder3.AddComponentParameter(141, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.Decimal>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.Decimal>>(this, (v) => Work.Setting.有給_付与日数_次次年度増加日数 = v)));
__builder3.AddComponentParameter(142, "IntegerDigits", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(2));
__builder3.AddComponentParameter(143, "DecimalPlaces", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(2));
__builder3.AddComponentParameter(144, "PadDecimals", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder3.AddComponentParameter(145, "MinValue", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(0m));
    __builder3.CloseComponent();
}
));
    __builder2.CloseComponent();
    __builder2.AddMarkupContent(146, "\r\n                ");
    __builder2.OpenComponent<MudText>(147);
__builder2.AddComponentParameter(148, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body2));
__builder2.AddAttribute(149, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
{
    __builder3.AddMarkupContent(150, "日");
}
));
    __builder2.CloseComponent();
}
));
                __builder.CloseComponent();
                __builder.AddMarkupContent(151, "\r\n            ");
                __builder.OpenComponent<NsFormRow>(152);
// Upper limit on granted days, the last of the four indented rows.
__builder.AddComponentParameter(153, "Label", (object?)("　　最高付与日数"));
__builder.AddAttribute(154, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
{
    __builder2.OpenComponent<MudTooltip>(155);
__builder2.AddComponentParameter(156, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(GallenoMsgText.TipPaidGrantDays));
__builder2.AddComponentParameter(157, "Placement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Placement>(MudBlazor.Placement.Right));
__builder2.AddComponentParameter(158, "Arrow", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder2.AddComponentParameter(159, "Inline", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
__builder2.AddComponentParameter(160, "ShowOnFocus", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
__builder2.AddAttribute(161, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
{
    __builder3.OpenComponent<NsNumber>(162);
// The cap is stored as its own field. No comparison with the per-year values is made here.
__builder3.AddComponentParameter(163, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(Work.Setting.有給_付与日数_上限));
// As with the other day inputs, v is assigned unchanged.
__builder3.AddComponentParameter(164, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.Decimal>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.Decimal>>(this, (v) => Work.Setting.有給_付与日数_上限 = v)));
__builder3.AddComponentParameter(165, "IntegerDigits", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(2));
__builder3.AddComponentParameter(166, "DecimalPlaces", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(2));
__builder3.AddComponentParameter(167, "PadDecimals", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder3.AddComponentParameter(168, "MinValue", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(0m));
    __builder3.CloseComponent();
}
));
    __builder2.CloseComponent();
    __builder2.AddMarkupContent(169, "\r\n                ");
    __builder2.OpenComponent<MudText>(170);
__builder2.AddComponentParameter(171, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body2));
__builder2.AddAttribute(172, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
{
    __builder3.AddMarkupContent(173, "日");
}
));
    __builder2.CloseComponent();
}
));
                __builder.CloseComponent();
            }

            // Divider before the ledger and base-date row. It is drawn whether or not the four
            // per-year rows were shown.
            __builder.OpenComponent<NsHorizontalBar>(174);
__builder.AddComponentParameter(175, "TopMargin", (object?)("0.5rem"));
__builder.AddComponentParameter(176, "BottomMargin", (object?)("0.5rem"));
__builder.AddComponentParameter(177, "HasSideMargin", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
            __builder.CloseComponent();

            // 管理簿作成区分 / 基準日区分
            __builder.OpenElement(178, "div");
// Wrapping flex row that places the ledger and base-date dropdowns side by side when there is
// room.
__builder.AddAttribute(179, "style", "display:flex; flex-wrap:wrap; gap:1rem;");

            __builder.OpenComponent<NsFormRow>(180);
__builder.AddComponentParameter(181, "Label", (object?)("有給管理簿"));
__builder.AddComponentParameter(182, "Inline", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder.AddComponentParameter(183, "InlineKeepLabelWidth", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
// Uses a second help key on the same help page as the grant-days row.
__builder.AddComponentParameter(184, "HelpKey", (object?)("有給設定_有給管理簿"));
__builder.AddComponentParameter(185, "HelpPage", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(HelpPage));
__builder.AddComponentParameter(186, "HelpPlacement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Shared.Enums.NsHelpPlacement>(Lanletro.Shared.Enums.NsHelpPlacement.Right));
__builder.AddAttribute(187, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
{
    __builder2.OpenComponent<NsDropDown<string>>(188);
// Ledger options follow the keys-plus-LabelOf pattern over their own dictionary.
__builder2.AddComponentParameter(189, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<string>?>(Opts.KanriboOpts.Keys));
__builder2.AddComponentParameter(190, "ToLabel", (object?)((System.Func<System.String?, System.String?>)((c) => OfficeDetailOptions.LabelOf(Opts.KanriboOpts, c))));
__builder2.AddComponentParameter(191, "Width", (object?)("11rem"));
__builder2.AddComponentParameter(192, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Work.Setting.有給_管理簿作成区分));
// Writes 有給_管理簿作成区分. No visibility flag reads this value, so it triggers no row changes.
__builder2.AddComponentParameter(193, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string?>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Work.Setting.有給_管理簿作成区分 = __value, Work.Setting.有給_管理簿作成区分))));
    __builder2.CloseComponent();
}
));
            __builder.CloseComponent();
            __builder.AddMarkupContent(194, "\r\n            ");
            __builder.OpenComponent<NsFormRow>(195);
__builder.AddComponentParameter(196, "Label", (object?)("基準日"));
__builder.AddComponentParameter(197, "Inline", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
__builder.AddAttribute(198, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
{
    __builder2.OpenComponent<NsDropDown<string>>(199);
// The base-date codes and labels come directly from Opts. The wide 27rem setting leaves room for
// longer labels.
__builder2.AddComponentParameter(200, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<string>?>(Opts.KijunbiCodes));
__builder2.AddComponentParameter(201, "ToLabel", (object?)(Opts.KijunbiLabel));
__builder2.AddComponentParameter(202, "Width", (object?)("27rem"));
__builder2.AddComponentParameter(203, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Work.Setting.有給_基準日区分));
// Writes 有給_基準日区分 as the last field in the managed block.
__builder2.AddComponentParameter(204, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string?>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Work.Setting.有給_基準日区分 = __value, Work.Setting.有給_基準日区分))));
    __builder2.CloseComponent();
}
));
            __builder.CloseComponent();

            // Closes the ledger/base-date row. It must come before the closing brace of the
            // PaidManaged block so the element tree stays balanced.
            __builder.CloseElement();
        }

        // Closes the outer column container, in both the managed and unmanaged states.
        __builder.CloseElement();
    }
}
