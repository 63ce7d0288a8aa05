/*
 * Renders the office-screen filter dialog as a hand-built render tree: a date validation scope
 * wraps an initial-focus component, which wraps the field list. Most dropdowns list the distinct
 * non-empty values found in Offices, while the calc and close choices come straight from
 * parameters. Each field reads its current value from Model and writes edits back through a setter
 * lambda, so the parent sees changes through the shared FilterResult instance. OnInitialized puts
 * a HasDateErrorsAsync hook on Model that asks the captured date scope about unfinished dates.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.Filter;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Filtering;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// 事業所情報画面のフィルタダイアログ。実リストから区分値を抽出して
/// NsFilterSelect のドロップダウン、日付比較は NsFilterDate で提供する。
/// 入力中の未確定日付は <see cref="FilterResult.HasDateErrorsAsync"/> で親の Apply 前にブロックできる。
/// </summary>
public class GallenoNsj100FilterDialog : ComponentBase
{
    /// <summary>
    /// The same valueless attribute goes on the wrapper div and on every section title, so style
    /// rules keyed to it match both.
    /// </summary>
    private const string CssScope = "b-y634rhhn2u";

    /// <summary>
    /// Source rows for Distinct; an empty list gives empty derived dropdowns rather than an error.
    /// </summary>
    [Parameter] public IReadOnlyList<OfficeDto> Offices { get; set; } = Array.Empty<OfficeDto>();

    /// <summary>ダイアログ内で編集した値を親と同期する可変モデル。</summary>
    [Parameter] public FilterResult Model { get; set; } = new();

    /// <summary>
    /// These label mappers default to identity, so a parent that passes nothing makes the dropdowns
    /// show the raw codes.
    /// </summary>
    [Parameter] public Func<string, string> BizTypeLabel { get; set; } = x => x;
    [Parameter] public Func<string, string> KyCalcLabel { get; set; } = x => x;
    [Parameter] public Func<string, string> PayInputLabel { get; set; } = x => x;
    [Parameter] public Func<string, string> NenchoLabel { get; set; } = x => x;
    [Parameter] public Func<string, string> YukyuLabel { get; set; } = x => x;
    [Parameter] public Func<string, string> KenpoLabel { get; set; } = x => x;
    [Parameter] public Func<string, string> KonenLabel { get; set; } = x => x;

    /// <summary>
    /// Used both as the combo's item list and as input to MonthEndShortcut.Build for the search
    /// aliases.
    /// </summary>
    [Parameter] public IReadOnlyList<string> CloseOptions { get; set; } = Array.Empty<string>();
    [Parameter] public Func<string, string> CloseLabel { get; set; } = x => x;

    /// <summary>
    /// Passed to the select as given, with no filtering, de-duplication or sorting.
    /// </summary>
    [Parameter] public IReadOnlyList<string> CalcOptions { get; set; } = Array.Empty<string>();
    [Parameter] public Func<string, string> CalcLabel { get; set; } = x => x;

    /// <summary>
    /// Assigned by the reference capture during rendering, so it stays null until the first render
    /// completes.
    /// </summary>
    private NsDateValidationScope? _dateScope;

    /// <summary>
    /// 締め日コンボで「-」の入力を「月末」へ絞り込むための検索エイリアス。
    /// </summary>
    private System.Collections.Generic.IReadOnlyDictionary<string, string>? CloseSearchAliases => MonthEndShortcut.Build(CloseOptions, CloseLabel);

    protected override void OnInitialized()
    {
        // The lambda reads _dateScope when it is called, not when it is created, so it sees the
        // later captured reference; while that is still null, the ?? returns an already-completed
        // false.
        Model.HasDateErrorsAsync = () => _dateScope?.HasIncompleteAsync() ?? Task.FromResult(false);
    }

    /// <summary>
    /// Drops null and empty values, de-duplicates with ordinal string equality, then sorts. For
    /// example, "2", "", null, "1", "2" become "1", "2". The ! only silences the nullable warning,
    /// and the query runs when the child component enumerates it.
    /// </summary>
    private IEnumerable<string> Distinct(Func<OfficeDto, string?> selector)
        => Offices.Select(selector).Where(v => !string.IsNullOrEmpty(v)).Distinct()!.OrderBy(v => v);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers here are local to this builder; the ChildContent lambda gets its own
        // builder and restarts at 0.
        builder.OpenComponent<NsDateValidationScope>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(scope =>
        {
            scope.OpenComponent<NsInitialFocus>(0);
            scope.AddAttribute(1, "ChildContent", (RenderFragment)BuildFields);
            scope.CloseComponent();
        }));
        // The reference capture follows the attribute frames, as RenderTreeBuilder requires, and
        // precedes CloseComponent.
        builder.AddComponentReferenceCapture(2, r => _dateScope = (NsDateValidationScope)r);
        builder.CloseComponent();
    }

    private void BuildFields(RenderTreeBuilder b)
    {
        // Sequence numbers 0 to 21 are literal and rise in source order. Each helper wraps its
        // component in a region, so every component's inner numbering can restart at 0 without
        // clashing.
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "filter-dialog-fields");
        b.AddAttribute(2, CssScope);

        AddSectionTitle(b, 3, "基本情報");
        // The item lists are rebuilt from Offices on every render, so a new office list updates
        // the choices.
        AddSelect(b, 4, "事業形態", Distinct(o => o.事業形態区分), BizTypeLabel,
            Model.BizType, v => Model.BizType = v);

        AddSectionTitle(b, 5, "各種設定");
        AddSelect(b, 6, "給与計算", Distinct(o => o.給与計算有無), KyCalcLabel,
            Model.KyCalc, v => Model.KyCalc = v);
        // allowNot plus the Not binding lets the control invert the match, with the flag stored in
        // PayInputNot.
        AddSelect(b, 7, "賃金入力", Distinct(o => o.賃金入力方法区分), PayInputLabel,
            Model.PayInput, v => Model.PayInput = v,
            allowNot: true, not: Model.PayInputNot, setNot: v => Model.PayInputNot = v);
        AddSelect(b, 8, "年末調整", Distinct(o => o.所得税_年末調整有無), NenchoLabel,
            Model.Nencho, v => Model.Nencho = v);

        AddSectionTitle(b, 9, "有給設定");
        AddSelect(b, 10, "有給管理", Distinct(o => o.有給_有給管理区分), YukyuLabel,
            Model.Yukyu, v => Model.Yukyu = v);

        AddSectionTitle(b, 11, "社会保険");
        AddSelect(b, 12, "健保適用区分", Distinct(o => o.健保_保険者区分), KenpoLabel,
            Model.Kenpo, v => Model.Kenpo = v,
            allowNot: true, not: Model.KenpoNot, setNot: v => Model.KenpoNot = v);
        AddDate(b, 13, "健保適用年月日",
            Model.KenpoDateOp, v => Model.KenpoDateOp = v,
            Model.KenpoDateFrom, v => Model.KenpoDateFrom = v,
            Model.KenpoDateTo, v => Model.KenpoDateTo = v,
            Model.KenpoDateJapanese, v => Model.KenpoDateJapanese = v);
        // A null mapper means AddSelect omits ToLabel entirely, leaving the component's own
        // default in effect.
        AddSelect(b, 14, "健康保険組合", Distinct(o => o.健保組合名称), null,
            Model.KenpoUnion, v => Model.KenpoUnion = v);
        AddSelect(b, 15, "厚年適用区分", Distinct(o => o.厚年_適用区分), KonenLabel,
            Model.Konen, v => Model.Konen = v,
            allowNot: true, not: Model.KonenNot, setNot: v => Model.KonenNot = v);
        AddDate(b, 16, "厚年適用年月日",
            Model.KonenDateOp, v => Model.KonenDateOp = v,
            Model.KonenDateFrom, v => Model.KonenDateFrom = v,
            Model.KonenDateTo, v => Model.KonenDateTo = v,
            Model.KonenDateJapanese, v => Model.KonenDateJapanese = v);
        AddSelect(b, 17, "厚年基金団体", Distinct(o => o.基金団体名称), null,
            Model.Kikin, v => Model.Kikin = v);

        AddSectionTitle(b, 18, "労働保険");
        AddSelect(b, 19, "計算区分", CalcOptions, CalcLabel,
            Model.Calc, v => Model.Calc = v);

        AddSectionTitle(b, 20, "体系グループ");
        // Computed once per render and reused, so the tooltip appears only when Build returned a
        // non-null map.
        var aliases = CloseSearchAliases;
        b.OpenRegion(21);
        // The close combo is built inline rather than through a helper, so it opens its own region
        // at 21 to keep its parameter numbering separate.
        b.OpenComponent<NsFilterCombo>(0);
        b.AddComponentParameter(1, "Label", "締め日");
        b.AddComponentParameter(2, "Items", CloseOptions);
        b.AddComponentParameter(3, "ToLabel", CloseLabel);
        b.AddComponentParameter(4, "SearchAliases", aliases);
        b.AddComponentParameter(5, "Tooltip", aliases == null ? null : "「-」を入力すると「月末」に絞り込まれます (Enter で確定)");
        b.AddComponentParameter(6, "Code", Model.Close);
        b.AddComponentParameter(7, "CodeChanged", EventCallback.Factory.Create<string>(this, v => Model.Close = v));
        b.CloseComponent();
        b.CloseRegion();

        b.CloseElement();
    }

    private static void AddSectionTitle(RenderTreeBuilder b, int sequence, string title)
        => b.AddMarkupContent(sequence, $"<div class=\"filter-section-title\" {CssScope}>{title}</div>");

    /// <summary>
    /// AllowNot is always sent, but Not and NotChanged are sent only when setNot is given, so
    /// allowNot without setNot leaves the Not state unbound.
    /// </summary>
    private void AddSelect(RenderTreeBuilder b, int sequence, string label, IEnumerable<string> items,
        Func<string, string>? toLabel, string? code, Action<string?> setCode,
        bool allowNot = false, bool not = false, Action<bool>? setNot = null)
    {
        b.OpenRegion(sequence);
        b.OpenComponent<NsFilterSelect>(0);
        b.AddComponentParameter(1, "Label", label);
        b.AddComponentParameter(2, "Items", items);
        // Skipping sequence 3 when no mapper is given is fine, because sequence numbers only need
        // to stay in ascending order.
        if (toLabel != null)
            b.AddComponentParameter(3, "ToLabel", toLabel);
        b.AddComponentParameter(4, "AllowNot", allowNot);
        b.AddComponentParameter(5, "Code", code);
        // Using this as the receiver makes the component re-render after the setter runs, so the
        // next BuildFields reads the updated Model value.
        b.AddComponentParameter(6, "CodeChanged", EventCallback.Factory.Create<string>(this, setCode));
        if (setNot != null)
        {
            b.AddComponentParameter(7, "Not", not);
            b.AddComponentParameter(8, "NotChanged", EventCallback.Factory.Create<bool>(this, setNot));
        }
        b.CloseComponent();
        b.CloseRegion();
    }

    /// <summary>
    /// Binds four value/callback pairs to one NsFilterDate: the operator, V1 from the from value,
    /// V2 from the to value, and the Japanese-calendar display flag.
    /// </summary>
    private void AddDate(RenderTreeBuilder b, int sequence, string label,
        NsCompareOp op, Action<NsCompareOp> setOp,
        DateTime? from, Action<DateTime?> setFrom,
        DateTime? to, Action<DateTime?> setTo,
        bool japanese, Action<bool> setJapanese)
    {
        b.OpenRegion(sequence);
        b.OpenComponent<NsFilterDate>(0);
        b.AddComponentParameter(1, "Label", label);
        b.AddComponentParameter(2, "Op", op);
        b.AddComponentParameter(3, "OpChanged", EventCallback.Factory.Create<NsCompareOp>(this, setOp));
        b.AddComponentParameter(4, "V1", from);
        b.AddComponentParameter(5, "V1Changed", EventCallback.Factory.Create<DateTime?>(this, setFrom));
        b.AddComponentParameter(6, "V2", to);
        b.AddComponentParameter(7, "V2Changed", EventCallback.Factory.Create<DateTime?>(this, setTo));
        b.AddComponentParameter(8, "IsJapanese", japanese);
        b.AddComponentParameter(9, "IsJapaneseChanged", EventCallback.Factory.Create<bool>(this, setJapanese));
        b.CloseComponent();
        b.CloseRegion();
    }

    /// <summary>ダイアログ内で編集された値の親受け渡し用コンテナ。</summary>
    public class FilterResult
    {
        public string? BizType { get; set; }
        public string? KyCalc { get; set; }

        public string? PayInput { get; set; }
        public bool PayInputNot { get; set; }

        public string? Nencho { get; set; }
        public string? Yukyu { get; set; }

        public string? Kenpo { get; set; }
        public bool KenpoNot { get; set; }

        public string? Konen { get; set; }
        public bool KonenNot { get; set; }

        public string? KenpoUnion { get; set; }
        public string? Kikin { get; set; }

        /// <summary>
        /// Left unset, this holds default(NsCompareOp), the enum's zero value.
        /// </summary>
        public NsCompareOp KenpoDateOp { get; set; }
        public DateTime? KenpoDateFrom { get; set; }
        public DateTime? KenpoDateTo { get; set; }
        /// <summary>健保適用年月日。既定は和暦表示。</summary>
        public bool KenpoDateJapanese { get; set; } = true;

        public NsCompareOp KonenDateOp { get; set; }
        public DateTime? KonenDateFrom { get; set; }
        public DateTime? KonenDateTo { get; set; }
        /// <summary>厚年適用年月日。既定は和暦表示。</summary>
        public bool KonenDateJapanese { get; set; } = true;

        /// <summary>
        /// Written by the close combo's CodeChanged callback rather than through AddSelect.
        /// </summary>
        public string? Close { get; set; }
        public string? Calc { get; set; }

        public bool ShouldClearSearch { get; set; }

        /// <summary>未確定の日付入力 (入力中) があるか親へ確認する。Apply を拒否する用。</summary>
        public Func<Task<bool>>? HasDateErrorsAsync { get; set; }
    }
}
