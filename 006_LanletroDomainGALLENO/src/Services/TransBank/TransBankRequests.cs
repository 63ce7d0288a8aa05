/*
 * Request shapes for transfer-bank edits: a partial update that Diff builds from a baseline and an
 * edited copy, a bulk row for account fields, a string-only import row, and the duplicate-code
 * exception.
 */
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.TransBank;

/// <summary>取引銀行の部分更新リクエスト。ChangedFields に挙げた項目だけを適用する。</summary>
public sealed record UpdateTransBankRequest
{
    public IReadOnlyList<string> ChangedFields { get; init; } = Array.Empty<string>();
    public TransBankCode 取引銀行コード { get; init; }
    public string? 全銀コード { get; init; }
    public string? 全銀支店コード { get; init; }
    public string? 預金種別 { get; init; }
    public string? 口座番号 { get; init; }
    public string? 口座名義 { get; init; }
    public string? 口座名義カナ { get; init; }
    public string? FB会社コード { get; init; }

    /// <summary>
    /// baseline と異なる項目だけを載せる。migrateBaseline のときはコードが同じでも正規形のコードを載せる。
    /// 何も変わっていなければ null。
    /// </summary>
    public static UpdateTransBankRequest? Diff(TransBankEdit baseline, TransBankEdit edit, bool migrateBaseline)
    {
        var changed = new List<string>();
        // Uses ordinal string comparison. Equal values give null and are not listed; any
        // difference, even in spaces or case, adds the field name and returns the new value.
        string? Pick(string name, string before, string after)
        {
            if (before == after) return null;
            changed.Add(name);
            return after;
        }
        // The code is compared as raw text. migrateBaseline adds it even when unchanged, so a
        // baseline and edit holding the same code still yield ChangedFields containing 取引銀行コード.
        if (migrateBaseline || baseline.取引銀行コード != edit.取引銀行コード) changed.Add(nameof(取引銀行コード));
        // The code is always carried, normalized by TransBankCode.FromInput, whether or not it is
        // listed as changed.
        var request = new UpdateTransBankRequest
        {
            取引銀行コード = TransBankCode.FromInput(edit.取引銀行コード),
            全銀コード = Pick(nameof(全銀コード), baseline.全銀コード, edit.全銀コード),
            全銀支店コード = Pick(nameof(全銀支店コード), baseline.全銀支店コード, edit.全銀支店コード),
            預金種別 = Pick(nameof(預金種別), baseline.預金種別, edit.預金種別),
            口座番号 = Pick(nameof(口座番号), baseline.口座番号, edit.口座番号),
            口座名義 = Pick(nameof(口座名義), baseline.口座名義, edit.口座名義),
            口座名義カナ = Pick(nameof(口座名義カナ), baseline.口座名義カナ, edit.口座名義カナ),
            FB会社コード = Pick(nameof(FB会社コード), baseline.FB会社コード, edit.FB会社コード),
        };
        // Example: only 口座番号 differs and migrateBaseline is false, so ChangedFields is [口座番号] and
        // the other account strings stay null. With no difference at all, the result is null.
        return changed.Count == 0 ? null : request with { ChangedFields = changed };
    }
}

/// <summary>一覧の一括編集 1 行分（口座まわりだけを更新する）。</summary>
public sealed record BulkTransBankItem
{
    public TransBankSeq 取引銀行SEQ { get; init; }
    public string 預金種別 { get; init; } = "";
    public string 口座番号 { get; init; } = "";
    public string 口座名義 { get; init; } = "";
    public string 口座名義カナ { get; init; } = "";
    public string FB会社コード { get; init; } = "";
}

/// <summary>取込 1 行分。値はすべて文字列で受け、サービス側で解釈する。</summary>
public class TransBankImportRowDto
{
    /// <summary>
    /// Only the code column is marked required for import; no other column carries Required.
    /// </summary>
    [ImportColumn("取引銀行コード", Required = true)] public string? 取引銀行コード { get; set; }
    [ImportColumn("全銀コード")] public string? 全銀コード { get; set; }
    [ImportColumn("全銀支店コード")] public string? 全銀支店コード { get; set; }
    [ImportColumn("預金種別")] public string? 預金種別 { get; set; }
    [ImportColumn("口座番号")] public string? 口座番号 { get; set; }
    [ImportColumn("口座名義")] public string? 口座名義 { get; set; }
    [ImportColumn("口座名義カナ")] public string? 口座名義カナ { get; set; }
    [ImportColumn("FB会社コード")] public string? FB会社コード { get; set; }
}

/// <summary>取引銀行コードが既に使われているとき。文言は TransBankValidation.CodeDuplicateMessage。</summary>
public class TransBankCodeDuplicateException : Exception
{
    public TransBankCodeDuplicateException() : base(TransBankValidation.CodeDuplicateMessage) { }
}
