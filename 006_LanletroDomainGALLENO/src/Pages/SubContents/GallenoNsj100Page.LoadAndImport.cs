/*
 * Loads the office maintenance list and imports office data from a file split over four tables
 * (basic, setting, social insurance and labour insurance). LoadAsync starts three fetches together
 * and waits for the master cache. It then builds dropdowns and lookup maps before filtering the
 * list. The import handler maps every table from the same file, normalises and reverts display
 * values, and collects all validation errors into one list sorted by row. Only when that list is
 * empty does it send the rows in aligned blocks, then reloads, reports the outcome and carries the
 * selected office over.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Messages;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Context;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Messages;                    // MsgBoxPresets（エラーログ付きバリデーションダイアログ）

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// Lanletro.Domain.GALLENO.Pages.SubContents.GallenoNsj100Page。事業所情報保守（NSJ100）。
/// </summary>
public partial class GallenoNsj100Page : ComponentBase, IAsyncDisposable
{
    // --- データ読み込み ---

    private async Task LoadAsync()
    {
        // _loading is cleared in the finally, so a failing fetch still ends the loading state;
        // exceptions are not caught here and reach the caller.
        _loading = true;
        try
        {
            // 基本データを並列取得してフェッチ時間を短縮する。
            var taskOffices = OfficeService.GetListAsync();
            var taskClosingDays = PayrollSystemGroupService.GetClosingDaysAsync();
            var taskCalcClassifications = OfficeService.GetCalcClassificationsAsync();

            await MasterCache.EnsureWarmedAsync();

            // Dropdown options are built after the cache is warmed and before any fetched data is
            // used.
            BuildDropdownOptions();

            var offices = await taskOffices;
            _allOffices = offices.ToList();

            var closingDays = await taskClosingDays;
            BuildClosingDayMap(closingDays);

            var calcClasses = await taskCalcClassifications;
            BuildCalcClassMap(calcClasses);

            // Filtering runs only after _allOffices and both maps are filled, and the cursor is
            // requested once the filtered list exists.
            ApplyFilter();
            _cursor?.RequestInitialCursor();
        }
        finally
        {
            _loading = false;
        }
    }
    /// <summary>
    /// 事業所情報（基本・給与・社保・労保の 4 表）の取込確定：変換・正規化・検証のうえ、ブロック単位で取込んで再読込・通知する。
    /// </summary>
    private async Task HandleOfficeImportConfirmedAsync(ImportConfirmedArgs args)
    {
        // Any exception here, including a missing table key in BindPerTable or a failure while
        // sending or reloading, ends in the single error snackbar at the bottom.
        try
        {
            // All four mappings append to this one list, so mapping errors from every table are
            // reported together.
            var validationErrors = new List<ImportError>();
            // BindPerTable is indexed directly and needs an entry for each of the four keys, while
            // choices and links fall back to null for a table that has none.
            var rows = ImportMapper.Map<OfficeImportRowDto>(
                args.FileData,
                args.BindPerTable[OfficeBasicTableKey],
                args.ChoicesPerTable.GetValueOrDefault(OfficeBasicTableKey),
                args.LinkPerTable.GetValueOrDefault(OfficeBasicTableKey),
                validationErrors);

            var settingRows = ImportMapper.Map<OfficeSettingImportRowDto>(
                args.FileData,
                args.BindPerTable[OfficeSettingTableKey],
                args.ChoicesPerTable.GetValueOrDefault(OfficeSettingTableKey),
                args.LinkPerTable.GetValueOrDefault(OfficeSettingTableKey),
                validationErrors);

            var syahoRows = ImportMapper.Map<OfficeSyahoImportRowDto>(
                args.FileData,
                args.BindPerTable[OfficeSyahoTableKey],
                args.ChoicesPerTable.GetValueOrDefault(OfficeSyahoTableKey),
                args.LinkPerTable.GetValueOrDefault(OfficeSyahoTableKey),
                validationErrors);

            var routouRows = ImportMapper.Map<OfficeRouhoSettingImportRowDto>(
                args.FileData,
                args.BindPerTable[OfficeRouhoSettingTableKey],
                args.ChoicesPerTable.GetValueOrDefault(OfficeRouhoSettingTableKey),
                args.LinkPerTable.GetValueOrDefault(OfficeRouhoSettingTableKey),
                validationErrors);

            // The cache must be warm here because the tax name index below reads
            // MasterCache.TaxMap.
            await MasterCache.EnsureWarmedAsync();

            var basicBind = args.BindPerTable[OfficeBasicTableKey];
            var settingBind = args.BindPerTable[OfficeSettingTableKey];
            var syahoBind = args.BindPerTable[OfficeSyahoTableKey];
            var routouBind = args.BindPerTable[OfficeRouhoSettingTableKey];

            // Each set holds the bound column names of one table, compared ordinally, and is used
            // by normalisation, validation and the import call.
            var basicColumns = basicBind.Keys.ToHashSet(StringComparer.Ordinal);
            var settingColumns = settingBind.Keys.ToHashSet(StringComparer.Ordinal);
            var syahoColumns = syahoBind.Keys.ToHashSet(StringComparer.Ordinal);
            var routouColumns = routouBind.Keys.ToHashSet(StringComparer.Ordinal);
            var officeLabels = OfficeVisibilityLabels.FromCodeName(CodeName);

            foreach (var row in rows)
            {
                OfficeVisibilityNormalizer.ApplyImportBasic(row, basicColumns, officeLabels);
            }

            // Setting and social insurance rows are paired by index, and a setting row gets null
            // when there are fewer social insurance rows. This pass sees those rows before
            // ApplyImportSyaho below runs on them.
            for (var i = 0; i < settingRows.Count; i++)
            {
                OfficeVisibilityNormalizer.ApplyImportSetting(
                    settingRows[i],
                    settingColumns,
                    officeLabels,
                    i < syahoRows.Count ? syahoRows[i] : null,
                    syahoColumns);
            }

            foreach (var syaho in syahoRows)
            {
                OfficeVisibilityNormalizer.ApplyImportSyaho(syaho, syahoColumns, officeLabels);
            }

            // Starts as a copy of the mapping errors, so later additions leave validationErrors
            // unchanged.
            var fieldErrors = new List<ImportError>(validationErrors);
            var rowNumbers = args.FileData.DataRowNumbers();
            var taxIndex = OfficeImportDisplayValueReverter.BuildTaxNameIndex(MasterCache.TaxMap);
            ImportValueNormalizer.Apply(OfficeImportFields, rows);
            foreach (var row in rows)
            {
                OfficeImportDisplayValueReverter.RevertRow(row);
            }

            // Setting rows are reverted with the tax name index and their file row number, and a
            // value that cannot be reverted adds an error to fieldErrors.
            for (var i = 0; i < settingRows.Count; i++)
            {
                OfficeImportDisplayValueReverter.RevertRow(
                    settingRows[i],
                    taxIndex,
                    ImportRowNumbers.At(rowNumbers, i),
                    fieldErrors);
            }

            fieldErrors.AddRange(ValidateOfficeImportRows(rows, rowNumbers, basicColumns));
            fieldErrors.AddRange(ValidateOfficeSettingImportRows(settingRows, rowNumbers, settingColumns));
            fieldErrors.AddRange(ImportRowValidator.Validate(
                OfficeSyahoImportFields, syahoRows, rowNumbers, syahoColumns));
            fieldErrors.AddRange(ImportRowValidator.Validate(
                OfficeRouhoSettingImportFields, routouRows, rowNumbers, routouColumns));
            // OrderBy is stable, so errors on the same row keep the order in which they were
            // added.
            fieldErrors = [.. fieldErrors.OrderBy(e => e.Row)];

            // If there is any error, nothing is sent: the failure is reported back through args
            // and the errors are shown in a dialog.
            if (fieldErrors.Count > 0)
            {
                args.ReportValidationFailed(fieldErrors);
                await MsgBoxPresets.ShowImportValidationErrorsAsync(MsgBox, fieldErrors, Logger,
                    "Galleno.Nsj100.OfficeImport");
            }
            else
            {
                // In skip mode the import is refused if any code in the file already exists in the
                // loaded office list, before any block is sent.
                if (_officeImportDuplicateHandling == DuplicateHandling.Skip)
                {
                    var existing = OfficeImportBlocks.ExistingCodesIn(
                        rows.Select(r => r.事業所コード),
                        _allOffices.Select(o => o.事業所コード));
                    if (existing.Count > 0)
                    {
                        SnackbarPresets.ErrorImportFailed(Snackbar, GallenoMsgText.OfficeImportExistingCodes(existing));
                        return;
                    }
                }

                var accumulated = new MasterImportResult();
                // interruption keeps the exception that stopped sending, and sent counts the rows
                // covered by blocks that completed.
                Exception? interruption = null;
                var sent = 0;

                // CHG_IMPORT_PROGRESS_BAR_V2_20260706：分割送信。
                await ShowImportProgress(0, rows.Count);
                try
                {
                    // Each block slices all four tables with the same start and length, so rows
                    // stay aligned by index across the tables.
                    foreach (var (start, length) in OfficeImportBlocks.Plan(rows.Count, OfficeImportBlockRows))
                    {
                        var result = await OfficeService.ImportOfficeAsync(
                            OfficeImportBlocks.Slice(rows, start, length),
                            OfficeImportBlocks.Slice(settingRows, start, length),
                            OfficeImportBlocks.Slice(syahoRows, start, length),
                            OfficeImportBlocks.Slice(routouRows, start, length),
                            _officeImportDuplicateHandling,
                            [.. basicColumns],
                            [.. settingColumns],
                            [.. syahoColumns],
                            [.. routouColumns]);

                        // Block results are merged using the block's start offset, so row
                        // positions refer to the whole file.
                        OfficeImportBlocks.Accumulate(accumulated, result, start);
                        // For example, a block with start 200 and length 50 sets sent to 250 once
                        // it succeeds; a failing block leaves sent at its start.
                        sent = start + length;
                        await ShowImportProgress(sent, rows.Count);
                    }
                }
                catch (Exception ex)
                {
                    interruption = ex;
                    // The exception is logged and kept rather than rethrown, so the blocks already
                    // saved are still reloaded and reported.
                    Logger.LogError(ex, "事業所情報の分割取込が中断 Sent={Sent} Total={Total}", sent, rows.Count);
                }
                finally
                {
                    // The progress display is hidden whether sending completes or stops.
                    await HideImportProgress();
                }

                // 部分成功（A4 パターン A）: 成功分のリロードと確認 → 中断報告の順で見せる。
                if (interruption is null)
                {
                    // LoadAsync is passed as the reload step, so the list, the maps and the filter
                    // are rebuilt before the result is shown.
                    await ImportNotifier.ReloadAndNotifyAsync(accumulated, LoadAsync,
                        Snackbar, MsgBox, Logger, "Galleno.Nsj100.OfficeImport", "事業所", rowNumbers);
                }
                else
                {
                    // The saved part is reloaded first. The interruption dialog then shows the
                    // sent count, the total and the failed count, and includes the server message
                    // only for an ApiUserFacingException.
                    await ReloadOfficeListAsync();
                    await MsgBoxPresets.ShowImportInterruptedAsync(
                        MsgBox, Logger, "Galleno.Nsj100.OfficeImport",
                        sent, rows.Count, accumulated.Failed,
                        (interruption as ApiUserFacingException)?.Message);
                }

                // 保存後のドロップダウン選択を作業領域に引き継ぐ（インポート）。
                var selRow = SelectedOfficeRowAfterReload();
                // Runs after the reload on either path, so the selection reflects the refreshed
                // list; all three values are null when no row comes back.
                SelectedOfficeSync.ApplySavedOffice(
                    SelectedGallenoSeq,
                    selRow?.事業所SEQ.Value,
                    selRow?.事業所コード,
                    selRow?.事業所名称);
            }
        }
        catch (Exception ex)
        {
            SnackbarPresets.ErrorImportFailed(Snackbar, ex);
        }
    }
}
