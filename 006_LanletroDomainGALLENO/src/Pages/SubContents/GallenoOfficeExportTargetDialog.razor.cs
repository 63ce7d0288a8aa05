/*
 * Lets the user pick column groups and exports the selected offices in one of two ways. If the
 * labour-insurance box is unchecked, it exports a single file through ExportService with a format
 * choice. If that box is checked, it writes a CSV folder: one office-info CSV plus one
 * labour-insurance CSV per office, with union, bank and account codes looked up from the SEQ
 * values on each row. Both paths first check CanExport and hold _isBusy while they run. On success
 * they notify the parent through OnExported and then close the dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.GALLENO.Services.TransBank;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Export;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;
using System.Collections.Generic;

namespace Lanletro.Domain.GALLENO.Pages.SubContents
{
    /// <summary> 事業所一覧の「委託先にエクスポート」ダイアログ。出力対象の選択を行い、実行する。 </summary>
    public partial class GallenoOfficeExportTargetDialog : ComponentBase
    {
        /// <summary>
        /// The cascaded dialog instance, closed by Cancel or after a successful export.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
        /// <summary>
        /// Optional loading overlay, called with ?. so the dialog also works when no cascade is
        /// present.
        /// </summary>
        [CascadingParameter] private IModalLoadingController? ModalLoadingCascade { get; set; }

        /// <summary>
        /// Columns are not exported as a whole; only those whose ItemId falls in a checked group
        /// are kept.
        /// </summary>
        [Parameter, EditorRequired] public IReadOnlyList<NsGridColumn<OfficeDto>> Columns { get; set; } = default!;
        /// <summary>
        /// The rows to export; an empty list keeps CanExport false.
        /// </summary>
        [Parameter, EditorRequired] public IReadOnlyList<OfficeDto> SelectedItems { get; set; } = default!;
        /// <summary>
        /// Display order passed to NsGridColumnOrder.Apply, so exported columns follow the grid's
        /// current order.
        /// </summary>
        [Parameter] public IReadOnlyList<string> Order { get; set; } = Array.Empty<string>();
        /// <summary>
        /// Raised only after a completed export, before the dialog closes; cancelling or aborting
        /// never raises it.
        /// </summary>
        [Parameter] public EventCallback OnExported { get; set; }
        /// <summary> 出力ファイルのベース名（日付・拡張子は自動付加）。JgyのHTMLから `FileName="..."` で渡す。 </summary>
        [Parameter] public string FileName { get; set; } = "事業所マスタ";

        [Inject] private IExportService ExportService { get; set; } = default!;
        [Inject] private IFolderExportService FolderExportService { get; set; } = default!;
        [Inject] private IOfficeService OfficeService { get; set; } = default!;
        [Inject] private ITransBankService TransBankService { get; set; } = default!;
        [Inject] private ISnackbarService Snackbar { get; set; } = default!;

        /// <summary>
        /// Builds an inclusive range of zero-padded IDs, e.g. OfIds(36, 40) yields OF0036, OF0037,
        /// OF0038, OF0039, OF0040 (five IDs).
        /// </summary>
        private static IEnumerable<string> OfIds(int from, int to)
            => Enumerable.Range(from, to - from + 1).Select(i => $"OF{i:D4}");

        /// <summary> 事業所コード(1-35)+許認可事業所(41)+外国人...(87) </summary>
        private static readonly HashSet<string> BasicIds = Enumerable.Concat(OfIds(1, 35), ["OF0041", "OF0087"]).ToHashSet();

        /// <summary> 給与情報(36-40)+従業員数(42) </summary>
        private static readonly HashSet<string> PayrollIds = Enumerable.Concat(OfIds(36, 40), ["OF0042"]).ToHashSet();

        /// <summary> 有給情報 OF0043-OF0054 </summary>
        private static readonly HashSet<string> PaidIds = OfIds(43, 54).ToHashSet();

        /// <summary> 社会保険 OF0055-OF0083 </summary>
        private static readonly HashSet<string> ShahoIds = OfIds(55, 83).ToHashSet();

        /// <summary> 労保設定情報 OF0084-OF0086 </summary>
        private static readonly HashSet<string> RouhoSettingIds = OfIds(84, 86).ToHashSet();

        /// <summary> 契約情報 OF0088 </summary>
        private static readonly HashSet<string> ContractIds = ["OF0088"];

        /// <summary>
        /// The six office-info flags start checked and are driven together by ToggleOfficeInfo;
        /// _expRouho starts unchecked, sits outside that group and only picks the folder path.
        /// </summary>
        private bool _expBasic = true, _expPayroll = true, _expPaid = true, _expShaho = true, _expContract = true, _expRouhoSetting = true, _expRouho;
        /// <summary>
        /// Set for the whole run of either export so that CanExport turns false and a second click
        /// cannot start another run.
        /// </summary>
        private bool _isBusy;

        /// <summary> 事業所情報（6種独立）が全部チェックされているか → 親チェックボックス連動。 </summary>
        private bool AllOfficeInfoChecked => _expBasic && _expPayroll && _expPaid && _expShaho && _expContract && _expRouhoSetting;

        /// <summary> 親チェックボックス → 子6個を一括切替えする。 </summary>
        private void ToggleOfficeInfo(bool value) => _expBasic = _expPayroll = _expPaid = _expShaho = _expContract = _expRouhoSetting = value;

        /// <summary> 事業所情報（6種独立）のいずれかがチェックされているか。 </summary>
        private bool AnyOfficeInfoChecked => _expBasic || _expPayroll || _expPaid || _expShaho || _expContract || _expRouhoSetting;

        /// <summary>
        /// Export needs no run in progress, at least one selected office, and at least one group or
        /// the labour-insurance box; both execute methods check this again on entry.
        /// </summary>
        private bool CanExport => !_isBusy && SelectedItems.Count > 0 && (AnyOfficeInfoChecked || _expRouho);

        /// <summary>
        /// Unions the ID sets of the checked groups; the sets do not overlap, e.g. only paid leave
        /// plus contract gives 12 + 1 = 13 IDs.
        /// </summary>
        private HashSet<string> SelectedColumnIds()
        {
            var ids = new HashSet<string>();
            if (_expBasic) ids.UnionWith(BasicIds);
            if (_expPayroll) ids.UnionWith(PayrollIds);
            if (_expPaid) ids.UnionWith(PaidIds);
            if (_expShaho) ids.UnionWith(ShahoIds);
            if (_expContract) ids.UnionWith(ContractIds);
            if (_expRouhoSetting) ids.UnionWith(RouhoSettingIds);
            return ids;
        }

        /// <summary>
        /// Applies the display order first and then filters, so the output keeps grid order;
        /// returns null when no column matches, such as when all groups are unchecked or Columns
        /// lacks those IDs.
        /// </summary>
        private ExportDefinition<OfficeDto>? BuildOfficeInfoDefinition()
        {
            var ids = SelectedColumnIds();
            var cols = NsGridColumnOrder.Apply(Columns, Order).Where(c => ids.Contains(c.ItemId)).ToList();
            if (cols.Count == 0) return null;
            return GridColumnExportProjection.FromColumns(cols);
        }

        /// <summary>
        /// Closes without raising OnExported.
        /// </summary>
        private void Cancel() => MudDialog.Close();

        /// <summary> 労働保険がチェックされている場合はフォルダエクスポート、そうでなければ単一ファイルエクスポート。 </summary>
        private Task ExecuteAsync() => _expRouho ? ExecuteFolderExportAsync() : ExecuteSingleFileExportAsync();

        /// <summary> 単一ファイルエクスポート（事業所情報のみ）。 </summary>
        private async Task ExecuteSingleFileExportAsync()
        {
            // Guards against a call while busy or with nothing to export.
            if (!CanExport) return;
            _isBusy = true;
            try
            {
                var definition = BuildOfficeInfoDefinition();
                // An empty definition aborts with a warning; the finally block still clears
                // _isBusy.
                if (definition is null) { Snackbar.Warning("エクスポート対象の列が見つかりませんでした"); return; }

                // A false result (e.g. the format choice was dismissed) returns and leaves the
                // dialog open so the user can try again.
                var completed = await ExportService.ExportWithFormatChoiceAsync(SelectedItems, definition, FileName);
                if (!completed) return;

                // Success: notify the user, let the parent react, then close.
                SnackbarPresets.ExportCompleted(Snackbar);
                await OnExported.InvokeAsync();
                MudDialog.Close();
            }
            finally { _isBusy = false; }
        }

        /// <summary> 労働保険情報の CSV 列定義（事業所単位 CSV 用）。 </summary>
        private static ExportDefinition<RouhoExportRow> BuildRouhoDefinition()
        {
            // Column order here is the CSV column order. Text values are trimmed and dates are
            // written as yyyy/MM/dd. Location and bank codes go through their validation
            // canonicalizers, and the resolved union and account codes are written as they are.
            var def = new ExportDefinition<RouhoExportRow>();
            def.AddColumn(OfficeRouhoFields.事業所コード.Display, r => r.事業所コード?.Trim());
            def.AddColumn(OfficeRouhoFields.事業所労保コード.Display, r => r.Entry.事業所労保コード?.Trim());
            def.AddColumn(OfficeRouhoFields.労働保険名称.Display, r => r.Entry.労働保険名称?.Trim());
            def.AddColumn(OfficeRouhoFields.事業場コード.Display, r => LocationValidation.CanonicalizeCode(r.Entry.事業場コード));
            def.AddColumn(OfficeRouhoFields.労保番号1.Display, r => r.Entry.労保番号1?.Trim());
            def.AddColumn(OfficeRouhoFields.労保番号2.Display, r => r.Entry.労保番号2?.Trim());
            def.AddColumn(OfficeRouhoFields.労保番号3.Display, r => r.Entry.労保番号3?.Trim());
            def.AddColumn(OfficeRouhoFields.労保番号4.Display, r => r.Entry.労保番号4?.Trim());
            def.AddColumn(OfficeRouhoFields.労保枝番号.Display, r => r.Entry.労保枝番号?.Trim());
            def.AddColumn(OfficeRouhoFields.労保末尾番号.Display, r => r.Entry.労保末尾番号?.Trim());
            def.AddColumn(OfficeRouhoFields.労保関係成立区分.Display, r => r.Entry.労保関係成立区分?.Trim());
            def.AddColumn(OfficeRouhoFields.労保関係成立年月日.Display,
                r => r.Entry.労保関係成立年月日?.ToString("yyyy/MM/dd"));
            def.AddColumn(OfficeRouhoFields.労保関係適用区分.Display, r => r.Entry.労保関係適用区分?.Trim());
            def.AddColumn(OfficeRouhoFields.労保関係計算区分.Display, r => r.Entry.労保関係計算区分?.Trim());
            def.AddColumn(OfficeRouhoFields.労保関係消滅年月日.Display,
                r => r.Entry.労保関係消滅年月日?.ToString("yyyy/MM/dd"));
            def.AddColumn(OfficeRouhoFields.労保関係消滅理由.Display, r => r.Entry.労保関係消滅理由?.Trim());
            def.AddColumn(OfficeRouhoFields.労保保険料支払区分.Display, r => r.Entry.労保保険料支払区分?.Trim());
            def.AddColumn(OfficeRouhoFields.労保担当者氏名.Display, r => r.Entry.労保担当者氏名?.Trim());
            def.AddColumn(OfficeRouhoFields.事務組合コード.Display, r => r.事務組合コード);
            def.AddColumn(OfficeRouhoFields.取引銀行コード.Display, r => TransBankValidation.CanonicalizeCode(r.取引銀行コード));
            def.AddColumn(OfficeRouhoFields.事務組合銀行コード.Display, r => r.事務組合銀行コード);
            def.AddColumn(OfficeRouhoFields.雇保事業所番号1.Display, r => r.Entry.雇保事業所番号1?.Trim());
            def.AddColumn(OfficeRouhoFields.雇保事業所番号2.Display, r => r.Entry.雇保事業所番号2?.Trim());
            def.AddColumn(OfficeRouhoFields.雇保事業所番号3.Display, r => r.Entry.雇保事業所番号3?.Trim());
            def.AddColumn(OfficeRouhoFields.雇保区分.Display, r => r.Entry.雇保区分?.Trim());
            def.AddColumn(OfficeRouhoFields.安定所コード.Display, r => r.Entry.安定所コード?.Trim());
            def.AddColumn(OfficeRouhoFields.監督署コード.Display, r => r.Entry.監督署コード?.Trim());
            def.AddColumn(OfficeRouhoFields.事業概要.Display, r => r.Entry.事業概要?.Trim());
            def.AddColumn(OfficeRouhoFields.事業種類コード.Display, r => r.Entry.事業種類コード?.Trim());
            def.AddColumn(OfficeRouhoFields.事業種類細目コード.Display, r => r.Entry.事業種類細目コード?.Trim());
            return def;
        }

        /// <summary> フォルダエクスポート: 各事業所の各労保行ごとに産出するフラット CSV 行。 </summary>
        private sealed record RouhoExportRow(
            string 事業所コード,
            OfficeRouhoEntry Entry,
            string? 事務組合コード,
            string? 取引銀行コード,
            string? 事務組合銀行コード);

        /// <summary>
        /// フォルダエクスポート: 日付フォルダへ事業所情報を 1 つの CSV に、各事業所の労働保険情報を事業所フォルダ内の CSV に出力する。
        /// 事務組合コード・取引銀行コード・事務組合口座コードは、各労保行に付随する SEQ から照合する。
        /// </summary>
        private async Task ExecuteFolderExportAsync()
        {
            // Same guard as the single-file path.
            if (!CanExport) return;
            _isBusy = true;
            try
            {
                // A null folder means the user backed out; this returns before the overlay is
                // shown, and the finally block's Hide is then harmless.
                var dateFolder = await FolderExportService.PrepareFolderAsync("事業所情報", "エクスポート先フォルダを選択");
                if (dateFolder is null) return;

                // The overlay covers all remaining lookups and the final write.
                ModalLoadingCascade?.Show("エクスポート中...");
                var entries = new List<ExportFileEntry>();

                // 事業所情報: 6種チェックを統合し、表示順に列を並べた1つの定義で1つのCSVを出力する。
                if (AnyOfficeInfoChecked)
                {
                    // With office info checked but no matching columns, the whole export stops
                    // with a warning, including the labour-insurance files.
                    var officeInfoDefinition = BuildOfficeInfoDefinition();
                    if (officeInfoDefinition is null) { Snackbar.Warning("エクスポート対象の列が見つかりませんでした"); return; }
                    entries.Add(ExportFileEntry.Of(
                        "事業所情報.csv",
                        SelectedItems,
                        officeInfoDefinition));
                }

                // コード⇔SEQ 照合: 事務組合コード選択肢は SEQ 付きで 1 回取得。
                var codeOptions = await OfficeService.GetJimuUnionOptionsAsync();
                // Maps union SEQ to code once for all offices; options without a code are dropped,
                // and a duplicate SEQ would make ToDictionary throw.
                var jimuUnionCodeBySeq = codeOptions.Where(o => o.コード != null)
                    .ToDictionary(o => o.SEQ, o => o.コード!);
                // Keyed by union code, so each union's accounts are fetched at most once across
                // all offices.
                var jimuBankCodeCache = new Dictionary<string, Dictionary<JimuUnionBankSeq, string?>>();

                // 指定した事務組合の取引口座一覧を、口座銀行SEQ→口座コードのマップで返す。同一事務組合はキャッシュする。
                async Task<Dictionary<JimuUnionBankSeq, string?>> GetJimuUnionBankMapAsync(string jimuUnionCode)
                {
                    // A cache hit skips the service call.
                    if (jimuBankCodeCache.TryGetValue(jimuUnionCode, out var cached)) return cached;
                    var accounts = await OfficeService.GetJimuUnionBankAccountsAsync(jimuUnionCode);
                    // Accounts without a code are dropped; the map is keyed by account SEQ.
                    var map = accounts.Where(a => a.事務組合口座コード != null)
                        .ToDictionary(a => a.事務組合口座SEQ, a => a.事務組合口座コード);
                    jimuBankCodeCache[jimuUnionCode] = map;
                    return map;
                }

                // Built once and shared by every office's file.
                var rouhoDefinition = BuildRouhoDefinition();
                foreach (var office in SelectedItems)
                {
                    // Folder name is code_name with invalid file-name characters replaced, e.g.
                    // "0001_A/B" becomes "0001_A_B".
                    var officeFolder = SanitizeForPath($"{office.事業所コード}_{office.事業所名称}");
                    // Offices are processed one after another: two calls each, plus account
                    // lookups for unions not yet cached.
                    var detail = await OfficeService.GetDetailAsync(office.事業所SEQ);
                    var transBanks = await TransBankService.GetListAsync(office.事業所SEQ);
                    // Per-office bank SEQ to code map; a duplicate SEQ would throw.
                    var transBankCodeBySeq = transBanks.ToDictionary(t => t.取引銀行SEQ, t => t.取引銀行コード);

                    var rows = new List<RouhoExportRow>();
                    // One output row per labour-insurance entry; an office with no entries still
                    // adds a file entry with zero rows.
                    foreach (var entry in detail.RouhoList)
                    {
                        // An unset SEQ or one with no match yields a null code rather than an
                        // error.
                        var jimuUnionCode = !entry.事務組合SEQ.IsUnset()
                            && jimuUnionCodeBySeq.TryGetValue(entry.事務組合SEQ, out var juCode) ? juCode : null;
                        var transBankCode = !entry.取引銀行SEQ.IsUnset()
                            && transBankCodeBySeq.TryGetValue(entry.取引銀行SEQ, out var tbCode) ? tbCode : null;

                        string? accountCode = null;
                        // Accounts are fetched by union code, so the account code is resolved only
                        // when the union code itself was found.
                        if (!entry.事務組合銀行SEQ.IsUnset() && jimuUnionCode is not null)
                        {
                            var bankMap = await GetJimuUnionBankMapAsync(jimuUnionCode);
                            // On a miss, TryGetValue leaves accountCode null.
                            bankMap.TryGetValue(entry.事務組合銀行SEQ, out accountCode);
                        }

                        rows.Add(new RouhoExportRow(office.事業所コード, entry, jimuUnionCode, transBankCode, accountCode));
                    }

                    // The slash places the file inside the office's subfolder under the date
                    // folder.
                    entries.Add(ExportFileEntry.Of(
                        $"{officeFolder}/労働保険情報.CSV",
                        rows,
                        rouhoDefinition));
                }

                // All entries are written in one call, so no file is written until every lookup
                // above has succeeded.
                await FolderExportService.WriteAsync(dateFolder, entries, ExportFormat.Csv);

                SnackbarPresets.ExportCompleted(Snackbar);
                await OnExported.InvokeAsync();
                MudDialog.Close();
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions, so the overlay never
                // stays on screen.
                ModalLoadingCascade?.Hide();
                _isBusy = false;
            }
        }

        /// <summary>
        /// Replaces each character that Path.GetInvalidFileNameChars reports with an underscore;
        /// other characters are kept.
        /// </summary>
        private static string SanitizeForPath(string s)
        {
            foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s;
        }
    }
}
