/*
 * Opens the import mapping dialogs for the office and the office labour insurance data, and
 * provides block helpers for bulk import results. Each button handler builds a cancel bridge and
 * hands the dialog its master tables, key field IDs, already registered keys and a confirm
 * callback; the import itself runs in that callback. OfficeImportBlocks is stateless: Plan's
 * (Start, Count) pairs fit Slice's arguments, and Accumulate's rowOffset shifts block-relative
 * failed-row indexes into numbering for the whole run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.Import;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

public partial class GallenoNsj100Page : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// 事業所労働保険のインポートダイアログを NsModal で開く。
    /// 登録済みキーを渡し、確定時は HandleGallenoDetailRouhoImportConfirmedAsync が取込を行う。</summary>
    private async Task Button_OnClickShowRouhoImportModal()
    {
        // The keys are awaited before the modal opens, so the dialog gets a finished set rather
        // than a pending task.
        var キー集合 = await ExistingRouhoImportKeysAsync();
        // The same bridge instance serves as the modal's OnCancel handler and as the dialog's
        // CloseGuard parameter, which links a cancel request to that dialog.
        var cancelBridge = new NsModalDelegationBridge();
        await NsModal.ShowAsync<Lanletro.Shared.Components.Import.ImportMappingDialog>(new NsModalOptions
        {
            Title = "インポート — 事業所労働保険",
            ShowCloseButton = true,
            DialogFullCreated = true,
            ShowFooter = false,
            Width = "90vw",
            Height = "90vh",
            Icon = Lanletro.Shared.Enums.IconKey.Business,
            OnCancel = cancelBridge.RequestCancelAsync,
        }, new Dictionary<string, object?>
        {
            ["CloseGuard"] = cancelBridge,
            ["MasterTables"] = GallenoDetailRouhoMasterTables,
            ["KeyFieldIds"] = OfficeRouhoImportKeyFieldIds,
            ["ExistingKeys"] = キー集合,
            ["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleGallenoDetailRouhoImportConfirmedAsync),
        });
    }

    /// <summary>
    /// 事業所のインポートダイアログを NsModal で開く。
    /// 登録済みの事業所コードを渡し、確定時は HandleOfficeImportConfirmedAsync が取込を行う。</summary>
    private async Task Button_OnClickShowOfficeImportModal()
    {
        var cancelBridge = new NsModalDelegationBridge();
        await NsModal.ShowAsync<Lanletro.Shared.Components.Import.ImportMappingDialog>(new NsModalOptions
        {
            Title = "インポート — 事業所",
            ShowCloseButton = true,
            DialogFullCreated = true,
            ShowFooter = false,
            Width = "90vw",
            Height = "90vh",
            Icon = Lanletro.Shared.Enums.IconKey.Business,
            OnCancel = cancelBridge.RequestCancelAsync,
        }, new Dictionary<string, object?>
        {
            ["CloseGuard"] = cancelBridge,
            ["MasterTables"] = OfficeMasterTables,
            ["KeyFieldIds"] = OfficeImportKeyFieldIds,
            ["ExistingKeys"] = Lanletro.Shared.Import.ImportRowClassifier.BuildExistingKeys(_allOffices, o => o.事業所コード),
            ["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleOfficeImportConfirmedAsync),
        });
    }
}

/// <summary>
/// 取込行をブロック単位に分割し、登録済みコードの抽出とブロック結果の集計を行うヘルパー。
/// </summary>
public static class OfficeImportBlocks
{
    /// <summary>指定の件数をブロック単位に分割した (開始オフセット, 件数) の一覧を返す。</summary>
    public static IReadOnlyList<(int Start, int Count)> Plan(int rowCount, int blockSize)
    {
        // A block size below 1 would keep start from advancing in the loop, so it is rejected up
        // front.
        ArgumentOutOfRangeException.ThrowIfLessThan(blockSize, 1);
        // A count that fits in one block returns a single pair, for example 5 rows with size 10
        // gives (0,5); zero or negative counts give (0,0), so callers still get one empty block.
        if (rowCount <= blockSize)
        {
            return [(0, Math.Max(rowCount, 0))];
        }
        var plan = new List<(int Start, int Count)>();
        // For example, 25 rows with size 10 give (0,10), (10,10) and (20,5), because the last
        // block is clipped to the remaining rows.
        for (var start = 0; start < rowCount; start += blockSize)
        {
            plan.Add((start, Math.Min(blockSize, rowCount - start)));
        }
        return plan;
    }

    public static IReadOnlyList<T> Slice<T>(IReadOnlyList<T> rows, int start, int count)
    {
        // A start past the end yields an empty list, and the count is clipped, for example 25
        // rows, start 20, count 10 gives 5 rows.
        if (start >= rows.Count) return [];
        var n = Math.Min(count, rows.Count - start);
        var part = new List<T>(n);
        for (var i = 0; i < n; i++) part.Add(rows[start + i]);
        return part;
    }

    /// <summary>取込行のうち登録済み(ExistingKeys)のコードを入力順・重複排除で返す。</summary>
    public static IReadOnlyList<string> ExistingCodesIn(IEnumerable<string> importCodes, IEnumerable<string> existingCodes)
    {
        // Blank existing codes are dropped, and ordinal comparison makes matching case-sensitive.
        var exs = System.Linq.Enumerable.ToHashSet(existingCodes.Where(c => !string.IsNullOrWhiteSpace(c)).Select(c => c), StringComparer.Ordinal);
        var found = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var code in importCodes)
        {
            if (string.IsNullOrWhiteSpace(code)) continue;
            // seen.Add runs only for registered codes, so each one is kept once in first-seen
            // order, for example import A, B, A with existing A gives just A.
            if (exs.Contains(code) && seen.Add(code)) found.Add(code);
        }
        return found;
    }

    /// <summary>ブロック結果を全体結果に加算(Failed 行 Index を全体の通し番号へオフセット)。</summary>
    public static void Accumulate(MasterImportResult total, MasterImportResult block, int rowOffset)
    {
        // Counts and lists are added into total in place, so it must start empty for a fresh run.
        total.Inserted += block.Inserted;
        total.Updated += block.Updated;
        total.Skipped += block.Skipped;
        total.Failed += block.Failed;
        total.FailedCodes.AddRange(block.FailedCodes);
        foreach (var row in block.FailedRows)
        {
            // The record copy keeps the block's row untouched, and for example Index 3 in a block
            // at offset 20 becomes 23.
            total.FailedRows.Add(row with { Index = row.Index + rowOffset });
        }
    }
}
