/*
 * Builds the whole entry dialog for one labour-insurance record as a render tree: a loading
 * overlay, a left anchor rail, a scrollable form of up to three collapsible sections, an overlay
 * shown while the record is marked for deletion, and a footer with delete or restore, Cancel and
 * OK. Each input reads a field of this partial class and writes it back through its ValueChanged
 * callback, often followed by ClearFieldError or a change handler. Error lists come from
 * FieldErrors and KohoGallenoNoErrorMessages at render time. Flags such as IsAdmin, IsIndividual,
 * ShowCommon and the Show…Section properties decide which rows exist, and _deleteMarked disables
 * each editable field.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Dirty;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// 労働保険情報のエントリーダイアログ。
/// 左のナビから「基本情報 / 労災保険情報 / 雇用保険情報」の各セクションへ移動し、
/// フッターで削除／復元・キャンセル・OK を行う。
/// </summary>
public partial class GallenoRouhoEntryDialog : ComponentBase, IDirtyAware, IDisposable
{
    /// <summary>
    /// 本文。ルートに position:relative を付け、処理中表示のオーバーレイを本ダイアログ内に収める。
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Outer column of the dialog. The min-height:0 on this flex item lets it shrink inside its
        // container, so overflow is handled by the inner scroll container (.jgyrh-scroll) instead
        // of stretching the dialog. Without it the footer could be pushed out of view on long
        // forms.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", "display:flex; flex-direction:column; flex:1 1 auto; min-height:0; position:relative;");
        // _modalRoot is assigned when the renderer applies this frame. It holds a default
        // ElementReference until the first render has completed, so any JS interop that uses it
        // belongs in after-render code or event handlers, not in initialization.
        __builder.AddElementReferenceCapture(2, r => _modalRoot = r);
        // The loading indicator is the first child of the root, ahead of all form content, and is
        // driven only by _loading. Setting _loading and letting the component re-render is what
        // shows or hides it; the message text is fixed here.
        __builder.OpenComponent<NsLoading>(3);
        __builder.AddComponentParameter(4, "Visible", _loading);
        __builder.AddComponentParameter(5, "Message", "読み込み中...");
        __builder.AddComponentParameter(6, "Appearance", NsLoadingAppearance.Fullscreen);
        __builder.CloseComponent();
        __builder.AddMarkupContent(7, "\r\n\r\n    ");
        // Everything except the trailing style block lives inside NsEnterNavScope. The buttons
        // below carry the class markers ns-enter-nav-skip, ns-enter-nav-cancel and
        // ns-enter-nav-submit. These markers are the only link in this tree between individual
        // buttons and the scope, so they must stay consistent with it when buttons are added or
        // renamed.
        __builder.OpenComponent<NsEnterNavScope>(8);
        __builder.AddAttribute(9, "ChildContent", (RenderFragment)(navScope =>
        {
            // The date validation scope wraps the form and the footer together. Its instance is
            // kept in _dateScope through the reference capture after this component's
            // ChildContent, so the NsDate fields in the 成立 and 消滅 rows are both inside it.
            navScope.OpenComponent<NsDateValidationScope>(10);
            navScope.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
            {
                // Content column holding the nav-plus-form row and, later, the delete-mark
                // overlay. It is position:relative so that the overlay added near the end of this
                // element is laid over this area only. The footer is a sibling rendered after this
                // element closes, so the overlay does not cover it.
                content.OpenElement(12, "div");
                content.AddAttribute(13, "style", "flex:1 1 auto; display:flex; flex-direction:column; min-height:0; position:relative;");
                // Horizontal row: the fixed-width anchor rail on the left and the scrolling form
                // on the right. The min-width:0 and min-height:0 let both children shrink inside
                // the flex layout, so the form's own overflow:auto takes effect.
                content.OpenElement(14, "div");
                content.AddAttribute(15, "style", "flex:1 1 auto; display:flex; min-width:0; min-height:0; padding:0.9375rem 2.1875rem 0;");

                // 左ナビ（セクションへのアンカー）
                content.OpenElement(16, "nav");
                // The rail keeps a fixed 9rem basis (flex:0 0 9rem) and scrolls on its own if its
                // buttons overflow. The jgyrh-anchor look of the buttons comes from the style
                // block at the end of this method.
                content.AddAttribute(17, "style", "flex:0 0 9rem; border-right:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));\r\n                    display:flex; flex-direction:column; gap:0.25rem; padding:0.75rem 0.5rem; overflow:auto;");
                content.OpenElement(18, "button");
                content.AddAttribute(19, "type", "button");
                // The "active" class is added only when _activeAnchor equals the string for this
                // button. For example, with _activeAnchor = "Rosai" this button gets "jgyrh-anchor
                // ns-enter-nav-skip " with no active class, and the 労災 button gets the active one.
                // The strings "Basic", "Rosai" and "Koyo" are the same values written to
                // data-section on the section divs, so a rename must change both places.
                content.AddAttribute(20, "class", "jgyrh-anchor ns-enter-nav-skip " + (_activeAnchor == "Basic" ? "active" : ""));
                // The lambda reads _secBasic when it is clicked, not when it is rendered. It
                // therefore passes whatever element reference the last render captured for the
                // basic section div, together with the anchor key that GoToSection receives.
                content.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToSection(_secBasic, "Basic")));
                content.AddMarkupContent(22, "基本情報");
                content.CloseElement();
                // ShowRosaiSection gates both this anchor and the 労災 section further down, so the
                // rail offers this button only when its target div and _secRosai are rendered.
                // Sequence numbers inside conditional blocks are fixed per source position and are
                // not reused elsewhere. The renderer's diff matches frames by them, so new frames
                // need fresh, unused numbers rather than renumbering existing ones.
                if (ShowRosaiSection)
                {
                    content.OpenElement(23, "button");
                    content.AddAttribute(24, "type", "button");
                    content.AddAttribute(25, "class", "jgyrh-anchor ns-enter-nav-skip " + (_activeAnchor == "Rosai" ? "active" : ""));
                    content.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToSection(_secRosai, "Rosai")));
                    content.AddMarkupContent(27, "労災保険情報");
                    content.CloseElement();
                }
                // The same pairing as the 労災 button: ShowKoyoSection controls both this anchor and
                // the 雇用 section, whose div captures _secKoyo.
                if (ShowKoyoSection)
                {
                    content.OpenElement(28, "button");
                    content.AddAttribute(29, "type", "button");
                    content.AddAttribute(30, "class", "jgyrh-anchor ns-enter-nav-skip " + (_activeAnchor == "Koyo" ? "active" : ""));
                    content.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToSection(_secKoyo, "Koyo")));
                    content.AddMarkupContent(32, "雇用保険情報");
                    content.CloseElement();
                }
                content.CloseElement();
                content.AddMarkupContent(33, "\r\n\r\n        ");

                // NsInitialFocus encloses the blur-validation scope and the whole scrolling form.
                // It does not enclose the anchor rail or the footer buttons.
                content.OpenComponent<NsInitialFocus>(34);
                content.AddAttribute(35, "ChildContent", (RenderFragment)(focus =>
                {
                    // OnFieldBlur receives a string from the scope. The fields below are wrapped
                    // in span or div elements whose data-ns-field names mostly mirror
                    // RouhoEntryField members (Code, Name, Matsubi, Kantoku, Anteijo and so on). A
                    // new validated field therefore normally gets both a data-ns-field wrapper and
                    // a RouhoEntryField entry used with FieldErrors and ClearFieldError.
                    focus.OpenComponent<NsBlurValidateScope>(36);
                    focus.AddComponentParameter(37, "OnFieldBlur", EventCallback.Factory.Create<string>(this, OnFieldBlur));
                    focus.AddAttribute(38, "ChildContent", (RenderFragment)(form =>
                    {
                        form.OpenElement(39, "div");
                        // The only scrolling region of the form. _formRoot captures it after
                        // render, and the jgyrh-scroll class names it. Section headers stick to
                        // the top of this element because of the sticky rules in the closing style
                        // block.
                        form.AddAttribute(40, "class", "jgyrh-scroll");
                        form.AddAttribute(41, "style", "flex:1 1 auto; min-width:0; overflow:auto; padding:0 1rem 0.75rem 1rem;");
                        form.AddElementReferenceCapture(42, r => _formRoot = r);
                        // The spacer is sticky at top 0 with a height of 0.25rem and the surface
                        // colour. Section headers under .jgyrh-acc stick at top 0.25rem. The
                        // spacer therefore masks content that scrolls above the headers, and the
                        // two values must change together.
                        form.AddMarkupContent(43, "<div class=\"jgyrh-acc-spacer\"></div>\r\n        ");
                        form.OpenElement(44, "div");
                        // The jgyrh-acc wrapper is what the selector ".jgyrh-acc .ns-cs-header"
                        // hooks onto. If this class is removed, the NsCollapsibleSection headers
                        // stop being sticky.
                        form.AddAttribute(45, "class", "jgyrh-acc");

                        // 基本情報
                        form.OpenElement(46, "div");
                        // The basic section's div carries data-section "Basic" and its element
                        // reference goes to _secBasic, which the first rail button passes to
                        // GoToSection. This section is rendered in all cases; only the rows inside
                        // it vary.
                        form.AddAttribute(47, "class", "jgyof-section");
                        form.AddAttribute(48, "data-section", "Basic");
                        form.AddElementReferenceCapture(49, r => _secBasic = r);
                        form.OpenComponent<NsCollapsibleSection>(50);
                        form.AddComponentParameter(51, "Title", "基本情報");
                        // Expanded is two-way bound through ExpandedChanged into _expBasic.
                        // Because the parent passes _expBasic again on every render, a toggle that
                        // did not write back would be overwritten by the old value on the next
                        // render.
                        form.AddComponentParameter(52, "Expanded", _expBasic);
                        form.AddComponentParameter(53, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, (bool v) => _expBasic = v));
                        form.AddAttribute(54, "ChildContent", (RenderFragment)(section =>
                        {
                            // Body of the basic section: a vertical stack of NsFormRow rows with
                            // 0.6rem gaps. All rows use LabelWidth 12rem so their inputs line up
                            // in one column.
                            section.OpenElement(55, "div");
                            section.AddAttribute(56, "style", "display:flex; flex-direction:column; gap:0.6rem; padding:0.25rem 0 0.5rem 0;");

                            // 労働保険コード row: required, with help tied to the key "労働保険_労働保険コード" on
                            // the shared HelpPage and shown at the label.
                            section.OpenComponent<NsFormRow>(57);
                            section.AddComponentParameter(58, "Label", "労働保険コード");
                            section.AddComponentParameter(59, "LabelWidth", "12rem");
                            section.AddComponentParameter(60, "Required", true);
                            section.AddComponentParameter(61, "HelpKey", "労働保険_労働保険コード");
                            section.AddComponentParameter(62, "HelpPage", HelpPage);
                            section.AddComponentParameter(63, "HelpPlacement", NsHelpPlacement.Label);
                            section.AddAttribute(64, "ChildContent", (RenderFragment)(row =>
                            {
                                // Each named field sits in a span with display:contents. The
                                // data-ns-field attribute is present in the DOM, but the span
                                // creates no layout box, so the input still lays out as a direct
                                // child of the row.
                                row.OpenElement(65, "span");
                                row.AddAttribute(66, "data-ns-field", "Code");
                                row.AddAttribute(67, "style", "display:contents");
                                row.OpenComponent<NsTextBox>(68);
                                // The code is at most 2 characters, DigitsOnly, with IME off and a
                                // tooltip built by UiText.DigitsTip(2) from the same length.
                                // Changing the limit means changing both numbers.
                                row.AddComponentParameter(69, "MaxLength", 2);
                                row.AddComponentParameter(70, "ImeMode", ImeMode.Off);
                                row.AddComponentParameter(71, "DigitsOnly", true);
                                row.AddComponentParameter(72, "Tooltip", UiText.DigitsTip(2));
                                row.AddComponentParameter(73, "Required", true);
                                row.AddComponentParameter(74, "Disabled", _deleteMarked);
                                // FieldErrors(RouhoEntryField.Code) is evaluated at render time,
                                // so errors stored for Code show up only once the dialog
                                // re-renders. CollapseErrors is set on this box as on most of the
                                // single-field inputs.
                                row.AddComponentParameter(75, "CustomErrorTexts", FieldErrors(RouhoEntryField.Code));
                                row.AddComponentParameter(76, "CollapseErrors", true);
                                row.AddComponentParameter(77, "Value", _code);
                                // The new text is stored first, then ClearFieldError drops the
                                // error recorded for Code. For example, if OK has recorded a Code
                                // error and the user types "1", _code becomes "1" and the next
                                // render gets the list from FieldErrors after that clear.
                                row.AddComponentParameter(78, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                {
                                    _code = v;
                                    ClearFieldError(RouhoEntryField.Code);
                                }));
                                row.CloseComponent();
                                row.CloseElement();
                            }));
                            section.CloseComponent();
                            section.AddMarkupContent(79, "\r\n                        ");

                            section.OpenComponent<NsFormRow>(80);
                            section.AddComponentParameter(81, "Label", "労働保険名称");
                            section.AddComponentParameter(82, "LabelWidth", "12rem");
                            section.AddComponentParameter(83, "Required", true);
                            section.AddComponentParameter(84, "HelpKey", "労働保険_労働保険名称");
                            section.AddComponentParameter(85, "HelpPage", HelpPage);
                            section.AddComponentParameter(86, "HelpPlacement", NsHelpPlacement.Label);
                            section.AddAttribute(87, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenElement(88, "span");
                                row.AddAttribute(89, "data-ns-field", "Name");
                                row.AddAttribute(90, "style", "display:contents");
                                row.OpenComponent<NsTextBox>(91);
                                // LengthMode Bytes makes the 20 a byte count rather than a
                                // character count. Text made of multi-byte characters reaches the
                                // limit with fewer than 20 characters. The 担当者氏名 box further down
                                // sets no LengthMode and uses CharLenTip(20) instead.
                                row.AddComponentParameter(92, "MaxLength", 20);
                                row.AddComponentParameter(93, "LengthMode", NsTextLengthMode.Bytes);
                                row.AddComponentParameter(94, "Width", "100%");
                                row.AddComponentParameter(95, "ImeMode", ImeMode.On);
                                row.AddComponentParameter(96, "Required", true);
                                row.AddComponentParameter(97, "Disabled", _deleteMarked);
                                row.AddComponentParameter(98, "CustomErrorTexts", FieldErrors(RouhoEntryField.Name));
                                row.AddComponentParameter(99, "CollapseErrors", true);
                                row.AddComponentParameter(100, "Value", _name);
                                row.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                {
                                    _name = v;
                                    ClearFieldError(RouhoEntryField.Name);
                                }));
                                row.CloseComponent();
                                row.CloseElement();
                            }));
                            section.CloseComponent();
                            section.AddMarkupContent(102, "\r\n                        ");

                            section.OpenComponent<NsFormRow>(103);
                            // 保険関係成立区分 has no HelpKey. Unlike most dropdowns here, its label comes
                            // from the method SeiritsuLabel rather than Label(map, code), and
                            // changes go straight to OnSeiritsuChanged. The instance is captured
                            // into _seiritsuDrop.
                            section.AddComponentParameter(104, "Label", "保険関係成立区分");
                            section.AddComponentParameter(105, "LabelWidth", "12rem");
                            section.AddComponentParameter(106, "Required", true);
                            section.AddAttribute(107, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenElement(108, "span");
                                row.AddAttribute(109, "data-ns-field", "Seiritsu");
                                row.AddAttribute(110, "style", "display:contents");
                                row.OpenComponent<NsDropDown<string>>(111);
                                row.AddComponentParameter(112, "Value", _seiritsu);
                                row.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSeiritsuChanged));
                                row.AddComponentParameter(114, "Items", _seiritsuCodes);
                                row.AddComponentParameter(115, "ToLabel", new Func<string, string>(SeiritsuLabel));
                                row.AddComponentParameter(116, "Width", "14rem");
                                row.AddComponentParameter(117, "Required", true);
                                row.AddComponentParameter(118, "Disabled", _deleteMarked);
                                // A component reference capture has to come after all of the
                                // component's attributes, which is why each capture in this method
                                // is the last call before CloseComponent. The cast is needed
                                // because the capture delegate receives an object.
                                row.AddComponentReferenceCapture(119, c => _seiritsuDrop = (NsDropDown<string>)c);
                                row.CloseComponent();
                                row.CloseElement();
                            }));
                            section.CloseComponent();

                            // The admin-only block adds four rows: 事務組合, 末尾区分, a read-only 労働保険番号
                            // and 枝番. It is independent of IsIndividual, so both number rows
                            // render if both flags are true.
                            if (IsAdmin)
                            {
                                section.OpenComponent<NsFormRow>(120);
                                section.AddComponentParameter(121, "Label", "事務組合");
                                section.AddComponentParameter(122, "LabelWidth", "12rem");
                                section.AddComponentParameter(123, "Required", true);
                                section.AddComponentParameter(124, "HelpKey", "労働保険_事務組合");
                                section.AddComponentParameter(125, "HelpPage", HelpPage);
                                section.AddComponentParameter(126, "HelpPlacement", NsHelpPlacement.Label);
                                section.AddAttribute(127, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(128, "span");
                                    row.AddAttribute(129, "data-ns-field", "JimuUnion");
                                    row.AddAttribute(130, "style", "display:contents");
                                    row.OpenComponent<NsDropDown<string>>(131);
                                    row.AddComponentParameter(132, "Items", _jimuUnionCodes);
                                    // ToLabel is a lambda over _jimuUnionMap, so the map is read
                                    // each time a label is needed. Replacing the map later takes
                                    // effect on the next render without rebuilding the dropdown
                                    // parameters.
                                    row.AddComponentParameter(133, "ToLabel", new Func<string, string>(c => Label(_jimuUnionMap, c)));
                                    row.AddComponentParameter(134, "Width", "100%");
                                    row.AddComponentParameter(135, "Required", true);
                                    row.AddComponentParameter(136, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(137, "Value", _jimuUnionSeq);
                                    // _jimuUnionSeq is set before OnJimuUnionSelectedAsync is
                                    // awaited, so that method already sees the new selection.
                                    // Because the callback targets this ComponentBase, the
                                    // component re-renders after the synchronous part and again
                                    // once the returned task completes.
                                    row.AddComponentParameter(138, "ValueChanged", EventCallback.Factory.Create<string>(this, async (string v) =>
                                    {
                                        _jimuUnionSeq = v;
                                        await OnJimuUnionSelectedAsync();
                                    }));
                                    row.AddComponentReferenceCapture(139, c => _jimuUnionDrop = (NsDropDown<string>)c);
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();

                                section.OpenComponent<NsFormRow>(140);
                                section.AddComponentParameter(141, "Label", "労働保険\u3000末尾区分");
                                section.AddComponentParameter(142, "LabelWidth", "12rem");
                                section.AddComponentParameter(143, "Required", true);
                                section.AddComponentParameter(144, "HelpKey", "労働保険_末尾区分");
                                section.AddComponentParameter(145, "HelpPage", HelpPage);
                                section.AddComponentParameter(146, "HelpPlacement", NsHelpPlacement.Label);
                                section.AddAttribute(147, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(148, "span");
                                    row.AddAttribute(149, "data-ns-field", "Matsubi");
                                    row.AddAttribute(150, "style", "display:contents");
                                    row.OpenComponent<NsTextBox>(151);
                                    // 末尾区分 takes exactly one character (FixedLenTip(1)) and does
                                    // not set DigitsOnly, so the box itself accepts any single
                                    // character.
                                    row.AddComponentParameter(152, "MaxLength", 1);
                                    row.AddComponentParameter(153, "Width", "4rem");
                                    row.AddComponentParameter(154, "ImeMode", ImeMode.Off);
                                    row.AddComponentParameter(155, "Tooltip", UiText.FixedLenTip(1));
                                    row.AddComponentParameter(156, "Required", true);
                                    row.AddComponentParameter(157, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(158, "CustomErrorTexts", FieldErrors(RouhoEntryField.Matsubi));
                                    row.AddComponentParameter(159, "CollapseErrors", true);
                                    row.AddComponentParameter(160, "Value", _matsubi);
                                    // After storing _matsubi, OnMatsubiChanged runs. The caption
                                    // next to the box says picking a value fills in the 基幹番号
                                    // automatically, and the read-only number row below is
                                    // labelled as filled from 事務組合 and 末尾区分.
                                    row.AddComponentParameter(161, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                    {
                                        _matsubi = v;
                                        OnMatsubiChanged();
                                    }));
                                    row.CloseComponent();
                                    row.CloseElement();
                                    row.AddMarkupContent(162, "\r\n                                ");
                                    row.OpenComponent<MudBlazor.MudText>(163);
                                    row.AddComponentParameter(164, "Typo", MudBlazor.Typo.caption);
                                    row.AddAttribute(165, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(166, "末尾区分を選ぶと基幹番号を自動反映")));
                                    row.CloseComponent();
                                }));
                                section.CloseComponent();

                                // 労働保険番号（事務組合・末尾区分から自動反映のため入力不可）
                                section.OpenComponent<NsFormRow>(167);
                                // For administrators the number is shown as four boxes of 2, 1, 2
                                // and 6 digits bound to _no1 to _no4, read as e.g.
                                // "12-3-45-678901". Disabled is hard-coded to true and no
                                // ValueChanged is given, so these boxes only display what other
                                // code puts in those fields.
                                section.AddComponentParameter(168, "Label", "労働保険番号");
                                section.AddComponentParameter(169, "LabelWidth", "12rem");
                                section.AddAttribute(170, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenComponent<NsTextBox>(171);
                                    row.AddComponentParameter(172, "Value", _no1);
                                    row.AddComponentParameter(173, "MaxLength", 2);
                                    row.AddComponentParameter(174, "ImeMode", ImeMode.Off);
                                    row.AddComponentParameter(175, "DigitsOnly", true);
                                    row.AddComponentParameter(176, "Disabled", true);
                                    row.CloseComponent();
                                    row.AddMarkupContent(177, "\r\n                                ");
                                    row.OpenComponent<MudBlazor.MudText>(178);
                                    row.AddComponentParameter(179, "Typo", MudBlazor.Typo.body2);
                                    // The hyphens between the number boxes are plain MudText body2
                                    // content, not stored data. _no1 to _no4 hold only the digit
                                    // groups.
                                    row.AddAttribute(180, "ChildContent", (RenderFragment)(text => text.AddContent(181, "-")));
                                    row.CloseComponent();
                                    row.AddMarkupContent(182, "\r\n                                ");
                                    row.OpenComponent<NsTextBox>(183);
                                    row.AddComponentParameter(184, "Value", _no2);
                                    row.AddComponentParameter(185, "MaxLength", 1);
                                    row.AddComponentParameter(186, "ImeMode", ImeMode.Off);
                                    row.AddComponentParameter(187, "DigitsOnly", true);
                                    row.AddComponentParameter(188, "Disabled", true);
                                    row.CloseComponent();
                                    row.AddMarkupContent(189, "\r\n                                ");
                                    row.OpenComponent<MudBlazor.MudText>(190);
                                    row.AddComponentParameter(191, "Typo", MudBlazor.Typo.body2);
                                    row.AddAttribute(192, "ChildContent", (RenderFragment)(text => text.AddContent(193, "-")));
                                    row.CloseComponent();
                                    row.AddMarkupContent(194, "\r\n                                ");
                                    row.OpenComponent<NsTextBox>(195);
                                    row.AddComponentParameter(196, "Value", _no3);
                                    row.AddComponentParameter(197, "MaxLength", 2);
                                    row.AddComponentParameter(198, "ImeMode", ImeMode.Off);
                                    row.AddComponentParameter(199, "DigitsOnly", true);
                                    row.AddComponentParameter(200, "Disabled", true);
                                    row.CloseComponent();
                                    row.AddMarkupContent(201, "\r\n                                ");
                                    row.OpenComponent<MudBlazor.MudText>(202);
                                    row.AddComponentParameter(203, "Typo", MudBlazor.Typo.body2);
                                    row.AddAttribute(204, "ChildContent", (RenderFragment)(text => text.AddContent(205, "-")));
                                    row.CloseComponent();
                                    row.AddMarkupContent(206, "\r\n                                ");
                                    row.OpenComponent<NsTextBox>(207);
                                    row.AddComponentParameter(208, "Value", _no4);
                                    row.AddComponentParameter(209, "MaxLength", 6);
                                    row.AddComponentParameter(210, "ImeMode", ImeMode.Off);
                                    row.AddComponentParameter(211, "DigitsOnly", true);
                                    row.AddComponentParameter(212, "Disabled", true);
                                    row.CloseComponent();
                                    row.AddMarkupContent(213, "\r\n                                ");
                                    row.OpenComponent<MudBlazor.MudText>(214);
                                    row.AddComponentParameter(215, "Typo", MudBlazor.Typo.caption);
                                    row.AddAttribute(216, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(217, "事務組合・末尾区分から自動")));
                                    row.CloseComponent();
                                }));
                                section.CloseComponent();
                                section.AddMarkupContent(218, "\r\n                            ");

                                // 枝番 is optional (no Required), holds up to 3 characters in _eda
                                // and has no error list bound. Its ValueChanged only assigns the
                                // value.
                                section.OpenComponent<NsFormRow>(219);
                                section.AddComponentParameter(220, "Label", "労働保険番号\u3000枝番");
                                section.AddComponentParameter(221, "LabelWidth", "12rem");
                                section.AddAttribute(222, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenComponent<NsTextBox>(223);
                                    row.AddComponentParameter(224, "MaxLength", 3);
                                    row.AddComponentParameter(225, "Width", "5rem");
                                    row.AddComponentParameter(226, "ImeMode", ImeMode.Off);
                                    row.AddComponentParameter(227, "Tooltip", UiText.DigitsTip(3));
                                    row.AddComponentParameter(228, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(229, "Value", _eda);
                                    row.AddComponentParameter(230, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _eda = v));
                                    row.CloseComponent();
                                }));
                                section.CloseComponent();
                            }

                            // For the individual case the same _no1 to _no4 fields become editable
                            // here, with the same 2-1-2-6 widths as the admin display row. Writes
                            // from this row are what that row would show if both flags held.
                            if (IsIndividual)
                            {
                                section.OpenComponent<NsFormRow>(231);
                                section.AddComponentParameter(232, "Label", "労働保険番号");
                                section.AddComponentParameter(233, "LabelWidth", "12rem");
                                section.AddAttribute(234, "ChildContent", (RenderFragment)(row =>
                                {
                                    // NsSegmentScope groups the four parts. Unlike the 雇用保険事業所番号
                                    // group further down, no OnGroupFocusOut handler is attached
                                    // here.
                                    row.OpenComponent<NsSegmentScope>(235);
                                    row.AddAttribute(236, "ChildContent", (RenderFragment)(segment =>
                                    {
                                        segment.OpenComponent<NsTextBox>(237);
                                        segment.AddComponentParameter(238, "MaxLength", 2);
                                        segment.AddComponentParameter(239, "ImeMode", ImeMode.Off);
                                        segment.AddComponentParameter(240, "DigitsOnly", true);
                                        segment.AddComponentParameter(241, "Tooltip", UiText.DigitsTip(2));
                                        segment.AddComponentParameter(242, "Disabled", _deleteMarked);
                                        segment.AddComponentParameter(243, "Value", _no1);
                                        // Each part only assigns its field. No ClearFieldError is
                                        // called and no CustomErrorTexts are bound, so this number
                                        // shows no field-level error in this dialog.
                                        segment.AddComponentParameter(244, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _no1 = v));
                                        segment.CloseComponent();
                                        segment.AddMarkupContent(245, "\r\n                                    ");
                                        segment.OpenComponent<MudBlazor.MudText>(246);
                                        segment.AddComponentParameter(247, "Typo", MudBlazor.Typo.body2);
                                        segment.AddAttribute(248, "ChildContent", (RenderFragment)(text => text.AddContent(249, "-")));
                                        segment.CloseComponent();
                                        segment.AddMarkupContent(250, "\r\n                                    ");
                                        segment.OpenComponent<NsTextBox>(251);
                                        segment.AddComponentParameter(252, "MaxLength", 1);
                                        segment.AddComponentParameter(253, "ImeMode", ImeMode.Off);
                                        segment.AddComponentParameter(254, "DigitsOnly", true);
                                        segment.AddComponentParameter(255, "Tooltip", UiText.DigitsTip(1));
                                        segment.AddComponentParameter(256, "Disabled", _deleteMarked);
                                        segment.AddComponentParameter(257, "Value", _no2);
                                        segment.AddComponentParameter(258, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _no2 = v));
                                        segment.CloseComponent();
                                        segment.AddMarkupContent(259, "\r\n                                    ");
                                        segment.OpenComponent<MudBlazor.MudText>(260);
                                        segment.AddComponentParameter(261, "Typo", MudBlazor.Typo.body2);
                                        segment.AddAttribute(262, "ChildContent", (RenderFragment)(text => text.AddContent(263, "-")));
                                        segment.CloseComponent();
                                        segment.AddMarkupContent(264, "\r\n                                    ");
                                        segment.OpenComponent<NsTextBox>(265);
                                        segment.AddComponentParameter(266, "MaxLength", 2);
                                        segment.AddComponentParameter(267, "ImeMode", ImeMode.Off);
                                        segment.AddComponentParameter(268, "DigitsOnly", true);
                                        segment.AddComponentParameter(269, "Tooltip", UiText.DigitsTip(2));
                                        segment.AddComponentParameter(270, "Disabled", _deleteMarked);
                                        segment.AddComponentParameter(271, "Value", _no3);
                                        segment.AddComponentParameter(272, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _no3 = v));
                                        segment.CloseComponent();
                                        segment.AddMarkupContent(273, "\r\n                                    ");
                                        segment.OpenComponent<MudBlazor.MudText>(274);
                                        segment.AddComponentParameter(275, "Typo", MudBlazor.Typo.body2);
                                        segment.AddAttribute(276, "ChildContent", (RenderFragment)(text => text.AddContent(277, "-")));
                                        segment.CloseComponent();
                                        segment.AddMarkupContent(278, "\r\n                                    ");
                                        segment.OpenComponent<NsTextBox>(279);
                                        segment.AddComponentParameter(280, "MaxLength", 6);
                                        segment.AddComponentParameter(281, "ImeMode", ImeMode.Off);
                                        segment.AddComponentParameter(282, "DigitsOnly", true);
                                        segment.AddComponentParameter(283, "Tooltip", UiText.DigitsTip(6));
                                        segment.AddComponentParameter(284, "Disabled", _deleteMarked);
                                        segment.AddComponentParameter(285, "Value", _no4);
                                        segment.AddComponentParameter(286, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _no4 = v));
                                        segment.CloseComponent();
                                    }));
                                    row.CloseComponent();
                                }));
                                section.CloseComponent();
                            }

                            // ShowCommon and IsAdmin blocks alternate, so the on-screen order is:
                            // 適用区分, 成立年月日, 事業場, then admin 支払方法, then 計算区分, the bank row and the
                            // 消滅/担当者 rows. Moving a row means moving it between these blocks, not
                            // only within one.
                            if (ShowCommon)
                            {
                                section.OpenComponent<NsFormRow>(287);
                                section.AddComponentParameter(288, "Label", "保険関係適用区分");
                                section.AddComponentParameter(289, "LabelWidth", "12rem");
                                section.AddComponentParameter(290, "Required", true);
                                section.AddAttribute(291, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(292, "span");
                                    row.AddAttribute(293, "data-ns-field", "Tekiyo");
                                    row.AddAttribute(294, "style", "display:contents");
                                    row.OpenComponent<NsDropDown<string>>(295);
                                    row.AddComponentParameter(296, "Value", _tekiyo);
                                    // Changes go to OnTekiyoChanged as a method group. The label
                                    // lookup uses _tekiyoMap through the shared Label helper.
                                    row.AddComponentParameter(297, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTekiyoChanged));
                                    row.AddComponentParameter(298, "Items", _tekiyoCodes);
                                    row.AddComponentParameter(299, "ToLabel", new Func<string, string>(c => Label(_tekiyoMap, c)));
                                    row.AddComponentParameter(300, "Width", "16rem");
                                    row.AddComponentParameter(301, "Required", true);
                                    row.AddComponentParameter(302, "Disabled", _deleteMarked);
                                    row.AddComponentReferenceCapture(303, c => _tekiyoDrop = (NsDropDown<string>)c);
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();
                                section.AddMarkupContent(304, "\r\n                            ");

                                section.OpenComponent<NsFormRow>(305);
                                section.AddComponentParameter(306, "Label", "保険関係成立年月日");
                                section.AddComponentParameter(307, "LabelWidth", "12rem");
                                section.AddAttribute(308, "ChildContent", (RenderFragment)(row =>
                                {
                                    // NsDate binds two values: the date in _seiritsuDate
                                    // (DateTime?, where null is an empty input) and the
                                    // Japanese-calendar display flag in _jpSeiritsu. Each has its
                                    // own Changed callback. This row is not required and has no
                                    // error list.
                                    row.OpenComponent<NsDate>(309);
                                    row.AddComponentParameter(310, "Width", "13rem");
                                    row.AddComponentParameter(311, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(312, "Value", _seiritsuDate);
                                    row.AddComponentParameter(313, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? v) => _seiritsuDate = v));
                                    row.AddComponentParameter(314, "IsJapanese", _jpSeiritsu);
                                    row.AddComponentParameter(315, "IsJapaneseChanged", EventCallback.Factory.Create<bool>(this, (bool v) => _jpSeiritsu = v));
                                    row.CloseComponent();
                                }));
                                section.CloseComponent();

                                section.OpenComponent<NsFormRow>(316);
                                section.AddComponentParameter(317, "Label", "事業場");
                                section.AddComponentParameter(318, "LabelWidth", "12rem");
                                section.AddComponentParameter(319, "HelpKey", "労働保険_事業場_詳細");
                                section.AddComponentParameter(320, "HelpPage", HelpPage);
                                section.AddComponentParameter(321, "HelpPlacement", NsHelpPlacement.Label);
                                section.AddAttribute(322, "ChildContent", (RenderFragment)(row =>
                                {
                                    // 事業場 has no Required flag. After _jigyobaSeq is stored, the
                                    // synchronous OnJigyobaSelected runs.
                                    row.OpenComponent<NsDropDown<string>>(323);
                                    row.AddComponentParameter(324, "Items", _jigyobaCodes);
                                    row.AddComponentParameter(325, "ToLabel", new Func<string, string>(c => Label(_jigyobaMap, c)));
                                    row.AddComponentParameter(326, "Width", "20rem");
                                    row.AddComponentParameter(327, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(328, "Value", _jigyobaSeq);
                                    row.AddComponentParameter(329, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                    {
                                        _jigyobaSeq = v;
                                        OnJigyobaSelected();
                                    }));
                                    row.CloseComponent();
                                    row.AddMarkupContent(330, "\r\n                                ");
                                    // The wrapper span is position:relative and inline-flex so
                                    // that the badge dot, which is absolutely positioned at
                                    // -0.3rem top and right, sits on the corner of the 事業場確認
                                    // button.
                                    row.OpenElement(331, "span");
                                    row.AddAttribute(332, "style", "position:relative; display:inline-flex;");
                                    row.OpenComponent<NsButton>(333);
                                    row.AddComponentParameter(334, "Text", "事業場確認");
                                    row.AddComponentParameter(335, "Variant", MudBlazor.Variant.Filled);
                                    row.AddComponentParameter(336, "Color", MudBlazor.Color.Primary);
                                    row.AddComponentParameter(337, "ButtonType", MudBlazor.ButtonType.Button);
                                    row.AddComponentParameter(338, "Class", "ns-enter-nav-skip");
                                    row.AddComponentParameter(339, "Disabled", _deleteMarked);
                                    // Clicking runs OpenLocationCheckAsync. The button carries
                                    // ns-enter-nav-skip like the anchor buttons and is disabled
                                    // while the record is marked for deletion.
                                    row.AddComponentParameter(340, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenLocationCheckAsync));
                                    row.CloseComponent();
                                    // The dot appears only when StagedLocationBadgeCount is above
                                    // zero and does not display the count. A count of 0 renders
                                    // nothing, and 1 or 5 render the same dot, whose tooltip says
                                    // 事業場 has unsaved changes.
                                    if (StagedLocationBadgeCount > 0)
                                    {
                                        row.AddMarkupContent(341, "<span title=\"事業場に未保存の変更があります\" style=\"position:absolute; top:-0.3rem; right:-0.3rem; width:0.75rem; height:0.75rem;\r\n                                                     border-radius:50%; background:var(--mud-palette-error);\r\n                                                     border:2px solid var(--mud-palette-surface); box-sizing:border-box;\"></span>");
                                    }
                                    row.CloseElement();
                                }));
                                section.CloseComponent();
                            }

                            // 保険料支払方法 is admin-only and required. Its changes go to
                            // OnPayChangedAsync, which Blazor awaits before the follow-up render.
                            if (IsAdmin)
                            {
                                section.OpenComponent<NsFormRow>(342);
                                section.AddComponentParameter(343, "Label", "保険料支払方法");
                                section.AddComponentParameter(344, "LabelWidth", "12rem");
                                section.AddComponentParameter(345, "Required", true);
                                section.AddAttribute(346, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(347, "span");
                                    row.AddAttribute(348, "data-ns-field", "Pay");
                                    row.AddAttribute(349, "style", "display:contents");
                                    row.OpenComponent<NsDropDown<string>>(350);
                                    row.AddComponentParameter(351, "Value", _pay);
                                    row.AddComponentParameter(352, "ValueChanged", EventCallback.Factory.Create<string>(this, OnPayChangedAsync));
                                    row.AddComponentParameter(353, "Items", _payCodes);
                                    row.AddComponentParameter(354, "ToLabel", new Func<string, string>(c => Label(_payMap, c)));
                                    row.AddComponentParameter(355, "Width", "12rem");
                                    row.AddComponentParameter(356, "Required", true);
                                    row.AddComponentParameter(357, "Disabled", _deleteMarked);
                                    row.AddComponentReferenceCapture(358, c => _payDrop = (NsDropDown<string>)c);
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();
                            }

                            if (ShowCommon)
                            {
                                section.OpenComponent<NsFormRow>(359);
                                section.AddComponentParameter(360, "Label", "保険料計算区分");
                                section.AddComponentParameter(361, "LabelWidth", "12rem");
                                section.AddComponentParameter(362, "Required", true);
                                section.AddAttribute(363, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(364, "span");
                                    row.AddAttribute(365, "data-ns-field", "Calc");
                                    row.AddAttribute(366, "style", "display:contents");
                                    row.OpenComponent<NsDropDown<string>>(367);
                                    // 保険料計算区分 sets _calc and then calls OnCalcChangedAfter. The
                                    // instance is kept in _calcDrop.
                                    row.AddComponentParameter(368, "Items", _calcCodes);
                                    row.AddComponentParameter(369, "ToLabel", new Func<string, string>(c => Label(_calcMap, c)));
                                    row.AddComponentParameter(370, "Width", "16rem");
                                    row.AddComponentParameter(371, "Required", true);
                                    row.AddComponentParameter(372, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(373, "Value", _calc);
                                    row.AddComponentParameter(374, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                    {
                                        _calc = v;
                                        OnCalcChangedAfter();
                                    }));
                                    row.AddComponentReferenceCapture(375, c => _calcDrop = (NsDropDown<string>)c);
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();
                            }

                            // ShowJimuBank wins over ShowTorihikiBank through the else-if. If both
                            // are true, only the row bound to _jimuBankCodes and _jimuBankSeq
                            // appears, and _torihikiSeq is not offered for editing. Both rows
                            // share the label and HelpKey.
                            if (ShowJimuBank)
                            {
                                section.OpenComponent<NsFormRow>(376);
                                section.AddComponentParameter(377, "Label", "振込・振替口座");
                                section.AddComponentParameter(378, "LabelWidth", "12rem");
                                section.AddComponentParameter(379, "HelpKey", "労働保険_振込振替口座");
                                section.AddComponentParameter(380, "HelpPage", HelpPage);
                                section.AddComponentParameter(381, "HelpPlacement", NsHelpPlacement.Label);
                                section.AddAttribute(382, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenComponent<NsDropDown<string>>(383);
                                    row.AddComponentParameter(384, "Items", _jimuBankCodes);
                                    row.AddComponentParameter(385, "ToLabel", new Func<string, string>(c => Label(_jimuBankMap, c)));
                                    row.AddComponentParameter(386, "Width", "28rem");
                                    // Clearable lets the user empty the choice, so _jimuBankSeq
                                    // can end up without a selection. No Required flag is set on
                                    // either bank row.
                                    row.AddComponentParameter(387, "Clearable", true);
                                    row.AddComponentParameter(388, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(389, "Value", _jimuBankSeq);
                                    row.AddComponentParameter(390, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _jimuBankSeq = v));
                                    row.CloseComponent();
                                }));
                                section.CloseComponent();
                            }
                            else if (ShowTorihikiBank)
                            {
                                section.OpenComponent<NsFormRow>(391);
                                section.AddComponentParameter(392, "Label", "振込・振替口座");
                                section.AddComponentParameter(393, "LabelWidth", "12rem");
                                section.AddComponentParameter(394, "HelpKey", "労働保険_振込振替口座");
                                section.AddComponentParameter(395, "HelpPage", HelpPage);
                                section.AddComponentParameter(396, "HelpPlacement", NsHelpPlacement.Label);
                                section.AddAttribute(397, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenComponent<NsDropDown<string>>(398);
                                    row.AddComponentParameter(399, "Items", _transBankCodes);
                                    row.AddComponentParameter(400, "ToLabel", new Func<string, string>(c => Label(_transBankMap, c)));
                                    row.AddComponentParameter(401, "Width", "28rem");
                                    row.AddComponentParameter(402, "Clearable", true);
                                    row.AddComponentParameter(403, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(404, "Value", _torihikiSeq);
                                    row.AddComponentParameter(405, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _torihikiSeq = v));
                                    row.CloseComponent();
                                }));
                                section.CloseComponent();
                            }

                            // Unlike the other wrappers, this one is a column div rather than a
                            // display:contents span. The NsDate here gets no CustomErrorTexts, so
                            // the NsErrorText stacked beneath it is where the 消滅年月日 error appears.
                            if (ShowCommon)
                            {
                                section.OpenComponent<NsFormRow>(406);
                                section.AddComponentParameter(407, "Label", "保険関係消滅年月日");
                                section.AddComponentParameter(408, "LabelWidth", "12rem");
                                section.AddAttribute(409, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(410, "div");
                                    row.AddAttribute(411, "data-ns-field", "SyometsuDate");
                                    row.AddAttribute(412, "style", "display:flex; flex-direction:column; gap:0.25rem;");
                                    row.OpenComponent<NsDate>(413);
                                    row.AddComponentParameter(414, "Width", "14rem");
                                    row.AddComponentParameter(415, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(416, "Value", _syometsuDate);
                                    // Any change to the 消滅年月日, including clearing it to null,
                                    // stores the value and clears that field's error in one step.
                                    row.AddComponentParameter(417, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? v) =>
                                    {
                                        _syometsuDate = v;
                                        ClearFieldError(RouhoEntryField.SyometsuDate);
                                    }));
                                    row.AddComponentParameter(418, "IsJapanese", _jpSyometsu);
                                    row.AddComponentParameter(419, "IsJapaneseChanged", EventCallback.Factory.Create<bool>(this, (bool v) => _jpSyometsu = v));
                                    row.CloseComponent();
                                    row.AddMarkupContent(420, "\r\n                                    ");
                                    row.OpenComponent<NsErrorText>(421);
                                    row.AddComponentParameter(422, "Messages", FieldErrors(RouhoEntryField.SyometsuDate));
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();
                                section.AddMarkupContent(423, "\r\n                            ");

                                section.OpenComponent<NsFormRow>(424);
                                section.AddComponentParameter(425, "Label", "保険関係消滅理由");
                                section.AddComponentParameter(426, "LabelWidth", "12rem");
                                section.AddAttribute(427, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(428, "span");
                                    row.AddAttribute(429, "data-ns-field", "SyometsuRea");
                                    row.AddAttribute(430, "style", "display:contents");
                                    // 消滅理由 is clearable and has its own error list. As with the
                                    // date above, a pick or a clear calls ClearFieldError for
                                    // SyometsuRea.
                                    row.OpenComponent<NsDropDown<string>>(431);
                                    row.AddComponentParameter(432, "Items", _syometsuReaCodes);
                                    row.AddComponentParameter(433, "ToLabel", new Func<string, string>(c => Label(_syometsuReaMap, c)));
                                    row.AddComponentParameter(434, "Width", "16rem");
                                    row.AddComponentParameter(435, "Clearable", true);
                                    row.AddComponentParameter(436, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(437, "CustomErrorTexts", FieldErrors(RouhoEntryField.SyometsuRea));
                                    row.AddComponentParameter(438, "CollapseErrors", true);
                                    row.AddComponentParameter(439, "Value", _syometsuRea);
                                    row.AddComponentParameter(440, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                    {
                                        _syometsuRea = v;
                                        ClearFieldError(RouhoEntryField.SyometsuRea);
                                    }));
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();
                                section.AddMarkupContent(441, "\r\n                            ");

                                section.OpenComponent<NsFormRow>(442);
                                section.AddComponentParameter(443, "Label", "担当者氏名");
                                section.AddComponentParameter(444, "LabelWidth", "12rem");
                                section.AddAttribute(445, "ChildContent", (RenderFragment)(row =>
                                {
                                    // 担当者氏名 allows up to 20 characters with IME on. The tooltip
                                    // uses CharLenTip, and no LengthMode is set, unlike the
                                    // byte-counted 労働保険名称.
                                    row.OpenComponent<NsTextBox>(446);
                                    row.AddComponentParameter(447, "MaxLength", 20);
                                    row.AddComponentParameter(448, "Width", "16rem");
                                    row.AddComponentParameter(449, "ImeMode", ImeMode.On);
                                    row.AddComponentParameter(450, "Tooltip", UiText.CharLenTip(20));
                                    row.AddComponentParameter(451, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(452, "Value", _tanto);
                                    row.AddComponentParameter(453, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _tanto = v));
                                    row.CloseComponent();
                                }));
                                section.CloseComponent();
                            }

                            // Closes the stack div opened at the start of the basic section body.
                            // The next two calls close NsCollapsibleSection and the data-section
                            // div, in reverse order of opening.
                            section.CloseElement();
                        }));
                        form.CloseComponent();
                        form.CloseElement();

                        // 労災保険情報
                        if (ShowRosaiSection)
                        {
                            // The 労災 section follows the same pattern as the basic one:
                            // data-section "Rosai", element reference in _secRosai, and expansion
                            // state two-way bound to _expRosai.
                            form.OpenElement(454, "div");
                            form.AddAttribute(455, "class", "jgyof-section");
                            form.AddAttribute(456, "data-section", "Rosai");
                            form.AddElementReferenceCapture(457, r => _secRosai = r);
                            form.OpenComponent<NsCollapsibleSection>(458);
                            form.AddComponentParameter(459, "Title", "労災保険情報");
                            form.AddComponentParameter(460, "Expanded", _expRosai);
                            form.AddComponentParameter(461, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, (bool v) => _expRosai = v));
                            form.AddAttribute(462, "ChildContent", (RenderFragment)(section =>
                            {
                                section.OpenElement(463, "div");
                                section.AddAttribute(464, "style", "display:flex; flex-direction:column; gap:0.6rem; padding:0.25rem 0 0.5rem 0;");

                                section.OpenComponent<NsFormRow>(465);
                                section.AddComponentParameter(466, "Label", "管轄監督署");
                                section.AddComponentParameter(467, "LabelWidth", "12rem");
                                section.AddAttribute(468, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(469, "span");
                                    row.AddAttribute(470, "data-ns-field", "Kantoku");
                                    row.AddAttribute(471, "style", "display:contents");
                                    // NameOf looks the code up in MasterCache.KantokuMap and
                                    // returns null when it is absent. The box pairs that null with
                                    // NoMatchErrorText built by MsgText.NotExists. For example, a
                                    // 4-digit code missing from the map gets no name and the
                                    // not-exists text.
                                    row.OpenComponent<NsCodeNamePickerBox>(472);
                                    row.AddComponentParameter(473, "NameOf", new Func<string, string>(c => MasterCache.KantokuMap.TryGetValue(c, out var name) ? name : null));
                                    row.AddComponentParameter(474, "CodeMaxLength", 4);
                                    row.AddComponentParameter(475, "CodeTooltip", UiText.DigitsTip(4));
                                    row.AddComponentParameter(476, "ShowNameTooltip", true);
                                    row.AddComponentParameter(477, "NoMatchErrorText", MsgText.NotExists("管轄監督署コード"));
                                    row.AddComponentParameter(478, "CustomErrorTexts", FieldErrors(RouhoEntryField.Kantoku));
                                    row.AddComponentParameter(479, "CollapseErrors", true);
                                    row.AddComponentParameter(480, "NameWidth", "6.5rem");
                                    row.AddComponentParameter(481, "Disabled", _deleteMarked);
                                    // The search action is a parameterless EventCallback created
                                    // for OpenKantokuOfficeSearch. Picking or typing a code goes
                                    // through ValueChanged, which clears the Kantoku error.
                                    row.AddComponentParameter(482, "OnSearch", EventCallback.Factory.Create(this, OpenKantokuOfficeSearch));
                                    row.AddComponentParameter(483, "Value", _kantokuCode);
                                    row.AddComponentParameter(484, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                    {
                                        _kantokuCode = v;
                                        ClearFieldError(RouhoEntryField.Kantoku);
                                    }));
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();
                                section.AddMarkupContent(485, "\r\n                            ");

                                section.OpenComponent<NsFormRow>(486);
                                section.AddComponentParameter(487, "Label", "事業の概要");
                                section.AddComponentParameter(488, "LabelWidth", "12rem");
                                section.AddAttribute(489, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(490, "span");
                                    row.AddAttribute(491, "data-ns-field", "Gaiyo");
                                    row.AddAttribute(492, "style", "display:contents");
                                    // 事業の概要 allows 60 characters (CharLenTip(60)), is optional and
                                    // has no error list.
                                    row.OpenComponent<NsTextBox>(493);
                                    row.AddComponentParameter(494, "MaxLength", 60);
                                    row.AddComponentParameter(495, "Width", "100%");
                                    row.AddComponentParameter(496, "ImeMode", ImeMode.On);
                                    row.AddComponentParameter(497, "Tooltip", UiText.CharLenTip(60));
                                    row.AddComponentParameter(498, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(499, "Value", _gaiyo);
                                    row.AddComponentParameter(500, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _gaiyo = v));
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();
                                section.AddMarkupContent(501, "\r\n                            ");

                                section.OpenComponent<NsFormRow>(502);
                                section.AddComponentParameter(503, "Label", "労災適用業種\u3000種類");
                                section.AddComponentParameter(504, "LabelWidth", "12rem");
                                section.AddComponentParameter(505, "Required", true);
                                section.AddComponentParameter(506, "HelpKey", "労働保険_労災適用業種種類");
                                section.AddComponentParameter(507, "HelpPage", HelpPage);
                                section.AddComponentParameter(508, "HelpPlacement", NsHelpPlacement.Label);
                                section.AddAttribute(509, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(510, "span");
                                    row.AddAttribute(511, "data-ns-field", "RosaiCode");
                                    row.AddAttribute(512, "style", "display:contents");
                                    // ToLabel returns _rosaiLabel(c) only for codes contained in
                                    // _rosaiCodes and an empty string otherwise. A code typed into
                                    // the linked code box but not in the list therefore shows no
                                    // label. The component is kept in _rosaiCodeGroup. It takes
                                    // CustomErrorTexts but, unlike its neighbours, sets no
                                    // CollapseErrors.
                                    row.OpenComponent<NsCodeLinkedDropDown>(513);
                                    row.AddComponentParameter(514, "Items", _rosaiCodes);
                                    row.AddComponentParameter(515, "ToLabel", new Func<string, string>(c => _rosaiCodes.Contains(c) ? _rosaiLabel(c) : string.Empty));
                                    row.AddComponentParameter(516, "CodeTooltip", UiText.DigitsTip(2));
                                    row.AddComponentParameter(517, "CodeMaxLength", 2);
                                    row.AddComponentParameter(518, "DropDownWidth", "100%");
                                    row.AddComponentParameter(519, "Required", true);
                                    row.AddComponentParameter(520, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(521, "CustomErrorTexts", FieldErrors(RouhoEntryField.RosaiCode));
                                    row.AddComponentParameter(522, "Value", _rosaiCode);
                                    row.AddComponentParameter(523, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                    {
                                        _rosaiCode = v;
                                        ClearFieldError(RouhoEntryField.RosaiCode);
                                    }));
                                    row.AddComponentReferenceCapture(524, c => _rosaiCodeGroup = (NsCodeLinkedDropDown)c);
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();
                                section.AddMarkupContent(525, "\r\n                            ");

                                section.OpenComponent<NsFormRow>(526);
                                section.AddComponentParameter(527, "Label", "\u3000\u3000\u3000\u3000\u3000\u3000\u3000細目");
                                section.AddComponentParameter(528, "LabelWidth", "12rem");
                                section.AddComponentParameter(529, "Required", true);
                                section.AddComponentParameter(530, "HelpKey", "労働保険_労災適用業種細目");
                                section.AddComponentParameter(531, "HelpPage", HelpPage);
                                section.AddComponentParameter(532, "HelpPlacement", NsHelpPlacement.Label);
                                section.AddAttribute(533, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(534, "span");
                                    row.AddAttribute(535, "data-ns-field", "Saimoku");
                                    row.AddAttribute(536, "style", "display:contents");
                                    // 細目 is a required 2-character box with IME off. Its
                                    // DigitsTip(2) tooltip and MaxLength share the same 2.
                                    row.OpenComponent<NsTextBox>(537);
                                    row.AddComponentParameter(538, "MaxLength", 2);
                                    row.AddComponentParameter(539, "Width", "3rem");
                                    row.AddComponentParameter(540, "ImeMode", ImeMode.Off);
                                    row.AddComponentParameter(541, "Tooltip", UiText.DigitsTip(2));
                                    row.AddComponentParameter(542, "Required", true);
                                    row.AddComponentParameter(543, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(544, "CustomErrorTexts", FieldErrors(RouhoEntryField.Saimoku));
                                    row.AddComponentParameter(545, "CollapseErrors", true);
                                    row.AddComponentParameter(546, "Value", _saimoku);
                                    row.AddComponentParameter(547, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                    {
                                        _saimoku = v;
                                        ClearFieldError(RouhoEntryField.Saimoku);
                                    }));
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();

                                section.CloseElement();
                            }));
                            form.CloseComponent();
                            form.CloseElement();
                        }

                        // 雇用保険情報
                        if (ShowKoyoSection)
                        {
                            // The 雇用 section repeats the section pattern with data-section "Koyo",
                            // reference _secKoyo and expansion state _expKoyo.
                            form.OpenElement(548, "div");
                            form.AddAttribute(549, "class", "jgyof-section");
                            form.AddAttribute(550, "data-section", "Koyo");
                            form.AddElementReferenceCapture(551, r => _secKoyo = r);
                            form.OpenComponent<NsCollapsibleSection>(552);
                            form.AddComponentParameter(553, "Title", "雇用保険情報");
                            form.AddComponentParameter(554, "Expanded", _expKoyo);
                            form.AddComponentParameter(555, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, (bool v) => _expKoyo = v));
                            form.AddAttribute(556, "ChildContent", (RenderFragment)(section =>
                            {
                                section.OpenElement(557, "div");
                                section.AddAttribute(558, "style", "display:flex; flex-direction:column; gap:0.6rem; padding:0.25rem 0 0.5rem 0;");

                                section.OpenComponent<NsFormRow>(559);
                                section.AddComponentParameter(560, "Label", "雇用保険\u3000事業所番号");
                                section.AddComponentParameter(561, "LabelWidth", "12rem");
                                section.AddComponentParameter(562, "Required", true);
                                section.AddComponentParameter(563, "HelpKey", "労働保険_雇用保険事業所番号");
                                section.AddComponentParameter(564, "HelpPage", HelpPage);
                                section.AddComponentParameter(565, "HelpPlacement", NsHelpPlacement.Label);
                                section.AddAttribute(566, "ChildContent", (RenderFragment)(row =>
                                {
                                    // The data-ns-field name KohoGallenoNo is on this outer column
                                    // div, which holds the three-part input row and the shared
                                    // error text below it.
                                    row.OpenElement(567, "div");
                                    row.AddAttribute(568, "data-ns-field", "KohoGallenoNo");
                                    row.AddAttribute(569, "style", "display:flex; flex-direction:column; gap:0.25rem;");
                                    row.OpenElement(570, "div");
                                    row.AddAttribute(571, "style", "display:flex; align-items:center; gap:0.35rem;");
                                    row.OpenComponent<NsSegmentScope>(572);
                                    // OnKohoGallenoNoBlur is wired to the segment scope's group
                                    // focus-out, so this number gets a handler for the group as a
                                    // whole. The individual parts keep their own per-edit handling
                                    // through OnKohoGallenoNoInput.
                                    row.AddComponentParameter(573, "OnGroupFocusOut", EventCallback.Factory.Create<FocusEventArgs>(this, OnKohoGallenoNoBlur));
                                    row.AddAttribute(574, "ChildContent", (RenderFragment)(segment =>
                                    {
                                        segment.OpenComponent<NsTextBox>(575);
                                        segment.AddComponentParameter(576, "MaxLength", 4);
                                        segment.AddComponentParameter(577, "ImeMode", ImeMode.Off);
                                        segment.AddComponentParameter(578, "DigitsOnly", true);
                                        segment.AddComponentParameter(579, "Tooltip", UiText.DigitsTip(4));
                                        segment.AddComponentParameter(580, "Required", true);
                                        // Each part hides its own error text and lets the group
                                        // own the required check. The shared
                                        // KohoGallenoNoErrorMessages is shown once, by the NsErrorText
                                        // below the group.
                                        segment.AddComponentParameter(581, "HideErrorText", true);
                                        // KohoGallenoNoErrorMessages() is evaluated once for each
                                        // of the three parts and once more for the NsErrorText,
                                        // four calls per render. Each part thus receives the same
                                        // list even though its own text is hidden.
                                        segment.AddComponentParameter(582, "GroupOwnsRequired", true);
                                        segment.AddComponentParameter(583, "CustomErrorTexts", KohoGallenoNoErrorMessages());
                                        segment.AddComponentParameter(584, "Disabled", _deleteMarked);
                                        segment.AddComponentParameter(585, "Value", _koho1);
                                        segment.AddComponentParameter(586, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                        {
                                            _koho1 = v;
                                            // Every part's input calls OnKohoGallenoNoInput after
                                            // storing its value. Any part can change the combined
                                            // 4-6-1 digit number, e.g. "1234-567890-1".
                                            OnKohoGallenoNoInput();
                                        }));
                                        segment.CloseComponent();
                                        segment.AddMarkupContent(587, "\r\n                                            ");
                                        segment.OpenComponent<MudBlazor.MudText>(588);
                                        segment.AddComponentParameter(589, "Typo", MudBlazor.Typo.body2);
                                        segment.AddAttribute(590, "ChildContent", (RenderFragment)(text => text.AddContent(591, "-")));
                                        segment.CloseComponent();
                                        segment.AddMarkupContent(592, "\r\n                                            ");
                                        segment.OpenComponent<NsTextBox>(593);
                                        // The middle part holds 6 digits and carries the same
                                        // required, hidden-error and group-owned settings as the
                                        // first part.
                                        segment.AddComponentParameter(594, "MaxLength", 6);
                                        segment.AddComponentParameter(595, "ImeMode", ImeMode.Off);
                                        segment.AddComponentParameter(596, "DigitsOnly", true);
                                        segment.AddComponentParameter(597, "Tooltip", UiText.DigitsTip(6));
                                        segment.AddComponentParameter(598, "Required", true);
                                        segment.AddComponentParameter(599, "HideErrorText", true);
                                        segment.AddComponentParameter(600, "GroupOwnsRequired", true);
                                        segment.AddComponentParameter(601, "CustomErrorTexts", KohoGallenoNoErrorMessages());
                                        segment.AddComponentParameter(602, "Disabled", _deleteMarked);
                                        segment.AddComponentParameter(603, "Value", _koho2);
                                        segment.AddComponentParameter(604, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                        {
                                            _koho2 = v;
                                            OnKohoGallenoNoInput();
                                        }));
                                        segment.CloseComponent();
                                        segment.AddMarkupContent(605, "\r\n                                            ");
                                        segment.OpenComponent<MudBlazor.MudText>(606);
                                        segment.AddComponentParameter(607, "Typo", MudBlazor.Typo.body2);
                                        segment.AddAttribute(608, "ChildContent", (RenderFragment)(text => text.AddContent(609, "-")));
                                        segment.CloseComponent();
                                        segment.AddMarkupContent(610, "\r\n                                            ");
                                        // The last part is a single digit. Its ValueChanged ends
                                        // in the same OnKohoGallenoNoInput call as the other two
                                        // parts.
                                        segment.OpenComponent<NsTextBox>(611);
                                        segment.AddComponentParameter(612, "MaxLength", 1);
                                        segment.AddComponentParameter(613, "ImeMode", ImeMode.Off);
                                        segment.AddComponentParameter(614, "DigitsOnly", true);
                                        segment.AddComponentParameter(615, "Tooltip", UiText.DigitsTip(1));
                                        segment.AddComponentParameter(616, "Required", true);
                                        segment.AddComponentParameter(617, "HideErrorText", true);
                                        segment.AddComponentParameter(618, "GroupOwnsRequired", true);
                                        segment.AddComponentParameter(619, "CustomErrorTexts", KohoGallenoNoErrorMessages());
                                        segment.AddComponentParameter(620, "Disabled", _deleteMarked);
                                        segment.AddComponentParameter(621, "Value", _koho3);
                                        segment.AddComponentParameter(622, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                        {
                                            _koho3 = v;
                                            OnKohoGallenoNoInput();
                                        }));
                                        segment.CloseComponent();
                                    }));
                                    row.CloseComponent();
                                    row.CloseElement();
                                    row.AddMarkupContent(623, "\r\n                                    ");
                                    // This NsErrorText is where the three-part number's messages
                                    // are visible, directly under the input row and inside the
                                    // KohoGallenoNo div.
                                    row.OpenComponent<NsErrorText>(624);
                                    row.AddComponentParameter(625, "Messages", KohoGallenoNoErrorMessages());
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();
                                section.AddMarkupContent(626, "\r\n                            ");

                                section.OpenComponent<NsFormRow>(627);
                                section.AddComponentParameter(628, "Label", "雇用保険区分");
                                section.AddComponentParameter(629, "LabelWidth", "12rem");
                                section.AddComponentParameter(630, "Required", true);
                                section.AddAttribute(631, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(632, "span");
                                    row.AddAttribute(633, "data-ns-field", "KohoKbn");
                                    row.AddAttribute(634, "style", "display:contents");
                                    // 雇用保険区分 labels come from the KohoLabel method rather than a
                                    // map lookup. A change stores _kohoKbn and clears the KohoKbn
                                    // error. The instance is kept in _kohoKbnDrop.
                                    row.OpenComponent<NsDropDown<string>>(635);
                                    row.AddComponentParameter(636, "Items", _kohoCodes);
                                    row.AddComponentParameter(637, "ToLabel", new Func<string, string>(KohoLabel));
                                    row.AddComponentParameter(638, "Width", "16rem");
                                    row.AddComponentParameter(639, "Required", true);
                                    row.AddComponentParameter(640, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(641, "Value", _kohoKbn);
                                    row.AddComponentParameter(642, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                    {
                                        _kohoKbn = v;
                                        ClearFieldError(RouhoEntryField.KohoKbn);
                                    }));
                                    row.AddComponentReferenceCapture(643, c => _kohoKbnDrop = (NsDropDown<string>)c);
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();
                                section.AddMarkupContent(644, "\r\n                            ");

                                section.OpenComponent<NsFormRow>(645);
                                section.AddComponentParameter(646, "Label", "管轄安定所");
                                section.AddComponentParameter(647, "LabelWidth", "12rem");
                                section.AddAttribute(648, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(649, "span");
                                    row.AddAttribute(650, "data-ns-field", "Anteijo");
                                    row.AddAttribute(651, "style", "display:contents");
                                    // 管轄安定所 mirrors the 管轄監督署 picker, but looks names up in
                                    // MasterCache.AnteijoMap and searches through
                                    // OpenAnteijoOfficeSearch. A code missing from the map again
                                    // gives a null name.
                                    row.OpenComponent<NsCodeNamePickerBox>(652);
                                    row.AddComponentParameter(653, "NameOf", new Func<string, string>(c => MasterCache.AnteijoMap.TryGetValue(c, out var name) ? name : null));
                                    row.AddComponentParameter(654, "CodeMaxLength", 4);
                                    row.AddComponentParameter(655, "CodeTooltip", UiText.DigitsTip(4));
                                    row.AddComponentParameter(656, "ShowNameTooltip", true);
                                    row.AddComponentParameter(657, "NoMatchErrorText", MsgText.NotExists("管轄安定所コード"));
                                    row.AddComponentParameter(658, "CustomErrorTexts", FieldErrors(RouhoEntryField.Anteijo));
                                    row.AddComponentParameter(659, "CollapseErrors", true);
                                    row.AddComponentParameter(660, "NameWidth", "6.5rem");
                                    row.AddComponentParameter(661, "Disabled", _deleteMarked);
                                    row.AddComponentParameter(662, "OnSearch", EventCallback.Factory.Create(this, OpenAnteijoOfficeSearch));
                                    row.AddComponentParameter(663, "Value", _anteijoCode);
                                    row.AddComponentParameter(664, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                                    {
                                        _anteijoCode = v;
                                        ClearFieldError(RouhoEntryField.Anteijo);
                                    }));
                                    row.CloseComponent();
                                    row.CloseElement();
                                }));
                                section.CloseComponent();

                                section.CloseElement();
                            }));
                            form.CloseComponent();
                            form.CloseElement();
                        }

                        // These two closes end the jgyrh-acc wrapper and then the jgyrh-scroll
                        // container. The next closes end NsBlurValidateScope, NsInitialFocus and
                        // the nav-plus-form row.
                        form.CloseElement();
                        form.CloseElement();
                    }));
                    focus.CloseComponent();
                }));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(665, "\r\n\r\n        ");
                // The overlay is rendered inside the position:relative content column after the
                // form row, so it covers the rail and form when _deleteMarked is true. The footer
                // is outside this column, which keeps 復元, Cancel and OK usable while the record is
                // marked.
                content.OpenComponent<NsDeleteMarkOverlay>(666);
                content.AddComponentParameter(667, "Visible", _deleteMarked);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(668, "\r\n\r\n    ");

                // フッター
                content.OpenElement(669, "div");
                // Footer bar, fixed in height (flex:0 0 auto) and separated by a top border, with
                // the buttons laid out in a row.
                content.AddAttribute(670, "style", "flex:0 0 auto; display:flex; gap:0.5rem; align-items:center; padding:0.75rem 2.1875rem;\r\n                border-top:1px solid var(--mud-palette-divider, #E0E0E0);");
                // Delete or restore appears only for an existing record. A new record (_isNew)
                // gets neither. An existing marked record shows 復元 wired to OnRestoreToggle, and
                // an unmarked one shows 削除 wired to OnDeleteToggle. The two branches swap on each
                // render according to _deleteMarked.
                if (!_isNew)
                {
                    if (_deleteMarked)
                    {
                        content.OpenComponent<NsButton>(671);
                        content.AddComponentParameter(672, "Text", "復元");
                        content.AddComponentParameter(673, "Width", "5rem");
                        content.AddComponentParameter(674, "Variant", MudBlazor.Variant.Outlined);
                        content.AddComponentParameter(675, "Color", MudBlazor.Color.Primary);
                        content.AddComponentParameter(676, "Class", "ns-enter-nav-skip");
                        content.AddComponentParameter(677, "ButtonType", MudBlazor.ButtonType.Button);
                        content.AddComponentParameter(678, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRestoreToggle));
                        content.CloseComponent();
                    }
                    else
                    {
                        content.OpenComponent<NsButton>(679);
                        content.AddComponentParameter(680, "Text", "削除");
                        content.AddComponentParameter(681, "Width", "5rem");
                        content.AddComponentParameter(682, "Variant", MudBlazor.Variant.Outlined);
                        content.AddComponentParameter(683, "Color", MudBlazor.Color.Error);
                        content.AddComponentParameter(684, "Class", "ns-enter-nav-skip");
                        content.AddComponentParameter(685, "ButtonType", MudBlazor.ButtonType.Button);
                        content.AddComponentParameter(686, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteToggle));
                        content.CloseComponent();
                    }
                }
                // The empty flex:1 div absorbs the free space, pushing Cancel and OK to the right
                // edge while 削除 or 復元 stays on the left.
                content.AddMarkupContent(687, "<div style=\"flex:1 1 auto;\"></div>\r\n        ");
                content.OpenComponent<NsButton>(688);
                content.AddComponentParameter(689, "Text", "キャンセル");
                content.AddComponentParameter(690, "Variant", MudBlazor.Variant.Outlined);
                content.AddComponentParameter(691, "Color", MudBlazor.Color.Default);
                content.AddComponentParameter(692, "Class", "ns-enter-nav-skip ns-enter-nav-cancel");
                content.AddComponentParameter(693, "ButtonType", MudBlazor.ButtonType.Button);
                // Cancel runs OnCancel and is the only button tagged ns-enter-nav-cancel,
                // alongside ns-enter-nav-skip.
                content.AddComponentParameter(694, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
                content.CloseComponent();
                content.AddMarkupContent(695, "\r\n        ");
                content.OpenElement(696, "span");
                // The OK button is wrapped in a display:contents span with data-ns-field
                // "OkButton", giving it a field name in the same scheme as the inputs without
                // changing layout.
                content.AddAttribute(697, "data-ns-field", "OkButton");
                content.AddAttribute(698, "style", "display:contents");
                content.OpenComponent<NsButton>(699);
                content.AddComponentParameter(700, "Text", "OK");
                content.AddComponentParameter(701, "Variant", MudBlazor.Variant.Filled);
                content.AddComponentParameter(702, "Color", MudBlazor.Color.Primary);
                content.AddComponentParameter(703, "Width", "6rem");
                content.AddComponentParameter(704, "Class", "ns-enter-nav-submit");
                // ButtonType Button rather than Submit, and no form element exists in this tree,
                // so a click does nothing beyond calling OnOk. The button is marked for the
                // enter-navigation scope by ns-enter-nav-submit.
                content.AddComponentParameter(705, "ButtonType", MudBlazor.ButtonType.Button);
                content.AddComponentParameter(706, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOk));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            }));
            // The capture sits after the NsDateValidationScope's ChildContent attribute because
            // reference captures must follow a component's attributes. It leaves _dateScope set to
            // that scope instance once this render is applied.
            navScope.AddComponentReferenceCapture(707, c => _dateScope = (NsDateValidationScope)c);
            navScope.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(708, "\r\n\r\n");
        // The style block is emitted as a sibling after the root div on every render of this
        // dialog. Its class names (jgyrh-anchor, jgyrh-acc-spacer, jgyrh-acc) are exactly the ones
        // assigned above. The header's sticky top of 0.25rem equals the spacer height, so changing
        // one requires changing the other.
        __builder.AddMarkupContent(709, "<style>\r\n    /* 事業所詳細のアンカーレール (.jgycd-anchor) と同スタイル: 左に細いグレーのレール線を連ねた\r\n       ドキュメント風 TOC。塗り背景は使わず、ホバーで文字/レール線をわずかに濃く、アクティブ区間は\r\n       レール線と文字をプライマリで着色する。 */\r\n    .jgyrh-anchor {\r\n        background: none; border: none; border-left: 3px solid #e0e0e0; text-align: left; padding: 0.2rem 0.75rem;\r\n        border-radius: 0; cursor: pointer; font-size: 0.9rem; line-height: 1.25; color: var(--mud-palette-text-primary); width: 100%;\r\n        display: block;   /* ボタン既定の flex 中央寄せを打ち消して左寄せを確実にする */\r\n    }\r\n    .jgyrh-anchor:hover { color: #424242; border-left-color: #bdbdbd; background-color: #f5f5f5; }\r\n    .jgyrh-anchor.active { border-left-color: #1976d2; color: var(--mud-palette-primary); font-weight: 600; background: #E3F2FD; }\r\n\r\n    /* アコーディオン見出し (NsCollapsibleSection) をスクロール本文の上端にスティッキー固定\r\n       (事業所詳細フォームと同レシピ。見出しの色・枠線・開閉アニメは共有コンポーネント側に委ねる)。 */\r\n    .jgyrh-acc-spacer {\r\n        position: sticky; top: 0; z-index: 4;\r\n        height: 0.25rem;\r\n        background-color: var(--mud-palette-surface, #ffffff);\r\n    }\r\n    .jgyrh-acc .ns-cs-header {\r\n        position: sticky; top: 0.25rem; z-index: 3;\r\n    }\r\n</style>");
    }
}
