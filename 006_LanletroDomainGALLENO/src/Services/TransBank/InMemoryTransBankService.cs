/*
 * Keeps trading-bank rows in a private list seeded with two sample rows, and serves list, create,
 * update, bulk save, delete and import against it. No method reads its office SEQ argument, so all
 * callers share one list. Rows are keyed by 取引銀行SEQ, which NextSeq issues, while create, update
 * and import keep 取引銀行コード unique.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.TransBank;

/// <summary>
/// in-memory 実装
/// 事業所SEQ は API 側で本文クエリから取得して渡されるため、service 層では無視する。
/// </summary>
public class InMemoryTransBankService : ITransBankService
{
    /// <summary>
    /// Seed rows use SEQ 1 and 2, so the first row created afterwards gets SEQ 3.
    /// </summary>
    private readonly List<TransBankDto> _rows = new()
    {
        new()
        {
            取引銀行SEQ = TransBankSeq.Existing(1),
            取引銀行コード = "1", 全銀コード = "0001", 全銀支店コード = "001",
            預金種別 = "1", 口座番号 = "1234567",
            口座名義 = "カ）サンプル", 口座名義カナ = "ｶ)ｻﾝﾌﾟﾙ", FB会社コード = "",
        },
        new()
        {
            取引銀行SEQ = TransBankSeq.Existing(2),
            取引銀行コード = "2", 全銀コード = "0005", 全銀支店コード = "100",
            預金種別 = "2", 口座番号 = "7654321",
            口座名義 = "サンプル商事", 口座名義カナ = "ｻﾝﾌﾟﾙｼｮｳｼﾞ", FB会社コード = "9999999999",
        },
    };

    public Task<IReadOnlyList<TransBankDto>> GetListAsync(GallenoSeq gallenoSeq)
    {
        // Each row is cloned, so callers editing the returned DTOs do not change the stored rows.
        return Task.FromResult<IReadOnlyList<TransBankDto>>(
            _rows.Select(r => r.Clone()).ToList());
    }

    public Task<TransBankSeq> CreateAsync(GallenoSeq gallenoSeq, CreateTransBankRequest request)
    {
        // The duplicate check runs before a SEQ is issued, so a rejected request adds nothing.
        if (_rows.Any(r => r.取引銀行コード == (string)request.取引銀行コード))
            throw new TransBankCodeDuplicateException();

        var seq = NextSeq();
        _rows.Add(new TransBankDto
        {
            取引銀行SEQ = seq,
            取引銀行コード = request.取引銀行コード.Value ?? "",
            全銀コード = request.全銀コード ?? "",
            全銀支店コード = request.全銀支店コード ?? "",
            預金種別 = request.預金種別 ?? "",
            口座番号 = request.口座番号 ?? "",
            口座名義 = request.口座名義 ?? "",
            口座名義カナ = request.口座名義カナ ?? "",
            FB会社コード = request.FB会社コード ?? "",
        });
        return Task.FromResult(seq);
    }

    /// <summary>
    /// Maximum plus one: with rows 1 and 2 this gives 3, but after SEQ 2 is deleted it gives 2
    /// again, so a deleted SEQ can be reused; an empty list starts at 1.
    /// </summary>
    private TransBankSeq NextSeq() => TransBankSeq.Existing(
        _rows.Count == 0 ? 1 : _rows.Max(r => r.取引銀行SEQ.Value) + 1);

    public Task UpdateAsync(GallenoSeq gallenoSeq, TransBankSeq 取引銀行SEQ, UpdateTransBankRequest request)
    {
        var row = _rows.FirstOrDefault(r => r.取引銀行SEQ == 取引銀行SEQ);
        // An unknown SEQ is ignored and not reported.
        if (row is null) return Task.CompletedTask;

        // ChangedFields に含まれるフィールドのみ反映
        // 取引銀行コードの一意制約（自分以外と被る場合は例外）
        if (request.ChangedFields.Contains(nameof(request.取引銀行コード)))
        {
            var newCode = request.取引銀行コード.Value;
            // A null code leaves the stored code unchanged. The check skips the row itself, so
            // resubmitting its own code passes. It runs before any other field is applied, so a
            // clash leaves the whole row untouched.
            if (newCode is not null)
            {
                if (_rows.Any(r => r.取引銀行SEQ != 取引銀行SEQ && r.取引銀行コード == newCode))
                    throw new TransBankCodeDuplicateException();
                row.取引銀行コード = newCode;
            }
        }
        Apply(request, nameof(request.全銀コード), request.全銀コード, v => row.全銀コード = v);
        Apply(request, nameof(request.全銀支店コード), request.全銀支店コード, v => row.全銀支店コード = v);
        Apply(request, nameof(request.預金種別), request.預金種別, v => row.預金種別 = v);
        Apply(request, nameof(request.口座番号), request.口座番号, v => row.口座番号 = v);
        Apply(request, nameof(request.口座名義), request.口座名義, v => row.口座名義 = v);
        Apply(request, nameof(request.口座名義カナ), request.口座名義カナ, v => row.口座名義カナ = v);
        Apply(request, nameof(request.FB会社コード), request.FB会社コード, v => row.FB会社コード = v);

        return Task.CompletedTask;
    }

    /// <summary>
    /// A field changes only when its nameof name is in ChangedFields and its value is non-null, so
    /// null cannot clear a field but "" can.
    /// </summary>
    private static void Apply(UpdateTransBankRequest req, string field, string? value, Action<string> set)
    {
        if (req.ChangedFields.Contains(field) && value is not null) set(value);
    }

    /// <summary>
    /// Overwrites five fields of each matched row without ChangedFields; both bank codes and
    /// 取引銀行コード stay as they were. Unknown SEQs are skipped and not counted, and a repeated item
    /// counts twice, with its last values kept.
    /// </summary>
    public Task<int> SaveBulkAsync(GallenoSeq gallenoSeq, IReadOnlyList<BulkTransBankItem> items)
    {
        int updated = 0;
        foreach (var item in items)
        {
            var row = _rows.FirstOrDefault(r => r.取引銀行SEQ == item.取引銀行SEQ);
            if (row is null) continue;
            row.預金種別 = item.預金種別;
            row.口座番号 = item.口座番号;
            row.口座名義 = item.口座名義;
            row.口座名義カナ = item.口座名義カナ;
            row.FB会社コード = item.FB会社コード;
            updated++;
        }
        return Task.FromResult(updated);
    }

    public Task DeleteAsync(GallenoSeq gallenoSeq, TransBankSeq 取引銀行SEQ)
    {
        // Removes every row with this SEQ and does nothing when none matches.
        _rows.RemoveAll(r => r.取引銀行SEQ == 取引銀行SEQ);
        return Task.CompletedTask;
    }

    // 取込（インメモリ: 1件ずつ内部メモリに反映、既存は DuplicateHandling に従う）
    public Task<Lanletro.Shared.Import.MasterImportResult> ImportAsync(
        IReadOnlyList<TransBankImportRowDto> rows, GallenoSeq 事業所SEQ,
        Lanletro.Shared.Import.DuplicateHandling duplicateHandling = Lanletro.Shared.Import.DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        var result = new Lanletro.Shared.Import.MasterImportResult();
        foreach (var row in rows)
        {
            // Rows without a code change no counter; existing rows are matched by code, not SEQ.
            if (string.IsNullOrEmpty(row.取引銀行コード)) continue;
            var existing = _rows.FirstOrDefault(r => r.取引銀行コード == row.取引銀行コード);
            if (existing is not null)
            {
                // Error throws at the first clash, after earlier rows in the batch are already
                // applied; any value other than Skip or Error overwrites all fields except the
                // code and SEQ.
                if (duplicateHandling == Lanletro.Shared.Import.DuplicateHandling.Skip) { result.Skipped++; continue; }
                if (duplicateHandling == Lanletro.Shared.Import.DuplicateHandling.Error)
                    throw new InvalidOperationException($"既存の取引銀行コードが含まれています: {row.取引銀行コード}");
                existing.全銀コード = row.全銀コード ?? "";
                existing.全銀支店コード = row.全銀支店コード ?? "";
                existing.預金種別 = row.預金種別 ?? "";
                existing.口座番号 = row.口座番号 ?? "";
                existing.口座名義 = row.口座名義 ?? "";
                existing.口座名義カナ = row.口座名義カナ ?? "";
                existing.FB会社コード = row.FB会社コード ?? "";
                result.Updated++;
                continue;
            }
            // NextSeq runs per insert, so a later row in the same batch with this code finds it as
            // existing.
            _rows.Add(new TransBankDto
            {
                取引銀行SEQ = NextSeq(), 取引銀行コード = row.取引銀行コード,
                全銀コード = row.全銀コード ?? "", 全銀支店コード = row.全銀支店コード ?? "",
                預金種別 = row.預金種別 ?? "", 口座番号 = row.口座番号 ?? "",
                口座名義 = row.口座名義 ?? "", 口座名義カナ = row.口座名義カナ ?? "", FB会社コード = row.FB会社コード ?? "",
            });
            result.Inserted++;
        }
        return Task.FromResult(result);
    }
}
