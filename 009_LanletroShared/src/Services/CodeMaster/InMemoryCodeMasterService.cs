/*
 * Serves fixed code/name option lists per code key from a static dictionary. GetOptionsAsync
 * returns the list for a key, or a shared empty list for an unknown key. GetNameAsync maps a code
 * to its name and falls back to the code itself when the key or code is unknown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanletro.Shared.Services.CodeMaster;

/// <summary>
/// <see cref="ICodeMasterService"/> の開発/デモ用インメモリ実装。
/// コードキーごとに固定の選択肢を返す。
/// </summary>
public class InMemoryCodeMasterService : ICodeMasterService
{
    /// <summary>
    /// Codes run from 0 for Sunday to 6 for Saturday.
    /// </summary>
    private static readonly IReadOnlyList<CodeMasterOptionDto> Weekdays = Opt(
        ("0", "日曜日"), ("1", "月曜日"), ("2", "火曜日"), ("3", "水曜日"),
        ("4", "木曜日"), ("5", "金曜日"), ("6", "土曜日"));

    /// <summary>
    /// Both holiday weekday keys share the same list instance, while close_day and pay_date each
    /// get their own list built by Days.
    /// </summary>
    private static readonly Dictionary<string, IReadOnlyList<CodeMasterOptionDto>> Maps = new()
    {
        ["legal_holiday_week"] = Weekdays,
        ["regular_holiday_week"] = Weekdays,
        ["business_type_id"] = Opt(("1", "法人"), ("2", "個人")),
        ["ky_calc_flg"] = Opt(("0", "しない"), ("1", "する")),
        ["nencyo_flg"] = Opt(("0", "しない"), ("1", "する")),
        ["dept_use_flg"] = Opt(("0", "使用しない"), ("1", "使用する")),
        ["galleno_kenpo_insurer_id"] = Opt(("1", "協会けんぽ"), ("2", "組合健保")),
        ["close_day"] = Days(),
        ["pay_date"] = Days(),
        ["pay_month_id"] = Opt(("1", "当月"), ("2", "翌月"), ("3", "翌々月"), ("4", "前月")),
        ["pay_holiday_id"] = Opt(("0", "何もしない"), ("1", "前倒し"), ("2", "後倒し")),
        ["pay_mm_disp_id"] = Opt(("1", "当月"), ("2", "前月"), ("3", "翌月"), ("4", "翌々月")),
        ["kaigo_adjust_method"] = Opt(
            ("0", "標準報酬月額×(健保料率＋介護保険料率＋子ども子育て支援金率)　※端数は子ども・子育て支援金で調整"),
            ("1", "標準報酬月額×健保料率＋標準報酬月額×介護保険料率＋標準報酬月額×子ども子育て支援金率"),
            ("2", "標準報酬月額×(健保料率＋介護保険料率＋子ども子育て支援金率)　※端数は介護保険料で調整"),
            ("3", "標準報酬月額×(健保料率＋子ども子育て支援金率)＋標準報酬月額×介護保険料率")),
        ["kenpo_union_adjust_method"] = Opt(
            ("1", "標準報酬月額×(健保料率＋調整保険料率)"),
            ("2", "標準報酬月額×健保料率＋標準報酬月額×調整保険料率")),
    };

    private static readonly IReadOnlyList<CodeMasterOptionDto> Empty = new List<CodeMasterOptionDto>();

    private static IReadOnlyList<CodeMasterOptionDto> Opt(params (string Code, string Name)[] xs)
        => xs.Select(x => new CodeMasterOptionDto { Code = x.Code, Name = x.Name }).ToList();

    /// <summary>
    /// Yields 31 options: codes 01 to 30 with names 1日 to 30日 (5 becomes "05"), then 99 for month
    /// end. Day 31 appears only through 99.
    /// </summary>
    private static IReadOnlyList<CodeMasterOptionDto> Days()
    {
        var list = Enumerable.Range(1, 30).Select(i => new CodeMasterOptionDto
        {
            Code = i.ToString("D2"),
            Name = $"{i}日"
        }).ToList();
        // 「月末」は 99 を Code に持つ
        list.Add(new CodeMasterOptionDto { Code = "99", Name = "月末" });
        return list;
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<CodeMasterOptionDto>> GetOptionsAsync(string codeKey)
        => Task.FromResult(Maps.TryGetValue(codeKey, out var list) ? list : Empty);

    /// <inheritdoc />
    public Task<string> GetNameAsync(string codeKey, string code)
    {
        // A null or empty code gives an empty name, even for an unknown key.
        if (string.IsNullOrEmpty(code)) return Task.FromResult("");
        if (!Maps.TryGetValue(codeKey, out var list)) return Task.FromResult(code);
        // Codes are compared exactly, so "5" does not find the "05" day option and "5" is
        // returned.
        return Task.FromResult(list.FirstOrDefault(o => o.Code == code)?.Name ?? code);
    }
}
