/*
 * Builds the rendered markup, in code, for a detail sub-screen that edits one record: a header, a
 * collapsible side navigation, four collapsible sections (basic fields, labor insurance numbers,
 * bank accounts and spare label names) and a footer with delete, cancel and save. Every input
 * reads its value from the shared `_work` object and writes edits straight back into it. Most
 * edits also call ClearFieldError for the matching JimuUnionField, so a shown error disappears as
 * soon as the user changes the value. Bank accounts are not edited inline: OpenBankDialogAsync
 * shows a modal and keeps `_activeModalCloseBridge` set only while that modal is open. The
 * sequence numbers passed to the builder are fixed constants, which is what lets Blazor's diff
 * match frames from one render to the next.
 */
using System.Linq;
using Lanletro.Domain.CMN.Components.MasterDetail;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Domain.CMN.Messages;
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Help;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Components.Layout;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Text.Json;
using Microsoft.JSInterop;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Models;
using Lanletro.Shared.SubWindows;

namespace Lanletro.Domain.CMN.Pages.SubContents;

/// <summary>
/// 事務組合詳細（サブ画面・id=CMN_NSC004）。
/// 選択した事務組合の事務組合情報詳細と、それに紐づく銀行口座（行集合）を入出力する。
/// </summary>
public partial class CmnNsc004DetailPage : CmnMasterDetailPageBase<JimuUnionField>, IAsyncDisposable
{
    /// <summary>
    /// Lays out the whole page. A full-viewport flex column holds NsLoading, and NsLoading wraps
    /// the header plus an NsEnterNavScope. Inside that scope sit the body row (navigation and the
    /// scrollable form) and then the footer. The form is wrapped twice: NsInitialFocus on the
    /// outside and NsBlurValidateScope on the inside, so every section input sits inside both.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display:flex; flex-direction:column; height:100vh; overflow:hidden; position:relative;");
        // The captured reference is assigned during rendering, so `_pageRoot` can be used only
        // after the first render has completed. It cannot be used during initialization.
        builder.AddElementReferenceCapture(3, r => _pageRoot = r);
        builder.OpenComponent<NsLoading>(4);
        builder.AddComponentParameter(5, "Visible", LoadingVisible);
        builder.AddComponentParameter(6, "Message", LoadingMessage);
        // The overlay's visibility comes from LoadingVisible, while BlockInput follows the
        // separate `_processing` flag. The two can therefore differ.
        builder.AddComponentParameter(7, "BlockInput", _processing);
        builder.AddComponentParameter(8, "ContentStyle", "flex:1 1 auto; display:flex; flex-direction:column; min-height:0;");
        // The child content is a nested RenderFragment with its own builder parameter. The
        // sequence numbers inside it form their own range and do not clash with the outer frames.
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
        {
            RenderHeader(content);
            // All `ns-enter-nav-*` classes used further down (skip, boundary, boundary-back,
            // cancel) are placed on elements rendered inside this scope.
            content.OpenComponent<NsEnterNavScope>(26);
            content.AddAttribute(27, "ChildContent", (RenderFragment)(scope =>
            {
                scope.OpenElement(28, "div");
                // `min-height:0` lets this flex child shrink below its content height. The inner
                // scroll container, not the whole page, then takes the overflow, while the page
                // root keeps `overflow:hidden`.
                scope.AddAttribute(29, "style", "flex:1 1 auto; display:flex; min-height:0;");
                RenderNav(scope);
                scope.OpenElement(122, "div");
                scope.AddAttribute(123, "class", "cmn-nsc004-scroll");
                scope.AddAttribute(124, "style", "flex:1 1 auto; min-width:0; overflow:auto; padding:1rem 1.25rem;");
                // `_formRoot` refers to the scrolling container that holds all four sections. It
                // is not the page root.
                scope.AddElementReferenceCapture(126, r => _formRoot = r);
                scope.OpenComponent<NsInitialFocus>(127);
                // Initial focus is tied to `_loaded`. It stays inactive until that flag is set, so
                // focus is not placed on inputs that are still empty.
                scope.AddComponentParameter(128, "Active", _loaded);
                scope.AddAttribute(129, "ChildContent", (RenderFragment)(focus =>
                {
                    focus.OpenComponent<NsBlurValidateScope>(130);
                    // Each blur inside the form is reported to OnFieldBlur as a string.
                    focus.AddComponentParameter(131, "OnFieldBlur", EventCallback.Factory.Create<string>(this, OnFieldBlur));
                    focus.AddAttribute(132, "ChildContent", (RenderFragment)(form =>
                    {
                        // The sections render in the same order as the Section enum and the
                        // navigation buttons: Basic, Roho, Bank, Yobi.
                        RenderBasicSection(form);
                        RenderRohoSection(form);
                        RenderBankSection(form);
                        RenderYobiSection(form);
                    }));
                    focus.CloseComponent();
                }));
                scope.CloseComponent();
                scope.CloseElement();
                scope.CloseElement();
                // The footer is emitted after the flex body div closes, so it sits below the
                // scroll area and stays in view while the form scrolls.
                RenderFooter(scope);
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>画面ヘッダ（アイコン＋タイトル）。</summary>
    private void RenderHeader(RenderTreeBuilder b)
    {
        // A fixed-height header bar (`flex:0 0 auto`) keeps its size while the body row below
        // takes the remaining height.
        b.OpenElement(10, "div");
        b.AddAttribute(11, "style", "flex:0 0 auto; display:flex; align-items:center; gap:0.75rem; padding:0.75rem 1rem; border-bottom:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));");
        b.OpenElement(13, "div");
        b.AddAttribute(14, "style", "flex:0 0 auto; width:2.5rem; height:2.5rem; border-radius:50%; display:flex; align-items:center; justify-content:center; background-color:#E1E6F2;");
        b.OpenComponent<NsIcon>(16);
        b.AddComponentParameter(17, "IconKey", IconKey.Office);
        b.AddComponentParameter(18, "Color", "#416DBF");
        b.AddComponentParameter(19, "Size", "1.5rem");
        b.CloseComponent();
        b.CloseElement();
        b.OpenElement(21, "span");
        b.AddAttribute(22, "style", "flex:1; font-weight:bold; font-size:1.125rem; white-space:nowrap; overflow:hidden; text-overflow:ellipsis;");
        // A long Title is cut off with an ellipsis, because the span has nowrap, hidden overflow
        // and `text-overflow:ellipsis`.
        b.AddContent(24, Title);
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>郵便番号（入力完了・フォーカス離脱で住所を自動検索、検索ボタンで住所検索画面）。</summary>
    private void RenderPostalCodeRow(RenderTreeBuilder r)
    {
        // Used as a method-group RenderFragment by the basic section. All lookup behaviour (search
        // button, group focus in/out, input completed) is delegated to `_postalSearch`. Unlike the
        // other inputs, no `data-ns-field` span wraps this control; its field name is passed
        // through FieldName instead.
        r.OpenComponent<NsPostNo>(198);
        // `nameof` gives the text "PostalCode", which is the same name as the enum member
        // JimuUnionField.PostalCode used for its errors.
        r.AddComponentParameter(199, "FieldName", nameof(JimuUnionField.PostalCode));
        r.AddComponentParameter(200, "OnSearch", EventCallback.Factory.Create(this, _postalSearch.OpenAddressSearchAsync));
        r.AddComponentParameter(201, "OnGroupFocusIn", EventCallback.Factory.Create<FocusEventArgs>(this, _postalSearch.OnFocusIn));
        r.AddComponentParameter(202, "OnGroupFocusOut", EventCallback.Factory.Create<FocusEventArgs>(this, _postalSearch.OnFocusOut));
        r.AddComponentParameter(203, "OnInputCompleted", EventCallback.Factory.Create(this, _postalSearch.OnInputCompleted));
        r.AddComponentParameter(204, "CustomErrorTexts", FieldErrors(JimuUnionField.PostalCode));
        r.AddComponentParameter(205, "CollapseErrors", true);
        r.AddComponentParameter(206, "Value", _work.Master.郵便番号);
        // The value is stored first and the PostalCode error is cleared afterwards. A later
        // validation therefore sees the new text.
        r.AddComponentParameter(207, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
        {
            _work.Master.郵便番号 = v;
            ClearFieldError(JimuUnionField.PostalCode);
        }));
        r.CloseComponent();
    }

    /// <summary>左側のセクションナビ（開閉トグル＋アンカー）。</summary>
    private void RenderNav(RenderTreeBuilder b)
    {
        b.OpenElement(31, "nav");
        // The nav is 2.75rem wide when collapsed and 11rem when expanded. `transition:flex-basis`
        // animates the change between the two.
        b.AddAttribute(32, "style", "flex:0 0 " + (_navCollapsed ? "2.75rem" : "11rem") + "; border-right:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12)); display:flex; flex-direction:column; gap:0.25rem; padding:0.75rem 0.5rem; overflow:auto; transition:flex-basis 0.15s;");
        b.OpenComponent<MudTooltip>(34);
        // The tooltip text flips with the state, so it always describes what the next click will
        // do.
        b.AddComponentParameter(35, "Text", _navCollapsed ? "メニューを開く" : "メニューを閉じる");
        b.AddComponentParameter(36, "Placement", Placement.Start);
        b.AddComponentParameter(37, "Inline", false);
        b.AddAttribute(38, "ChildContent", (RenderFragment)(t =>
        {
            t.OpenElement(39, "div");
            t.AddAttribute(40, "class", "cmn-nav-toggle");
            // The whole toggle div is the click target, not just the icon, and it calls ToggleNav.
            t.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNav));
            t.OpenComponent<NsIcon>(43);
            // The chevron points right while collapsed (click to open) and left while expanded
            // (click to close).
            t.AddComponentParameter(44, "IconKey", _navCollapsed ? IconKey.ChevronRight : IconKey.ChevronLeft);
            t.AddComponentParameter(45, "Color", "#416DBF");
            t.AddComponentParameter(46, "Size", NsRem.FromPx(16));
            t.CloseComponent();
            t.CloseElement();
        }));
        b.CloseComponent();
        // Expanded, the nav shows four full-label buttons. Collapsed, it shows four one-character
        // buttons, each wrapped in a right-side tooltip with the full label. Both variants call
        // GoToSection with the same Section values.
        if (!_navCollapsed)
        {
            b.OpenElement(47, "button");
            b.AddAttribute(48, "type", "button");
            // For example, when `_activeSection` is Section.Basic the class becomes "cmn-anchor
            // active ns-enter-nav-skip"; otherwise the double space left by the empty string does
            // no harm. The skip class keeps these buttons out of the enter-key navigation order.
            b.AddAttribute(49, "class", "cmn-anchor " + (_activeSection == Section.Basic ? "active" : "") + " ns-enter-nav-skip");
            // Each anchor button passes a fixed Section constant to GoToSection and does not
            // depend on the button's position.
            b.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToSection(Section.Basic)));
            b.AddContent(52, "基本情報");
            b.CloseElement();
            b.OpenElement(54, "button");
            b.AddAttribute(55, "type", "button");
            b.AddAttribute(56, "class", "cmn-anchor " + (_activeSection == Section.Roho ? "active" : "") + " ns-enter-nav-skip");
            b.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToSection(Section.Roho)));
            b.AddContent(59, "労働保険番号");
            b.CloseElement();
            b.OpenElement(61, "button");
            b.AddAttribute(62, "type", "button");
            b.AddAttribute(63, "class", "cmn-anchor " + (_activeSection == Section.Bank ? "active" : "") + " ns-enter-nav-skip");
            b.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToSection(Section.Bank)));
            b.AddContent(66, "銀行口座");
            b.CloseElement();
            b.OpenElement(68, "button");
            b.AddAttribute(69, "type", "button");
            b.AddAttribute(70, "class", "cmn-anchor " + (_activeSection == Section.Yobi ? "active" : "") + " ns-enter-nav-skip");
            b.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToSection(Section.Yobi)));
            b.AddContent(73, "総コン用予備欄");
            b.CloseElement();
        }
        else
        {
            // The collapsed branch uses different sequence numbers from the expanded one. Toggling
            // therefore replaces the buttons instead of patching one set into the other.
            b.OpenComponent<MudTooltip>(74);
            b.AddComponentParameter(75, "Text", "基本情報");
            b.AddComponentParameter(76, "Placement", Placement.Right);
            b.AddComponentParameter(77, "Inline", false);
            b.AddAttribute(78, "ChildContent", (RenderFragment)(t =>
            {
                t.OpenElement(79, "button");
                t.AddAttribute(80, "type", "button");
                t.AddAttribute(81, "class", "cmn-anchor cmn-anchor-mini " + (_activeSection == Section.Basic ? "active" : "") + " ns-enter-nav-skip");
                t.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToSection(Section.Basic)));
                t.AddContent(84, "基");
                t.CloseElement();
            }));
            b.CloseComponent();
            b.OpenComponent<MudTooltip>(86);
            b.AddComponentParameter(87, "Text", "労働保険番号");
            b.AddComponentParameter(88, "Placement", Placement.Right);
            b.AddComponentParameter(89, "Inline", false);
            b.AddAttribute(90, "ChildContent", (RenderFragment)(t =>
            {
                t.OpenElement(91, "button");
                t.AddAttribute(92, "type", "button");
                t.AddAttribute(93, "class", "cmn-anchor cmn-anchor-mini " + (_activeSection == Section.Roho ? "active" : "") + " ns-enter-nav-skip");
                t.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToSection(Section.Roho)));
                t.AddContent(96, "労");
                t.CloseElement();
            }));
            b.CloseComponent();
            b.OpenComponent<MudTooltip>(98);
            b.AddComponentParameter(99, "Text", "銀行口座");
            b.AddComponentParameter(100, "Placement", Placement.Right);
            b.AddComponentParameter(101, "Inline", false);
            b.AddAttribute(102, "ChildContent", (RenderFragment)(t =>
            {
                t.OpenElement(103, "button");
                t.AddAttribute(104, "type", "button");
                t.AddAttribute(105, "class", "cmn-anchor cmn-anchor-mini " + (_activeSection == Section.Bank ? "active" : "") + " ns-enter-nav-skip");
                t.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToSection(Section.Bank)));
                t.AddContent(108, "銀");
                t.CloseElement();
            }));
            b.CloseComponent();
            b.OpenComponent<MudTooltip>(110);
            b.AddComponentParameter(111, "Text", "総コン用予備欄");
            b.AddComponentParameter(112, "Placement", Placement.Right);
            b.AddComponentParameter(113, "Inline", false);
            b.AddAttribute(114, "ChildContent", (RenderFragment)(t =>
            {
                t.OpenElement(115, "button");
                t.AddAttribute(116, "type", "button");
                t.AddAttribute(117, "class", "cmn-anchor cmn-anchor-mini " + (_activeSection == Section.Yobi ? "active" : "") + " ns-enter-nav-skip");
                t.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToSection(Section.Yobi)));
                t.AddContent(120, "総");
                t.CloseElement();
            }));
            b.CloseComponent();
        }
        b.CloseElement();
    }

    /// <summary>基本情報セクション。</summary>
    private void RenderBasicSection(RenderTreeBuilder b)
    {
        // Each section slot carries a `data-section` value that matches its Section enum member
        // name. The slot element is also captured in its own field; for this section that field is
        // `_secBasic`.
        b.OpenElement(133, "div");
        b.AddAttribute(134, "class", "cmn-section-slot jgyof-section");
        b.AddAttribute(135, "data-section", "Basic");
        b.AddElementReferenceCapture(137, r => _secBasic = r);
        // Expansion is two-way bound to `_expBasic`, so a page-side change to the flag and a user
        // click on the header both stay in sync.
        b.OpenComponent<NsCollapsibleSection>(138);
        b.AddComponentParameter(139, "Title", "基本情報");
        b.AddComponentParameter(140, "Expanded", _expBasic);
        b.AddComponentParameter(141, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => _expBasic = v));
        b.AddAttribute(142, "ChildContent", (RenderFragment)(sec =>
        {
            // The NsErrorBoundary limits a rendering failure to this section. The Scope string
            // labels which section failed.
            sec.OpenComponent<NsErrorBoundary>(143);
            sec.AddComponentParameter(144, "Title", "基本情報");
            sec.AddComponentParameter(145, "Scope", "Cmn.JimuUnion.Detail.Basic");
            sec.AddAttribute(146, "ChildContent", (RenderFragment)(f =>
            {
                f.OpenElement(147, "div");
                f.AddAttribute(148, "style", "display:flex; flex-direction:column; gap:0.75rem; padding:0.25rem 0 0.75rem 0;");

                f.OpenComponent<NsFormRow>(150);
                f.AddComponentParameter(151, "Label", "事務組合コード");
                f.AddComponentParameter(152, "Required", true);
                f.AddComponentParameter(153, "HelpKey", "労保事務組合_事務組合コード");
                f.AddComponentParameter(154, "HelpPage", HelpPage);
                f.AddComponentParameter(155, "HelpPlacement", NsHelpPlacement.Label);
                f.AddAttribute(156, "ChildContent", (RenderFragment)(r =>
                {
                    // The span with `display:contents` creates no layout box of its own. It still
                    // carries the `data-ns-field` name for the input it wraps, so the form row
                    // layout is unchanged.
                    r.OpenElement(157, "span");
                    r.AddAttribute(158, "data-ns-field", "Code");
                    r.AddAttribute(159, "style", "display:contents");
                    r.OpenComponent<NsCodeBox<JimuUnionCode>>(161);
                    // For the code box, the error is cleared on every OnInput keystroke. Its
                    // ValueChanged handler only stores the value, which is the reverse of the
                    // other text rows.
                    r.AddComponentParameter(162, "OnInput", EventCallback.Factory.Create(this, () => ClearFieldError(JimuUnionField.Code)));
                    // The code is at most 2 characters, digits only, with IME disabled. The
                    // tooltip from DigitsTip(2) states the same limit.
                    r.AddComponentParameter(163, "MaxLength", 2);
                    r.AddComponentParameter(164, "ImeMode", ImeMode.Disabled);
                    r.AddComponentParameter(165, "DigitsOnly", true);
                    r.AddComponentParameter(166, "Required", true);
                    r.AddComponentParameter(167, "Tooltip", UiText.DigitsTip(2));
                    r.AddComponentParameter(168, "CustomErrorTexts", FieldErrors(JimuUnionField.Code));
                    r.AddComponentParameter(169, "CollapseErrors", true);
                    r.AddComponentParameter(170, "Value", _work.Master.事務組合コード);
                    r.AddComponentParameter(171, "ValueChanged", EventCallback.Factory.Create<JimuUnionCode>(this, v => _work.Master.事務組合コード = v));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();

                f.OpenComponent<NsFormRow>(173);
                f.AddComponentParameter(174, "Label", "事務組合名称");
                f.AddComponentParameter(175, "Required", true);
                f.AddComponentParameter(176, "HelpKey", "労保事務組合_事務組合名称");
                f.AddComponentParameter(177, "HelpPage", HelpPage);
                f.AddComponentParameter(178, "HelpPlacement", NsHelpPlacement.Label);
                f.AddAttribute(179, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenElement(180, "span");
                    r.AddAttribute(181, "data-ns-field", "Name");
                    r.AddAttribute(182, "style", "display:contents");
                    r.OpenComponent<NsTextBox>(184);
                    // The name limit of 72 is counted in bytes (NsTextLengthMode.Bytes), not
                    // characters. Wide characters therefore use up the limit faster than ASCII
                    // ones.
                    r.AddComponentParameter(185, "MaxLength", 72);
                    r.AddComponentParameter(186, "LengthMode", NsTextLengthMode.Bytes);
                    r.AddComponentParameter(187, "Width", "100%");
                    r.AddComponentParameter(188, "ImeMode", ImeMode.On);
                    r.AddComponentParameter(189, "Required", true);
                    r.AddComponentParameter(190, "CustomErrorTexts", FieldErrors(JimuUnionField.Name));
                    r.AddComponentParameter(191, "CollapseErrors", true);
                    r.AddComponentParameter(192, "Value", _work.Master.事務組合名称);
                    r.AddComponentParameter(193, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.事務組合名称 = v;
                        ClearFieldError(JimuUnionField.Name);
                    }));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();

                // The raw hr markup separates the identity fields from the address block. A
                // matching divider further down separates the address from the contact fields.
                f.AddMarkupContent(194, "<hr class=\"cmn-form-divider\">");

                f.OpenComponent<NsFormRow>(195);
                f.AddComponentParameter(196, "Label", "郵便番号");
                // The postal code row's content comes from the RenderPostalCodeRow method group and
                // is not built inline like the other rows.
                f.AddAttribute(197, "ChildContent", (RenderFragment)RenderPostalCodeRow);
                f.CloseComponent();

                f.OpenComponent<NsFormRow>(209);
                f.AddComponentParameter(210, "Label", "都道府県");
                f.AddAttribute(211, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenElement(212, "span");
                    r.AddAttribute(213, "data-ns-field", "PrefectureCode");
                    r.AddAttribute(214, "style", "display:contents");
                    r.OpenComponent<NsDropDown<string>>(216);
                    // The dropdown offers the codes from `_prefCodes`, shows each one through
                    // `_prefLabel`, and is Clearable, so the prefecture may be left empty.
                    r.AddComponentParameter(217, "Items", _prefCodes);
                    r.AddComponentParameter(218, "ToLabel", _prefLabel);
                    r.AddComponentParameter(219, "Width", "14rem");
                    r.AddComponentParameter(220, "Clearable", true);
                    r.AddComponentParameter(221, "CustomErrorTexts", FieldErrors(JimuUnionField.PrefectureCode));
                    r.AddComponentParameter(222, "CollapseErrors", true);
                    r.AddComponentParameter(223, "Value", _work.Master.都道府県コード);
                    r.AddComponentParameter(224, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.都道府県コード = v;
                        ClearFieldError(JimuUnionField.PrefectureCode);
                    }));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();

                f.OpenComponent<NsFormRow>(226);
                f.AddComponentParameter(227, "Label", "市区町村\u3000以降");
                f.AddAttribute(228, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenElement(229, "span");
                    r.AddAttribute(230, "data-ns-field", "Address1");
                    r.AddAttribute(231, "style", "display:contents");
                    r.OpenComponent<NsTextBox>(233);
                    r.AddComponentParameter(234, "MaxLength", 50);
                    r.AddComponentParameter(235, "LengthMode", NsTextLengthMode.Bytes);
                    r.AddComponentParameter(236, "Width", "100%");
                    r.AddComponentParameter(237, "ImeMode", ImeMode.On);
                    r.AddComponentParameter(238, "CustomErrorTexts", FieldErrors(JimuUnionField.Address1));
                    r.AddComponentParameter(239, "CollapseErrors", true);
                    r.AddComponentParameter(240, "Value", _work.Master.住所1);
                    r.AddComponentParameter(241, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.住所1 = v;
                        ClearFieldError(JimuUnionField.Address1);
                    }));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();

                f.OpenComponent<NsFormRow>(243);
                // The empty label keeps the second address line aligned under the first in the
                // label column.
                f.AddComponentParameter(244, "Label", "");
                f.AddAttribute(245, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenElement(246, "span");
                    r.AddAttribute(247, "data-ns-field", "Address2");
                    r.AddAttribute(248, "style", "display:contents");
                    r.OpenComponent<NsTextBox>(250);
                    // The second address line allows 40 bytes, fewer than the 50 allowed on the
                    // first line.
                    r.AddComponentParameter(251, "MaxLength", 40);
                    r.AddComponentParameter(252, "LengthMode", NsTextLengthMode.Bytes);
                    r.AddComponentParameter(253, "Width", "100%");
                    r.AddComponentParameter(254, "ImeMode", ImeMode.On);
                    r.AddComponentParameter(255, "CustomErrorTexts", FieldErrors(JimuUnionField.Address2));
                    r.AddComponentParameter(256, "CollapseErrors", true);
                    r.AddComponentParameter(257, "Value", _work.Master.住所2);
                    r.AddComponentParameter(258, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.住所2 = v;
                        ClearFieldError(JimuUnionField.Address2);
                    }));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();

                f.AddMarkupContent(259, "<hr class=\"cmn-form-divider\">");

                // A pair div puts two inline rows side by side. The first row keeps the standard
                // label width, and the second uses `cmn-pair-label-second`. The representative and
                // corporate-number pairs below follow the same pattern.
                f.OpenElement(260, "div");
                f.AddAttribute(261, "class", "cmn-form-pair cmn-form-pair--tel");
                f.OpenComponent<NsFormRow>(263);
                f.AddComponentParameter(264, "Label", "電話番号");
                f.AddComponentParameter(265, "Inline", true);
                f.AddComponentParameter(266, "InlineKeepLabelWidth", true);
                f.AddAttribute(267, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenElement(268, "span");
                    r.AddAttribute(269, "data-ns-field", "Tel");
                    r.AddAttribute(270, "style", "display:contents");
                    r.OpenComponent<NsTelBox>(272);
                    // Both phone boxes take their width from the CSS variable `--pair-field-w`, so
                    // the pair's class controls the width rather than this code.
                    r.AddComponentParameter(273, "Width", "var(--pair-field-w)");
                    r.AddComponentParameter(274, "FieldName", "電話番号");
                    // Both the phone and FAX boxes show the tooltip from PhoneTip(13).
                    r.AddComponentParameter(275, "Tooltip", UiText.PhoneTip(13));
                    r.AddComponentParameter(276, "CustomErrorTexts", FieldErrors(JimuUnionField.Tel));
                    r.AddComponentParameter(277, "CollapseErrors", true);
                    r.AddComponentParameter(278, "Value", _work.Master.電話番号);
                    r.AddComponentParameter(279, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.電話番号 = v;
                        ClearFieldError(JimuUnionField.Tel);
                    }));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();
                f.OpenComponent<NsFormRow>(281);
                f.AddComponentParameter(282, "Label", "FAX番号");
                f.AddComponentParameter(283, "Inline", true);
                f.AddComponentParameter(284, "LabelClass", "cmn-pair-label-second");
                f.AddAttribute(285, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenElement(286, "span");
                    r.AddAttribute(287, "data-ns-field", "Fax");
                    r.AddAttribute(288, "style", "display:contents");
                    r.OpenComponent<NsTelBox>(290);
                    r.AddComponentParameter(291, "Width", "var(--pair-field-w)");
                    r.AddComponentParameter(292, "FieldName", "FAX番号");
                    r.AddComponentParameter(293, "Tooltip", UiText.PhoneTip(13));
                    r.AddComponentParameter(294, "CustomErrorTexts", FieldErrors(JimuUnionField.Fax));
                    r.AddComponentParameter(295, "CollapseErrors", true);
                    r.AddComponentParameter(296, "Value", _work.Master.FAX番号);
                    r.AddComponentParameter(297, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.FAX番号 = v;
                        ClearFieldError(JimuUnionField.Fax);
                    }));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();
                f.CloseElement();

                f.OpenElement(299, "div");
                f.AddAttribute(300, "class", "cmn-form-pair cmn-form-pair--rep");
                f.OpenComponent<NsFormRow>(302);
                f.AddComponentParameter(303, "Label", "代表者職名");
                f.AddComponentParameter(304, "Inline", true);
                f.AddComponentParameter(305, "InlineKeepLabelWidth", true);
                f.AddAttribute(306, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenElement(307, "span");
                    r.AddAttribute(308, "data-ns-field", "RepresentativeTitle");
                    r.AddAttribute(309, "style", "display:contents");
                    r.OpenComponent<NsTextBox>(311);
                    r.AddComponentParameter(312, "MaxLength", 20);
                    r.AddComponentParameter(313, "LengthMode", NsTextLengthMode.Bytes);
                    r.AddComponentParameter(314, "Width", "var(--pair-field-w)");
                    r.AddComponentParameter(315, "ImeMode", ImeMode.On);
                    r.AddComponentParameter(316, "CustomErrorTexts", FieldErrors(JimuUnionField.RepresentativeTitle));
                    r.AddComponentParameter(317, "CollapseErrors", true);
                    r.AddComponentParameter(318, "Value", _work.Master.代表者職名);
                    r.AddComponentParameter(319, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.代表者職名 = v;
                        ClearFieldError(JimuUnionField.RepresentativeTitle);
                    }));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();
                f.OpenComponent<NsFormRow>(321);
                f.AddComponentParameter(322, "Label", "代表者氏名");
                f.AddComponentParameter(323, "Inline", true);
                f.AddComponentParameter(324, "LabelClass", "cmn-pair-label-second");
                f.AddAttribute(325, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenElement(326, "span");
                    r.AddAttribute(327, "data-ns-field", "RepresentativeName");
                    r.AddAttribute(328, "style", "display:contents");
                    r.OpenComponent<NsTextBox>(330);
                    r.AddComponentParameter(331, "MaxLength", 20);
                    r.AddComponentParameter(332, "LengthMode", NsTextLengthMode.Bytes);
                    r.AddComponentParameter(333, "Width", "var(--pair-field-w)");
                    r.AddComponentParameter(334, "ImeMode", ImeMode.On);
                    r.AddComponentParameter(335, "CustomErrorTexts", FieldErrors(JimuUnionField.RepresentativeName));
                    r.AddComponentParameter(336, "CollapseErrors", true);
                    r.AddComponentParameter(337, "Value", _work.Master.代表者氏名);
                    r.AddComponentParameter(338, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.代表者氏名 = v;
                        ClearFieldError(JimuUnionField.RepresentativeName);
                    }));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();
                f.CloseElement();

                f.OpenComponent<NsFormRow>(340);
                f.AddComponentParameter(341, "Label", "担当者");
                f.AddAttribute(342, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenElement(343, "span");
                    r.AddAttribute(344, "data-ns-field", "ContactName");
                    r.AddAttribute(345, "style", "display:contents");
                    r.OpenComponent<NsTextBox>(347);
                    r.AddComponentParameter(348, "MaxLength", 10);
                    r.AddComponentParameter(349, "LengthMode", NsTextLengthMode.Bytes);
                    r.AddComponentParameter(350, "Width", "16rem");
                    r.AddComponentParameter(351, "ImeMode", ImeMode.On);
                    r.AddComponentParameter(352, "CustomErrorTexts", FieldErrors(JimuUnionField.ContactName));
                    r.AddComponentParameter(353, "CollapseErrors", true);
                    r.AddComponentParameter(354, "Value", _work.Master.担当者氏名);
                    r.AddComponentParameter(355, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.担当者氏名 = v;
                        ClearFieldError(JimuUnionField.ContactName);
                    }));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();

                // This pair holds a checkbox and, only when HoujinRegistered is true, the
                // corporate number input next to it.
                f.OpenElement(357, "div");
                f.AddAttribute(358, "class", "cmn-form-pair cmn-form-pair--houjin");
                f.OpenComponent<NsFormRow>(360);
                f.AddComponentParameter(361, "Label", "法人番号登録有無");
                f.AddComponentParameter(362, "Inline", true);
                f.AddComponentParameter(363, "InlineKeepLabelWidth", true);
                f.AddAttribute(364, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenComponent<MudCheckBox<bool>>(365);
                    r.AddComponentParameter(366, "Label", "登録有");
                    r.AddComponentParameter(367, "Dense", true);
                    // The checkbox writes `_work.Houjin.Registered` directly and clears no field
                    // error.
                    r.AddComponentParameter(368, "Value", _work.Houjin.Registered);
                    r.AddComponentParameter(369, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => _work.Houjin.Registered = v));
                    r.CloseComponent();
                }));
                f.CloseComponent();
                // When HoujinRegistered is false, the number row is left out of the tree. Nothing
                // here resets `_work.Houjin.Number`, so a value typed earlier stays in `_work`.
                if (HoujinRegistered)
                {
                    f.OpenComponent<NsFormRow>(370);
                    f.AddComponentParameter(371, "Label", "法人番号");
                    f.AddComponentParameter(372, "Inline", true);
                    f.AddComponentParameter(373, "LabelClass", "cmn-pair-label-second");
                    f.AddComponentParameter(374, "HelpKey", "事務組合_法人番号");
                    f.AddComponentParameter(375, "HelpPage", HelpPage);
                    f.AddComponentParameter(376, "HelpPlacement", NsHelpPlacement.Label);
                    f.AddAttribute(377, "ChildContent", (RenderFragment)(r =>
                    {
                        r.OpenComponent<MudTooltip>(378);
                        r.AddComponentParameter(379, "Text", UiText.DigitsTip(13));
                        r.AddComponentParameter(380, "Placement", Placement.Start);
                        r.AddComponentParameter(381, "Arrow", true);
                        r.AddComponentParameter(382, "Inline", false);
                        // With ShowOnFocus set to false, the 13-digit hint appears on hover but
                        // not while the user is typing in the field.
                        r.AddComponentParameter(383, "ShowOnFocus", false);
                        r.AddAttribute(384, "ChildContent", (RenderFragment)(t =>
                        {
                            t.OpenComponent<NsCorporateNumber>(385);
                            // `ToString` on the enum member gives "HoujinNumber". That is the same
                            // name ClearFieldError uses in the handler below.
                            t.AddComponentParameter(386, "FieldName", JimuUnionField.HoujinNumber.ToString());
                            t.AddComponentParameter(387, "Value", _work.Houjin.Number);
                            t.AddComponentParameter(388, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                            {
                                _work.Houjin.Number = v;
                                ClearFieldError(JimuUnionField.HoujinNumber);
                            }));
                            t.CloseComponent();
                        }));
                        r.CloseComponent();
                    }));
                    f.CloseComponent();
                }
                // This CloseElement ends the houjin pair div. The conditional number row above
                // sits inside that div, whichever branch ran.
                f.CloseElement();

                f.OpenComponent<NsFormRow>(390);
                f.AddComponentParameter(391, "Label", "適格請求書登録事業者\u3000登録番号");
                f.AddComponentParameter(392, "NoWrapLabel", true);
                f.AddAttribute(393, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenComponent<MudText>(394);
                    r.AddComponentParameter(395, "Typo", Typo.body2);
                    r.AddComponentParameter(396, "Style", "font-weight:600;");
                    // The "T" is separate static text shown before the input. It is not part of
                    // the bound value, so 登録番号 holds only the 13-digit text.
                    r.AddAttribute(397, "ChildContent", (RenderFragment)(t => t.AddContent(398, "T")));
                    r.CloseComponent();
                    r.OpenElement(400, "span");
                    r.AddAttribute(401, "data-ns-field", "RegistrationNumber");
                    r.AddAttribute(402, "style", "display:contents");
                    r.OpenComponent<NsTextBox>(404);
                    // Unlike most text rows, no LengthMode is set here. The input is restricted by
                    // NsInputFilter.Digits and a 13-character maximum.
                    r.AddComponentParameter(405, "MaxLength", 13);
                    r.AddComponentParameter(406, "ImeMode", ImeMode.Disabled);
                    r.AddComponentParameter(407, "InputFilter", NsInputFilter.Digits);
                    r.AddComponentParameter(408, "Tooltip", UiText.DigitsTip(13));
                    r.AddComponentParameter(409, "CustomErrorTexts", FieldErrors(JimuUnionField.RegistrationNumber));
                    r.AddComponentParameter(410, "CollapseErrors", true);
                    r.AddComponentParameter(411, "Value", _work.Master.登録番号);
                    r.AddComponentParameter(412, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.登録番号 = v;
                        ClearFieldError(JimuUnionField.RegistrationNumber);
                    }));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();

                f.CloseElement();
            }));
            sec.CloseComponent();
        }));
        b.CloseComponent();
        b.CloseElement();
    }

    /// <summary>労働保険番号セクション（表示設定切替＋共通欄＋番号表）。</summary>
    private void RenderRohoSection(RenderTreeBuilder b)
    {
        // The section has three parts: a four-way view switch, a shared row of common number
        // inputs, and a table. Only the table for the current `_rohoView` is rendered.
        b.OpenElement(414, "div");
        b.AddAttribute(415, "class", "cmn-section-slot jgyof-section");
        b.AddAttribute(416, "data-section", "Roho");
        b.AddElementReferenceCapture(418, r => _secRoho = r);
        b.OpenComponent<NsCollapsibleSection>(419);
        b.AddComponentParameter(420, "Title", "労働保険番号（末尾別 基幹番号設定）");
        b.AddComponentParameter(421, "Expanded", _expRoho);
        b.AddComponentParameter(422, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => _expRoho = v));
        b.AddAttribute(423, "ChildContent", (RenderFragment)(sec =>
        {
            sec.OpenComponent<NsErrorBoundary>(424);
            sec.AddComponentParameter(425, "Title", "労働保険番号");
            sec.AddComponentParameter(426, "Scope", "Cmn.JimuUnion.Detail.LaborInsurance");
            sec.AddAttribute(427, "ChildContent", (RenderFragment)(f =>
            {
                // Ex2 and Ex3 are the views whose tables are rendered read-only (Editable false).
                // In those views the common inputs carry the boundary classes used by enter-key
                // navigation.
                var boundary = _rohoView is RohoView.Ex2 or RohoView.Ex3;

                f.OpenElement(428, "div");
                f.AddAttribute(429, "style", "display:contents;");
                // A `display:contents` div wraps the switch, the common inputs and the table for
                // the `_rohoContent` reference without changing the section layout.
                f.AddElementReferenceCapture(431, r => _rohoContent = r);
                f.OpenElement(432, "div");
                f.AddAttribute(433, "class", "cmn-roho-switch");
                f.OpenComponent<NsButtonGroup>(435);
                f.AddAttribute(436, "ChildContent", (RenderFragment)(g =>
                {
                    g.OpenComponent<NsButton>(437);
                    g.AddComponentParameter(438, "Variant", Variant.Outlined);
                    g.AddComponentParameter(439, "Color", Color.Default);
                    g.AddComponentParameter(440, "ButtonType", ButtonType.Button);
                    g.AddComponentParameter(441, "Text", "標準設定");
                    // RohoModeClass supplies each mode button's class for its RohoView. The skip
                    // class is added so the switch buttons are passed over by enter-key
                    // navigation.
                    g.AddComponentParameter(442, "Class", RohoModeClass(RohoView.Standard) + " ns-enter-nav-skip");
                    g.AddComponentParameter(443, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchRohoView(RohoView.Standard)));
                    g.CloseComponent();
                    g.OpenComponent<NsButton>(445);
                    g.AddComponentParameter(446, "Variant", Variant.Outlined);
                    g.AddComponentParameter(447, "Color", Color.Default);
                    g.AddComponentParameter(448, "ButtonType", ButtonType.Button);
                    g.AddComponentParameter(449, "Text", "拡張①（船舶事業等）");
                    g.AddComponentParameter(450, "Class", RohoModeClass(RohoView.Ex1) + " ns-enter-nav-skip");
                    g.AddComponentParameter(451, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchRohoView(RohoView.Ex1)));
                    g.CloseComponent();
                    g.OpenComponent<NsButton>(453);
                    g.AddComponentParameter(454, "Variant", Variant.Outlined);
                    g.AddComponentParameter(455, "Color", Color.Default);
                    g.AddComponentParameter(456, "ButtonType", ButtonType.Button);
                    g.AddComponentParameter(457, "Text", "拡張②");
                    g.AddComponentParameter(458, "Class", RohoModeClass(RohoView.Ex2) + " ns-enter-nav-skip");
                    g.AddComponentParameter(459, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchRohoView(RohoView.Ex2)));
                    g.CloseComponent();
                    g.OpenComponent<NsButton>(461);
                    g.AddComponentParameter(462, "Variant", Variant.Outlined);
                    g.AddComponentParameter(463, "Color", Color.Default);
                    g.AddComponentParameter(464, "ButtonType", ButtonType.Button);
                    g.AddComponentParameter(465, "Text", "拡張③");
                    g.AddComponentParameter(466, "Class", RohoModeClass(RohoView.Ex3) + " ns-enter-nav-skip");
                    g.AddComponentParameter(467, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchRohoView(RohoView.Ex3)));
                    g.CloseComponent();
                }));
                f.CloseComponent();

                f.OpenElement(469, "div");
                f.AddAttribute(470, "class", "cmn-roho-common");
                // The two-argument AddAttribute overload renders the attribute as a boolean true,
                // so `data-ns-roho-common` is a valueless marker.
                f.AddAttribute(471, "data-ns-roho-common");
                f.OpenComponent<NsTextBox>(473);
                // The four common boxes are parts 1–4 of one number read by CommonNo. Edits go to
                // OnCommonNoChanged with CommonSetId and the part index. The parts allow 2, 1, 2
                // and 5 digits, for 10 digits in total.
                f.AddComponentParameter(474, "Value", CommonNo(1));
                f.AddComponentParameter(475, "ValueChanged", EventCallback.Factory.Create<string>(this, v => OnCommonNoChanged(CommonSetId, 1, v)));
                f.AddComponentParameter(476, "Label", "府県");
                f.AddComponentParameter(477, "MaxLength", 2);
                f.AddComponentParameter(478, "ImeMode", ImeMode.Disabled);
                f.AddComponentParameter(479, "InputFilter", NsInputFilter.Digits);
                // While CommonInputsVisible is false, every common box is disabled and the digit
                // tooltips are dropped. Their values are still rendered from CommonNo.
                f.AddComponentParameter(480, "Tooltip", CommonInputsVisible ? UiText.DigitsTip(2) : null);
                // Only in Ex2/Ex3 does the first common box get `ns-enter-nav-boundary-back`. Its
                // key handler, OnCommonFukenKeyDown, is attached in every view.
                f.AddComponentParameter(481, "Class", boundary ? "ns-enter-nav-boundary-back" : null);
                f.AddComponentParameter(482, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnCommonFukenKeyDown));
                f.AddComponentParameter(483, "Disabled", !CommonInputsVisible);
                f.CloseComponent();
                f.OpenComponent<NsTextBox>(485);
                f.AddComponentParameter(486, "Value", CommonNo(2));
                f.AddComponentParameter(487, "ValueChanged", EventCallback.Factory.Create<string>(this, v => OnCommonNoChanged(CommonSetId, 2, v)));
                f.AddComponentParameter(488, "Label", "所掌");
                f.AddComponentParameter(489, "MaxLength", 1);
                f.AddComponentParameter(490, "ImeMode", ImeMode.Disabled);
                f.AddComponentParameter(491, "InputFilter", NsInputFilter.Digits);
                f.AddComponentParameter(492, "Tooltip", CommonInputsVisible ? UiText.DigitsTip(1) : null);
                f.AddComponentParameter(493, "Disabled", !CommonInputsVisible);
                f.CloseComponent();
                f.OpenComponent<NsTextBox>(495);
                f.AddComponentParameter(496, "Value", CommonNo(3));
                f.AddComponentParameter(497, "ValueChanged", EventCallback.Factory.Create<string>(this, v => OnCommonNoChanged(CommonSetId, 3, v)));
                f.AddComponentParameter(498, "Label", "管轄");
                f.AddComponentParameter(499, "MaxLength", 2);
                f.AddComponentParameter(500, "ImeMode", ImeMode.Disabled);
                f.AddComponentParameter(501, "InputFilter", NsInputFilter.Digits);
                f.AddComponentParameter(502, "Tooltip", CommonInputsVisible ? UiText.DigitsTip(2) : null);
                f.AddComponentParameter(503, "Disabled", !CommonInputsVisible);
                f.CloseComponent();
                f.OpenComponent<MudTooltip>(505);
                // The tooltip around the 基幹番号 box is disabled together with the inputs, so it
                // shows only while CommonInputsVisible is true.
                f.AddComponentParameter(506, "Text", CmnMsgText.TipExtendedCommonNoFill(5, 0, 8));
                f.AddComponentParameter(507, "Placement", Placement.Start);
                f.AddComponentParameter(508, "Inline", false);
                f.AddComponentParameter(509, "ShowOnFocus", false);
                f.AddComponentParameter(510, "Disabled", !CommonInputsVisible);
                f.AddAttribute(511, "ChildContent", (RenderFragment)(t =>
                {
                    t.OpenComponent<NsTextBox>(512);
                    t.AddComponentParameter(513, "Value", CommonNo(4));
                    t.AddComponentParameter(514, "ValueChanged", EventCallback.Factory.Create<string>(this, v => OnCommonNoChanged(CommonSetId, 4, v)));
                    t.AddComponentParameter(515, "Label", "基幹番号");
                    t.AddComponentParameter(516, "MaxLength", 5);
                    t.AddComponentParameter(517, "ImeMode", ImeMode.Disabled);
                    t.AddComponentParameter(518, "InputFilter", NsInputFilter.Digits);
                    // This condition repeats `boundary` inline. In Ex2/Ex3 the last common box
                    // becomes the forward boundary, and OnCommonKikanKeyDown handles its keys.
                    t.AddComponentParameter(519, "Class", _rohoView is RohoView.Ex2 or RohoView.Ex3 ? "ns-enter-nav-boundary" : null);
                    t.AddComponentParameter(520, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnCommonKikanKeyDown));
                    t.AddComponentParameter(521, "Disabled", !CommonInputsVisible);
                    t.CloseComponent();
                }));
                f.CloseComponent();
                f.CloseElement();
                f.CloseElement();

                f.OpenElement(523, "div");
                f.AddAttribute(524, "class", "cmn-roho-scroll");
                // Standard and Ex1 are editable and chained. The last cell of Standard moves to
                // Ex1, the last cell of Ex1 moves to Ex2, and Shift+Enter in Ex1's first cell
                // returns to Standard through SwitchRohoViewBack. Ex2 and Ex3 get no callbacks at
                // all.
                switch (_rohoView)
                {
                    case RohoView.Standard:
                        // Each case uses its own sequence numbers (526, 531, 537, 540). Switching
                        // views therefore makes Blazor dispose the old table instance and create a
                        // new one, instead of reusing it with different Rows.
                        f.OpenComponent<CmnNsc004RohoTable>(526);
                        f.AddComponentParameter(527, "Rows", _work.Roho.Standard);
                        f.AddComponentParameter(528, "Editable", true);
                        // A row change inside the table re-renders this page, so values computed
                        // during render, such as HasSavableChanges for the save button, are read
                        // again.
                        f.AddComponentParameter(529, "OnRowChanged", EventCallback.Factory.Create(this, () => StateHasChanged()));
                        f.AddComponentParameter(530, "OnLastCellEnter", EventCallback.Factory.Create(this, () => SwitchRohoView(RohoView.Ex1)));
                        f.CloseComponent();
                        break;
                    case RohoView.Ex1:
                        f.OpenComponent<CmnNsc004RohoTable>(531);
                        f.AddComponentParameter(532, "Rows", _work.Roho.Ex1);
                        f.AddComponentParameter(533, "Editable", true);
                        f.AddComponentParameter(534, "OnRowChanged", EventCallback.Factory.Create(this, () => StateHasChanged()));
                        f.AddComponentParameter(535, "OnLastCellEnter", EventCallback.Factory.Create(this, () => SwitchRohoView(RohoView.Ex2)));
                        f.AddComponentParameter(536, "OnFirstCellShiftEnter", EventCallback.Factory.Create(this, () => SwitchRohoViewBack(RohoView.Standard)));
                        f.CloseComponent();
                        break;
                    case RohoView.Ex2:
                        f.OpenComponent<CmnNsc004RohoTable>(537);
                        f.AddComponentParameter(538, "Rows", _work.Roho.Ex2);
                        f.AddComponentParameter(539, "Editable", false);
                        f.CloseComponent();
                        break;
                    case RohoView.Ex3:
                        f.OpenComponent<CmnNsc004RohoTable>(540);
                        f.AddComponentParameter(541, "Rows", _work.Roho.Ex3);
                        f.AddComponentParameter(542, "Editable", false);
                        f.CloseComponent();
                        break;
                }
                f.CloseElement();
                f.CloseElement();
            }));
            sec.CloseComponent();
        }));
        b.CloseComponent();
        b.CloseElement();
    }

    /// <summary>銀行口座セクション（件数表示・追加ボタン・口座グリッド）。</summary>
    private void RenderBankSection(RenderTreeBuilder b)
    {
        // The grid shows `_work.Bank.View` read-only. Changes happen in a dialog, and the captions
        // state that additions, edits and strike-through deletions are only applied when the
        // record is saved.
        b.OpenElement(544, "div");
        b.AddAttribute(545, "class", "cmn-section-slot jgyof-section");
        b.AddAttribute(546, "data-section", "Bank");
        b.AddElementReferenceCapture(548, r => _secBank = r);
        b.OpenComponent<NsCollapsibleSection>(549);
        b.AddComponentParameter(550, "Title", "銀行口座");
        b.AddComponentParameter(551, "Expanded", _expBank);
        b.AddComponentParameter(552, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => _expBank = v));
        b.AddAttribute(553, "ChildContent", (RenderFragment)(sec =>
        {
            sec.OpenComponent<NsErrorBoundary>(554);
            sec.AddComponentParameter(555, "Title", "銀行口座");
            sec.AddComponentParameter(556, "Scope", "Cmn.JimuUnion.Detail.BankAccount");
            sec.AddAttribute(557, "ChildContent", (RenderFragment)(f =>
            {
                f.OpenElement(558, "div");
                f.AddAttribute(559, "style", "display:flex; flex-direction:column; gap:0.5rem; padding:0.25rem 0 0.75rem 0;");
                f.OpenElement(561, "div");
                f.AddAttribute(562, "style", "display:flex; align-items:center; gap:0.75rem;");
                f.OpenElement(564, "div");
                f.AddAttribute(565, "style", "display:flex; flex-direction:column; min-width:0;");
                f.OpenComponent<MudText>(567);
                f.AddComponentParameter(568, "Typo", Typo.caption);
                f.AddAttribute(569, "ChildContent", (RenderFragment)(t => t.AddContent(570, "行をダブルクリックすると編集画面を開きます。")));
                f.CloseComponent();
                f.OpenComponent<MudText>(572);
                f.AddComponentParameter(573, "Typo", Typo.caption);
                f.AddComponentParameter(574, "Color", Color.Secondary);
                f.AddAttribute(575, "ChildContent", (RenderFragment)(t => t.AddContent(576, "削除は取り消し線で表現され、「保存」を押すことで確定します。")));
                f.CloseComponent();
                f.OpenComponent<MudText>(578);
                f.AddComponentParameter(579, "Typo", Typo.caption);
                f.AddComponentParameter(580, "Color", Color.Error);
                f.AddAttribute(581, "ChildContent", (RenderFragment)(t =>
                {
                    t.AddContent(582, "入力した銀行口座は仮保存です。事務組合の「");
                    t.AddContent(583, "保存");
                    t.AddContent(584, "」実行時にまとめて反映されます。");
                }));
                f.CloseComponent();
                f.CloseElement();
                f.AddMarkupContent(585, "<div style=\"flex:1 1 auto;\"></div>");
                f.OpenComponent<MudText>(586);
                f.AddComponentParameter(587, "Typo", Typo.body2);
                f.AddComponentParameter(588, "Style", "font-weight:600; white-space:nowrap;");
                // The count turns to the error color when `_work.Bank.ExceedsMaxAccounts` is true.
                // In every other case it uses the default color.
                f.AddComponentParameter(589, "Color", _work.Bank.ExceedsMaxAccounts ? Color.Error : Color.Default);
                f.AddAttribute(590, "ChildContent", (RenderFragment)(t =>
                {
                    // The counter reads as ActiveCount, " / ", then MaxBankAccounts. For example,
                    // 3 active rows render as "3 / " followed by the limit.
                    t.AddContent(591, _work.Bank.ActiveCount);
                    t.AddContent(592, " / ");
                    t.AddContent(593, MaxBankAccounts);
                }));
                f.CloseComponent();
                f.OpenComponent<NsButton>(595);
                f.AddComponentParameter(596, "Text", "追加");
                f.AddComponentParameter(597, "Glyph", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                f.AddComponentParameter(598, "IconColor", "#FFFFFF");
                f.AddComponentParameter(599, "Class", "ns-enter-nav-skip");
                f.AddComponentParameter(600, "Variant", Variant.Filled);
                f.AddComponentParameter(601, "Color", Color.Primary);
                f.AddComponentParameter(602, "ButtonType", ButtonType.Button);
                // The add button is disabled whenever `_work.Bank.CanAddAccount` is false, and a
                // click calls OpenBankAddDialogAsync.
                f.AddComponentParameter(603, "Disabled", !_work.Bank.CanAddAccount);
                f.AddComponentParameter(604, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenBankAddDialogAsync));
                f.CloseComponent();
                f.CloseElement();

                f.OpenElement(606, "div");
                // The host div gets the BankGridHostId id. The grid receives BankGridHostSelector
                // as its SortUiHostSelector.
                f.AddAttribute(607, "id", BankGridHostId);
                f.AddAttribute(608, "style", "min-width:0;");
                // The grid component exists only while View has at least one row. With no rows a
                // hint text is shown instead, and the grid instance is discarded.
                if (_work.Bank.View.Any())
                {
                    f.OpenComponent<NsSpreadDataGrid<JimuUnionBankLine>>(610);
                    f.AddComponentParameter(611, "Items", _work.Bank.View);
                    // Multiple sort lets the user sort by several columns at once. Each column
                    // supplies its own SortBy key.
                    f.AddComponentParameter(612, "SortMode", SortMode.Multiple);
                    f.AddComponentParameter(613, "SortUiHostSelector", BankGridHostSelector);
                    f.AddComponentParameter(614, "ShowColumnOptions", false);
                    f.AddComponentParameter(615, "ColumnResizeMode", ResizeMode.Container);
                    f.AddComponentParameter(616, "Class", "cmn-bank-grid");
                    // BankRowClass receives each row and an int index. BankCellDirtyClass receives
                    // the row and a string, so row and cell styling are decided separately.
                    f.AddComponentParameter(617, "RowClassFunc", new Func<JimuUnionBankLine, int, string>(BankRowClass));
                    f.AddComponentParameter(618, "CellClassFunc", new Func<JimuUnionBankLine, string, string>(BankCellDirtyClass));
                    // Row clicks go to OnBankRowClick. The caption above tells users that a
                    // double-click opens the edit dialog.
                    f.AddComponentParameter(619, "RowClick", EventCallback.Factory.Create<DataGridRowClickEventArgs<JimuUnionBankLine>>(this, OnBankRowClick));
                    f.AddAttribute(620, "ColumnDefinitions", (RenderFragment)(c =>
                    {
                        c.OpenComponent<NsGridTextColumn<JimuUnionBankLine>>(621);
                        // The eight columns use ItemIds NB01–NB08, each with a FieldName equal to
                        // its title. All use plain text getters and sort by the same value they
                        // display.
                        c.AddComponentParameter(622, "ItemId", "NB01");
                        c.AddComponentParameter(623, "Title", "口座コード");
                        c.AddComponentParameter(624, "FieldName", "口座コード");
                        c.AddComponentParameter(625, "Get", new Func<JimuUnionBankLine, string>(r => r.口座コード));
                        c.AddComponentParameter(626, "Align", NsGridAlign.Center);
                        c.AddComponentParameter(627, "SortBy", new Func<JimuUnionBankLine, object>(r => r.口座コード));
                        c.AddComponentParameter(628, "CssClass", "cmn-bank-col-code");
                        c.CloseComponent();

                        c.OpenComponent<NsGridTextColumn<JimuUnionBankLine>>(630);
                        c.AddComponentParameter(631, "ItemId", "NB02");
                        c.AddComponentParameter(632, "Title", "銀行コード");
                        c.AddComponentParameter(633, "FieldName", "銀行コード");
                        c.AddComponentParameter(634, "HelpKey", "取引銀行_全銀コード");
                        c.AddComponentParameter(635, "HelpPage", HelpPage);
                        c.AddComponentParameter(636, "Get", new Func<JimuUnionBankLine, string>(r => r.銀行コード));
                        c.AddComponentParameter(637, "Align", NsGridAlign.Center);
                        c.AddComponentParameter(638, "SortBy", new Func<JimuUnionBankLine, object>(r => r.銀行コード));
                        c.AddComponentParameter(639, "CssClass", "cmn-bank-col-bankcode");
                        c.CloseComponent();

                        c.OpenComponent<NsGridTextColumn<JimuUnionBankLine>>(641);
                        c.AddComponentParameter(642, "ItemId", "NB03");
                        c.AddComponentParameter(643, "Title", "銀行名");
                        c.AddComponentParameter(644, "FieldName", "銀行名");
                        c.AddComponentParameter(645, "Get", new Func<JimuUnionBankLine, string>(r => r.銀行名));
                        c.AddComponentParameter(646, "SortBy", new Func<JimuUnionBankLine, object>(r => r.銀行名));
                        c.AddComponentParameter(647, "CssClass", "cmn-bank-col-bankname");
                        c.CloseComponent();

                        c.OpenComponent<NsGridTextColumn<JimuUnionBankLine>>(649);
                        c.AddComponentParameter(650, "ItemId", "NB04");
                        c.AddComponentParameter(651, "Title", "支店コード");
                        c.AddComponentParameter(652, "FieldName", "支店コード");
                        c.AddComponentParameter(653, "HelpKey", "取引銀行_支店コード");
                        c.AddComponentParameter(654, "HelpPage", HelpPage);
                        c.AddComponentParameter(655, "Get", new Func<JimuUnionBankLine, string>(r => r.支店コード));
                        c.AddComponentParameter(656, "Align", NsGridAlign.Center);
                        c.AddComponentParameter(657, "SortBy", new Func<JimuUnionBankLine, object>(r => r.支店コード));
                        c.AddComponentParameter(658, "CssClass", "cmn-bank-col-branchcode");
                        c.CloseComponent();

                        c.OpenComponent<NsGridTextColumn<JimuUnionBankLine>>(660);
                        c.AddComponentParameter(661, "ItemId", "NB05");
                        c.AddComponentParameter(662, "Title", "支店名");
                        c.AddComponentParameter(663, "FieldName", "支店名");
                        c.AddComponentParameter(664, "Get", new Func<JimuUnionBankLine, string>(r => r.支店名));
                        c.AddComponentParameter(665, "SortBy", new Func<JimuUnionBankLine, object>(r => r.支店名));
                        c.AddComponentParameter(666, "CssClass", "cmn-bank-col-branchname");
                        c.CloseComponent();

                        c.OpenComponent<NsGridTextColumn<JimuUnionBankLine>>(668);
                        c.AddComponentParameter(669, "ItemId", "NB06");
                        c.AddComponentParameter(670, "Title", "預金種別");
                        c.AddComponentParameter(671, "FieldName", "預金種別");
                        // The deposit type column shows and sorts by 預金種別名, while its FieldName
                        // stays 預金種別.
                        c.AddComponentParameter(672, "Get", new Func<JimuUnionBankLine, string>(r => r.預金種別名));
                        c.AddComponentParameter(673, "Align", NsGridAlign.Center);
                        c.AddComponentParameter(674, "SortBy", new Func<JimuUnionBankLine, object>(r => r.預金種別名));
                        c.AddComponentParameter(675, "CssClass", "cmn-bank-col-deposit");
                        c.CloseComponent();

                        c.OpenComponent<NsGridTextColumn<JimuUnionBankLine>>(677);
                        c.AddComponentParameter(678, "ItemId", "NB07");
                        c.AddComponentParameter(679, "Title", "口座番号");
                        c.AddComponentParameter(680, "FieldName", "口座番号");
                        c.AddComponentParameter(681, "Get", new Func<JimuUnionBankLine, string>(r => r.口座番号));
                        c.AddComponentParameter(682, "Align", NsGridAlign.Center);
                        c.AddComponentParameter(683, "SortBy", new Func<JimuUnionBankLine, object>(r => r.口座番号));
                        c.AddComponentParameter(684, "CssClass", "cmn-bank-col-accno");
                        c.CloseComponent();

                        c.OpenComponent<NsGridTextColumn<JimuUnionBankLine>>(686);
                        c.AddComponentParameter(687, "ItemId", "NB08");
                        c.AddComponentParameter(688, "Title", "口座名義");
                        c.AddComponentParameter(689, "FieldName", "口座名義");
                        c.AddComponentParameter(690, "Get", new Func<JimuUnionBankLine, string>(r => r.口座名義));
                        c.AddComponentParameter(691, "SortBy", new Func<JimuUnionBankLine, object>(r => r.口座名義));
                        c.AddComponentParameter(692, "CssClass", "cmn-bank-col-accname");
                        c.CloseComponent();
                    }));
                    f.CloseComponent();
                }
                else
                {
                    f.OpenComponent<MudText>(693);
                    f.AddComponentParameter(694, "Typo", Typo.body2);
                    f.AddComponentParameter(695, "Color", Color.Secondary);
                    f.AddComponentParameter(696, "Style", "padding:0.75rem;");
                    f.AddAttribute(697, "ChildContent", (RenderFragment)(t => t.AddContent(698, "銀行口座は登録されていません。「追加」から登録してください。")));
                    f.CloseComponent();
                }
                f.CloseElement();
                f.CloseElement();
            }));
            sec.CloseComponent();
        }));
        b.CloseComponent();
        b.CloseElement();
    }

    /// <summary>総コン用 予備欄名称セクション。</summary>
    private void RenderYobiSection(RenderTreeBuilder b)
    {
        // The three spare label names are simple 12-byte text rows. A help icon is placed in the
        // header's HeaderRight slot instead of on a row label.
        b.OpenElement(700, "div");
        b.AddAttribute(701, "class", "cmn-section-slot jgyof-section");
        b.AddAttribute(702, "data-section", "Yobi");
        b.AddElementReferenceCapture(704, r => _secYobi = r);
        b.OpenComponent<NsCollapsibleSection>(705);
        b.AddComponentParameter(706, "Title", "総コン用\u3000予備欄名称");
        b.AddComponentParameter(707, "Expanded", _expYobi);
        b.AddComponentParameter(708, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => _expYobi = v));
        b.AddAttribute(709, "HeaderRight", (RenderFragment)(h =>
        {
            h.OpenComponent<HelpIcon>(710);
            h.AddComponentParameter(711, "Key", "事務組合_総コン用予備欄名称");
            h.AddComponentParameter(712, "Page", HelpPage);
            h.CloseComponent();
        }));
        b.AddAttribute(713, "ChildContent", (RenderFragment)(sec =>
        {
            sec.OpenComponent<NsErrorBoundary>(714);
            sec.AddComponentParameter(715, "Title", "予備欄名称");
            sec.AddComponentParameter(716, "Scope", "Cmn.JimuUnion.Detail.SpareLabels");
            sec.AddAttribute(717, "ChildContent", (RenderFragment)(f =>
            {
                f.OpenElement(718, "div");
                f.AddAttribute(719, "style", "display:flex; flex-direction:column; gap:0.75rem; padding:0.25rem 0 0.75rem 0;");

                f.OpenComponent<NsFormRow>(721);
                f.AddComponentParameter(722, "Label", "予備欄１ の名称");
                f.AddAttribute(723, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenElement(724, "span");
                    r.AddAttribute(725, "data-ns-field", "Reserve1");
                    r.AddAttribute(726, "style", "display:contents");
                    r.OpenComponent<NsTextBox>(728);
                    r.AddComponentParameter(729, "MaxLength", 12);
                    r.AddComponentParameter(730, "LengthMode", NsTextLengthMode.Bytes);
                    r.AddComponentParameter(731, "Width", "16rem");
                    r.AddComponentParameter(732, "ImeMode", ImeMode.On);
                    // Reserve1 is the first input after the bank section. It carries
                    // `ns-enter-nav-boundary-back` and its own key handler, OnYobi1KeyDown.
                    r.AddComponentParameter(733, "Class", "ns-enter-nav-boundary-back");
                    r.AddComponentParameter(734, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnYobi1KeyDown));
                    r.AddComponentParameter(735, "CustomErrorTexts", FieldErrors(JimuUnionField.Reserve1));
                    r.AddComponentParameter(736, "CollapseErrors", true);
                    r.AddComponentParameter(737, "Value", _work.Master.予備欄01);
                    r.AddComponentParameter(738, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.予備欄01 = v;
                        ClearFieldError(JimuUnionField.Reserve1);
                    }));
                    // The captured instance is cast to NsTextBox and kept in `_yobi1`. Like the
                    // element references, it is set only after a render, which is why
                    // OpenBankDialogAsync sets `_pendingYobiFocus` instead of focusing this box
                    // directly.
                    r.AddComponentReferenceCapture(739, c => _yobi1 = (NsTextBox)c);
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();

                f.OpenComponent<NsFormRow>(741);
                f.AddComponentParameter(742, "Label", "予備欄２ の名称");
                f.AddAttribute(743, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenElement(744, "span");
                    r.AddAttribute(745, "data-ns-field", "Reserve2");
                    r.AddAttribute(746, "style", "display:contents");
                    r.OpenComponent<NsTextBox>(748);
                    r.AddComponentParameter(749, "MaxLength", 12);
                    r.AddComponentParameter(750, "LengthMode", NsTextLengthMode.Bytes);
                    r.AddComponentParameter(751, "Width", "16rem");
                    r.AddComponentParameter(752, "ImeMode", ImeMode.On);
                    r.AddComponentParameter(753, "CustomErrorTexts", FieldErrors(JimuUnionField.Reserve2));
                    r.AddComponentParameter(754, "CollapseErrors", true);
                    r.AddComponentParameter(755, "Value", _work.Master.予備欄02);
                    r.AddComponentParameter(756, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.予備欄02 = v;
                        ClearFieldError(JimuUnionField.Reserve2);
                    }));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();

                f.OpenComponent<NsFormRow>(758);
                f.AddComponentParameter(759, "Label", "予備欄３ の名称");
                f.AddAttribute(760, "ChildContent", (RenderFragment)(r =>
                {
                    r.OpenElement(761, "span");
                    r.AddAttribute(762, "data-ns-field", "Reserve3");
                    r.AddAttribute(763, "style", "display:contents");
                    r.OpenComponent<NsTextBox>(765);
                    r.AddComponentParameter(766, "MaxLength", 12);
                    r.AddComponentParameter(767, "LengthMode", NsTextLengthMode.Bytes);
                    r.AddComponentParameter(768, "Width", "16rem");
                    r.AddComponentParameter(769, "ImeMode", ImeMode.On);
                    r.AddComponentParameter(770, "CustomErrorTexts", FieldErrors(JimuUnionField.Reserve3));
                    r.AddComponentParameter(771, "CollapseErrors", true);
                    r.AddComponentParameter(772, "Value", _work.Master.予備欄03);
                    r.AddComponentParameter(773, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        _work.Master.予備欄03 = v;
                        ClearFieldError(JimuUnionField.Reserve3);
                    }));
                    r.CloseComponent();
                    r.CloseElement();
                }));
                f.CloseComponent();

                f.CloseElement();
            }));
            sec.CloseComponent();
        }));
        b.CloseComponent();
        b.CloseElement();
    }

    /// <summary>フッタ（削除・キャンセル・保存）。</summary>
    private void RenderFooter(RenderTreeBuilder b)
    {
        // The footer's contents are in a fixed order: an optional delete button on the left, a
        // spacer, then cancel and save on the right.
        b.OpenElement(775, "div");
        b.AddAttribute(776, "style", "flex:0 0 auto; display:flex; gap:0.5rem; align-items:center; padding:0.75rem 1rem; border-top:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));");
        // Delete is offered only when `_isNew` is false; a record that has not been created yet
        // has nothing to delete.
        if (!_isNew)
        {
            b.OpenComponent<NsButton>(778);
            b.AddComponentParameter(779, "Text", "削除");
            b.AddComponentParameter(780, "Width", "5rem");
            b.AddComponentParameter(781, "Variant", Variant.Outlined);
            b.AddComponentParameter(782, "Color", Color.Error);
            b.AddComponentParameter(783, "Class", "ns-enter-nav-skip");
            b.AddComponentParameter(784, "ButtonType", ButtonType.Button);
            b.AddComponentParameter(785, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDelete));
            b.CloseComponent();
        }
        b.AddMarkupContent(786, "<div style=\"flex:1 1 auto;\"></div>");
        b.OpenComponent<NsButton>(787);
        b.AddComponentParameter(788, "Text", "キャンセル");
        b.AddComponentParameter(789, "Variant", Variant.Outlined);
        b.AddComponentParameter(790, "Color", Color.Default);
        // Besides the skip class, cancel carries `ns-enter-nav-cancel` for the enclosing
        // enter-navigation scope.
        b.AddComponentParameter(791, "Class", "ns-enter-nav-skip ns-enter-nav-cancel");
        b.AddComponentParameter(792, "ButtonType", ButtonType.Button);
        b.AddComponentParameter(793, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        b.CloseComponent();
        b.OpenComponent<NsSaveButton>(795);
        // The save button's enabled state is passed as HasSavableChanges. That is why table row
        // edits call StateHasChanged, so the value is re-read.
        b.AddComponentParameter(796, "CanSave", HasSavableChanges);
        b.AddComponentParameter(797, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
        b.CloseComponent();
        b.CloseElement();
    }

    /// <summary>
    /// This is the single edit buffer. Master, Houjin, Roho and Bank are all read and written
    /// through it. The field is readonly, so the object is never replaced, but its contents change
    /// on every edit.
    /// </summary>
    internal readonly JimuUnionEditWork _work = new();

    /// <summary>
    /// All four sections start expanded. OpenBankDialogAsync may also set `_expYobi` back to true
    /// after a new-row dialog.
    /// </summary>
    private bool _expBasic = true;
    private bool _expRoho = true;
    private bool _expBank = true;
    private bool _expYobi = true;

    /// <summary>
    /// This is a set of codes compared by ordinal (case-sensitive) string rules. The field is
    /// assignable, so it is meant to be replaced as a whole, not changed in place.
    /// </summary>
    private IReadOnlySet<string> _bankDupCodes = new HashSet<string>(StringComparer.Ordinal);
    /// <summary>
    /// The key is an int row id. Each value is the set of byte-limited fields that are too long for
    /// that row.
    /// </summary>
    private readonly Dictionary<int, IReadOnlySet<JimuUnionBankByteField>> _bankOverlongByRowId = new();

    /// <summary>
    /// ToList gives each page instance its own list copy of CmnFormat.PrefectureCodes for the
    /// dropdown's Items.
    /// </summary>
    private List<string> _prefCodes = CmnFormat.PrefectureCodes.ToList();
    private Func<string, string> _prefLabel = c => CmnFormat.Prefecture(c);

    /// <summary>
    /// Opens the bank account modal and waits until it closes. A null rowId means a new account,
    /// which sets the "新規" title; otherwise it is an edit. The confirmed flag is captured by the
    /// OnConfirmed callback, so code after the await can tell whether the user accepted.
    /// </summary>
    private async Task OpenBankDialogAsync(int? rowId, JimuUnionBankAccountDto item, bool initiallyDeleted)
    {
        // One bridge is shared by three parties: the backdrop click, the dialog's CloseBridge
        // parameter and `_activeModalCloseBridge`. All three reach the same open modal.
        var bridge = new NsModalDelegationBridge();
        var opts = new NsModalOptions
        {
            Title = rowId is null ? "銀行口座登録 — 新規" : "銀行口座登録 — 編集",
            TitleAccentColor = "#416DBF",
            ShowFooter = false,
            ShowCloseButton = false,
            DialogFullCreated = true,
            Width = "44rem",
            OnBackdropClick = bridge.RequestCloseAsync,
        };
        var confirmed = false;
        // `_activeModalCloseBridge` points at the bridge only while the modal is awaited. The
        // finally block resets it to null even if ShowAsync throws.
        _activeModalCloseBridge = bridge;
        try
        {
            // The dictionary keys are the dialog's parameter names, so renaming one on either side
            // breaks the binding. OnConfirmed first sets `confirmed` and then passes the result to
            // OnBankConfirmed.
            await NsModal.ShowAsync<CmnNsc004BankAccountDialog>(opts, new Dictionary<string, object?>
            {
                ["RowId"] = rowId,
                ["Item"] = item,
                ["InitiallyDeleted"] = initiallyDeleted,
                ["OwnerWindowId"] = WindowId,
                ["ParentWindowTitle"] = WindowTitle,
                ["CloseBridge"] = bridge,
                ["OnConfirmed"] = EventCallback.Factory.Create<CmnBankEditResult>(
                  this, r => { confirmed = true; OnBankConfirmed(r); }),
            });
        }
        finally
        {
            _activeModalCloseBridge = null;
        }

        // For example, if the user opens "追加" (rowId null) and closes without confirming,
        // `confirmed` stays false. The spare label section is then expanded and
        // `_pendingYobiFocus` is raised. An edit of an existing row (rowId 4) skips this step
        // whatever the outcome.
        if (rowId is null && !confirmed) { _expYobi = true; _pendingYobiFocus = true; }
        // A re-render is requested in every case, because the dialog may have changed bank rows,
        // flags or expansion state.
        StateHasChanged();
    }

    /// <summary>
    /// These are the four labor insurance number views. In the table switch, Standard and Ex1 are
    /// editable and Ex2 and Ex3 are read-only; this enum also drives the boundary classes on the
    /// common inputs.
    /// </summary>
    private enum RohoView
    {
        Standard = 0,
        Ex1 = 1,
        Ex2 = 2,
        Ex3 = 3,
    }

    /// <summary>
    /// The members match the `data-section` values and the navigation button order.
    /// `_activeSection` is compared against them to mark the active anchor.
    /// </summary>
    private enum Section
    {
        Basic = 0,
        Roho = 1,
        Bank = 2,
        Yobi = 3,
    }
}
