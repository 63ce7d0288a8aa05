/*
 * Turns import display text back into stored values: hyphens are stripped from a 法人番号, "入社後Nヶ月"
 * becomes N, and a tax office name becomes its code. The name lookup uses a name-to-codes index,
 * which BuildTaxNameIndex must build first. Both RevertRow overloads rewrite the DTO in place. The
 * settings overload appends an ImportError when a name maps to several codes.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

using System.Text.RegularExpressions;
using Lanletro.Shared.Import;

/// <summary>
/// 一括取り込みで DTO を経由した表示値を保存値へ逆変換するヘルパー
/// （法人番号・入社後(N)ヶ月・税務署名の 3 件）。
/// </summary>
public static class OfficeImportDisplayValueReverter
{
    // 所得税_税務署コードの税務署名逆引きで「同名の税務署が複数ある」場合のエラー文言。
    public const string TaxOfficeAmbiguousMessage = "同名の税務署が複数あるためコードを特定できません(税務署コードで指定してください)";

    /// <summary>
    /// Column name reported in ImportError; it equals the ImportColumn header of
    /// OfficeSettingImportRowDto.所得税_税務署コード.
    /// </summary>
    private const string TaxOfficeColumn = "所得税_税務署コード";

    /// <summary>
    /// Needs at least one hyphen between digit runs: "1234-5678" matches, while "12345678", "-123"
    /// and "12--3" do not.
    /// </summary>
    private static readonly Regex HyphenatedDigitsPattern = new(@"^\d+(?:-\d+)+$");

    private static readonly Regex NyusyaMonthsPattern = new(@"^入社後(\d+)ヶ月$");

    /// <summary>
    /// 税務署名（表示名）→ コード群 のインデックスを構築する。同名の税務署が複数コードに
    /// 割り当てられている場合は値リストに複数要素が入る。
    /// </summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<string>> BuildTaxNameIndex(
        IReadOnlyDictionary<string, string>? codeToName)
    {
        var result = new Dictionary<string, IReadOnlyList<string>>();
        if (codeToName is null)
        {
            return result;
        }

        // Entries with a blank code or name are dropped, and names are trimmed before grouping, so
        // "A " and "A" fall into one group.
        var byName = codeToName
            .Where(static e => !string.IsNullOrWhiteSpace(e.Key) && !string.IsNullOrWhiteSpace(e.Value))
            .GroupBy(static e => e.Value.Trim());

        foreach (var group in byName)
        {
            // Codes are trimmed and deduplicated: {"01":"A","02":"A"} gives A → ["01","02"], while
            // {"01":"A"," 01":"A"} gives A → ["01"].
            result[group.Key] = group
                .Select(static e => e.Key.Trim())
                .Distinct()
                .ToArray();
        }

        return result;
    }

    /// <summary>
    /// ハイフン付き数字列の <c>法人番号</c> からハイフンを除去する。
    /// 該当しない値はそのまま返す。
    /// </summary>
    public static string RevertCorporateNumber(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return value!;
        }

        // Matching runs on the normalized text, but a non-match returns the caller's original
        // value.
        var normalized = WarekiDateParser.Normalize(value);
        if (!HyphenatedDigitsPattern.IsMatch(normalized))
        {
            return value;
        }

        return normalized.Replace("-", string.Empty);
    }

    /// <summary>
    /// <c>入社後(N)ヶ月</c> を「N」に逆変換する。該当しない値はそのまま返す。
    /// </summary>
    public static string RevertPaidGrantFirstMonth(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return value!;
        }

        var normalized = WarekiDateParser.Normalize(value);
        var match = NyusyaMonthsPattern.Match(normalized);
        // "入社後12ヶ月" becomes "12"; anything else comes back as the original, un-normalized value.
        return match.Success ? match.Groups[1].Value : value;
    }

    /// <summary>
    /// <c>所得税_税務署コード</c> の税務署名を税務署コードへ逆変換する。
    /// 数字のみの入力と名前辞書にない値はそのまま返し、同名の税務署が複数ある場合はエラーを返す。
    /// </summary>
    public static TaxOfficeRevertResult RevertTaxOfficeCode(string? value, IReadOnlyDictionary<string, IReadOnlyList<string>> taxNameIndex)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return new TaxOfficeRevertResult(value!, null);
        }

        var trimmed = value.Trim();
        // Only ASCII digits pass this check; an all-digit entry is taken as a code already and
        // returned untrimmed.
        if (trimmed.All(static c => c is >= '0' and <= '9'))
        {
            return new TaxOfficeRevertResult(value, null);
        }

        if (!taxNameIndex.TryGetValue(trimmed, out var codes) || codes.Count == 0)
        {
            // 名前辞書に存在しない文字列はそのまま返す
            return new TaxOfficeRevertResult(value, null);
        }

        if (codes.Count == 1)
        {
            return new TaxOfficeRevertResult(codes[0], null);
        }

        // With two or more codes the name is kept and the ambiguity message is returned as the
        // error.
        return new TaxOfficeRevertResult(value, TaxOfficeAmbiguousMessage);
    }

    /// <summary>
    /// 事業所行 DTO の <c>法人番号</c> を取り込み値に逆変換する。
    /// </summary>
    public static void RevertRow(OfficeImportRowDto row)
    {
        row.法人番号 = RevertCorporateNumber(row.法人番号);
    }

    /// <summary>
    /// 事業所設定行 DTO の <c>有給_付与月_初年度</c> と <c>所得税_税務署コード</c> を取り込み値に逆変換する。
    /// 税務署コードを特定できない場合はエラーを追加する。
    /// </summary>
    public static void RevertRow(
        OfficeSettingImportRowDto row,
        IReadOnlyDictionary<string, IReadOnlyList<string>> taxNameIndex,
        int rowNumber,
        ICollection<ImportError> errors)
    {
        // Runs before the tax check, so this field is rewritten even when the tax office code
        // fails.
        row.有給_付与月_初年度 = RevertPaidGrantFirstMonth(row.有給_付与月_初年度);

        var taxResult = RevertTaxOfficeCode(row.所得税_税務署コード, taxNameIndex);
        if (taxResult.Error is not null)
        {
            errors.Add(new ImportError(rowNumber, TaxOfficeColumn, taxResult.Error));
            // On error the column keeps the name as typed.
            return;
        }

        row.所得税_税務署コード = taxResult.Value;
    }
}
