/*
 * Renders the basic-information block of an office detail form by building the Blazor render tree
 * by hand. Each data input reads from and writes straight into the parent-supplied Work aggregate,
 * mostly Work.Basic and once Work.Setting. Change handlers for validated fields also clear that
 * field's entry in the shared FieldErrors state, and each render reads the current messages back
 * from it. Text typed into the name, abbreviation and address boxes with the hiragana IME is
 * appended, one composed kana segment at a time, to the paired half-width kana field through
 * KanaAutoFill.Append. Postal-code events, address search, the business-type change and the
 * wareki/seireki date-mode toggles are raised to the parent through EventCallbacks, and the parent
 * can call SyncRequiredDropdownHighlights after changing FieldErrors or options.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Domain.GALLENO.Messages;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.Snackbar;

namespace Lanletro.Domain.GALLENO.Pages.SubContents.Sections;

/// <summary>
/// 事業所情報 一般 — 基本情報セクション。
/// 集約 Work と差し替え可能なオプションを受け取り、入力欄の配置と見た目を受け持つ。
/// </summary>
public class GallenoOfficeBasicSection : ComponentBase
{
    /// <summary>新規入力か。新規時は事業所コードの変更を処理コードへ転記する。</summary>
    [Parameter] public bool IsNew { get; set; }

    /// <summary>法人か。「法人番号」は法人の時のみ出す。</summary>
    [Parameter] public bool IsHoujin { get; set; }

    /// <summary>事業形態を変更した時に呼ぶ。未指定なら何もしない。</summary>
    [Parameter] public EventCallback OnBizTypeChanged { get; set; }

    /// <summary>代表者の生年月日の入力モード（false=西暦 / true=和暦）。呼び出し側の状態を使う。</summary>
    [Parameter] public bool JpRep { get; set; }
    /// <summary>
    /// Forms a two-way pair with JpRep: the mode flag lives in the parent, and this callback
    /// reports the user's toggle back to it.
    /// </summary>
    [Parameter] public EventCallback<bool> JpRepChanged { get; set; }

    /// <summary>
    /// Input mode for the founding date, passed to that NsDate as IsJapanese; like JpRep, the
    /// parent owns the value.
    /// </summary>
    [Parameter] public bool JpFounded { get; set; }
    /// <summary>
    /// Raised when the user toggles the founding-date mode, so the parent can store it and pass the
    /// new JpFounded back in.
    /// </summary>
    [Parameter] public EventCallback<bool> JpFoundedChanged { get; set; }

    /// <summary>
    /// The getter reads the parameter, and the setter stores nothing locally and only raises
    /// JpRepChanged. The shown mode therefore changes only when the parent re-renders this
    /// component with a new JpRep; a parent that ignores the callback keeps the old mode on screen.
    /// </summary>
    private bool _jpRep { get => JpRep; set => JpRepChanged.InvokeAsync(value); }
    /// <summary>
    /// Same pattern as _jpRep, for the founding-date mode: reads JpFounded and forwards writes to
    /// JpFoundedChanged.
    /// </summary>
    private bool _jpFounded { get => JpFounded; set => JpFoundedChanged.InvokeAsync(value); }

    /// <summary>集約 Work。入力欄は this.Work.Basic/Setting.x を直接バインドする。</summary>
    [Parameter, EditorRequired] public OfficeDetailWork Work { get; set; } = new();

    /// <summary>項目別のエラー。Code/Name 等にエラー文言を表示する。</summary>
    [Parameter, EditorRequired] public FieldErrorState<OfficeDetailField> FieldErrors { get; set; } = new();

    /// <summary>コンボ等の取り得値。呼び出し側から渡される。</summary>
    [Parameter, EditorRequired] public OfficeDetailOptions Opts { get; set; } = new();

    /// <summary>事業所郵便番号のフォーカスイン／入力完了／フォーカスアウト時。</summary>
    [Parameter] public EventCallback OnOfficeZipFocusIn { get; set; }
    /// <summary>
    /// Raised by NsPostNo's OnInputCompleted for the office postal code; the lambda that forwards
    /// it passes no arguments to the parent.
    /// </summary>
    [Parameter] public EventCallback OnOfficeZipInputCompleted { get; set; }
    /// <summary>
    /// Raised on NsPostNo's group focus-out; the FocusEventArgs from the control are dropped before
    /// reaching the parent.
    /// </summary>
    [Parameter] public EventCallback OnOfficeZipFocusOut { get; set; }

    /// <summary>事業所郵便番号の検索ボタン押下時。</summary>
    [Parameter] public EventCallback OnOpenAddressSearch { get; set; }
    /// <summary>
    /// Wraps the parent's callback in a Func&lt;Task&gt; so it can be handed to
    /// EventCallback.Factory.Create as NsPostNo's OnSearch for the office address.
    /// </summary>
    private Task OpenAddressSearch() => OnOpenAddressSearch.InvokeAsync();

    /// <summary>代表者郵便番号のフォーカスイン／入力完了／フォーカスアウト時。</summary>
    [Parameter] public EventCallback OnRepZipFocusIn { get; set; }
    /// <summary>
    /// Representative postal-code counterpart of OnOfficeZipInputCompleted, wired to the second
    /// NsPostNo.
    /// </summary>
    [Parameter] public EventCallback OnRepZipInputCompleted { get; set; }
    /// <summary>
    /// Representative postal-code focus-out; like the office version, the event arguments are
    /// discarded.
    /// </summary>
    [Parameter] public EventCallback OnRepZipFocusOut { get; set; }

    /// <summary>代表者郵便番号の検索ボタン押下時。</summary>
    [Parameter] public EventCallback OnOpenRepAddressSearch { get; set; }
    /// <summary>
    /// Wraps the representative search callback the same way OpenAddressSearch does, for the second
    /// NsPostNo's OnSearch.
    /// </summary>
    private Task OpenRepAddressSearch() => OnOpenRepAddressSearch.InvokeAsync();
    [Inject] private ISnackbarService Snackbar { get; set; } = default!;

    /// <summary>
    /// Inline style for the "代表者" sub-heading that separates the representative fields from the
    /// office fields.
    /// </summary>
    private const string SubSectionStyle = "margin-top:0.5rem; font-weight:600; color:#616161;";
    /// <summary>
    /// Fixed 7rem label column for the 郵便番号 and 都道府県 sub-labels inside both address rows, so the
    /// inputs to their right line up. The 市区町村 labels repeat the same width inline, adding a top
    /// margin.
    /// </summary>
    private const string SubLabelColStyle = "flex:0 0 7rem; min-width:7rem;";

    // 項目ヘルプの参照先ページ。
    private const string HelpPage = "NSJ100";

    /// <summary>
    /// Holds the office prefecture dropdown captured during rendering. It stays null until the
    /// first render, and the representative prefecture dropdown is not captured.
    /// </summary>
    private NsDropDown<string>? _prefectureDrop;

    /// <summary>必須ドロップダウン（都道府県）の検証表示を最新化する（FieldErrors/Combo の値変更後に呼ぶ）。</summary>
    public void SyncRequiredDropdownHighlights()
    {
        // The null-conditional call makes this a no-op when the parent calls it before the first
        // render has captured the dropdown.
        _prefectureDrop?.Validate();
    }

    /// <summary>指定フィールドのエラー表示を外す（値変更に合わせて呼ぶ）。</summary>
    private void ClearFieldError(OfficeDetailField f) => FieldErrors.Clear(f);

    /// <summary>
    /// 事業所名称の入力で確定したかな分（segment）を事業所カナ名へ追記する（KanaAutoFill.Append）。
    /// 値が入ったらエラーを消す。
    /// </summary>
    private void OnNameKanaComposed(string seg)
    {
        // Runs for each segment the name box reports through OnKanaSegmentComposed, so the kana
        // name grows as the user converts text. Anything already in the kana field is passed in as
        // the starting value.
        Work.Basic.事業所カナ名 = KanaAutoFill.Append(Work.Basic.事業所カナ名, seg, 100);   // 半角カナ 100 桁（MaxLength=100）
        // The NameKana error is cleared only when the kana field ends up non-empty, so an empty
        // result keeps the required-field message visible.
        if (!string.IsNullOrEmpty(Work.Basic.事業所カナ名)) ClearFieldError(OfficeDetailField.NameKana);
    }

    /// <summary>事業所コード（文字列で保持し、数値入力欄には decimal? で渡す）。</summary>
    private decimal? 事業所コード
    {
        // TryParse turns null, empty or non-numeric text into null, so the numeric input shows
        // blank instead of throwing. For example, a stored "000123" is shown as 123.
        get
        {
            return decimal.TryParse(Work.Basic.事業所コード, out var v) ? v : null;
        }
        // Setting 123.0m stores "123", because F0 drops the fractional part of the text, and null
        // stores null. On a new entry, the same digits also go through CanonicalizeProcessCode
        // into 処理コード, overwriting whatever it held; on existing entries 処理コード is left alone.
        set
        {
            // 小数なしの整数文字列として保持する。
            Work.Basic.事業所コード = value?.ToString("F0");

            // 新規時はコードを処理コードへ転記する。
            if (IsNew)
                Work.Basic.処理コード = value.HasValue ? OfficeValidation.CanonicalizeProcessCode(value.Value.ToString("F0")) : null;
        }
    }

    /// <summary>処理コードのフォーカスアウト時に正規化する（CanonicalizeProcessCode）。</summary>
    private void OnShoriCodeBlur()
    {
        // Called from the focusout handler on the div that wraps the 処理コード box, so manual edits
        // get the same canonical form the code setter produces on new entries.
        Work.Basic.処理コード = OfficeValidation.CanonicalizeProcessCode(Work.Basic.処理コード);
    }

    /// <summary>設立年月日: 事業開始年月日（8 桁文字列）と相互変換する。</summary>
    private DateTime? 設立年月日
    {
        // Re-parsed on every read, with nothing cached, so the picker always reflects the current
        // 8-digit string in Work.
        get => OfficeDateBridge.Parse8(Work.Basic.事業開始年月日);
        // Whatever Format8 produces, including for a null date, becomes the stored 事業開始年月日.
        set => Work.Basic.事業開始年月日 = OfficeDateBridge.Format8(value);
    }

    /// <summary>代表者生年月日: Work.Basic の DateTime? をそのまま使う。</summary>
    private DateTime? 代表者生年月日 { get => Work.Basic.代表者生年月日; set => Work.Basic.代表者生年月日 = value; }

    /// <summary>
    /// Sequence numbers are hard-coded constants that increase in source order, which Blazor's diff
    /// uses to match frames between renders. The conditional 法人番号 block keeps its own fixed
    /// numbers, so toggling IsHoujin only adds or removes those frames. New elements need numbers
    /// that do not collide with the existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer flex column for the whole section; it is closed by the last CloseElement at the
        // end of this method.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:0.5rem; padding:0.25rem 0 0.75rem 0;");

        // 事業所コード
        builder.OpenComponent<NsFormRow>(2);
        // NsFormRow provides the label and required marker, and the input goes in through its
        // ChildContent fragment.
        builder.AddComponentParameter(3, "Label", "事業所コード");
        builder.AddComponentParameter(4, "Required", true);
        // The child fragment is a lambda over builder b2 that reads Work and FieldErrors when the
        // row renders, so it always shows current values.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(6, "span");
            // The span with display:contents adds no layout box; it tags the input with a name
            // matching the OfficeDetailField member used for its errors.
            b2.AddAttribute(7, "data-ns-field", "Code");
            b2.AddAttribute(8, "style", "display:contents");
            b2.OpenComponent<MudTooltip>(9);
            b2.AddComponentParameter(10, "Text", GallenoMsgText.TipOfficeCode);
            b2.AddComponentParameter(11, "Placement", Placement.Start);
            b2.AddComponentParameter(12, "Arrow", true);
            // With ShowOnFocus false, the tooltip does not open just because the number box gains
            // focus.
            b2.AddComponentParameter(13, "ShowOnFocus", false);
            b2.AddAttribute(14, "ChildContent", (RenderFragment)(b3 =>
            {
                b3.OpenComponent<NsNumber>(15);
                // Six integer digits, no decimals and a minimum of 1 restrict the code to whole
                // numbers from 1 through 999999.
                b3.AddComponentParameter(16, "IntegerDigits", (int?)6);
                b3.AddComponentParameter(17, "DecimalPlaces", (int?)0);
                b3.AddComponentParameter(18, "Grouping", false);
                b3.AddComponentParameter(19, "MinValue", (decimal?)1m);
                b3.AddComponentParameter(20, "Required", true);
                // NsNumber takes a single error string, so only the first Code error is shown; the
                // null-conditional covers a null error list.
                b3.AddComponentParameter(21, "CustomErrorText", FieldErrors.Errors(OfficeDetailField.Code)?.FirstOrDefault());
                // Bound through the 事業所コード property instead of the raw string, so unparseable
                // stored text appears empty.
                b3.AddComponentParameter(22, "Value", 事業所コード);
                b3.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v =>
                {
                    // Assigning through the property, not Work.Basic directly, is what triggers
                    // the new-entry copy into 処理コード.
                    事業所コード = v;
                    // Any edit removes the stale Code message; a new message only appears when
                    // FieldErrors is filled again elsewhere.
                    ClearFieldError(OfficeDetailField.Code);
                }));
                b3.CloseComponent();
            }));
            b2.CloseComponent();
            b2.CloseElement();
        }));
        builder.CloseComponent();

        // 事業所名称
        builder.OpenComponent<NsFormRow>(24);
        builder.AddComponentParameter(25, "Label", "事業所名称");
        builder.AddComponentParameter(26, "Required", true);
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(28, "span");
            b2.AddAttribute(29, "data-ns-field", "Name");
            b2.AddAttribute(30, "style", "display:contents");
            b2.OpenComponent<NsTextBox>(31);
            // The 100 limit counts bytes because of LengthMode.Bytes, matching the 100 passed to
            // KanaAutoFill for the kana field.
            b2.AddComponentParameter(32, "MaxLength", 100);
            b2.AddComponentParameter(33, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(34, "Width", "100%");
            b2.AddComponentParameter(35, "Required", true);
            // The hiragana IME mode goes with OnKanaSegmentComposed: segments the box reports are
            // routed to OnNameKanaComposed to fill the kana name.
            b2.AddComponentParameter(36, "ImeMode", ImeMode.Hiragana);
            b2.AddComponentParameter(37, "OnKanaSegmentComposed", EventCallback.Factory.Create<string>(this, OnNameKanaComposed));
            // Receives the full error list for Name, and CollapseErrors is set with it.
            b2.AddComponentParameter(38, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.Name));
            b2.AddComponentParameter(39, "CollapseErrors", true);
            b2.AddComponentParameter(40, "Value", Work.Basic.事業所名称);
            b2.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Work.Basic.事業所名称 = v;
                // Clears the Name error on any edit, even one that empties the box.
                ClearFieldError(OfficeDetailField.Name);
            }));
            b2.CloseComponent();
            b2.CloseElement();
        }));
        builder.CloseComponent();

        // 事業所名称（カナ）
        builder.OpenComponent<NsFormRow>(42);
        // The label starts with five ideographic spaces (U+3000), indenting it under 事業所名称 so it
        // reads as a sub-row of the name.
        builder.AddComponentParameter(43, "Label", "\u3000\u3000\u3000\u3000\u3000（カナ）");
        builder.AddComponentParameter(44, "Required", true);
        builder.AddAttribute(45, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(46, "span");
            b2.AddAttribute(47, "data-ns-field", "NameKana");
            b2.AddAttribute(48, "style", "display:contents");
            b2.OpenComponent<NsTextBox>(49);
            b2.AddComponentParameter(50, "MaxLength", 100);
            b2.AddComponentParameter(51, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(52, "Width", "100%");
            b2.AddComponentParameter(53, "Required", true);
            // Half-width katakana IME plus HankakuOnly; the user can still retype or correct text
            // that the name box auto-filled here.
            b2.AddComponentParameter(54, "ImeMode", ImeMode.KatakanaHalf);
            b2.AddComponentParameter(55, "HankakuOnly", true);
            b2.AddComponentParameter(56, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.NameKana));
            b2.AddComponentParameter(57, "CollapseErrors", true);
            b2.AddComponentParameter(58, "Value", Work.Basic.事業所カナ名);
            b2.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Work.Basic.事業所カナ名 = v;
                // Editing the kana directly also clears the NameKana error, even if the result is
                // empty, unlike the auto-fill path.
                ClearFieldError(OfficeDetailField.NameKana);
            }));
            b2.CloseComponent();
            b2.CloseElement();
        }));
        builder.CloseComponent();

        // 事業所略称
        builder.OpenComponent<NsFormRow>(60);
        // Optional abbreviation row: no Required flag and no error state, so its handlers only
        // write the value.
        builder.AddComponentParameter(61, "Label", "\u3000\u3000\u3000\u3000\u3000（略称）");
        builder.AddAttribute(62, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<NsTextBox>(63);
            b2.AddComponentParameter(64, "MaxLength", 20);
            b2.AddComponentParameter(65, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(66, "Width", "12rem");
            b2.AddComponentParameter(67, "ImeMode", ImeMode.Hiragana);
            // Abbreviation segments are appended to 事業所カナ略称 with a limit of 20, the same as that
            // kana box's MaxLength.
            b2.AddComponentParameter(68, "OnKanaSegmentComposed", EventCallback.Factory.Create<string>(this, seg =>
            {
                Work.Basic.事業所カナ略称 = KanaAutoFill.Append(Work.Basic.事業所カナ略称, seg, 20);
            }));
            b2.AddComponentParameter(69, "Value", Work.Basic.事業所略称);
            // Plain write with no error clearing, since no OfficeDetailField entry is wired to the
            // abbreviation.
            b2.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.事業所略称 = v; }));
            b2.CloseComponent();
        }));
        builder.CloseComponent();

        // 事業所略称（カナ）
        builder.OpenComponent<NsFormRow>(71);
        builder.AddComponentParameter(72, "Label", "\u3000\u3000\u3000\u3000\u3000（略称カナ）");
        builder.AddAttribute(73, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<NsTextBox>(74);
            b2.AddComponentParameter(75, "MaxLength", 20);
            b2.AddComponentParameter(76, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(77, "Width", "12rem");
            b2.AddComponentParameter(78, "ImeMode", ImeMode.KatakanaHalf);
            b2.AddComponentParameter(79, "HankakuOnly", true);
            // Shows the kana abbreviation that the abbreviation box above also appends to, so
            // edits here and auto-fill act on the same field.
            b2.AddComponentParameter(80, "Value", Work.Basic.事業所カナ略称);
            b2.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.事業所カナ略称 = v; }));
            b2.CloseComponent();
        }));
        builder.CloseComponent();

        // 事業形態 / 法人番号
        builder.OpenElement(82, "div");
        // Flex-wrap row that puts 事業形態 and, for corporations, 法人番号 side by side, wrapping when
        // space is short.
        builder.AddAttribute(83, "style", "display:flex; flex-wrap:wrap; gap:1rem;");
        builder.OpenComponent<NsFormRow>(84);
        builder.AddComponentParameter(85, "Label", "事業形態");
        builder.AddComponentParameter(86, "Inline", true);
        // InlineKeepLabelWidth is set on the first row of each inline group only; the rows that
        // follow it are inline without this flag.
        builder.AddComponentParameter(87, "InlineKeepLabelWidth", true);
        builder.AddAttribute(88, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<NsDropDown<string>>(89);
            // Item codes and their display labels both come from the parent's Opts, so this
            // component holds no list of business types.
            b2.AddComponentParameter(90, "Items", Opts.BizTypeCodes);
            b2.AddComponentParameter(91, "ToLabel", Opts.BizTypeLabel);
            b2.AddComponentParameter(92, "Width", "8rem");
            b2.AddComponentParameter(93, "Clearable", true);
            b2.AddComponentParameter(94, "Value", Work.Basic.事業形態区分);
            // Work is updated before the parent's callback runs, so the parent sees the new
            // 事業形態区分. Returning the InvokeAsync task lets the EventCallback await the parent's
            // handling.
            b2.AddComponentParameter(95, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Work.Basic.事業形態区分 = v;
                return OnBizTypeChanged.InvokeAsync();
            }));
            b2.CloseComponent();
        }));
        builder.CloseComponent();
        // When IsHoujin is false the row is not rendered at all, but Work.Basic.法人番号 keeps any
        // value it already had; nothing here clears it.
        if (IsHoujin)
        {
            builder.OpenComponent<NsFormRow>(96);
            builder.AddComponentParameter(97, "Label", "法人番号");
            builder.AddComponentParameter(98, "Inline", true);
            builder.AddComponentParameter(99, "HelpKey", "基本情報_法人番号");
            builder.AddComponentParameter(100, "HelpPage", HelpPage);
            builder.AddComponentParameter(101, "HelpPlacement", NsHelpPlacement.Label);
            builder.AddAttribute(102, "ChildContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudTooltip>(103);
                // The tooltip text comes from UiText.DigitsTip with 13.
                b2.AddComponentParameter(104, "Text", UiText.DigitsTip(13));
                b2.AddComponentParameter(105, "Placement", Placement.Start);
                b2.AddComponentParameter(106, "Arrow", true);
                b2.AddComponentParameter(107, "Inline", false);
                b2.AddComponentParameter(108, "ShowOnFocus", false);
                b2.AddAttribute(109, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<NsCorporateNumber>(110);
                    // FieldName matches the OfficeDetailField member that this control's change
                    // handler clears.
                    b3.AddComponentParameter(111, "FieldName", "HoujinNumber");
                    b3.AddComponentParameter(112, "Value", Work.Basic.法人番号);
                    b3.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        Work.Basic.法人番号 = v;
                        ClearFieldError(OfficeDetailField.HoujinNumber);
                    }));
                    b3.CloseComponent();
                }));
                b2.CloseComponent();
            }));
            builder.CloseComponent();
        }
        // Closes the flex row opened for 事業形態. It sits outside the IsHoujin branch, so the element
        // stays balanced either way.
        builder.CloseElement();

        // Horizontal divider with vertical margins and no side margin, separating office identity
        // from the address block.
        builder.OpenComponent<NsHorizontalBar>(114);
        builder.AddComponentParameter(115, "TopMargin", "0.5rem");
        builder.AddComponentParameter(116, "BottomMargin", "0.5rem");
        builder.AddComponentParameter(117, "HasSideMargin", false);
        builder.CloseComponent();

        // 事業所住所
        builder.OpenComponent<NsFormRow>(118);
        builder.AddComponentParameter(119, "Label", "住所");
        builder.AddComponentParameter(120, "Required", true);
        builder.AddAttribute(121, "ChildContent", (RenderFragment)(b2 =>
        {
            // Vertical stack for the three address lines: postal code, prefecture, and the two
            // street lines.
            b2.OpenElement(122, "div");
            b2.AddAttribute(123, "style", "display:flex; flex-direction:column; gap:0.5rem; width:100%;");

            b2.OpenElement(124, "div");
            b2.AddAttribute(125, "style", "display:flex; align-items:center; gap:0.5rem; flex-wrap:wrap;");
            b2.OpenElement(126, "span");
            b2.AddAttribute(127, "style", SubLabelColStyle);
            b2.OpenComponent<MudText>(128);
            b2.AddComponentParameter(129, "Typo", Typo.body2);
            b2.AddAttribute(130, "ChildContent", (RenderFragment)(b3 => b3.AddContent(131, "郵便番号")));
            b2.CloseComponent();
            b2.CloseElement();
            // Address search, focus and completion events from this NsPostNo are all forwarded to
            // the parent's office-zip callbacks.
            b2.OpenComponent<NsPostNo>(132);
            b2.AddComponentParameter(133, "FieldName", "PostalCode");
            b2.AddComponentParameter(134, "OnSearch", EventCallback.Factory.Create(this, OpenAddressSearch));
            b2.AddComponentParameter(135, "Required", true);
            // NsPostNo supplies FocusEventArgs; the lambda ignores them and raises the
            // parameterless parent callback.
            b2.AddComponentParameter(136, "OnGroupFocusIn", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnOfficeZipFocusIn.InvokeAsync()));
            b2.AddComponentParameter(137, "OnGroupFocusOut", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnOfficeZipFocusOut.InvokeAsync()));
            // OnInputCompleted is forwarded to the parent the same way, without any value; the
            // parent reads the postal code from Work.
            b2.AddComponentParameter(138, "OnInputCompleted", EventCallback.Factory.Create(this, () => OnOfficeZipInputCompleted.InvokeAsync()));
            b2.AddComponentParameter(139, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.PostalCode));
            b2.AddComponentParameter(140, "CollapseErrors", true);
            b2.AddComponentParameter(141, "Value", Work.Basic.郵便番号);
            b2.AddComponentParameter(142, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                // Clears the PostalCode error on every edit.
                Work.Basic.郵便番号 = v;
                ClearFieldError(OfficeDetailField.PostalCode);
            }));
            b2.CloseComponent();
            b2.CloseElement();

            b2.OpenElement(143, "div");
            b2.AddAttribute(144, "style", "display:flex; align-items:center; gap:0.5rem;");
            b2.OpenElement(145, "span");
            b2.AddAttribute(146, "style", SubLabelColStyle);
            b2.OpenComponent<MudText>(147);
            b2.AddComponentParameter(148, "Typo", Typo.body2);
            b2.AddAttribute(149, "ChildContent", (RenderFragment)(b3 => b3.AddContent(150, "都道府県")));
            b2.CloseComponent();
            b2.CloseElement();
            b2.OpenElement(151, "span");
            // The data-ns-field tag uses the Prefecture name, although the dropdown gets no
            // FieldErrors text in this component.
            b2.AddAttribute(152, "data-ns-field", "Prefecture");
            b2.AddAttribute(153, "style", "display:contents");
            b2.OpenComponent<NsDropDown<string>>(154);
            b2.AddComponentParameter(155, "Items", Opts.PrefCodes);
            b2.AddComponentParameter(156, "ToLabel", Opts.PrefLabel);
            b2.AddComponentParameter(157, "Width", "10rem");
            b2.AddComponentParameter(158, "Clearable", true);
            // Required is checked by the dropdown's own validation, whose display
            // SyncRequiredDropdownHighlights refreshes through the captured reference.
            b2.AddComponentParameter(159, "Required", true);
            b2.AddComponentParameter(160, "Value", Work.Basic.都道府県コード);
            // Only writes the code; unlike most required fields here, no FieldErrors entry is
            // cleared.
            b2.AddComponentParameter(161, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.都道府県コード = v; }));
            // Runs on each render, keeping _prefectureDrop pointed at the live instance; the cast
            // is needed because the capture delivers an object.
            b2.AddComponentReferenceCapture(162, r => _prefectureDrop = (NsDropDown<string>)r);
            b2.CloseComponent();
            b2.CloseElement();
            b2.CloseElement();

            b2.OpenElement(163, "div");
            b2.AddAttribute(164, "style", "display:flex; align-items:flex-start; gap:0.5rem;");
            b2.OpenElement(165, "span");
            // Same 7rem column as SubLabelColStyle plus a 0.4rem top margin; with
            // align-items:flex-start this lines the label up with the first of the two stacked
            // boxes.
            b2.AddAttribute(166, "style", "flex:0 0 7rem; min-width:7rem; margin-top:0.4rem;");
            b2.OpenComponent<MudText>(167);
            b2.AddComponentParameter(168, "Typo", Typo.body2);
            b2.AddAttribute(169, "ChildContent", (RenderFragment)(b3 => b3.AddContent(170, "市区町村\u3000以降")));
            b2.CloseComponent();
            b2.CloseElement();
            b2.OpenElement(171, "div");
            b2.AddAttribute(172, "style", "display:flex; flex-direction:column; gap:0.4rem; flex:1 1 auto; min-width:0;");
            b2.OpenElement(173, "span");
            b2.AddAttribute(174, "data-ns-field", "Address1");
            b2.AddAttribute(175, "style", "display:contents");
            // First street line, required, 50 bytes; its composed kana flows into 住所カナ1, which the
            // first box of the 住所（カナ） row edits.
            b2.OpenComponent<NsTextBox>(176);
            b2.AddComponentParameter(177, "MaxLength", 50);
            b2.AddComponentParameter(178, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(179, "Width", "100%");
            b2.AddComponentParameter(180, "ImeMode", ImeMode.Hiragana);
            b2.AddComponentParameter(181, "Required", true);
            // The limit of 50 matches the MaxLength of the 住所カナ1 box below.
            b2.AddComponentParameter(182, "OnKanaSegmentComposed", EventCallback.Factory.Create<string>(this, seg =>
            {
                Work.Basic.住所カナ1 = KanaAutoFill.Append(Work.Basic.住所カナ1, seg, 50);
            }));
            b2.AddComponentParameter(183, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.Address1));
            b2.AddComponentParameter(184, "CollapseErrors", true);
            b2.AddComponentParameter(185, "Value", Work.Basic.住所1);
            b2.AddComponentParameter(186, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Work.Basic.住所1 = v;
                // Clears only the Address1 error; the second street line has no error state.
                ClearFieldError(OfficeDetailField.Address1);
            }));
            b2.CloseComponent();
            b2.CloseElement();
            b2.OpenElement(187, "span");
            b2.AddAttribute(188, "data-ns-field", "Address2");
            b2.AddAttribute(189, "style", "display:contents");
            b2.OpenComponent<NsTextBox>(190);
            b2.AddComponentParameter(191, "MaxLength", 50);
            b2.AddComponentParameter(192, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(193, "Width", "100%");
            b2.AddComponentParameter(194, "ImeMode", ImeMode.Hiragana);
            // Second street line's kana goes to 住所カナ2, which the second box of the 住所（カナ） row
            // shows.
            b2.AddComponentParameter(195, "OnKanaSegmentComposed", EventCallback.Factory.Create<string>(this, seg =>
            {
                Work.Basic.住所カナ2 = KanaAutoFill.Append(Work.Basic.住所カナ2, seg, 50);
            }));
            b2.AddComponentParameter(196, "Value", Work.Basic.住所2);
            // Optional line: the value is written with no error clearing.
            b2.AddComponentParameter(197, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.住所2 = v; }));
            b2.CloseComponent();
            b2.CloseElement();
            b2.CloseElement();
            // These closes end, in order, the text-box column, the 市区町村 row and, two lines down,
            // the whole address stack.
            b2.CloseElement();

            b2.CloseElement();
        }));
        builder.CloseComponent();

        // 事業所住所（カナ）
        builder.OpenComponent<NsFormRow>(198);
        builder.AddComponentParameter(199, "Label", "住所（カナ）");
        builder.AddAttribute(200, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(201, "div");
            b2.AddAttribute(202, "style", "display:flex; align-items:flex-start; gap:0.5rem; width:100%;");
            b2.OpenElement(203, "span");
            b2.AddAttribute(204, "style", "flex:0 0 7rem; min-width:7rem; margin-top:0.4rem;");
            b2.OpenComponent<MudText>(205);
            b2.AddComponentParameter(206, "Typo", Typo.body2);
            b2.AddAttribute(207, "ChildContent", (RenderFragment)(b3 => b3.AddContent(208, "市区町村\u3000以降")));
            b2.CloseComponent();
            b2.CloseElement();
            b2.OpenElement(209, "div");
            b2.AddAttribute(210, "style", "display:flex; flex-direction:column; gap:0.4rem; flex:1 1 auto; min-width:0;");
            b2.OpenComponent<NsTextBox>(211);
            b2.AddComponentParameter(212, "MaxLength", 50);
            b2.AddComponentParameter(213, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(214, "Width", "100%");
            b2.AddComponentParameter(215, "ImeMode", ImeMode.KatakanaHalf);
            b2.AddComponentParameter(216, "HankakuOnly", true);
            b2.AddComponentParameter(217, "Value", Work.Basic.住所カナ1);
            b2.AddComponentParameter(218, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.住所カナ1 = v; }));
            b2.CloseComponent();
            b2.OpenComponent<NsTextBox>(219);
            b2.AddComponentParameter(220, "MaxLength", 50);
            b2.AddComponentParameter(221, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(222, "Width", "100%");
            b2.AddComponentParameter(223, "ImeMode", ImeMode.KatakanaHalf);
            b2.AddComponentParameter(224, "HankakuOnly", true);
            b2.AddComponentParameter(225, "Value", Work.Basic.住所カナ2);
            b2.AddComponentParameter(226, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.住所カナ2 = v; }));
            b2.CloseComponent();
            b2.CloseElement();
            b2.CloseElement();
        }));
        builder.CloseComponent();

        // 電話番号 / FAX番号
        builder.OpenElement(227, "div");
        // CSS class for the phone/FAX pair, alongside the inline flex-wrap style; the same class
        // is used on the representative phone row.
        builder.AddAttribute(228, "class", "jgyof-tel-pair");
        builder.AddAttribute(229, "style", "display:flex; flex-wrap:wrap; gap:1rem;");
        builder.OpenComponent<NsFormRow>(230);
        builder.AddComponentParameter(231, "Label", "電話番号");
        builder.AddComponentParameter(232, "Inline", true);
        builder.AddComponentParameter(233, "InlineKeepLabelWidth", true);
        builder.AddComponentParameter(234, "Required", true);
        builder.AddAttribute(235, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(236, "span");
            b2.AddAttribute(237, "data-ns-field", "Phone");
            b2.AddAttribute(238, "style", "display:contents");
            b2.OpenComponent<NsTelBox>(239);
            // UiText.PhoneTip with 13 supplies the tooltip; the same call is used for every
            // phone-type box in this section.
            b2.AddComponentParameter(240, "Tooltip", UiText.PhoneTip(13));
            b2.AddComponentParameter(241, "FieldName", "電話番号");
            // Office phone is required; the FAX box next to it is optional but still shows and
            // clears its own errors.
            b2.AddComponentParameter(242, "Required", true);
            b2.AddComponentParameter(243, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.Phone));
            b2.AddComponentParameter(244, "CollapseErrors", true);
            b2.AddComponentParameter(245, "Value", Work.Basic.電話番号);
            b2.AddComponentParameter(246, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Work.Basic.電話番号 = v;
                // Clears the Phone error on each edit so the message does not outlive the value
                // that caused it.
                ClearFieldError(OfficeDetailField.Phone);
            }));
            b2.CloseComponent();
            b2.CloseElement();
        }));
        builder.CloseComponent();
        builder.OpenComponent<NsFormRow>(247);
        builder.AddComponentParameter(248, "Label", "FAX番号");
        builder.AddComponentParameter(249, "Inline", true);
        builder.AddAttribute(250, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(251, "span");
            b2.AddAttribute(252, "data-ns-field", "Fax");
            b2.AddAttribute(253, "style", "display:contents");
            b2.OpenComponent<NsTelBox>(254);
            b2.AddComponentParameter(255, "Tooltip", UiText.PhoneTip(13));
            b2.AddComponentParameter(256, "FieldName", "FAX番号");
            b2.AddComponentParameter(257, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.Fax));
            b2.AddComponentParameter(258, "CollapseErrors", true);
            b2.AddComponentParameter(259, "Value", Work.Basic.FAX番号);
            b2.AddComponentParameter(260, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Work.Basic.FAX番号 = v;
                // FAX edits clear the Fax entry, the same as the required phone box.
                ClearFieldError(OfficeDetailField.Fax);
            }));
            b2.CloseComponent();
            b2.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<NsHorizontalBar>(261);
        builder.AddComponentParameter(262, "TopMargin", "0.5rem");
        builder.AddComponentParameter(263, "BottomMargin", "0.5rem");
        builder.AddComponentParameter(264, "HasSideMargin", false);
        builder.CloseComponent();

        // 代表者
        builder.OpenComponent<MudText>(265);
        builder.AddComponentParameter(266, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(267, "Style", SubSectionStyle);
        builder.AddAttribute(268, "ChildContent", (RenderFragment)(b2 => b2.AddContent(269, "代表者")));
        builder.CloseComponent();

        builder.OpenComponent<NsFormRow>(270);
        // Label text uses ideographic spaces to align the name part with the indented sub-rows
        // below.
        builder.AddComponentParameter(271, "Label", "代表者\u3000\u3000氏名");
        builder.AddComponentParameter(272, "Required", true);
        builder.AddAttribute(273, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(274, "span");
            b2.AddAttribute(275, "data-ns-field", "RepName");
            b2.AddAttribute(276, "style", "display:contents");
            b2.OpenComponent<NsTextBox>(277);
            // The limit of 80 bytes matches the kana name box and the limit passed to
            // KanaAutoFill.
            b2.AddComponentParameter(278, "MaxLength", 80);
            b2.AddComponentParameter(279, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(280, "Width", "100%");
            b2.AddComponentParameter(281, "ImeMode", ImeMode.Hiragana);
            b2.AddComponentParameter(282, "Required", true);
            // Segments append to 代表者カナ名 with limit 80; unlike the office name, no kana-name error
            // is cleared here.
            b2.AddComponentParameter(283, "OnKanaSegmentComposed", EventCallback.Factory.Create<string>(this, seg =>
            {
                Work.Basic.代表者カナ名 = KanaAutoFill.Append(Work.Basic.代表者カナ名, seg, 80);
            }));
            b2.AddComponentParameter(284, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.RepName));
            b2.AddComponentParameter(285, "CollapseErrors", true);
            b2.AddComponentParameter(286, "Value", Work.Basic.代表者氏名);
            b2.AddComponentParameter(287, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Work.Basic.代表者氏名 = v;
                // Clears only RepName; the kana name has no error entry.
                ClearFieldError(OfficeDetailField.RepName);
            }));
            b2.CloseComponent();
            b2.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<NsFormRow>(288);
        builder.AddComponentParameter(289, "Label", "\u3000\u3000\u3000\u3000\u3000カナ氏名");
        builder.AddAttribute(290, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<NsTextBox>(291);
            b2.AddComponentParameter(292, "MaxLength", 80);
            b2.AddComponentParameter(293, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(294, "Width", "100%");
            b2.AddComponentParameter(295, "ImeMode", ImeMode.KatakanaHalf);
            // Half-width kana only, so the value written here and the auto-filled value share the
            // same character rules.
            b2.AddComponentParameter(296, "HankakuOnly", true);
            b2.AddComponentParameter(297, "Value", Work.Basic.代表者カナ名);
            b2.AddComponentParameter(298, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.代表者カナ名 = v; }));
            b2.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<NsFormRow>(299);
        builder.AddComponentParameter(300, "Label", "\u3000\u3000\u3000\u3000\u3000職名");
        builder.AddAttribute(301, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<NsTextBox>(302);
            // Title limited to 20 bytes with hiragana IME; it has no paired kana field and no
            // error state.
            b2.AddComponentParameter(303, "MaxLength", 20);
            b2.AddComponentParameter(304, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(305, "Width", "12rem");
            b2.AddComponentParameter(306, "ImeMode", ImeMode.Hiragana);
            b2.AddComponentParameter(307, "Value", Work.Basic.代表者職名);
            b2.AddComponentParameter(308, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.代表者職名 = v; }));
            b2.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<NsFormRow>(309);
        builder.AddComponentParameter(310, "Label", "\u3000\u3000\u3000\u3000\u3000生年月日");
        builder.AddAttribute(311, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<NsDate>(312);
            b2.AddComponentParameter(313, "Width", "13rem");
            // Bound through 代表者生年月日, which passes the DateTime? in Work.Basic through unchanged.
            b2.AddComponentParameter(314, "Value", 代表者生年月日);
            b2.AddComponentParameter(315, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { 代表者生年月日 = v; }));
            // The picker's mode comes from JpRep via _jpRep; a toggle goes to the parent through
            // JpRepChanged and returns as a new JpRep on the next render.
            b2.AddComponentParameter(316, "IsJapanese", _jpRep);
            b2.AddComponentParameter(317, "IsJapaneseChanged", EventCallback.Factory.Create<bool>(this, v => { _jpRep = v; }));
            b2.CloseComponent();
        }));
        builder.CloseComponent();

        // 代表者住所
        builder.OpenComponent<NsFormRow>(318);
        builder.AddComponentParameter(319, "Label", "住所");
        builder.AddAttribute(320, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(321, "div");
            b2.AddAttribute(322, "style", "display:flex; flex-direction:column; gap:0.5rem; width:100%;");

            b2.OpenElement(323, "div");
            b2.AddAttribute(324, "style", "display:flex; align-items:center; gap:0.5rem; flex-wrap:wrap;");
            b2.OpenElement(325, "span");
            b2.AddAttribute(326, "style", SubLabelColStyle);
            b2.OpenComponent<MudText>(327);
            b2.AddComponentParameter(328, "Typo", Typo.body2);
            b2.AddAttribute(329, "ChildContent", (RenderFragment)(b3 => b3.AddContent(330, "郵便番号")));
            b2.CloseComponent();
            b2.CloseElement();
            b2.OpenComponent<NsPostNo>(331);
            // Representative postal code: not required and no CollapseErrors, but it still shows
            // and clears RepPostalCode errors.
            b2.AddComponentParameter(332, "FieldName", "RepPostalCode");
            b2.AddComponentParameter(333, "OnSearch", EventCallback.Factory.Create(this, OpenRepAddressSearch));
            // Focus events are forwarded to the representative-zip callbacks, again dropping the
            // FocusEventArgs.
            b2.AddComponentParameter(334, "OnGroupFocusIn", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnRepZipFocusIn.InvokeAsync()));
            b2.AddComponentParameter(335, "OnGroupFocusOut", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnRepZipFocusOut.InvokeAsync()));
            b2.AddComponentParameter(336, "OnInputCompleted", EventCallback.Factory.Create(this, () => OnRepZipInputCompleted.InvokeAsync()));
            b2.AddComponentParameter(337, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.RepPostalCode));
            b2.AddComponentParameter(338, "Value", Work.Basic.代表者郵便番号);
            b2.AddComponentParameter(339, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Work.Basic.代表者郵便番号 = v;
                ClearFieldError(OfficeDetailField.RepPostalCode);
            }));
            b2.CloseComponent();
            b2.CloseElement();

            b2.OpenElement(340, "div");
            b2.AddAttribute(341, "style", "display:flex; align-items:center; gap:0.5rem;");
            b2.OpenElement(342, "span");
            b2.AddAttribute(343, "style", SubLabelColStyle);
            b2.OpenComponent<MudText>(344);
            b2.AddComponentParameter(345, "Typo", Typo.body2);
            b2.AddAttribute(346, "ChildContent", (RenderFragment)(b3 => b3.AddContent(347, "都道府県")));
            b2.CloseComponent();
            b2.CloseElement();
            // This dropdown is neither required nor captured, so SyncRequiredDropdownHighlights
            // does not touch it.
            b2.OpenComponent<NsDropDown<string>>(348);
            b2.AddComponentParameter(349, "Items", Opts.PrefCodes);
            b2.AddComponentParameter(350, "ToLabel", Opts.PrefLabel);
            b2.AddComponentParameter(351, "Width", "10rem");
            b2.AddComponentParameter(352, "Clearable", true);
            b2.AddComponentParameter(353, "Value", Work.Basic.代表者都道府県コード);
            b2.AddComponentParameter(354, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.代表者都道府県コード = v; }));
            b2.CloseComponent();
            b2.CloseElement();

            b2.OpenElement(355, "div");
            b2.AddAttribute(356, "style", "display:flex; align-items:flex-start; gap:0.5rem;");
            b2.OpenElement(357, "span");
            b2.AddAttribute(358, "style", "flex:0 0 7rem; min-width:7rem; margin-top:0.4rem;");
            b2.OpenComponent<MudText>(359);
            b2.AddComponentParameter(360, "Typo", Typo.body2);
            b2.AddAttribute(361, "ChildContent", (RenderFragment)(b3 => b3.AddContent(362, "市区町村\u3000以降")));
            b2.CloseComponent();
            b2.CloseElement();
            b2.OpenElement(363, "div");
            b2.AddAttribute(364, "style", "display:flex; flex-direction:column; gap:0.4rem; flex:1 1 auto; min-width:0;");
            b2.OpenComponent<NsTextBox>(365);
            b2.AddComponentParameter(366, "MaxLength", 50);
            b2.AddComponentParameter(367, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(368, "Width", "100%");
            b2.AddComponentParameter(369, "ImeMode", ImeMode.Hiragana);
            b2.AddComponentParameter(370, "OnKanaSegmentComposed", EventCallback.Factory.Create<string>(this, seg =>
            {
                Work.Basic.代表者住所1カナ = KanaAutoFill.Append(Work.Basic.代表者住所1カナ, seg, 50);
            }));
            b2.AddComponentParameter(371, "Value", Work.Basic.代表者住所1);
            b2.AddComponentParameter(372, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.代表者住所1 = v; }));
            b2.CloseComponent();
            b2.OpenElement(373, "span");
            b2.AddAttribute(374, "data-ns-field", "RepAddress2");
            b2.AddAttribute(375, "style", "display:contents");
            b2.OpenComponent<NsTextBox>(376);
            b2.AddComponentParameter(377, "MaxLength", 50);
            b2.AddComponentParameter(378, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(379, "Width", "100%");
            b2.AddComponentParameter(380, "ImeMode", ImeMode.Hiragana);
            b2.AddComponentParameter(381, "OnKanaSegmentComposed", EventCallback.Factory.Create<string>(this, seg =>
            {
                Work.Basic.代表者住所2カナ = KanaAutoFill.Append(Work.Basic.代表者住所2カナ, seg, 50);
            }));
            b2.AddComponentParameter(382, "Value", Work.Basic.代表者住所2);
            b2.AddComponentParameter(383, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.代表者住所2 = v; }));
            b2.CloseComponent();
            b2.CloseElement();
            b2.CloseElement();
            b2.CloseElement();

            b2.CloseElement();
        }));
        builder.CloseComponent();

        // 代表者住所（カナ）
        builder.OpenComponent<NsFormRow>(384);
        builder.AddComponentParameter(385, "Label", "住所（カナ）");
        builder.AddAttribute(386, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(387, "div");
            b2.AddAttribute(388, "style", "display:flex; align-items:flex-start; gap:0.5rem; width:100%;");
            b2.OpenElement(389, "span");
            b2.AddAttribute(390, "style", "flex:0 0 7rem; min-width:7rem; margin-top:0.4rem;");
            b2.OpenComponent<MudText>(391);
            b2.AddComponentParameter(392, "Typo", Typo.body2);
            b2.AddAttribute(393, "ChildContent", (RenderFragment)(b3 => b3.AddContent(394, "市区町村\u3000以降")));
            b2.CloseComponent();
            b2.CloseElement();
            b2.OpenElement(395, "div");
            b2.AddAttribute(396, "style", "display:flex; flex-direction:column; gap:0.4rem; flex:1 1 auto; min-width:0;");
            // These two half-width boxes are where the representative street-line auto-fill lands,
            // and the user can edit them directly.
            b2.OpenComponent<NsTextBox>(397);
            b2.AddComponentParameter(398, "MaxLength", 50);
            b2.AddComponentParameter(399, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(400, "Width", "100%");
            b2.AddComponentParameter(401, "ImeMode", ImeMode.KatakanaHalf);
            b2.AddComponentParameter(402, "HankakuOnly", true);
            b2.AddComponentParameter(403, "Value", Work.Basic.代表者住所1カナ);
            b2.AddComponentParameter(404, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.代表者住所1カナ = v; }));
            b2.CloseComponent();
            b2.OpenComponent<NsTextBox>(405);
            b2.AddComponentParameter(406, "MaxLength", 50);
            b2.AddComponentParameter(407, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(408, "Width", "100%");
            b2.AddComponentParameter(409, "ImeMode", ImeMode.KatakanaHalf);
            b2.AddComponentParameter(410, "HankakuOnly", true);
            b2.AddComponentParameter(411, "Value", Work.Basic.代表者住所2カナ);
            b2.AddComponentParameter(412, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.代表者住所2カナ = v; }));
            b2.CloseComponent();
            b2.CloseElement();
            b2.CloseElement();
        }));
        builder.CloseComponent();

        // 代表者 電話番号 / FAX番号 / 携帯番号
        builder.OpenElement(413, "div");
        // Same class and flex-wrap as the office phone row, but this row has three inline fields.
        builder.AddAttribute(414, "class", "jgyof-tel-pair");
        builder.AddAttribute(415, "style", "display:flex; flex-wrap:wrap; gap:1rem;");
        builder.OpenComponent<NsFormRow>(416);
        // The indented label keeps the representative phone row aligned with the other
        // representative sub-rows.
        builder.AddComponentParameter(417, "Label", "\u3000\u3000\u3000\u3000\u3000電話番号");
        builder.AddComponentParameter(418, "Inline", true);
        builder.AddComponentParameter(419, "InlineKeepLabelWidth", true);
        builder.AddAttribute(420, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(421, "span");
            b2.AddAttribute(422, "data-ns-field", "RepPhone");
            b2.AddAttribute(423, "style", "display:contents");
            // The representative phone is optional, unlike the office phone, but it still shows
            // and clears its RepPhone errors.
            b2.OpenComponent<NsTelBox>(424);
            b2.AddComponentParameter(425, "Tooltip", UiText.PhoneTip(13));
            b2.AddComponentParameter(426, "FieldName", "電話番号");
            b2.AddComponentParameter(427, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.RepPhone));
            b2.AddComponentParameter(428, "CollapseErrors", true);
            b2.AddComponentParameter(429, "Value", Work.Basic.代表者電話番号);
            b2.AddComponentParameter(430, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Work.Basic.代表者電話番号 = v;
                ClearFieldError(OfficeDetailField.RepPhone);
            }));
            b2.CloseComponent();
            b2.CloseElement();
        }));
        builder.CloseComponent();
        builder.OpenComponent<NsFormRow>(431);
        builder.AddComponentParameter(432, "Label", "FAX番号");
        builder.AddComponentParameter(433, "Inline", true);
        builder.AddAttribute(434, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(435, "span");
            b2.AddAttribute(436, "data-ns-field", "RepFax");
            b2.AddAttribute(437, "style", "display:contents");
            // The representative FAX follows the same pattern, using the RepFax error entry.
            b2.OpenComponent<NsTelBox>(438);
            b2.AddComponentParameter(439, "Tooltip", UiText.PhoneTip(13));
            b2.AddComponentParameter(440, "FieldName", "FAX番号");
            b2.AddComponentParameter(441, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.RepFax));
            b2.AddComponentParameter(442, "CollapseErrors", true);
            b2.AddComponentParameter(443, "Value", Work.Basic.代表者FAX番号);
            b2.AddComponentParameter(444, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Work.Basic.代表者FAX番号 = v;
                ClearFieldError(OfficeDetailField.RepFax);
            }));
            b2.CloseComponent();
            b2.CloseElement();
        }));
        builder.CloseComponent();
        builder.OpenComponent<NsFormRow>(445);
        builder.AddComponentParameter(446, "Label", "携帯番号");
        builder.AddComponentParameter(447, "Inline", true);
        builder.AddAttribute(448, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(449, "span");
            b2.AddAttribute(450, "data-ns-field", "RepMobile");
            b2.AddAttribute(451, "style", "display:contents");
            // The mobile number uses the same NsTelBox setup and tooltip as the fixed-line fields,
            // with its own RepMobile error entry.
            b2.OpenComponent<NsTelBox>(452);
            b2.AddComponentParameter(453, "Tooltip", UiText.PhoneTip(13));
            b2.AddComponentParameter(454, "FieldName", "携帯番号");
            b2.AddComponentParameter(455, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.RepMobile));
            b2.AddComponentParameter(456, "CollapseErrors", true);
            b2.AddComponentParameter(457, "Value", Work.Basic.代表者携帯電話番号);
            b2.AddComponentParameter(458, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Work.Basic.代表者携帯電話番号 = v;
                ClearFieldError(OfficeDetailField.RepMobile);
            }));
            b2.CloseComponent();
            b2.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // 代表者 メールアドレス
        builder.OpenComponent<NsFormRow>(459);
        builder.AddComponentParameter(460, "Label", "\u3000\u3000\u3000\u3000\u3000メールアドレス");
        builder.AddAttribute(461, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(462, "span");
            b2.AddAttribute(463, "data-ns-field", "RepEmail");
            b2.AddAttribute(464, "style", "display:contents");
            b2.OpenComponent<NsTextBox>(465);
            // The 320-byte limit is enforced by the text box, and the IME is off so input stays in
            // direct mode.
            b2.AddComponentParameter(466, "MaxLength", 320);
            b2.AddComponentParameter(467, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(468, "Width", "100%");
            b2.AddComponentParameter(469, "ImeMode", ImeMode.Off);
            // Errors are shown without CollapseErrors, and each edit clears RepEmail.
            b2.AddComponentParameter(470, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.RepEmail));
            b2.AddComponentParameter(471, "Value", Work.Basic.代表者メールアドレス);
            b2.AddComponentParameter(472, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Work.Basic.代表者メールアドレス = v;
                ClearFieldError(OfficeDetailField.RepEmail);
            }));
            b2.CloseComponent();
            b2.CloseElement();
        }));
        builder.CloseComponent();

        // Third divider, before the company-level dates and codes.
        builder.OpenComponent<NsHorizontalBar>(473);
        builder.AddComponentParameter(474, "TopMargin", "0.5rem");
        builder.AddComponentParameter(475, "BottomMargin", "0.5rem");
        builder.AddComponentParameter(476, "HasSideMargin", false);
        builder.CloseComponent();

        // 設立年月日
        builder.OpenComponent<NsFormRow>(477);
        builder.AddComponentParameter(478, "Label", "設立年月日");
        builder.AddAttribute(479, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<NsDate>(480);
            b2.AddComponentParameter(481, "Width", "13rem");
            // Bound through 設立年月日, which converts between the picker's DateTime? and the 8-digit
            // 事業開始年月日 string on every read and write.
            b2.AddComponentParameter(482, "Value", 設立年月日);
            b2.AddComponentParameter(483, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { 設立年月日 = v; }));
            // Founding-date mode, routed to the parent through _jpFounded the same way as the
            // representative birth date.
            b2.AddComponentParameter(484, "IsJapanese", _jpFounded);
            b2.AddComponentParameter(485, "IsJapaneseChanged", EventCallback.Factory.Create<bool>(this, v => { _jpFounded = v; }));
            b2.CloseComponent();
        }));
        builder.CloseComponent();

        // 決算月
        builder.OpenComponent<NsFormRow>(486);
        builder.AddComponentParameter(487, "Label", "決算月");
        builder.AddAttribute(488, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<NsDropDown<string>>(489);
            // Items are the keys of Opts.MonthOpts, and labels are built by appending "月" to the
            // key, so a key "3" shows as "3月" and MonthOpts' values are not used here.
            b2.AddComponentParameter(490, "Items", Opts.MonthOpts.Keys);
            b2.AddComponentParameter(491, "ToLabel", (Func<string, string>)(c => c + "月"));
            b2.AddComponentParameter(492, "Width", "8rem");
            b2.AddComponentParameter(493, "Value", Work.Basic.決算月);
            b2.AddComponentParameter(494, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.決算月 = v; }));
            b2.CloseComponent();
        }));
        builder.CloseComponent();

        // 処理コード / 地区コード / 産業分類コード
        builder.OpenElement(495, "div");
        // Flex-wrap row holding 処理コード, 地区コード and 産業分類コード side by side.
        builder.AddAttribute(496, "style", "display:flex; flex-wrap:wrap; gap:1rem;");
        builder.OpenComponent<NsFormRow>(497);
        builder.AddComponentParameter(498, "Label", "処理コード");
        builder.AddComponentParameter(499, "Inline", true);
        builder.AddComponentParameter(500, "InlineKeepLabelWidth", true);
        builder.AddComponentParameter(501, "HelpKey", "基本情報_処理コード");
        builder.AddComponentParameter(502, "HelpPage", HelpPage);
        builder.AddComponentParameter(503, "HelpPlacement", NsHelpPlacement.Label);
        builder.AddAttribute(504, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(505, "span");
            b2.AddAttribute(506, "data-ns-field", "ProcessCode");
            b2.AddAttribute(507, "style", "display:contents");
            b2.OpenElement(508, "div");
            // focusout, unlike blur, bubbles from the inner input to this wrapping div, so leaving
            // the text box runs OnShoriCodeBlur to canonicalize the value.
            b2.AddAttribute(509, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnShoriCodeBlur));
            b2.OpenComponent<NsTextBox>(510);
            b2.AddComponentParameter(511, "Tooltip", UiText.DigitsMaxTip(6));
            // Up to six digits, DigitsOnly, with no LengthMode set, so the limit is whatever
            // NsTextBox uses by default.
            b2.AddComponentParameter(512, "MaxLength", 6);
            b2.AddComponentParameter(513, "ImeMode", ImeMode.Off);
            b2.AddComponentParameter(514, "DigitsOnly", true);
            b2.AddComponentParameter(515, "CustomErrorTexts", FieldErrors.Errors(OfficeDetailField.ProcessCode));
            b2.AddComponentParameter(516, "Value", Work.Basic.処理コード);
            b2.AddComponentParameter(517, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                // Raw typed text is stored first; canonicalization only happens on focusout or,
                // for new entries, when the office code changes.
                Work.Basic.処理コード = v;
                ClearFieldError(OfficeDetailField.ProcessCode);
            }));
            b2.CloseComponent();
            b2.CloseElement();
            b2.CloseElement();
        }));
        builder.CloseComponent();
        builder.OpenComponent<NsFormRow>(518);
        builder.AddComponentParameter(519, "Label", "地区コード");
        builder.AddComponentParameter(520, "Inline", true);
        builder.AddComponentParameter(521, "HelpKey", "基本情報_地区コード");
        builder.AddComponentParameter(522, "HelpPage", HelpPage);
        builder.AddComponentParameter(523, "HelpPlacement", NsHelpPlacement.Label);
        builder.AddAttribute(524, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<NsTextBox>(525);
            b2.AddComponentParameter(526, "MaxLength", 6);
            b2.AddComponentParameter(527, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(528, "ImeMode", ImeMode.Off);
            // Six bytes with the HankakuAlnum filter and IME off; no error state is attached.
            b2.AddComponentParameter(529, "InputFilter", NsInputFilter.HankakuAlnum);
            b2.AddComponentParameter(530, "Value", Work.Basic.地区コード);
            b2.AddComponentParameter(531, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.地区コード = v; }));
            b2.CloseComponent();
        }));
        builder.CloseComponent();
        builder.OpenComponent<NsFormRow>(532);
        builder.AddComponentParameter(533, "Label", "産業分類コード");
        builder.AddComponentParameter(534, "Inline", true);
        builder.AddComponentParameter(535, "HelpKey", "基本情報_産業分類コード");
        builder.AddComponentParameter(536, "HelpPage", HelpPage);
        builder.AddComponentParameter(537, "HelpPlacement", NsHelpPlacement.Label);
        builder.AddAttribute(538, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<NsTextBox>(539);
            // Five bytes, the same filter as 地区コード, and also no error handling.
            b2.AddComponentParameter(540, "MaxLength", 5);
            b2.AddComponentParameter(541, "LengthMode", NsTextLengthMode.Bytes);
            b2.AddComponentParameter(542, "ImeMode", ImeMode.Off);
            b2.AddComponentParameter(543, "InputFilter", NsInputFilter.HankakuAlnum);
            b2.AddComponentParameter(544, "Value", Work.Basic.産業分類コード);
            b2.AddComponentParameter(545, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.産業分類コード = v; }));
            b2.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // 部門使用有無
        builder.OpenComponent<NsFormRow>(546);
        // The label ends with an ideographic space; its codes and labels come from
        // Opts.DeptUseCodes and Opts.DeptUseLabel.
        builder.AddComponentParameter(547, "Label", "部門使用有無\u3000");
        builder.AddComponentParameter(548, "HelpKey", "基本情報_部門使用有無");
        builder.AddComponentParameter(549, "HelpPage", HelpPage);
        builder.AddComponentParameter(550, "HelpPlacement", NsHelpPlacement.Label);
        builder.AddAttribute(551, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<NsDropDown<string>>(552);
            b2.AddComponentParameter(553, "Items", Opts.DeptUseCodes);
            b2.AddComponentParameter(554, "ToLabel", Opts.DeptUseLabel);
            b2.AddComponentParameter(555, "Width", "10rem");
            b2.AddComponentParameter(556, "Value", Work.Setting.部門使用有無);
            // The only field in this section that writes to Work.Setting rather than Work.Basic.
            b2.AddComponentParameter(557, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Setting.部門使用有無 = v; }));
            b2.CloseComponent();
        }));
        builder.CloseComponent();

        // メモ
        builder.OpenComponent<NsFormRow>(558);
        builder.AddComponentParameter(559, "Label", "メモ");
        // The sub-label tells users that line breaks inside the memo box are entered with
        // Alt+Enter.
        builder.AddComponentParameter(560, "LabelSubText", "(入力欄内の改行はAlt+Enter)");
        builder.AddComponentParameter(561, "HelpKey", "基本情報_メモ");
        builder.AddComponentParameter(562, "HelpPage", HelpPage);
        builder.AddComponentParameter(563, "HelpPlacement", NsHelpPlacement.Label);
        builder.AddAttribute(564, "ChildContent", (RenderFragment)(b2 =>
        {
            // The memo box is wrapped in NsEnterNavScope, matching the Alt+Enter hint shown on the
            // row's sub-label.
            b2.OpenComponent<NsEnterNavScope>(565);
            b2.AddAttribute(566, "ChildContent", (RenderFragment)(b3 =>
            {
                b3.OpenComponent<NsTextBox>(567);
                b3.AddComponentParameter(568, "MaxLength", 256);
                b3.AddComponentParameter(569, "LengthMode", NsTextLengthMode.Bytes);
                b3.AddComponentParameter(570, "Width", "100%");
                // Three-line box limited to 256 bytes, with the hiragana IME and no kana
                // auto-fill.
                b3.AddComponentParameter(571, "Lines", 3);
                b3.AddComponentParameter(572, "ImeMode", ImeMode.Hiragana);
                b3.AddComponentParameter(573, "Value", Work.Basic.メモ);
                b3.AddComponentParameter(574, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Work.Basic.メモ = v; }));
                b3.CloseComponent();
            }));
            b2.CloseComponent();
        }));
        builder.CloseComponent();

        // Closes the outer column opened at the start of BuildRenderTree, balancing the render
        // tree.
        builder.CloseElement();
    }
}
