/*
 * Edits one year of the prescribed-working-time table (NSJ002) inside a hosted dialog, together
 * with the master settings that every year shares. OnInitialized copies the parameters into
 * private staged fields, either from Item or from defaults for a new year. It then registers
 * SaveGuardAsync, CancelGuardAsync and DeleteGuardAsync on the ConfirmBridge, which the host calls
 * for OK, cancel and delete. Each input handler writes a staged field and usually calls Recalc,
 * which refreshes the computed yearly averages and, while auto-average is on, copies them into the
 * average fields. SaveGuardAsync validates the staged state, builds a SaveSyoteiWorkRequest plus
 * an optional master-change record, and hands both to the parent through OnConfirmed; this
 * component never persists anything itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Domain.GALLENO.Services.Syotei;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Help;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>年度別所定労働(NSJ002) の年度編集ダイアログ。年度の新規登録/再編集と、
/// 全年度に共通するマスタ設定(起算月/起算日付/月度の基準月/一日所定時間)の変更を受け付ける。</summary>
public class GallenoNsj002YearEntryDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// Help page key passed to every HelpIcon in the form, so each icon opens topics from the
    /// NSJ002 help page.
    /// </summary>
    private const string HelpPage = "NSJ002";
    /// <summary>
    /// Japanese-era display flag, copied from IsWareki once in OnInitialized and afterwards only
    /// read by the year date field.
    /// </summary>
    private bool _wareki;
    /// <summary>
    /// Captured in BuildRenderTree through the component reference; SaveGuardAsync asks it whether
    /// any date field is still half-typed before validating anything else.
    /// </summary>
    private NsDateValidationScope? _dateScope;

    // ダイアログ (新規/再編集) ---------------------------------------------
    private bool _saving;
    /// <summary>
    /// Calendar year being edited; 0 means the year field was cleared, which makes _edYearDate
    /// return null.
    /// </summary>
    private int _edYear;
    /// <summary>
    /// Setting code for the year; only "1" and "2" are offered, and OnSettingChanged turns
    /// auto-average on exactly when the code is "2".
    /// </summary>
    private string _edSetting = "2";
    /// <summary>
    /// Nullable so a cleared average-days field stays empty rather than 0; at save a null value
    /// becomes 0 when auto-average is off.
    /// </summary>
    private decimal? _edAvgDays;
    /// <summary>
    /// Manual yearly average time split into hours and minutes; SaveGuardAsync joins them as hours
    /// * 60 + minutes.
    /// </summary>
    private int _edAvgHours, _edAvgMinutes;
    /// <summary>
    /// Rounding-mode code ("1" to "3"), passed with _edDigits to SyoteiWorkCalc.Rounding and
    /// CalcYearAverage.
    /// </summary>
    private string _edRound = "1";
    /// <summary>
    /// Number of decimal places used when rounding and displaying average days; the input limits it
    /// to 0..4.
    /// </summary>
    private int _edDigits;
    /// <summary>
    /// Annual holiday count; range-checked by SyoteiValidation.ValidateHolidayCount on save.
    /// </summary>
    private int _edHolidayCount;
    /// <summary>
    /// When true, the per-month hour and minute inputs are enabled and a change to the daily
    /// minutes no longer overwrites the monthly minutes.
    /// </summary>
    private bool _edChangeHours;
    private bool _edAutoAvg;
    /// <summary>
    /// Indexed by SyoteiMonthSlot.Index, so a slot's Index must stay within 0..11. Both arrays are
    /// readonly and are cleared in place, never replaced.
    /// </summary>
    private readonly int[] _edMonthDays = new int[12];      // 0..11 = 月度1..12
    /// <summary>
    /// Monthly prescribed time in total minutes; the table shows it as minutes / 60 hours and
    /// minutes % 60 minutes, so 485 appears as 8:05.
    /// </summary>
    private readonly int[] _edMonthMinutes = new int[12];
    /// <summary>
    /// Staged copies of the master settings; the month slots and the save validation read these,
    /// not the StartMonth/StartDay/BaseOffset/DailyMinutes parameters.
    /// </summary>
    private int _edStartMonth, _edStartDay, _edBaseOffsetInt, _edDailyMinutes;  // マスタ(全年度共通)の段階値
    /// <summary>
    /// Controls only whether the master inputs are rendered; the staged master values keep their
    /// edits whether the section is shown or hidden.
    /// </summary>
    private bool _showMasterEdit;

    // 編集時点のシグネチャ (キャンセル確認＝データ変更チェックで使う)。
    private string _editBaseline = "";

    /// <summary>
    /// Refreshed by each Recalc, including when auto-average is off, so the reference line can show
    /// what the automatic value would be.
    /// </summary>
    private decimal _calcAvgDays;       // 直近の計算値 (自動計算 OFF 時の参考表示)
    private decimal _calcAvgMinutes;    // 所定労働時間(分)の平均(計算値)・参考表示

    // 端数処理・小数桁数 --------------------------------------------------
    /// <summary>年平均所定労働日数欄で扱う小数桁数の上限。</summary>
    private const int AvgDaysDecimalDigitsMax = 4;
    /// <summary>
    /// Message from ValidateWorkTime for the daily time pair; null means no error and no red
    /// highlight on either input.
    /// </summary>
    private string? _edWorkTimeError;

    // 選択肢 --------------------------------------------------------------
    private readonly List<string> _settingCodes = new() { "1", "2" };
    /// <summary>
    /// Rounding codes, labelled through SyoteiFormat.RoundLabel.
    /// </summary>
    private readonly List<string> _roundCodes = new() { "1", "2", "3" };
    /// <summary>
    /// Month codes taken from the first element of each SyoteiFormat.Months tuple.
    /// </summary>
    private readonly List<string> _monthCodes = SyoteiFormat.Months.Select(m => m.Item1).ToList();
    /// <summary>
    /// Base-month offset codes; they are parsed with int.TryParse into _edBaseOffsetInt and later
    /// cast to BaseMonthOffset.
    /// </summary>
    private readonly List<string> _offsetCodes = new() { "0", "-1", "1", "2" };

    [Inject] private ISnackbarService Snackbar { get; set; } = default!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
    /// <summary>
    /// Years already registered, as strings; SaveGuardAsync checks it only when IsNewYear is true,
    /// comparing with _edYear.ToString().
    /// </summary>
    [Parameter] public HashSet<string> ExistingYears { get; set; } = new();

    // ===== パラメータ =====

    [Parameter] public SyoteiWorkYearDetailDto? Item { get; set; }
    /// <summary>
    /// Selects the initialisation branch, enables the year field and sets 新規年度 in the save request.
    /// </summary>
    [Parameter] public bool IsNewYear { get; set; }

    /// <summary>マスタ設定(全年度共通)。</summary>
    [Parameter] public int StartMonth { get; set; }
    [Parameter] public int StartDay { get; set; }
    [Parameter] public int DailyMinutes { get; set; }
    [Parameter] public BaseMonthOffset BaseOffset { get; set; }

    /// <summary>和暦表示。</summary>
    [Parameter] public bool IsWareki { get; set; }

    // ===== HostedDialog (ConfirmBridge) =====

    /// <summary>親ホストのウィンドウ ID。</summary>
    [Parameter] public Guid OwnerWindowId { get; set; }

    /// <summary>保存/削除の要求を結果として親へ渡す。</summary>
    [Parameter] public EventCallback<GallenoYearEditResult> OnConfirmed { get; set; }

    /// <summary>
    /// When null, no handlers are registered and Dispose has nothing to clear, so the save, cancel
    /// and delete flows are never triggered.
    /// </summary>
    [Parameter] public NsModalDelegationBridge? ConfirmBridge { get; set; }

    // ----- セレクト/数値の中継 -----

    private string EdStartMonthCode => _edStartMonth is >= 1 and <= 12 ? _edStartMonth.ToString("00") : "";
    /// <summary>
    /// Turns the staged integer offset back into its dropdown code, for example -1 becomes "-1".
    /// </summary>
    private string EdBaseOffsetCode => _edBaseOffsetInt.ToString();
    private decimal? EdStartDayN => _edStartDay;
    /// <summary>
    /// Integer division happens before the conversion to decimal, so 465 daily minutes show as 7
    /// hours here and 45 minutes in EdWorkMinutesN.
    /// </summary>
    private decimal? EdWorkHoursN => _edDailyMinutes / 60;
    private decimal? EdWorkMinutesN => _edDailyMinutes % 60;

    /// <summary>起算月から算出した「月度1」の期間を示す補足表示。</summary>
    private string EdBaseMonthHint
    {
        // Builds the "(起算月: M/D～)" hint showing where month period 1 begins once the offset is
        // applied to the start month.
        get
        {
            // With no valid start month the hint is empty, which avoids constructing an invalid
            // DateTime.
            if (_edStartMonth is < 1 or > 12) return "";
            // Year 2000 only anchors the month arithmetic. For example, start month 4 with offset
            // -1 gives March, and start month 12 with offset 2 wraps to February.
            var probe = new DateTime(2000, _edStartMonth, 1).AddMonths(_edBaseOffsetInt);
            int mStart = probe.Month;
            // A start day outside 1..31 is shown as 1, so start month 4, offset 0, day 0 reads
            // "(起算月: 4/1～)".
            int dStart = _edStartDay is >= 1 and <= 31 ? _edStartDay : 1;
            return $"(起算月: {mStart}/{dStart}～)";
        }
    }

    private string MonthLabel(string code) => SyoteiFormat.MonthLabel(code);
    /// <summary>
    /// Maps offset codes to 当月/前月/翌月/翌々月; any other code is shown unchanged.
    /// </summary>
    private string OffsetLabel(string code) => code switch
    {
        "0" => "当月",
        "-1" => "前月",
        "1" => "翌月",
        "2" => "翌々月",
        _ => code,
    };

    /// <summary>年度 (和/西暦 共用日付欄の値。年度＝1/1 の日)。</summary>
    private DateTime? _edYearDate { get => (_edYear is >= 1 and <= 9999) ? new DateTime(_edYear, 1, 1) : null; }

    /// <summary>
    /// Nullable wrappers for the NsNumber Value parameters, which take decimal?.
    /// </summary>
    private decimal? _edAvgHoursN => _edAvgHours;
    private decimal? _edAvgMinutesN => _edAvgMinutes;
    private decimal? _edDigitsN => _edDigits;
    private decimal? _edHolidayCountN => _edHolidayCount;

    // ===== ライフサイクル =====

    /// <summary>Bridge のハンドラ登録を解除する。</summary>
    public void Dispose()
    {
        // Clearing the three delegates stops the host from invoking guards on this component after
        // it is gone.
        if (ConfirmBridge is not null)
        {
            ConfirmBridge.ConfirmRequested = null;
            ConfirmBridge.CancelRequested = null;
            ConfirmBridge.DeleteRequested = null;
        }
    }

    // ===== 初期化 =====

    protected override void OnInitialized()
    {
        // Copied once, so a later change to IsWareki does not affect this dialog instance.
        _wareki = IsWareki;
        // Must run before the edit branch below, because CurrentSlots reads the staged master
        // fields it fills.
        InitMasterStage();

        // HostedDialog 流に Bridge のハンドラを登録する。
        if (ConfirmBridge is not null)
        {
            // Registered during initialisation, so the bridge routes the host's OK, cancel and
            // delete actions here as soon as the dialog exists.
            ConfirmBridge.ConfirmRequested = SaveGuardAsync;
            ConfirmBridge.CancelRequested = CancelGuardAsync;
            ConfirmBridge.DeleteRequested = DeleteGuardAsync;
        }

        // A new year starts from fixed defaults; an existing year loads every field from Item.
        if (IsNewYear)
        {
            // The default year comes from today's date and the master parameters, which equal the
            // staged values at this point.
            _edYear = SyoteiWorkCalc.CurrentYear(DateTime.Today, StartMonth, StartDay, BaseOffset);
            _edSetting = "2";
            _edAvgDays = 0; _edAvgHours = 0; _edAvgMinutes = 0;
            _edRound = "1";
            // 「小数の有効桁」の入力可能値は 0〜4。
            _edDigits = 0;
            _edHolidayCount = 0; _edChangeHours = false; _edAutoAvg = true;
            Array.Clear(_edMonthDays); Array.Clear(_edMonthMinutes);
        }
        else
        {
            // When Item is null, the fields are read from a newly constructed DTO instead.
            var w = (Item ?? new SyoteiWorkYearDetailDto()).Year;
            _edYear = w.年度数値;
            _edSetting = w.所定労働最終設定区分;
            _edAvgDays = w.年平均所定労働日数;
            (_edAvgHours, _edAvgMinutes) = SyoteiWorkCalc.SplitMinutes(w.年平均所定労働時間);
            // An empty stored rounding code falls back to "1", so the dropdown always has a value.
            _edRound = string.IsNullOrEmpty(w.年平均端数処理区分) ? "1" : w.年平均端数処理区分;
            // Stored rounding settings are loaded, along with the auto-average flag, where only
            // "1" means on.
            _edDigits = w.年平均小数桁数;
            _edHolidayCount = w.年間休日数;
            _edChangeHours = false; _edAutoAvg = w.年平均自動計算有無 == "1";
            // Both arrays are cleared first, so any month period without a stored row keeps 0 days
            // and 0 minutes.
            Array.Clear(_edMonthDays); Array.Clear(_edMonthMinutes);
            var mList = Item?.Months ?? new List<SyoteiWorkMonthDto>();
            foreach (var slot in CurrentSlots())
            {
                // Stored months are matched to the slots of the current year and master by 所定労働年月;
                // rows that match no slot are ignored.
                var mm = mList.FirstOrDefault(x => x.所定労働年月 == slot.所定労働年月);
                if (mm is not null) { _edMonthDays[slot.Index] = mm.月所定労働日数; _edMonthMinutes[slot.Index] = mm.月所定労働時間; }
            }
        }
        // Recalc runs before the baseline is taken, so the averages it copies in auto mode count
        // as unchanged and do not make the dialog look edited.
        Recalc();
        // This snapshot is what IsEditorDirty compares with when the user cancels.
        _editBaseline = EditorSignature();
    }

    // ===== 画面構成 =====

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The outer flex column fills the host's content area and allows the inner form to scroll.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display:flex; flex-direction:column; flex:1 1 auto; min-height:0; position:relative;");
        builder.OpenComponent<NsDateValidationScope>(2);
        // Every date field sits inside the validation scope, and NsInitialFocus wraps the whole
        // form.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(scope =>
        {
            scope.OpenComponent<NsInitialFocus>(4);
            scope.AddAttribute(5, "ChildContent", (RenderFragment)RenderEditForm);
            scope.CloseComponent();
        }));
        // The reference is stored so SaveGuardAsync can call HasIncompleteAsync on it.
        builder.AddComponentReferenceCapture(6, r => _dateScope = (NsDateValidationScope)r);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>ダイアログ本体の入力欄。マスタ設定欄は「マスタ設定を変更」の確認後にだけ表示する。</summary>
    private void RenderEditForm(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "style", "flex:1 1 auto; min-height:0; overflow-x:hidden; overflow-y:auto; padding:0.75rem 1.25rem; display:flex; flex-direction:column; gap:0.6rem; min-width:min(80vw, 40rem);");

        // While the master section is hidden, only the button that opens it (after a warning) is
        // shown.
        if (!_showMasterEdit)
        {
            b.OpenElement(2, "div");
            b.AddAttribute(3, "style", "display:flex; justify-content:flex-end; margin-bottom:0.75rem;");
            b.OpenComponent<NsButton>(4);
            b.AddComponentParameter(5, "Text", "マスタ設定を変更");
            b.AddComponentParameter(6, "Variant", Variant.Filled);
            b.AddComponentParameter(7, "Color", Color.Primary);
            // The ns-enter-nav-skip class is given to the button, and ButtonType.Button keeps it
            // from acting as a submit button.
            b.AddComponentParameter(8, "Class", "ns-enter-nav-skip");
            b.AddComponentParameter(9, "ButtonType", ButtonType.Button);
            // OpenMasterEdit is async, so the callback awaits the warning dialog before the
            // component re-renders.
            b.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OpenMasterEdit)));
            b.CloseComponent();
            b.CloseElement();
        }
        else
        {
            b.OpenElement(11, "div");
            b.AddAttribute(12, "style", "border:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12)); border-radius:6px; padding:0.6rem 0.75rem; margin-bottom:0.75rem; display:flex; flex-direction:column; gap:0.4rem;");
            b.OpenComponent<NsLabel>(13);
            b.AddComponentParameter(14, "Text", "マスタ設定 (全年度に影響)");
            b.AddComponentParameter(15, "Typo", Typo.subtitle2);
            b.CloseComponent();

            // 起算月
            b.OpenElement(16, "div");
            b.AddAttribute(17, "class", "field-row");
            b.OpenElement(18, "span");
            b.AddAttribute(19, "class", "field-label-lead");
            b.AddContent(20, Label("起算月"));
            b.AddContent(21, RequiredMark);
            b.CloseElement();
            b.OpenComponent<NsDropDown<string>>(22);
            b.AddComponentParameter(23, "Value", EdStartMonthCode);
            b.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, OnEdStartMonthChanged));
            b.AddComponentParameter(25, "Items", _monthCodes);
            b.AddComponentParameter(26, "ToLabel", (Func<string, string>)MonthLabel);
            b.AddComponentParameter(27, "Width", "8rem");
            b.AddComponentParameter(28, "Required", true);
            b.CloseComponent();
            b.CloseElement();

            // 起算日付
            b.OpenElement(29, "div");
            b.AddAttribute(30, "class", "field-row");
            b.OpenElement(31, "span");
            b.AddAttribute(32, "class", "field-label-lead");
            b.AddContent(33, Label("起算日付"));
            b.AddContent(34, RequiredMark);
            b.CloseElement();
            // The start day can be entered as 1..31 whatever the month; SaveGuardAsync checks the
            // month and day together with ValidateStartDate.
            b.AddContent(35, RangeTip(1, 31, n =>
            {
                n.OpenComponent<NsNumber>(0);
                n.AddComponentParameter(1, "Value", EdStartDayN);
                n.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, OnEdStartDayChanged));
                n.AddComponentParameter(3, "MinValue", 1m);
                n.AddComponentParameter(4, "MaxValue", 31m);
                n.AddComponentParameter(5, "DecimalPlaces", 0);
                n.AddComponentParameter(6, "Grouping", false);
                n.AddComponentParameter(7, "Required", true);
                n.CloseComponent();
            }));
            b.AddContent(36, Label("日"));
            b.CloseElement();

            // 月度の基準月
            b.OpenElement(37, "div");
            b.AddAttribute(38, "class", "field-row");
            b.OpenElement(39, "span");
            b.AddAttribute(40, "class", "field-label-lead");
            b.AddContent(41, Label("月度の基準月"));
            b.AddContent(42, RequiredMark);
            b.OpenComponent<HelpIcon>(43);
            b.AddComponentParameter(44, "Key", "年間所定労働_暦日数");
            b.AddComponentParameter(45, "Page", HelpPage);
            b.CloseComponent();
            b.CloseElement();
            b.OpenComponent<NsDropDown<string>>(46);
            b.AddComponentParameter(47, "Value", EdBaseOffsetCode);
            b.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<string>(this, OnEdBaseOffsetChanged));
            b.AddComponentParameter(49, "Items", _offsetCodes);
            b.AddComponentParameter(50, "ToLabel", (Func<string, string>)OffsetLabel);
            b.AddComponentParameter(51, "Width", "8rem");
            b.AddComponentParameter(52, "Required", true);
            b.CloseComponent();
            b.OpenElement(53, "span");
            b.AddAttribute(54, "style", "white-space:nowrap; color:var(--mud-palette-text-secondary);");
            b.AddContent(55, EdBaseMonthHint);
            b.CloseElement();
            b.CloseElement();

            // 一日所定時間 (フォーカスが外れたら時間・分をまとめて検証)
            b.OpenElement(56, "div");
            b.AddAttribute(57, "class", "field-row ns-worktime-pair");
            // Attached to the row rather than to each input, so focus leaving either the hour or
            // the minute input checks the pair together.
            b.AddAttribute(58, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnEdWorkTimeFocusOut));
            b.OpenElement(59, "span");
            b.AddAttribute(60, "class", "field-label-lead");
            b.AddContent(61, Label("一日所定時間"));
            b.AddContent(62, RequiredMark);
            b.CloseElement();
            b.OpenElement(63, "div");
            b.AddAttribute(64, "style", "display:flex; flex-direction:column;");
            b.OpenElement(65, "div");
            b.AddAttribute(66, "style", "display:flex; align-items:center; gap:1rem;");
            b.AddContent(67, RangeTip(0, 24, n =>
            {
                n.OpenComponent<NsNumber>(0);
                n.AddComponentParameter(1, "Value", EdWorkHoursN);
                n.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, OnEdWorkHoursChanged));
                n.AddComponentParameter(3, "MinValue", 0m);
                n.AddComponentParameter(4, "MaxValue", 24m);
                n.AddComponentParameter(5, "DecimalPlaces", 0);
                n.AddComponentParameter(6, "Grouping", false);
                n.AddComponentParameter(7, "Required", true);
                // Both inputs turn red together when the combined check fails.
                n.AddComponentParameter(8, "ErrorHighlight", _edWorkTimeError != null);
                n.CloseComponent();
            }));
            b.AddContent(68, Label("時間"));
            b.AddContent(69, RangeTip(0, 59, n =>
            {
                n.OpenComponent<NsNumber>(0);
                n.AddComponentParameter(1, "Value", EdWorkMinutesN);
                n.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, OnEdWorkMinutesChanged));
                n.AddComponentParameter(3, "MinValue", 0m);
                n.AddComponentParameter(4, "MaxValue", 59m);
                n.AddComponentParameter(5, "DecimalPlaces", 0);
                n.AddComponentParameter(6, "Grouping", false);
                n.AddComponentParameter(7, "Required", true);
                n.AddComponentParameter(8, "ErrorHighlight", _edWorkTimeError != null);
                n.CloseComponent();
            }));
            b.AddContent(70, Label("分"));
            b.CloseElement();
            b.OpenComponent<NsErrorText>(71);
            // Receives a one-item array that holds null when there is no error.
            b.AddComponentParameter(72, "Messages", new[] { _edWorkTimeError });
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }

        // Divider between the master section and the fields for this year.
        b.AddMarkupContent(73, "<div style=\"border-top:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12)); margin:-0.5rem 0 0.25rem;\"></div>");

        // 年度
        b.OpenElement(74, "div");
        b.AddAttribute(75, "class", "field-row");
        b.OpenElement(76, "span");
        b.AddAttribute(77, "class", "field-label-lead");
        b.AddContent(78, Label("年度"));
        b.AddContent(79, RequiredMark);
        b.CloseElement();
        b.OpenComponent<NsDate>(80);
        // Year-precision date field; its value is 1 January of _edYear.
        b.AddComponentParameter(81, "Value", _edYearDate);
        b.AddComponentParameter(82, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, OnYearDateChanged));
        b.AddComponentParameter(83, "Precision", NsDatePrecision.Year);
        b.AddComponentParameter(84, "IsJapanese", _wareki);
        b.AddComponentParameter(85, "Width", "10rem");
        b.AddComponentParameter(86, "Required", true);
        // An existing year cannot be changed, because it identifies the record being edited.
        b.AddComponentParameter(87, "Disabled", !IsNewYear);
        b.AddComponentParameter(88, "MinYear", (int?)1900);
        // The picker accepts 1900..2099. Its out-of-range message is the one
        // SyoteiValidation.ValidateYear produces for 1899, just below that range.
        b.AddComponentParameter(89, "MaxYear", (int?)2099);
        b.AddComponentParameter(90, "OutOfRangeError", SyoteiValidation.ValidateYear(1899));
        b.CloseComponent();
        b.CloseElement();

        // 設定区分
        b.OpenElement(91, "div");
        b.AddAttribute(92, "class", "field-row");
        b.OpenElement(93, "span");
        b.AddAttribute(94, "class", "field-label-lead");
        b.AddContent(95, Label("設定区分"));
        b.CloseElement();
        b.OpenComponent<NsDropDown<string>>(96);
        b.AddComponentParameter(97, "Value", _edSetting);
        b.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSettingChanged));
        b.AddComponentParameter(99, "Items", _settingCodes);
        // Choosing a setting also switches auto-average on or off through OnSettingChanged.
        b.AddComponentParameter(100, "ToLabel", (Func<string, string>)(c => SyoteiWorkSetting.Label(c)));
        b.AddComponentParameter(101, "Width", "9rem");
        b.CloseComponent();
        b.CloseElement();

        // 年平均所定労働日数
        b.OpenElement(102, "div");
        b.AddAttribute(103, "class", "field-row");
        b.OpenElement(104, "span");
        b.AddAttribute(105, "class", "field-label-lead");
        b.AddContent(106, Label("年平均所定労働日数"));
        b.AddContent(107, RequiredMark);
        b.CloseElement();
        // The manual average is capped at 31 days, displayed with _edDigits places padded with
        // zeros, and allows at most AvgDaysDecimalDigitsMax places.
        b.AddContent(108, RangeTip(0, 31, n =>
        {
            n.OpenComponent<NsNumber>(0);
            n.AddComponentParameter(1, "Value", _edAvgDays);
            n.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, OnAvgDaysChanged));
            n.AddComponentParameter(3, "MinValue", 0m);
            n.AddComponentParameter(4, "MaxValue", 31m);
            n.AddComponentParameter(5, "DecimalPlaces", (int?)_edDigits);
            n.AddComponentParameter(6, "PadDecimals", true);
            n.AddComponentParameter(7, "DecimalPlacesMax", (int?)AvgDaysDecimalDigitsMax);
            n.AddComponentParameter(8, "Grouping", false);
            n.AddComponentParameter(9, "Required", true);
            // Locked while auto-average is on, because Recalc overwrites the value then.
            n.AddComponentParameter(10, "Disabled", _edAutoAvg);
            n.CloseComponent();
        }));
        b.AddContent(109, Label("日"));
        b.CloseElement();

        // 年平均所定労働時間
        b.OpenElement(110, "div");
        b.AddAttribute(111, "class", "field-row");
        b.OpenElement(112, "span");
        b.AddAttribute(113, "class", "field-label-lead");
        b.AddContent(114, Label("年平均所定労働時間"));
        b.AddContent(115, RequiredMark);
        b.CloseElement();
        b.AddContent(116, RangeTip(0, 999, n =>
        {
            n.OpenComponent<NsNumber>(0);
            n.AddComponentParameter(1, "Value", _edAvgHoursN);
            // Writes the hour straight into the field without Recalc, because the manual average
            // does not feed into the monthly calculation; a cleared input becomes 0.
            n.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v => { _edAvgHours = (int)(v ?? 0); }));
            n.AddComponentParameter(3, "MinValue", 0m);
            n.AddComponentParameter(4, "MaxValue", 999m);
            n.AddComponentParameter(5, "DecimalPlaces", 0);
            n.AddComponentParameter(6, "Grouping", false);
            n.AddComponentParameter(7, "Required", true);
            n.AddComponentParameter(8, "Disabled", _edAutoAvg);
            n.CloseComponent();
        }));
        b.AddContent(117, Label("時間"));
        b.AddContent(118, RangeTip(0, 59, n =>
        {
            n.OpenComponent<NsNumber>(0);
            n.AddComponentParameter(1, "Value", _edAvgMinutesN);
            n.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v => { _edAvgMinutes = (int)(v ?? 0); }));
            n.AddComponentParameter(3, "MinValue", 0m);
            n.AddComponentParameter(4, "MaxValue", 59m);
            n.AddComponentParameter(5, "DecimalPlaces", 0);
            n.AddComponentParameter(6, "Grouping", false);
            n.AddComponentParameter(7, "Required", true);
            n.AddComponentParameter(8, "Disabled", _edAutoAvg);
            n.CloseComponent();
        }));
        b.AddContent(119, Label("分"));
        b.CloseElement();

        // 年平均の自動計算
        b.OpenElement(120, "div");
        b.AddAttribute(121, "class", "field-row");
        b.OpenComponent<MudCheckBox<bool>>(122);
        b.AddComponentParameter(123, "Value", _edAutoAvg);
        // OnAutoAvgChanged copies the latest computed values in when the box is turned on.
        b.AddComponentParameter(124, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnAutoAvgChanged));
        b.AddComponentParameter(125, "Dense", true);
        b.AddAttribute(126, "ChildContent", (RenderFragment)(c =>
            c.AddMarkupContent(0, "<span>月別所定日数 及び 所定労働時間数の平均値を、<br>自動計算し『年平均』欄に設定する</span>")));
        b.CloseComponent();
        b.CloseElement();

        // The computed averages are shown only as a reference while the manual values are in use.
        if (!_edAutoAvg)
        {
            b.OpenElement(127, "div");
            b.AddAttribute(128, "class", "field-row");
            b.OpenComponent<NsLabel>(129);
            // Days are formatted with the current number of decimal places, and minutes with
            // FmtMinutesDec.
            b.AddComponentParameter(130, "Text", $"(計算値: {SyoteiFormat.FmtDays(_calcAvgDays, _edDigits)} 日 / {SyoteiFormat.FmtMinutesDec(_calcAvgMinutes)})");
            b.AddComponentParameter(131, "Typo", Typo.body2);
            b.AddComponentParameter(132, "Style", "margin-left:2.25rem; color:var(--mud-palette-text-secondary);");
            b.CloseComponent();
            b.CloseElement();
        }

        b.AddMarkupContent(133, "<div style=\"width:100%; border-top:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12)); margin:0.15rem 0;\"></div>");

        // 端数処理・小数有効桁
        b.OpenElement(134, "div");
        b.AddAttribute(135, "class", "field-row");
        b.OpenElement(136, "span");
        b.AddAttribute(137, "class", "field-label-lead");
        b.AddContent(138, Label("端数処理"));
        b.OpenComponent<HelpIcon>(139);
        b.AddComponentParameter(140, "Key", "年度別所定労働_端数処理");
        b.AddComponentParameter(141, "Page", HelpPage);
        b.CloseComponent();
        b.CloseElement();
        b.OpenComponent<NsDropDown<string>>(142);
        b.AddComponentParameter(143, "Value", _edRound);
        b.AddComponentParameter(144, "ValueChanged", EventCallback.Factory.Create<string>(this, OnRoundChanged));
        b.AddComponentParameter(145, "Items", _roundCodes);
        b.AddComponentParameter(146, "ToLabel", (Func<string, string>)(c => SyoteiFormat.RoundLabel(c)));
        b.AddComponentParameter(147, "Width", "8rem");
        b.CloseComponent();
        b.OpenElement(148, "div");
        b.AddAttribute(149, "class", "field-unit");
        b.AddAttribute(150, "style", "margin-left:1rem;");
        b.AddContent(151, Label("小数有効桁"));
        b.AddContent(152, RangeTip(0, 4, n =>
        {
            n.OpenComponent<NsNumber>(0);
            n.AddComponentParameter(1, "Value", _edDigitsN);
            // The lambda converts the decimal? from the input into OnDigitsChanged, which
            // re-rounds the average days.
            n.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v => OnDigitsChanged(v)));
            n.AddComponentParameter(3, "MinValue", 0m);
            n.AddComponentParameter(4, "MaxValue", 4m);
            n.AddComponentParameter(5, "DecimalPlaces", 0);
            n.AddComponentParameter(6, "Grouping", false);
            n.CloseComponent();
        }));
        b.CloseElement();
        b.CloseElement();

        b.AddMarkupContent(153, "<div style=\"border-top:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12)); margin:0.15rem 0;\"></div>");

        // 年間休日数
        b.OpenElement(154, "div");
        b.AddAttribute(155, "class", "field-row");
        b.OpenElement(156, "span");
        b.AddAttribute(157, "class", "field-label-lead");
        b.AddContent(158, Label("年間休日数"));
        b.CloseElement();
        b.AddContent(159, RangeTip(0, 366, n =>
        {
            n.OpenComponent<NsNumber>(0);
            n.AddComponentParameter(1, "Value", _edHolidayCountN);
            // A cleared input becomes 0 days; the range is checked again when saving.
            n.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v => { _edHolidayCount = (int)(v ?? 0); }));
            n.AddComponentParameter(3, "MinValue", 0m);
            n.AddComponentParameter(4, "MaxValue", 366m);
            n.AddComponentParameter(5, "DecimalPlaces", 0);
            n.AddComponentParameter(6, "Grouping", false);
            n.CloseComponent();
        }));
        b.AddContent(160, Label("日"));
        b.CloseElement();

        // 所定時間の手入力
        b.OpenElement(161, "div");
        b.AddAttribute(162, "class", "field-row");
        b.OpenComponent<MudCheckBox<bool>>(163);
        b.AddComponentParameter(164, "Label", "所定時間を手入力する");
        b.AddComponentParameter(165, "Dense", true);
        b.AddComponentParameter(166, "Value", _edChangeHours);
        // Only the flag is set here; the month table inputs and RelinkMonthMinutesForDailyChange
        // read it on their next use.
        b.AddComponentParameter(167, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => { _edChangeHours = v; }));
        b.CloseComponent();
        b.CloseElement();

        // The month table fragment is built fresh on each render, so it follows the current year
        // and master values.
        b.AddContent(168, RenderEditMonthTable());
        b.CloseElement();
    }

    /// <summary>
    /// Wraps text in an NsLabel with body2 typography; it is used for field captions and for unit
    /// suffixes.
    /// </summary>
    private static RenderFragment Label(string text) => b =>
    {
        b.OpenComponent<NsLabel>(0);
        b.AddComponentParameter(1, "Text", text);
        b.AddComponentParameter(2, "Typo", Typo.body2);
        b.CloseComponent();
    };

    /// <summary>必須項目の「*」表示。</summary>
    private static readonly RenderFragment RequiredMark = b =>
    {
        // Red "*" shown after the captions of required fields.
        b.OpenComponent<MudText>(0);
        b.AddComponentParameter(1, "Typo", Typo.body2);
        b.AddComponentParameter(2, "Color", Color.Error);
        b.AddAttribute(3, "ChildContent", (RenderFragment)(t => t.AddContent(0, "*")));
        b.CloseComponent();
    };

    /// <summary>入力範囲をツールチップで示して数値欄を包む。</summary>
    private static RenderFragment RangeTip(int min, int max, RenderFragment child) => b =>
    {
        // The range text comes from UiText.NumberRangeTip. ShowOnFocus is false, so the tip does
        // not pop up while the user is typing.
        b.OpenComponent<MudTooltip>(0);
        b.AddComponentParameter(1, "Text", UiText.NumberRangeTip(min, max));
        b.AddComponentParameter(2, "Placement", Placement.Top);
        b.AddComponentParameter(3, "Arrow", true);
        b.AddComponentParameter(4, "Inline", false);
        b.AddComponentParameter(5, "ShowOnFocus", false);
        b.AddAttribute(6, "ChildContent", child);
        b.CloseComponent();
    };

    // ===== マスタ段階状態 =====

    /// <summary>ダイアログを開いた時点のマスタ設定を段階値へ積む。</summary>
    private void InitMasterStage()
    {
        // Also used as the baseline for MasterStaged_Changed, which compares each staged value
        // with its parameter.
        _edStartMonth = StartMonth;
        _edStartDay = StartDay;
        // The enum is stored as its numeric value so it can round-trip through the string dropdown
        // codes.
        _edBaseOffsetInt = (int)BaseOffset;
        _edDailyMinutes = DailyMinutes;
        // The master section always starts hidden, so the user must go through the warning in
        // OpenMasterEdit first.
        _showMasterEdit = false;
    }

    /// <summary>編集値＋マスタ段階値のシグネチャ。等しければ「変更なし」。</summary>
    private string EditorSignature() =>
        string.Join("|", _edYear, _edSetting, _edAvgDays, _edAvgHours, _edAvgMinutes, _edAutoAvg, _edRound, _edDigits,
            _edHolidayCount, _edStartMonth, _edStartDay, _edBaseOffsetInt, _edDailyMinutes,
            string.Join(",", _edMonthDays), string.Join(",", _edMonthMinutes));

    /// <summary>
    /// Compared as strings, so a value edited and then set back to its original counts as
    /// unchanged.
    /// </summary>
    private bool IsEditorDirty => EditorSignature() != _editBaseline;

    /// <summary>
    /// Built from the staged master values, so editing the start month, day or offset immediately
    /// changes the periods, calendar-day counts and month keys.
    /// </summary>
    private IReadOnlyList<SyoteiMonthSlot> CurrentSlots() =>
        SyoteiWorkCalc.BuildSlots(_edYear, _edStartMonth, _edStartDay, (BaseMonthOffset)_edBaseOffsetInt);

    // ===== 計算値の同期 =====

    private void Recalc()
    {
        // The yearly average is computed from all twelve month entries using the current rounding
        // mode and digits.
        var (days, minutes) = SyoteiWorkCalc.CalcYearAverage(_edMonthDays, _edMonthMinutes, _edRound, _edDigits);
        _calcAvgDays = days;
        _calcAvgMinutes = minutes;
        // The computed value is always kept for the reference line; it overwrites the editable
        // fields only in auto mode.
        if (_edAutoAvg) CopyCalcToAverage();
    }

    private void OnAutoAvgChanged(bool v)
    {
        // Turning auto-average off leaves the last copied values in place as the starting point
        // for manual entry.
        _edAutoAvg = v;
        if (_edAutoAvg) CopyCalcToAverage();
    }

    private void OnSettingChanged(string code)
    {
        _edSetting = code;
        _edAutoAvg = _edSetting == "2";
        if (_edAutoAvg) CopyCalcToAverage();   // 設定区分を「計算」に戻したら自動計算を再開
    }

    /// <summary>
    /// A cleared year becomes 0. Recalc runs here too, and the month table is rebuilt from the new
    /// year on the next render.
    /// </summary>
    private void OnYearDateChanged(DateTime? d) { _edYear = d?.Year ?? 0; Recalc(); }

    private void OnAvgDaysChanged(decimal? v)
    {
        // The entered value is re-rounded with the current mode and digits, so the stored value
        // matches what the field displays.
        _edAvgDays = v.HasValue ? SyoteiWorkCalc.Rounding(v.Value, _edRound, _edDigits) : null;
        Recalc();
    }

    private void OnDigitsChanged(decimal? v)
    {
        // A cleared digits input becomes 0 places.
        _edDigits = (int)(v ?? 0);
        RoundAvgDays();   // 有効桁を減らしたとき、年平均所定労働日数にも新ルールを適用
        Recalc();
    }

    private void OnRoundChanged(string code)
    {
        _edRound = code;
        RoundAvgDays();   // 小数が出ない形式への変更で「59.666…8」残留を防ぐ
        Recalc();
    }

    /// <summary>現在の端数処理・有効桁で年平均所定労働日数を丸め直し、表示値と保存値を一致させる。</summary>
    private void RoundAvgDays()
    {
        // A null (cleared) average stays null; only an existing value is re-rounded.
        if (_edAvgDays is decimal d)
            _edAvgDays = SyoteiWorkCalc.Rounding(d, _edRound, _edDigits);
    }

    private void OnDayChanged(int index, decimal? v)
    {
        // A new day count resets that month's minutes to days times the daily time through
        // MonthMinutes, replacing any manual minutes for that month.
        int days = (int)(v ?? 0);
        _edMonthDays[index] = days;
        _edMonthMinutes[index] = SyoteiWorkCalc.MonthMinutes(_edDailyMinutes, days);   // 1日の所定労働時間で確定
        Recalc();
    }

    private void OnMonthHourChanged(int index, decimal? v)
    {
        int h = (int)(v ?? 0);
        // The existing minute part is kept. For example, 485 (8:05) with the hour set to 9 becomes
        // 9 * 60 + 5 = 545.
        int mm = _edMonthMinutes[index] % 60;
        _edMonthMinutes[index] = h * 60 + mm;
        Recalc();
    }

    private void OnMonthMinuteChanged(int index, decimal? v)
    {
        int mm = (int)(v ?? 0);
        // The existing hour part is kept. For example, 485 (8:05) with the minutes set to 30
        // becomes 8 * 60 + 30 = 510.
        int h = _edMonthMinutes[index] / 60;
        _edMonthMinutes[index] = h * 60 + mm;
        Recalc();
    }

    /// <summary>計算値を年平均欄へ反映する。分は四捨五入して時間と分に分ける。</summary>
    private void CopyCalcToAverage()
    {
        _edAvgDays = _calcAvgDays;
        // Average minutes are rounded with midpoints going away from zero before splitting, so
        // 480.5 becomes 481 and then 8 hours 1 minute.
        var (h, m) = SyoteiWorkCalc.SplitMinutes((int)Math.Round(_calcAvgMinutes, MidpointRounding.AwayFromZero));
        _edAvgHours = h;
        _edAvgMinutes = m;
    }

    // ===== マスタ設定編集(起算月/起算日付/所定時間) =====

    /// <summary>「マスタ設定を変更」ボタン。全年度の計算に影響する旨の警告後、
    /// 起算月/起算日付/所定時間の編集を開く。</summary>
    private async Task OpenMasterEdit()
    {
        // Declining leaves the master section hidden and the staged values untouched.
        bool ok = await MsgBox.ConfirmWarning(
            "マスタ設定の変更は全年度の計算に影響します。\n変更しますか？");
        if (!ok) { return; }
        _showMasterEdit = true;
    }

    private void OnEdStartMonthChanged(string code)
        => _edStartMonth = int.TryParse(code, out var v) ? v : 0;
    private void OnEdStartDayChanged(decimal? v) => _edStartDay = (int)(v ?? 0);
    private void OnEdBaseOffsetChanged(string code)
        => _edBaseOffsetInt = int.TryParse(code, out var v) ? v : 0;
    private void OnEdWorkHoursChanged(decimal? v)
    {
        var h = (int)(v ?? 0);
        // The minute part is kept. For example, 465 (7:45) with the hours set to 8 becomes 525.
        _edDailyMinutes = h * 60 + _edDailyMinutes % 60;
        _edWorkTimeError = null;        // 数値変更時はエラー表示を消す
        RelinkMonthMinutesForDailyChange();
    }
    private void OnEdWorkMinutesChanged(decimal? v)
    {
        var m = (int)(v ?? 0);
        // The hour part is kept. For example, 465 (7:45) with the minutes set to 0 becomes 420.
        _edDailyMinutes = (_edDailyMinutes / 60) * 60 + m;
        _edWorkTimeError = null;        // 数値変更時はエラー表示を消す
        RelinkMonthMinutesForDailyChange();
    }

    /// <summary>所定時間の入力欄からフォーカスが外れた瞬間に時間数と分数の両方をまとめて検証し、
    /// エラーがあれば即表示する。</summary>
    private void OnEdWorkTimeFocusOut()
    {
        // The message is only shown here; saving repeats the same check through
        // MasterStaged_Changed.
        _edWorkTimeError = SyoteiValidation.ValidateWorkTime(_edDailyMinutes / 60, _edDailyMinutes % 60);
    }

    private void RelinkMonthMinutesForDailyChange()
    {
        // 月度欄ごとの編集で分数を別管理している場合は、基本値の変更で上書きしない。
        if (_edChangeHours) return;
        // Every one of the twelve months is recomputed from its day count, so a new daily time
        // flows into all monthly minutes and then the averages.
        for (int i = 0; i < 12; i++)
            _edMonthMinutes[i] = SyoteiWorkCalc.MonthMinutes(_edDailyMinutes, _edMonthDays[i]);
        Recalc();
    }

    /// <summary>起算月/起算日付/基準月/所定時間のいずれかがダイアログを開いた時点から変更されているか。</summary>
    private bool MasterStaged_Changed() =>
        _edStartMonth != StartMonth || _edStartDay != StartDay
        || _edBaseOffsetInt != (int)BaseOffset || _edDailyMinutes != DailyMinutes;

    /// <summary>確定フロー。HostedDialog から OK 時に ConfirmRequested として呼ばれる。</summary>
    private async Task<bool> SaveGuardAsync()
    {
        // A second OK while a save is in progress is refused. The flag is reset in finally,
        // including after an early return or an exception.
        if (_saving) return false;
        _saving = true;
        try
        {
            // Half-typed dates are caught first, before any check that reads _edYear.
            if (_dateScope is not null && await _dateScope.HasIncompleteAsync())
            {
                SnackbarPresets.ErrorInputInvalid(Snackbar);
                return false;
            }

            // Each failed check shows its message and returns false, so the first problem found
            // stops the save.
            var err = SyoteiValidation.ValidateYear(_edYear);
            if (err is not null)
            {
                await MsgBox.Warning(err); return false;
            }

            err = SyoteiValidation.ValidateHolidayCount(_edHolidayCount);
            if (err is not null)
            {
                await MsgBox.Warning(err); return false;
            }

            // マスタ設定は段階値(画面構成の有無にかかわらず値は保持される)を検証・保存の判断に使う。
            if (MasterStaged_Changed())
            {
                // The checks run in order and the first non-null message wins; they run only when
                // a master value changed.
                err = SyoteiValidation.ValidateStartMonth(_edStartMonth.ToString("00"))
                      ?? SyoteiValidation.ValidateStartDate(_edStartMonth, _edStartDay)
                      ?? SyoteiValidation.ValidateWorkTime(_edDailyMinutes / 60, _edDailyMinutes % 60);
                if (err is not null)
                {
                    await MsgBox.Warning(err); return false;
                }
            }

            // 所定日数が暦日数を超える月度があれば保存前に止める。
            var slots = CurrentSlots();
            var monthList = new List<SyoteiWorkMonthDto>();
            foreach (var slot in slots)
            {
                // The day count is checked against the slot's calendar days. For example, 31 days
                // in a 30-day period stops the save with a warning that names that month period.
                int d = _edMonthDays[slot.Index];   // 年月別が未入力なら 0
                if (d > slot.暦日数)
                {
                    await MsgBox.Warning($"{slot.月度}月度 の所定労働日数 ({d}) が暦日数 ({slot.暦日数}) を超えています。"); return false;
                }
                monthList.Add(new SyoteiWorkMonthDto
                {
                    所定労働年月 = slot.所定労働年月, 暦日数 = slot.暦日数,
                    月所定労働日数 = d, 月所定労働時間 = _edMonthMinutes[slot.Index],
                });
            }

            decimal avgDays;
            int avgMinutes;
            // In auto mode the freshly computed values are saved rather than the displayed fields,
            // which may still hold older copies.
            if (_edAutoAvg)
            {
                avgDays = _calcAvgDays;
                avgMinutes = (int)Math.Round(_calcAvgMinutes, MidpointRounding.AwayFromZero);   // 分(四捨五入済み)
            }
            else
            {
                // A cleared manual average-days value is saved as 0.
                avgDays = _edAvgDays ?? 0;
                avgMinutes = _edAvgHours * 60 + _edAvgMinutes;
            }

            // The same string is used for the duplicate check, the request and the result sent to
            // the parent.
            string year = _edYear.ToString();

            // 新規登録時は登録済みの年度と重複しないか確認する。
            if (IsNewYear && ExistingYears.Contains(year))
            {
                // The duplicate message comes from a new SyoteiWorkYearDuplicateException; it is
                // shown, not thrown.
                await MsgBox.Warning(new SyoteiWorkYearDuplicateException().Message); return false;
            }

            var req = new SaveSyoteiWorkRequest
            {
                新規年度 = IsNewYear,
                所定労働年度 = year,
                所定労働最終設定区分 = _edSetting,
                年平均所定労働日数 = avgDays,
                年平均所定労働時間 = avgMinutes,
                年平均自動計算有無 = _edAutoAvg ? "1" : "0",
                年平均端数処理区分 = _edRound,
                年平均小数桁数 = _edDigits,
                年間休日数 = _edHolidayCount,
                Months = monthList,
            };

            // マスタ設定: 変更された項目だけを結果に同梱する。
            GallenoYearMasterShortcut? masterShortcut = null;
            if (MasterStaged_Changed())
            {
                // Only the changed properties are set. If just the start day moved, only StartDay
                // is filled and the others keep their defaults.
                masterShortcut = new GallenoYearMasterShortcut();
                if (_edStartMonth != StartMonth) masterShortcut.StartMonth = _edStartMonth;
                if (_edStartDay != StartDay) masterShortcut.StartDay = _edStartDay;
                if (_edBaseOffsetInt != (int)BaseOffset) masterShortcut.BaseOffset = (BaseMonthOffset)_edBaseOffsetInt;
                if (_edDailyMinutes != DailyMinutes) masterShortcut.DailyMinutes = _edDailyMinutes;
            }

            // 保存内容と対象年度を親へ渡す。
            await OnConfirmed.InvokeAsync(new GallenoYearEditResult
            {
                所定労働年度 = year,
                Year = req,
                Master = masterShortcut,
            });
            // True is returned only after the parent's OnConfirmed handler has finished.
            return true;
        }
        finally
        {
            // Reset in finally so a later OK can run again after an error or an early return.
            _saving = false;
        }
    }

    /// <summary>キャンセル確認。未編集なら即閉じ、編集済みなら共通の破棄確認を挟む
    /// (戻り値 false なら HostedDialog は閉じない)。確認中の二重起動は <c>_cancelling</c> で防ぐ。</summary>
    private bool _cancelling;

    private async Task<bool> CancelGuardAsync()
    {
        // A cancel while the discard confirmation is already open is refused.
        if (_cancelling) return false;
        // With no change since the baseline, the dialog may close straight away without asking.
        if (!IsEditorDirty) return true;
        _cancelling = true;
        try
        {
            // The result of the shared discard prompt decides whether the dialog may close.
            return await MsgBoxPresets.ConfirmDiscardChanges(MsgBox);
        }
        finally
        {
            _cancelling = false;
        }
    }

    /// <summary>DeleteRequested: 削除操作を親へ伝える。入力検証・確認ダイアログは一切しない。
    /// 実際の削除は親が担う。</summary>
    private async Task<bool> DeleteGuardAsync()
    {
        // Sends only the year and the Deleted flag, with no Year request and no master record.
        await OnConfirmed.InvokeAsync(new GallenoYearEditResult { 所定労働年度 = _edYear.ToString(), Deleted = true });
        return true;
    }

    /// <summary>月度別欄 tbody の描画。月度毎に「最大値＝暦日数」付きの所定日数欄、
    /// 所定時間(時間＋分数)欄を並置する。
    /// 「所定時間を手入力する」チェック時は、所定時間(時間＋分数)を入力可状態にする。</summary>
    private RenderFragment RenderEditMonthTable() => b =>
    {
        // Recomputed on every render, so changing the year or the staged master values rebuilds
        // the rows.
        var slots = CurrentSlots();
        b.OpenElement(0, "table"); b.AddAttribute(1, "class", "sw-table");
        b.AddMarkupContent(2, @"<thead><tr><th>月度</th>
                    <th>期間</th>
                    <th>暦日数</th>
                    <th>所定日数</th>
                    <th>所定時間</th></tr></thead>
            ");
        b.OpenElement(3, "tbody");
        foreach (var slot in slots)
        {
            // Copied into a local so each row's callbacks keep that row's index.
            int i = slot.Index;
            b.OpenElement(4, "tr");
            b.OpenElement(5, "td"); b.AddAttribute(6, "class", "sw-num");
            b.AddContent(7, slot.月度);
            b.CloseElement();
            // Markup whitespace between the cells, matching the spacing of the surrounding markup.
            b.AddMarkupContent(8, "\r\n                        ");
            b.OpenElement(9, "td"); b.AddAttribute(10, "class", "sw-period");
            b.AddContent(11, SyoteiFormat.PeriodText(slot));
            b.CloseElement();
            b.AddMarkupContent(12, "\r\n                        ");
            b.OpenElement(13, "td"); b.AddAttribute(14, "class", "sw-num");
            b.AddContent(15, slot.暦日数);
            b.CloseElement();
            b.AddMarkupContent(16, "\r\n                        ");
            b.OpenElement(17, "td");
            b.OpenComponent<MudTooltip>(18);
            b.AddComponentParameter(19, "Text", UiText.NumberRangeTip(0, slot.暦日数));
            b.AddComponentParameter(20, "Placement", Placement.Top);
            b.AddComponentParameter(21, "Arrow", true);
            b.AddComponentParameter(22, "Inline", false);
            b.AddComponentParameter(23, "ShowOnFocus", false);
            b.AddAttribute(24, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenComponent<NsNumber>(25);
                // The day input is capped at the slot's calendar days and turns red when a stored
                // value already exceeds them.
                inner.AddComponentParameter(26, "Value", (decimal?)_edMonthDays[i]);
                inner.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v => OnDayChanged(i, v)));
                inner.AddComponentParameter(28, "MinValue", 0m);
                inner.AddComponentParameter(29, "MaxValue", (decimal?)slot.暦日数);
                inner.AddComponentParameter(30, "DecimalPlaces", 0);
                inner.AddComponentParameter(31, "Grouping", false);
                inner.AddComponentParameter(32, "ErrorHighlight", _edMonthDays[i] > slot.暦日数);
                inner.CloseComponent();
            }));
            b.CloseComponent();
            b.CloseElement();
            b.AddMarkupContent(33, "\r\n                        ");
            b.OpenElement(34, "td");
            b.OpenElement(35, "div"); b.AddAttribute(36, "style", "display:flex; align-items:center; gap:0.2rem;");
            b.OpenComponent<MudTooltip>(37);
            b.AddComponentParameter(38, "Text", UiText.NumberRangeTip(0, 999));
            b.AddComponentParameter(39, "Placement", Placement.Top);
            b.AddComponentParameter(40, "Arrow", true);
            b.AddComponentParameter(41, "Inline", false);
            b.AddComponentParameter(42, "ShowOnFocus", false);
            b.AddAttribute(43, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenComponent<NsNumber>(44);
                // The total minutes are shown as hours and minutes; both parts are disabled unless
                // manual time entry is on.
                inner.AddComponentParameter(45, "Value", (decimal?)(_edMonthMinutes[i] / 60));
                inner.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v => OnMonthHourChanged(i, v)));
                inner.AddComponentParameter(47, "MinValue", 0m);
                inner.AddComponentParameter(48, "MaxValue", 999m);
                inner.AddComponentParameter(49, "DecimalPlaces", 0);
                inner.AddComponentParameter(50, "Grouping", false);
                inner.AddComponentParameter(51, "Disabled", !_edChangeHours);
                inner.CloseComponent();
            }));
            b.CloseComponent();
            b.AddMarkupContent(52, "\r\n                                ");
            b.AddMarkupContent(53, "<span>:</span>\r\n                                ");
            b.OpenComponent<MudTooltip>(54);
            b.AddComponentParameter(55, "Text", UiText.NumberRangeTip(0, 59));
            b.AddComponentParameter(56, "Placement", Placement.Top);
            b.AddComponentParameter(57, "Arrow", true);
            b.AddComponentParameter(58, "Inline", false);
            b.AddComponentParameter(59, "ShowOnFocus", false);
            b.AddAttribute(60, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenComponent<NsNumber>(61);
                inner.AddComponentParameter(62, "Value", (decimal?)(_edMonthMinutes[i] % 60));
                inner.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v => OnMonthMinuteChanged(i, v)));
                inner.AddComponentParameter(64, "MinValue", 0m);
                inner.AddComponentParameter(65, "MaxValue", 59m);
                inner.AddComponentParameter(66, "DecimalPlaces", 0);
                inner.AddComponentParameter(67, "Grouping", false);
                inner.AddComponentParameter(68, "Disabled", !_edChangeHours);
                inner.CloseComponent();
            }));
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        // The tbody and table elements opened before the row loop are closed last.
        b.CloseElement(); // tbody
        b.CloseElement(); // table
    };
}
