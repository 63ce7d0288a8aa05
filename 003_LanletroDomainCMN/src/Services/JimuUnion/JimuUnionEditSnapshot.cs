/*
 * Captures cloned copies of the master fields, 労保 rows, two common strings and the existing bank
 * accounts at one moment, then answers whether later edit state differs from them. Take must build
 * the instance; the private constructor only stores what Take prepared. Each comparison method
 * receives current values as arguments and never changes the baseline. HasChanges combines the
 * master, 労保 and bank checks, stopping at the first that reports a change. In master and row field
 * comparisons, null and empty strings count as equal.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>
/// 事務組合編集画面の「編集スナップショット」による値ベースの変更検知。
/// マスタ（事業者情報を含む）・労保行群・銀行行群を baseline と比較する純粋計算。
/// </summary>
public sealed class JimuUnionEditSnapshot
{
    private readonly JimuUnionMasterEdit _baseMaster;
    private readonly List<JimuUnionRohoDto> _rohoBaseline;
    private readonly string _baseCommonEx2;
    private readonly string _baseCommonEx3;
    /// <summary>
    /// Keyed by the bank seq cast to int; only the existing accounts passed to Take are stored, so
    /// new rows have no entry.
    /// </summary>
    private readonly Dictionary<int, JimuUnionBankAccountDto> _bankBaselineBySeq;

    private JimuUnionEditSnapshot(JimuUnionMasterEdit baseMaster, List<JimuUnionRohoDto> rohoBaseline,
        string baseCommonEx2, string baseCommonEx3, Dictionary<int, JimuUnionBankAccountDto> bankBaselineBySeq)
    {
        _baseMaster = baseMaster;
        _rohoBaseline = rohoBaseline;
        _baseCommonEx2 = baseCommonEx2;
        _baseCommonEx3 = baseCommonEx3;
        _bankBaselineBySeq = bankBaselineBySeq;
    }

    /// <summary>
    /// ロード／保存成功直後の編集状態から baseline を取る。
    /// </summary>
    public static JimuUnionEditSnapshot Take(JimuUnionMasterEdit master, bool houjinRegistered,
        IEnumerable<JimuUnionRohoDto> allRohoRows, string commonEx2, string commonEx3,
        IEnumerable<(JimuUnionBankSeq Seq, JimuUnionBankAccountDto Dto)> activeExistingBank)
    {
        // Cloned so that assigning new values to the live master's properties leaves the baseline
        // unchanged.
        var baseMaster = master.Clone();
        // The flag is stored in the same "1"/"0" form that MasterChangedFields derives from its
        // bool, replacing whatever the master carried. For example, a master holding "" with
        // houjinRegistered false stores "0", so a later check of "0" against "0" reports no
        // change.
        baseMaster.法人番号登録有無 = houjinRegistered ? "1" : "0";
        // 受け取った DTO は Clone して持ち、後の編集による汚染を防ぐ。
        var baseRoho = allRohoRows.Select(r => r.Clone()).ToList();
        var baseBankBySeq = new Dictionary<int, JimuUnionBankAccountDto>();
        foreach (var bank in activeExistingBank)
        {
            // A repeated seq overwrites the earlier entry, leaving one baseline account per seq.
            baseBankBySeq[(int)bank.Seq] = bank.Dto.Clone();
        }
        return new JimuUnionEditSnapshot(baseMaster, baseRoho, commonEx2, commonEx3, baseBankBySeq);
    }

    /// <summary>baseline の法人番号。</summary>
    public string BaselineHoujinNumber => _baseMaster.法人番号;

    public bool BaselineHoujinRegistered => _baseMaster.法人番号登録有無 == "1";

    /// <summary>マスタ（事業者情報を含む）で baseline から変更されたフィールドのラベル一覧。労保・銀行口座の行群は対象外。</summary>
    public List<string> MasterChangedFields(JimuUnionMasterEdit master, bool houjinRegistered, string houjinNumber)
    {
            var changed = new List<string>();
            // Ordinal comparison with null coerced to empty, so null against "" is not reported as
            // a change.
            void Check(string name, string a, string b) { if (!string.Equals(a ?? "", b ?? "")) changed.Add(name); }
            // The code value object is cast to string on both sides before comparing.
            Check("事務組合コード", (string)master.事務組合コード, (string)_baseMaster.事務組合コード);
            Check("事務組合名称", master.事務組合名称, _baseMaster.事務組合名称);
            Check("都道府県コード", master.都道府県コード, _baseMaster.都道府県コード);
            Check("郵便番号", master.郵便番号, _baseMaster.郵便番号);
            Check("住所1", master.住所1, _baseMaster.住所1);
            Check("住所2", master.住所2, _baseMaster.住所2);
            Check("住所3", master.住所3, _baseMaster.住所3);
            Check("電話番号", master.電話番号, _baseMaster.電話番号);
            Check("FAX番号", master.FAX番号, _baseMaster.FAX番号);
            Check("代表者職名", master.代表者職名, _baseMaster.代表者職名);
            Check("代表者氏名", master.代表者氏名, _baseMaster.代表者氏名);
            Check("担当者氏名", master.担当者氏名, _baseMaster.担当者氏名);
            // The flag comes from the houjinRegistered argument rather than master, encoded as
            // "1"/"0" to match the form Take stored.
            Check("法人番号登録有無", houjinRegistered ? "1" : "0", _baseMaster.法人番号登録有無 ?? "0");
            // The number comes from the houjinNumber argument, not master.法人番号, so the caller
            // supplies the edited value.
            Check("法人番号", houjinNumber, _baseMaster.法人番号);
            Check("登録番号", master.登録番号, _baseMaster.登録番号);
            Check("予備欄01", master.予備欄01, _baseMaster.予備欄01);
            Check("予備欄02", master.予備欄02, _baseMaster.予備欄02);
            Check("予備欄03", master.予備欄03, _baseMaster.予備欄03);
            return changed;
    }

    /// <summary>
    /// 労保行群の変更判定（行数・各行の労保番号・共通情報2-3を baseline と比較）。
    /// </summary>
    public bool IsRohoDirty(IEnumerable<JimuUnionRohoDto> allRohoRows, string commonEx2, string commonEx3)
    {
            var rows = allRohoRows.ToList();
            // A differing count is a change regardless of contents; for example, 2 baseline rows
            // against 3 current rows returns true without inspecting any fields.
            if (_rohoBaseline.Count != rows.Count) return true;
            for (int i = 0; i < rows.Count; i++)
            {
                // Rows are matched by position, so reordering otherwise identical rows counts as a
                // change.
                var b = _rohoBaseline[i];
                var c = rows[i];
                if ((c.労保番号1 ?? "") != (b.労保番号1 ?? "")
                    || (c.労保番号2 ?? "") != (b.労保番号2 ?? "")
                    || (c.労保番号3 ?? "") != (b.労保番号3 ?? "")
                    || (c.労保番号4 ?? "") != (b.労保番号4 ?? ""))
                    return true;
            }
            // Reached only when every row matches; the two common strings then decide the result.
            return commonEx2 != _baseCommonEx2 || commonEx3 != _baseCommonEx3;
        }

    /// <summary>
    /// 銀行口座行群の変更判定（新規行・削除行の有無、既存行の件数と各項目を baseline と比較）。
    /// </summary>
    public bool IsBankDirty(IEnumerable<JimuUnionBankLine> bankRows)
    {
            // Rows that IsPhantom accepts are dropped before every check below, so they never
            // count as edits.
            var active = bankRows.Where(r => !JimuUnionBankEdit.IsPhantom(r)).ToList();
            // 新規行がある＝編集あり
            if (active.Any(JimuUnionBankEdit.IsActiveNew)) return true;
            // 既存行の削除がある＝編集あり
            if (active.Any(JimuUnionBankEdit.IsExistingDelete)) return true;
            // 既存行（削除行を除く）を baseline と比較
            var existing = active.Where(JimuUnionBankEdit.IsActiveExisting).ToList();
            // Example: the baseline holds seqs 1, 2 and 3, but only 1 and 3 remain as active
            // existing rows, so 2 differs from 3 and the result is true.
            if (existing.Count != _bankBaselineBySeq.Count) return true;
            foreach (var row in existing)
            {
                // When the counts are equal, a seq absent from the baseline still marks the set as
                // changed.
                if (!_bankBaselineBySeq.TryGetValue((int)row.Seq, out var b)) return true;
                if (!BankFieldsEqual(row.Account, b)) return true;
            }
            return false;
    }

    /// <summary>銀行口座の1行が baseline から変更されているか（新規行は常に変更あり）。</summary>
    public bool BankRowDirty(int seq, JimuUnionBankAccountDto account)
    {
            // Seq 0 is the new-row marker here and is never looked up in the baseline.
            if (seq == 0) return true; // 新規行
            // A seq with no baseline entry is treated as changed.
            return !_bankBaselineBySeq.TryGetValue(seq, out var b) || !BankFieldsEqual(account, b);
    }

    /// <summary>銀行口座の1セルが baseline から変更されているか（新規行は常に変更あり）。</summary>
    public bool BankCellDirty(int seq, JimuUnionBankAccountDto account, Func<JimuUnionBankAccountDto, string> field)
    {
            if (seq == 0) return true; // 新規行
            // A seq missing from the baseline compares against "", so unlike BankRowDirty the cell
            // is clean when the current value is also empty.
            var b = _bankBaselineBySeq.TryGetValue(seq, out var bl) ? (field(bl) ?? "") : "";
            return (field(account) ?? "") != b;
    }

    /// <summary>編集スナップショット全体の変更有無。</summary>
    public bool HasChanges(JimuUnionMasterEdit master, bool houjinRegistered, string houjinNumber,
        IEnumerable<JimuUnionRohoDto> allRohoRows, string commonEx2, string commonEx3,
        IEnumerable<JimuUnionBankLine> bankRows)
        => MasterChangedFields(master, houjinRegistered, houjinNumber).Count > 0
           || IsRohoDirty(allRohoRows, commonEx2, commonEx3)
           || IsBankDirty(bankRows);

    /// <summary>
    /// Compares the eight account fields with null treated as ""; both IsBankDirty and BankRowDirty
    /// use it.
    /// </summary>
    private static bool BankFieldsEqual(JimuUnionBankAccountDto a, JimuUnionBankAccountDto b)
    {
        // Two nulls are equal; exactly one null is a difference.
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return ReferenceEquals(a, b);
        return (a.事務組合口座コード ?? "") == (b.事務組合口座コード ?? "")
            && (a.全銀銀行コード ?? "") == (b.全銀銀行コード ?? "")
            && (a.全銀支店コード ?? "") == (b.全銀支店コード ?? "")
            && (a.銀行名称 ?? "") == (b.銀行名称 ?? "")
            && (a.支店名称 ?? "") == (b.支店名称 ?? "")
            && (a.預金種別 ?? "") == (b.預金種別 ?? "")
            && (a.口座番号 ?? "") == (b.口座番号 ?? "")
            && (a.口座名義 ?? "") == (b.口座名義 ?? "");
    }
}
