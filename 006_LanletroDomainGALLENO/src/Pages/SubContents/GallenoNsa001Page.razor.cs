/*
 * Hosts the payroll system group master screen for the selected office on a generic master-list
 * base class, which drives loading, inline editing and batch saving through the overrides defined
 * here. Initialization warms the static master cache, then copies the code lists of five kubun
 * fields and builds dash shortcuts for close and pay dates. Those lists supply defaults both for
 * new grid rows and for imported rows. FetchRowsAsync and SendSaveAsync convert between list rows
 * and service DTOs or batch items. Import opens a mapping dialog whose confirmation callback
 * canonicalizes codes, fills defaults and validates, and calls the service only when no error was
 * found.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Domain.GALLENO.Components.MasterList;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Import;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.ValueObjects;
using Lanletro.Domain.GALLENO.Services;
using static Lanletro.Domain.GALLENO.Services.PayrollSystemGroup.PayrollSystemGroupValidation;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// 体系グループ画面（画面ID: NSA001 / GALLENO_NSA001）— `/galleno/nsa001`。
/// 選択中の事業所に紐づく体系グループ全件を
/// <see cref="GallenoMasterListPageBase{TRow,TSeq}"/> 経由で
/// <see cref="NsInlineEditGrid{TRow}"/> に流し込んで編集モード (＋ / 編集 / 削除) に対応する。
///
/// 締日 / 支払日 / 支払月区分 / 月度表示 / 支払休日区分 は
/// <see cref="MasterCache"/> のコード一覧から選択する。
/// 締日・支払日は `MonthEndShortcut` により「-」入力で月末へ絞り込める。
/// </summary>
[Route("/galleno/nsa001")]
public partial class GallenoNsa001Page
    : GallenoMasterListPageBase<PayrollSystemGroupListRow, PayrollSystemGroupSeq>
{
    protected override string MenuId      => "GALLENO_NSA001";
    protected override string HelpPage    => "NSA001";
    protected override string DomId       => "nsa001";
    /// <summary>
    /// Two space-separated CSS class names applied to the grid.
    /// </summary>
    protected override string GridBaseClass => "galleno-nsa001-grid ns-grid-sortui";

    /// <summary>
    /// SystemGroup is the only data service this page calls, for listing, batch saving and
    /// importing.
    /// </summary>
    [Inject] private IPayrollSystemGroupService                   SystemGroup  { get; set; } = null!;
    [Inject] private IStaticMasterCache                           MasterCache  { get; set; } = null!;
    [Inject] private Lanletro.Shared.Export.IExportService            ExportService { get; set; } = null!;
    [Inject] private Lanletro.Shared.Import.IImportBindingMapper      ImportMapper  { get; set; } = null!;
    [Inject] private INsModalService                              NsModal      { get; set; } = null!;
    [Inject] private ILogger<GallenoNsa001Page>                       Logger       { get; set; } = null!;

    /// <summary>
    /// Starting as empty arrays rather than null keeps the lists readable before OnInitializedAsync
    /// fills them.
    /// </summary>
    private IReadOnlyList<string> _closeDateCodes  = Array.Empty<string>();
    private IReadOnlyList<string> _payDateCodes    = Array.Empty<string>();
    private IReadOnlyList<string> _payMonthCodes   = Array.Empty<string>();
    private IReadOnlyList<string> _payHolidayCodes = Array.Empty<string>();
    private IReadOnlyList<string> _monthDispCodes  = Array.Empty<string>();

    // 「-」入力時の月末ショートカット候補（MonthEndShortcut.Build の戻り値）。
    private IReadOnlyDictionary<string, string>? _closeDateKeyShortcuts;
    /// <summary>
    /// Stays null until OnInitializedAsync assigns both shortcut maps.
    /// </summary>
    private IReadOnlyDictionary<string, string>? _payDateKeyShortcuts;

    protected override async Task OnInitializedAsync()
    {
        // Awaited first so that every CodeMap and CodeName read below runs after the cache has
        // been warmed.
        await MasterCache.EnsureWarmedAsync();
        // ToList takes a snapshot of the keys, in the dictionary's enumeration order, so these
        // candidate lists do not change while the page lives.
        _closeDateCodes  = MasterCache.CodeMap("close_day").Keys.ToList();
        _payDateCodes    = MasterCache.CodeMap("pay_date").Keys.ToList();
        _payMonthCodes   = MasterCache.CodeMap("pay_month_id").Keys.ToList();
        _payHolidayCodes = MasterCache.CodeMap("pay_holiday_id").Keys.ToList();
        _monthDispCodes  = MasterCache.CodeMap("pay_mm_disp_id").Keys.ToList();
        // The name lookup must use the same code key as the list it accompanies: close_day here
        // and pay_date below.
        _closeDateKeyShortcuts = MonthEndShortcut.Build(
            _closeDateCodes, code => MasterCache.CodeName("close_day", code));
        _payDateKeyShortcuts = MonthEndShortcut.Build(
            _payDateCodes, code => MasterCache.CodeName("pay_date", code));

        // The base initialization runs last, so the candidate lists and shortcuts are already set
        // when it starts.
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Each display-name helper looks up a row's stored code under the same code key that built its
    /// candidate list.
    /// </summary>
    private string PayMonthName(PayrollSystemGroupListRow r) =>
        MasterCache.CodeName("pay_month_id", r.支払月区分);

    private string PayHolidayName(PayrollSystemGroupListRow r) =>
        MasterCache.CodeName("pay_holiday_id", r.支払休日区分);

    private string MonthDispName(PayrollSystemGroupListRow r) =>
        MasterCache.CodeName("pay_mm_disp_id", r.月度表示);

    /// <summary>
    /// The base class identifies rows by these SEQ accessors, not by the code string.
    /// </summary>
    protected override PayrollSystemGroupSeq SeqOf(PayrollSystemGroupListRow row) => row.体系グループSEQ;
    protected override void SetSeq(PayrollSystemGroupListRow row, PayrollSystemGroupSeq seq) => row.体系グループSEQ = seq;

    // 体系グループコードは文字列値。
    protected override string CodeOf(PayrollSystemGroupListRow row) => row.体系グループコード;

    // 体系グループコード列は PG「コード」列を割り当てる。
    protected override string CodeColumnItemId => CodeColumn;

    // 体系グループコード列の ItemId。
    private const string CodeColumn = "PG0001";

    protected override PayrollSystemGroupListRow CloneRow(PayrollSystemGroupListRow row) => row.Clone();

    /// <summary>
    /// The code goes through the same CanonicalizeCode used by validation, import and code
    /// suggestion, and the name is trimmed, so "  Main  " is stored as "Main".
    /// </summary>
    protected override void Canonicalize(PayrollSystemGroupListRow row)
    {
        row.体系グループコード = CanonicalizeCode(row.体系グループコード);
        row.体系グループ名称 = row.体系グループ名称.Trim();
    }

    /// <summary>
    /// All seven editable fields are copied, but the SEQ is not, so the target row keeps its own
    /// identity.
    /// </summary>
    protected override void CopyEditableFields(PayrollSystemGroupListRow from, PayrollSystemGroupListRow to)
    {
        to.体系グループコード = from.体系グループコード;
        to.体系グループ名称 = from.体系グループ名称;
        to.締日 = from.締日;
        to.支払日 = from.支払日;
        to.支払月区分 = from.支払月区分;
        to.支払休日区分 = from.支払休日区分;
        to.月度表示 = from.月度表示;
    }

    // 検索は「体系グループコード」と「体系グループ名称」の2項目に横断し、
    // いずれかが該当すれば表示する。
    protected override IEnumerable<string> FilterTargets(PayrollSystemGroupListRow row)
        => new[] { row.体系グループコード, row.体系グループ名称 };

    // ---- ページ固有の surface ----------------------------------------------

    protected override async Task<IReadOnlyList<PayrollSystemGroupListRow>> FetchRowsAsync(GallenoSeq officeSeq)
    {
        // Each DTO becomes one list row, in the order the service returned them.
        var dtos = await SystemGroup.GetListAsync(officeSeq);
        return dtos.Select(PayrollSystemGroupListRow.FromDto).ToList();
    }

    protected override async Task<GallenoMasterSaveResult> SendSaveAsync(
        GallenoSeq officeSeq,
        IReadOnlyList<PayrollSystemGroupListRow> creates,
        IReadOnlyList<PayrollSystemGroupListRow> updates,
        IReadOnlyList<PayrollSystemGroupSeq> deletes)
    {
        // New rows go through FromNewRow and edited rows through FromExistingRow, while deletions
        // pass through as SEQ values unchanged.
        var result = await SystemGroup.SaveBatchAsync(
            officeSeq,
            creates.Select(PayrollSystemGroupBatchItem.FromNewRow).ToList(),
            updates.Select(PayrollSystemGroupBatchItem.FromExistingRow).ToList(),
            deletes);
        // All four counts, including Restored, are carried into the base class's result.
        return new GallenoMasterSaveResult(result.Created, result.Updated, result.Deleted, result.Restored);
    }

    protected override string EmptyExportMessage => "出力対象の体系グループがありません。";
    protected override string DeleteConfirmTarget => "体系グループ";

    // ---- 行構築 / 編集支援 ----------------------------------------------

    private PayrollSystemGroupListRow CreatePlaceholderRow() => new()
    {
        体系グループSEQ = PayrollSystemGroupSeq.Unset,
    };

    /// <summary>
    /// The new row starts with an Unset SEQ, which marks it as not yet saved, and a suggested code
    /// from SuggestNextCode.
    /// </summary>
    private PayrollSystemGroupListRow PrepareNewEdit()
    {
        // 新規は SEQ 未設定 + コードは 01 から最初の空き番号を提案。
        // 残りは既定コードを候補一覧から解決して埋める。
        var row = new PayrollSystemGroupListRow
        {
            体系グループSEQ = PayrollSystemGroupSeq.Unset,
            体系グループコード = SuggestNextCode()
        };
        // These five defaults ("01", "01", "1", "1", "0") are the same ones
        // ApplySystemGroupImportDefaults uses, so a change here needs the same change there.
        row.締日 = PayrollSystemGroupDefaults.Resolve(row.締日, "01", _closeDateCodes);
        row.支払日 = PayrollSystemGroupDefaults.Resolve(row.支払日, "01", _payDateCodes);
        row.支払月区分 = PayrollSystemGroupDefaults.Resolve(row.支払月区分, "1", _payMonthCodes);
        row.月度表示 = PayrollSystemGroupDefaults.Resolve(row.月度表示, "1", _monthDispCodes);
        row.支払休日区分 = PayrollSystemGroupDefaults.Resolve(row.支払休日区分, "0", _payHolidayCodes);
        return row;
    }

    /// <summary>
    /// Joins the seven editable fields with '|' and leaves out the SEQ, so code "01", name "A",
    /// close "01", pay "25", month "1", holiday "0", display "1" gives "01|A|01|25|1|0|1".
    /// </summary>
    private string RowSignature(PayrollSystemGroupListRow r) =>
        string.Join('|', r.体系グループコード, r.体系グループ名称, r.締日, r.支払日, r.支払月区分, r.支払休日区分, r.月度表示);

    /// <summary>
    /// The buffer's code is canonicalized in place before it is checked, so validation and any
    /// later save see the same form. Every error is collected rather than stopping at the first
    /// one.
    /// </summary>
    private Task<IReadOnlyList<NsInlineEditError>> ValidateRowAsync(PayrollSystemGroupListRow buffer, bool isNew)
    {
        buffer.体系グループコード = CanonicalizeCode(buffer.体系グループコード);

        var errors = new List<NsInlineEditError>();
        var codeErr = ValidateCode(buffer.体系グループコード);
        // Each error carries the item id of its column, and the code error uses CodeColumn
        // (PG0001).
        if (codeErr is not null) errors.Add(new NsInlineEditError(codeErr, CodeColumn));
        var nameErr = ValidateName(buffer.体系グループ名称);
        if (nameErr is not null) errors.Add(new NsInlineEditError(nameErr, "PG0002"));
        // The five selection fields are checked in this order with item ids PG0003 to PG0007.
        // Their errors follow the code and name errors in the returned list.
        foreach (var (value, label, itemId) in new (string Value, string Label, string ItemId)[]
        {
            (buffer.締日, "締日", "PG0003"),
            (buffer.支払日, "支払日", "PG0004"),
            (buffer.支払月区分, "支払月区分", "PG0005"),
            (buffer.月度表示, "月度表示", "PG0006"),
            (buffer.支払休日区分, "支払休日区分", "PG0007"),
        })
        {
            var err = ValidateRequiredSelection(value, label);
            if (err is not null) errors.Add(new NsInlineEditError(err, itemId));
        }
        // The work is synchronous, so an already completed task is returned.
        return Task.FromResult<IReadOnlyList<NsInlineEditError>>(errors);
    }

    /// <summary>
    /// Existing codes are canonicalized the same way the candidate will be, and only ActiveRows
    /// count. With active codes 01, 02 and 04, the loop returns "03". The "00" format makes 1 into
    /// "01" and 99 into "99".
    /// </summary>
    private string SuggestNextCode()
    {
        // 既存（active）コードと重ならない 01〜99 の最初の空き番号を提案する。
        var existing = ActiveRows
            .Select(r => CanonicalizeCode(r.体系グループコード))
            .ToHashSet(StringComparer.Ordinal);
        for (int n = 1; n <= 99; n++)
        {
            var candidate = n.ToString("00");
            if (!existing.Contains(candidate)) return candidate;
        }
        // 空き番号が無い場合は空（ユーザー入力必須）。
        return "";
    }

    // ---- エクスポート ----------------------------------------------------

    /// <summary>
    /// 指定行を <see cref="Lanletro.Shared.Export.ExportDefinition{TRow}"/> + <c>ExportWithFormatChoiceAsync</c> で出力。
    /// 列は 7 列（体系グループコード / 体系グループ名称 /
    /// 締日 / 支払日 / 支払月区分 / 月度表示 / 支払休日区分）。
    /// </summary>
    protected override async Task<bool> ExportSelectedAsync(IReadOnlyList<PayrollSystemGroupListRow> rows)
    {
        // The code fields are exported as raw codes, not as their display names from MasterCache.
        var def = new Lanletro.Shared.Export.ExportDefinition<PayrollSystemGroupListRow>()
            .AddColumn("体系グループコード", r => r.体系グループコード)
            .AddColumn("体系グループ名称", r => r.体系グループ名称)
            .AddColumn("締日", r => r.締日)
            .AddColumn("支払日", r => r.支払日)
            .AddColumn("支払月区分", r => r.支払月区分)
            .AddColumn("月度表示", r => r.月度表示)
            .AddColumn("支払休日区分", r => r.支払休日区分);
        // Returns whatever the export service reports, and passes "体系グループ一覧" as the third
        // argument.
        return await ExportService.ExportWithFormatChoiceAsync(rows, def, "体系グループ一覧");
    }

    // ---- インポート ---------------------------------------------------
    // 取込項目定義・照合キー・取込テーブル定義と、欠損時の既定適用をこのページで持つ。

    private static readonly List<ImportMasterField> ImportFields = ImportFieldRules.Bind(ValidateImportField,
    [
        new ImportMasterField
        {
            // The code is the only Required field and the only one with a KeyCanonicalizer, which
            // matches ImportKeyFieldIds. The other six fields are Recommended, and each kubun
            // field's KubunCodeKey is the same cache key read in OnInitializedAsync.
            Id = "体系グループコード", Label = "体系グループコード",
            BindingRequirement = ImportBindingRequirement.Required,
            KeyCanonicalizer = CanonicalizeCode,
        },
        new ImportMasterField
        {
            Id = "体系グループ名称", Label = "体系グループ名称",
            BindingRequirement = ImportBindingRequirement.Recommended,
        },
        new ImportMasterField
        {
            Id = "締日", Label = "締日", IsKubun = true, KubunCodeKey = "close_day",
            BindingRequirement = ImportBindingRequirement.Recommended,
        },
        new ImportMasterField
        {
            Id = "支払日", Label = "支払日", IsKubun = true, KubunCodeKey = "pay_date",
            BindingRequirement = ImportBindingRequirement.Recommended,
        },
        new ImportMasterField
        {
            Id = "支払月区分", Label = "支払月区分", IsKubun = true, KubunCodeKey = "pay_month_id",
            BindingRequirement = ImportBindingRequirement.Recommended,
        },
        new ImportMasterField
        {
            Id = "月度表示", Label = "月度表示", IsKubun = true, KubunCodeKey = "pay_mm_disp_id",
            BindingRequirement = ImportBindingRequirement.Recommended,
        },
        new ImportMasterField
        {
            Id = "支払休日区分", Label = "支払休日区分", IsKubun = true, KubunCodeKey = "pay_holiday_id",
            BindingRequirement = ImportBindingRequirement.Recommended,
        },
    ]);

    // 照合キーは体系グループコード単独。
    private static readonly IReadOnlyList<string> ImportKeyFieldIds = ["体系グループコード"];

    /// <summary>
    /// The table name "体系グループ" must match the key used to read BindPerTable, ChoicesPerTable and
    /// LinkPerTable in HandleImportConfirmedAsync.
    /// </summary>
    private static readonly List<ImportMasterTable> MasterTables =
    [
        new ImportMasterTable("体系グループ", "体系グループ", ImportFields),
    ];

    // 重複判定用の既存キー（体系グループコード）。
    private IReadOnlySet<string> ExistingImportKeys() =>
        ImportRowClassifier.BuildExistingKeys(ImportFields, ImportKeyFieldIds, Rows,
            new Func<PayrollSystemGroupListRow, string>[] { r => r.体系グループコード });

    /// <summary>
    /// インポートボタン押下。取込ダイアログ（列バインド → 検証 → 取込）を開く。
    /// </summary>
    protected override async Task OpenImportModalAsync()
    {
        // With no office selected the dialog is never opened.
        if (EffectiveSeq is null)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }
        // The same bridge instance is passed as OnCancel and as the CloseGuard parameter, so
        // cancelling from the modal's close button goes through the dialog's guard.
        var closeGuard = new NsModalDelegationBridge();
        // ExistingImportKeys is evaluated here, when the dialog opens, from Rows rather than
        // ActiveRows.
        await NsModal.ShowAsync<ImportMappingDialog>(
            new NsModalOptions
            {
                Title = "インポート — 体系グループ",
                ShowCloseButton = true,
                DialogFullCreated = true,
                ShowFooter = false,
                Width = "90vw",
                Height = "90vh",
                Icon = IconKey.Import,
                OnCancel = closeGuard.RequestCancelAsync,
            },
            new Dictionary<string, object>
            {
                ["CloseGuard"] = closeGuard,
                ["MasterTables"] = MasterTables,
                ["KeyFieldIds"] = ImportKeyFieldIds,
                ["ExistingKeys"] = ExistingImportKeys(),
                ["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleImportConfirmedAsync),
            });
    }

    /// <summary>確認済みファイルの取込 + 一覧リロード。失敗時はグリッド状態を保つ。</summary>
    private async Task HandleImportConfirmedAsync(ImportConfirmedArgs args)
    {
        // Checked again because this callback runs after the dialog was opened, and it needs
        // EffectiveSeq to call ImportAsync.
        if (EffectiveSeq is null)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }
        try
        {
            // Mapping errors are collected here and later merged with the row validator's errors.
            var columnErrors = new List<ImportError>();
            var items = ImportMapper.Map<PayrollSystemGroupImportRowDto>(args.FileData, args.BindPerTable["体系グループ"],
                args.ChoicesPerTable.GetValueOrDefault("体系グループ"),
                args.LinkPerTable.GetValueOrDefault("体系グループ"), columnErrors);
            // コードは検証前に正規化する。
            foreach (var dto in items)
                if (!string.IsNullOrEmpty(dto.体系グループコード))
                    dto.体系グループコード = CanonicalizeCode(dto.体系グループコード);
            // Defaults are filled after code canonicalization and before validation, so the
            // validator sees the resolved kubun values.
            ApplySystemGroupImportDefaults(items,
                _closeDateCodes, _payDateCodes, _payMonthCodes, _monthDispCodes, _payHolidayCodes);
            // The bound field ids go to both the validator and ImportAsync.
            var boundFieldIds = args.BindPerTable["体系グループ"].Keys.ToHashSet(StringComparer.Ordinal);
            // OrderBy is stable, so within one row, mapping errors stay ahead of validator errors.
            var validationErrors = columnErrors
                .Concat(ImportRowValidator.Validate(ImportFields, items,
                    args.FileData.DataRowNumbers(), boundFieldIds))
                .OrderBy(e => e.Row)
                .ToList();
            // Any single error stops the whole import, and nothing is sent to the service.
            if (validationErrors.Count > 0)
            {
                // 検証エラーを報告し、一覧を表示する。
                args.ReportValidationFailed(validationErrors);
                await MsgBoxPresets.ShowImportValidationErrorsAsync(
                    MsgBox, validationErrors, Logger, "Galleno.Nsa001.SystemGroupImport");
                return;
            }
            // EffectiveSeq.Value unwraps the nullable, and the second .Value takes the office
            // SEQ's inner value.
            var result = await SystemGroup.ImportAsync(items, EffectiveSeq.Value.Value,
                default, [.. boundFieldIds]);
            // LoadAsync is passed in so the list is reloaded before the result is reported.
            await ImportNotifier.ReloadAndNotifyAsync(result, LoadAsync, Snackbar, MsgBox, Logger, "Galleno.Nsa001.SystemGroupImport", "体系グループ",
                args.FileData.DataRowNumbers());
        }
        catch (Exception ex)
        {
            // 想定外の失敗は汎用文言で通知する。
            SnackbarPresets.ErrorImportFailed(Snackbar, ex);
        }
    }

    /// <summary>取込行の各区分を既定コードと候補一覧から解決する。</summary>
    private static void ApplySystemGroupImportDefaults(
        IReadOnlyList<PayrollSystemGroupImportRowDto> rows,
        IReadOnlyList<string> closeDateCodes,
        IReadOnlyList<string> payDateCodes,
        IReadOnlyList<string> payMonthCodes,
        IReadOnlyList<string> monthDispCodes,
        IReadOnlyList<string> payHolidayCodes)
    {
        // Rows are changed in place, and the method is static, so it depends only on the lists
        // passed in.
        foreach (var row in rows)
        {
            row.締日 = PayrollSystemGroupDefaults.Resolve(row.締日, "01", closeDateCodes);
            row.支払日 = PayrollSystemGroupDefaults.Resolve(row.支払日, "01", payDateCodes);
            row.支払月区分 = PayrollSystemGroupDefaults.Resolve(row.支払月区分, "1", payMonthCodes);
            row.月度表示 = PayrollSystemGroupDefaults.Resolve(row.月度表示, "1", monthDispCodes);
            row.支払休日区分 = PayrollSystemGroupDefaults.Resolve(row.支払休日区分, "0", payHolidayCodes);
        }
    }
}
