/*
 * Holds the editable labour-insurance number rows of a union in four groups (standard, Ex1, Ex2,
 * Ex3), plus four shared "common" number fields each for Ex2 and Ex3. MergeFromDb loads stored
 * rows into the groups and common fields. ApplyCommonNo writes one common field and spreads it
 * across every row of the matching group. BuildForSave flattens everything back into a row list,
 * adding the common fields as two rows with end categories "@" and "$", which MergeFromDb reads
 * back into the common fields.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

public sealed class JimuUnionRohoEdit
{
    public string Ex2No1 { get; set; } = "";
    public string Ex2No2 { get; set; } = "";
    public string Ex2No3 { get; set; } = "";
    public string Ex2No4 { get; set; } = "";
    public string Ex3No1 { get; set; } = "";
    public string Ex3No2 { get; set; } = "";
    public string Ex3No3 { get; set; } = "";
    public string Ex3No4 { get; set; } = "";

    private readonly List<JimuUnionRohoDto> _standard;
    private readonly List<JimuUnionRohoDto> _ex1;
    private readonly List<JimuUnionRohoDto> _ex2;
    private readonly List<JimuUnionRohoDto> _ex3;

    public IReadOnlyList<JimuUnionRohoDto> Standard => _standard;
    public IReadOnlyList<JimuUnionRohoDto> Ex1 => _ex1;
    public IReadOnlyList<JimuUnionRohoDto> Ex2 => _ex2;
    public IReadOnlyList<JimuUnionRohoDto> Ex3 => _ex3;

    public JimuUnionRohoEdit()
    {
        // Each group gets one row per end id, all carrying the same setting category, so the
        // lists' order follows the JimuUnionRoho id lists.
        static List<JimuUnionRohoDto> Build(string setId, IReadOnlyList<string> endIds) =>
            endIds.Select(id => new JimuUnionRohoDto
            {
                事務組合労働保険設定区分 = setId,
                事務組合労働保険末尾区分 = id
            }).ToList();

        _standard = Build("0", JimuUnionRoho.StandardEndIds);
        _ex1 = Build("1", JimuUnionRoho.Ex1EndIds);
        _ex2 = Build("2", JimuUnionRoho.Ex2EndIds);
        _ex3 = Build("3", JimuUnionRoho.Ex3EndIds);
    }

    public IEnumerable<JimuUnionRohoDto> AllRows() =>
        Standard.Concat(Ex1).Concat(Ex2).Concat(Ex3);

    public string Ex2Combined() => Ex2No1 + Ex2No2 + Ex2No3 + Ex2No4;
    public string Ex3Combined() => Ex3No1 + Ex3No2 + Ex3No3 + Ex3No4;

    /// <summary>
    /// Any number outside 1 to 3 falls through to field 4, so 0 or 7 both return No4.
    /// </summary>
    public string CommonNo(bool isEx3, int no) => isEx3 ? (no switch
    {
        1 => Ex3No1,
        2 => Ex3No2,
        3 => Ex3No3,
        _ => Ex3No4
    }) : (no switch
    {
        1 => Ex2No1,
        2 => Ex2No2,
        3 => Ex2No3,
        _ => Ex2No4
    });

    /// <summary>
    /// Stored rows that have no matching in-memory row are dropped, and a later row with the same
    /// end category overwrites an earlier one.
    /// </summary>
    public void MergeFromDb(IEnumerable<JimuUnionRohoDto> rows)
    {
        foreach (var row in rows)
        {
            if (row.事務組合労働保険末尾区分 == "@")
            {
                // Null numbers become "" here, while ordinary rows below keep nulls as they are.
                Ex2No1 = row.労保番号1 ?? "";
                Ex2No2 = row.労保番号2 ?? "";
                Ex2No3 = row.労保番号3 ?? "";
                Ex2No4 = row.労保番号4 ?? "";
                continue;
            }

            if (row.事務組合労働保険末尾区分 == "$")
            {
                Ex3No1 = row.労保番号1 ?? "";
                Ex3No2 = row.労保番号2 ?? "";
                Ex3No3 = row.労保番号3 ?? "";
                Ex3No4 = row.労保番号4 ?? "";
                continue;
            }

            // The search runs standard, then Ex1, Ex2 and Ex3, so when an end id appears in more
            // than one group only the first match receives the numbers.
            var found = AllRows().FirstOrDefault(r => r.事務組合労働保険末尾区分 == row.事務組合労働保険末尾区分);
            if (found is not null)
            {
                found.労保番号1 = row.労保番号1;
                found.労保番号2 = row.労保番号2;
                found.労保番号3 = row.労保番号3;
                found.労保番号4 = row.労保番号4;
            }
        }
    }

    /// <summary>
    /// 4欄共通 No を入力した直後に、欄内の詳細ごとに 1〜4 欄の番号を個別入力なしで反映する
    /// </summary>
    public void ApplyCommonNo(string setId, int no, string value)
    {
        var normalized = (value ?? "").Trim();
        // Any setId other than "2", including "0" or "1", is treated as Ex3.
        var isEx3 = setId != "2";

        switch (setId)
        {
            case "2":
                switch (no)
                {
                    case 1: Ex2No1 = normalized; break;
                    case 2: Ex2No2 = normalized; break;
                    case 3: Ex2No3 = normalized; break;
                    case 4: Ex2No4 = normalized; break;
                }
                break;
            default:
                switch (no)
                {
                    case 1: Ex3No1 = normalized; break;
                    case 2: Ex3No2 = normalized; break;
                    case 3: Ex3No3 = normalized; break;
                    case 4: Ex3No4 = normalized; break;
                }
                break;
        }

        // Parts 1 to 3 count as complete only at lengths 2, 1 and 2. Any no outside 1 to 4 expects
        // length 0, and its switches then change nothing.
        var isCompleteCommon = no == 4
            ? RohoKikanNumber.IsCompleteCommonPrefix(normalized)
            : normalized.Length == (no == 1 ? 2 : no == 2 ? 1 : no == 3 ? 2 : 0);

        var rows = isEx3 ? _ex3 : _ex2;
        for (var index = 0; index < rows.Count; index++)
        {
            // For part 4 each row gets a value built from the prefix and its own index. For parts
            // 1 to 3 every row gets the same text, or "" if it is incomplete. For example, no=1
            // with " 12 " writes "12" to all rows, but "1" clears them.
            var value4 = no == 4
                ? RohoKikanNumber.FromCommonPrefix(normalized, index)
                : isCompleteCommon ? normalized : "";

            switch (no)
            {
                case 1: rows[index].労保番号1 = value4; break;
                case 2: rows[index].労保番号2 = value4; break;
                case 3: rows[index].労保番号3 = value4; break;
                case 4: rows[index].労保番号4 = value4; break;
            }
        }
    }

    public List<JimuUnionRohoDto> BuildForSave()
    {
        // The rows are returned in AllRows order as Clone() results, and the two common rows are
        // then appended.
        var list = AllRows().Select(r => r.Clone()).ToList();
        list.Add(new JimuUnionRohoDto
        {
            事務組合労働保険設定区分 = "2",
            事務組合労働保険末尾区分 = "@",
            労保番号1 = Ex2No1,
            労保番号2 = Ex2No2,
            労保番号3 = Ex2No3,
            労保番号4 = Ex2No4
        });
        list.Add(new JimuUnionRohoDto
        {
            事務組合労働保険設定区分 = "3",
            事務組合労働保険末尾区分 = "$",
            労保番号1 = Ex3No1,
            労保番号2 = Ex3No2,
            労保番号3 = Ex3No3,
            労保番号4 = Ex3No4
        });
        return list;
    }
}
