/*
 * Holds the bank account rows being edited for one 事務組合 and turns them into what is saved. Each
 * row gets a local RowId from a running counter. Its state follows from two facts: whether its SEQ
 * is persisted and whether it is pending delete, and the four Is helpers name those combinations.
 * SeedFromDb loads the rows, and AddNew and UpdateRow apply dialog results. BuildForSave and
 * ActiveExistingForBaseline read the active rows for saving and for change detection.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>
/// 銀行口座の明細行群の編集バッファ（事務組合銀行口座マスタ.csv）。削除は行の削除フラグで持ち、
/// 保存時に有効な行だけを送る。未保存の行を削除したもの（phantom）は表示も保存もしない。
/// </summary>
public sealed class JimuUnionBankEdit
{
    private readonly List<JimuUnionBankLine> _rows = new();
    /// <summary>
    /// The counter is never reset, not even by SeedFromDb, so a RowId is never handed out twice
    /// within one buffer.
    /// </summary>
    private int _nextRowId = 1;

    /// <summary>全明細行（phantom を含む）。</summary>
    public IReadOnlyList<JimuUnionBankLine> Rows => _rows;

    /// <summary>一覧に出す行（削除予定の既存行は出し、phantom は出さない）。</summary>
    public IEnumerable<JimuUnionBankLine> View => _rows.Where(r => !IsPhantom(r));

    /// <summary>削除予定でない行。</summary>
    public IEnumerable<JimuUnionBankLine> ActiveRows() => _rows.Where(r => !r.IsPendingDelete);

    public int ActiveCount => ActiveRows().Count();

    public bool CanAddAccount => ActiveCount < JimuUnionValidation.MaxBankAccounts;

    /// <summary>
    /// Can be true when more active rows are loaded or restored than the limit allows, a case
    /// CanAddAccount does not report.
    /// </summary>
    public bool ExceedsMaxAccounts => ActiveCount > JimuUnionValidation.MaxBankAccounts;

    public static bool IsPhantom(JimuUnionBankLine r) => !r.Seq.IsPersisted() && r.IsPendingDelete;
    public static bool IsActiveNew(JimuUnionBankLine r) => !r.Seq.IsPersisted() && !r.IsPendingDelete;
    public static bool IsExistingDelete(JimuUnionBankLine r) => r.Seq.IsPersisted() && r.IsPendingDelete;
    public static bool IsActiveExisting(JimuUnionBankLine r) => r.Seq.IsPersisted() && !r.IsPendingDelete;

    /// <summary>有効な行で使われていない最小の口座コード（1～20、2 桁）。空きが無ければ空文字。</summary>
    public string SuggestNextCode()
    {
        // Existing codes go through the same FromInput normalization as the candidates, so both
        // sides are compared in one form.
        var used = ActiveRows().Select(r => JimuUnionBankCode.FromInput(r.Account.事務組合口座コード).Value).ToHashSet();
        // Scanning upward from the minimum makes the lowest free code win: if the codes for 1, 2
        // and 4 are in use, the code for 3 is suggested.
        for (var n = JimuUnionValidation.BankAccountCodeMin; n <= JimuUnionValidation.BankAccountCodeMax; n++)
        {
            var code = JimuUnionBankCode.FromInput(n.ToString()).Value;
            if (!used.Contains(code)) return code ?? "";
        }
        return "";
    }

    public void AddNew(JimuUnionBankAccountDto account, bool deleted)
        => _rows.Add(new JimuUnionBankLine { RowId = _nextRowId++, Seq = JimuUnionBankSeq.Unset, Account = account, IsPendingDelete = deleted });

    public void UpdateRow(int rowId, JimuUnionBankAccountDto account, bool deleted)
    {
        // An unknown RowId is ignored. Changing the flag on a new row moves it between active-new
        // and phantom.
        var row = _rows.FirstOrDefault(r => r.RowId == rowId);
        if (row is null) return;
        row.Account = account;
        row.IsPendingDelete = deleted;
    }

    /// <summary>有効な行の中で2回以上使われている口座コード。</summary>
    public IReadOnlySet<string> FindDuplicateAccountCodes()
        => ActiveRows().GroupBy(r => r.Account.事務組合口座コード ?? "", StringComparer.Ordinal)
            .Where(g => g.Key != "" && g.Count() > 1).Select(g => g.Key).ToHashSet(StringComparer.Ordinal);

    /// <summary>保存する口座（有効な行だけ。SEQ は行の SEQ、新規行は未設定）。</summary>
    public List<JimuUnionBankAccountDto> BuildForSave()
        => ActiveRows().Select(r => { var a = r.Account.Clone(); a.事務組合口座SEQ = r.Seq; return a; }).ToList();

    /// <summary>読み込んだ口座で行群を作り直す。</summary>
    public void SeedFromDb(IEnumerable<JimuUnionBankAccountDto> rows)
    {
        // Clearing discards every earlier row, including unsaved and phantom ones.
        _rows.Clear();
        foreach (var a in rows)
            _rows.Add(new JimuUnionBankLine { RowId = _nextRowId++, Seq = a.事務組合口座SEQ, Account = a.Clone() });
    }

    /// <summary>変更検知の基準にする既存の有効行。</summary>
    public IEnumerable<(JimuUnionBankSeq Seq, JimuUnionBankAccountDto Dto)> ActiveExistingForBaseline()
        => _rows.Where(IsActiveExisting).Select(r => (r.Seq, r.Account));
}
