using System.Collections.Generic;
using System.Threading.Tasks;
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.TransBank;

/// <summary>取引銀行管理サービスのインターフェース。</summary>
public interface ITransBankService
{
    /// <summary>取引銀行一覧を取得します。</summary>
    Task<IReadOnlyList<TransBankDto>> GetListAsync(GallenoSeq gallenoSeq);

    /// <summary>取引銀行を新規登録します。</summary>
    Task<TransBankSeq> CreateAsync(GallenoSeq gallenoSeq, CreateTransBankRequest request);

    /// <summary>取引銀行を更新します。</summary>
    Task UpdateAsync(GallenoSeq gallenoSeq, TransBankSeq 取引銀行SEQ, UpdateTransBankRequest request);

    /// <summary>取引銀行を一括保存します (新規・更新・削除を同時処理)。戻り値は影響行数。</summary>
    Task<int> SaveBulkAsync(GallenoSeq gallenoSeq, IReadOnlyList<BulkTransBankItem> items);

    /// <summary>取引銀行を削除します。</summary>
    Task DeleteAsync(GallenoSeq gallenoSeq, TransBankSeq 取引銀行SEQ);

    /// <summary>
    /// 取引銀行のExcelインポート。マッピングモーダルで入力された列指定済みの行を受け取り、
    /// UPSERT する。重複判定キーは「口座番号 + 事業者コード」。
    /// </summary>
    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<TransBankImportRowDto> rows,
        GallenoSeq 事業所SEQ,
        DuplicateHandling duplicateHandling = default,
        IReadOnlyList<string>? boundFieldIds = null);
}
