/*
 * Converts the legacy 給与項目 table into a TSV of new salary item rows, using a SalaryItemMaster
 * loaded through ISalaryItemMasterClient. BuildTsv indexes 諸手当諸控除名称 rows and groups 給与項目 rows by
 * office code and 体系 code, keeping the order in which each group first appears. Each old row's
 * type is mapped to a new type and looked up in the master; rows with no match are skipped and
 * counted. A row whose new type is JA can add up to 15 name rows. After a group's old rows come
 * the fixed items, then set-only items that the group has not already emitted. Every row is a
 * column-name dictionary built by NewRow and one of the Build*Row helpers, and is written through
 * TsvWriter.
 */
using System.Data;
using System.Globalization;
using Lanletro.Domain.DataMigration.Services.SystemDb;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 給与項目 TSV 生成 — VBAサンプル/KYサンプルデータ/Module/Module46.bas 移植（PoC）。
///
/// 旧 共通システム DB = SHMSTR03.DB（テーブル名で切替）。
/// 新 給与項目マスタ_更新 = SalaryItemMaster（アプリの既存クライアントを利用）。
///
/// 出し分け（Module46.bas）:
/// ・旧行：各 給与項目 行について 項目分類+タイプ で 新DB基本 を引く。無ければ skip
/// ・旧行タイプ AA → AA のまま出す（セット連番はグループ内の出現順）
/// ・その他タイプ変換（変換表で 新タイプ+セット連番 を決定。新タイプ JA は 諸手当諸控除名称 の名称で JA/JB 01～15 の名称行を追加）
/// ・固定項目追加 → 連結キー "#FIX:分類:タイプ"（旧に無い固定項目）
/// ・新専用項目追加 → "#SET:セットID:連番:分類:タイプ"（旧に無い新専用）
/// </summary>
public sealed class KyItemExporter : ITableExporter
{
    public const string Db = "SHMSTR03.DB";

    /// <summary>
    /// The order of this list is the TSV column order, and NewRow uses it to pre-fill every key, so
    /// each row dictionary holds exactly these columns.
    /// </summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード","体系グループコード","項目連結キー","項目分類","項目タイプ","項目名称",
        "項目名称1","項目名称2","項目名称3","項目名称4",
        "項目セットID","項目セット連番","属性変更可否","入力区分","標準入力区分","入力単位",
        "整数部桁数","小数部桁数","まるめ方法","割増率","加算区分","時間外基礎","不就労基礎",
        "割増基礎区分","社保算定基礎","労保算定基礎","課税区分","固定的賃金区分","日割り計算有無",
        "有休加算区分","有休加算対象区分","欠勤控除単価区分","介護保険料加算区分","まるめ時期","通勤手当減額区分",
        "基礎単価使用区分","手当消費税区分","小数非課税区分","印字有無",
        "旧システム項目分類","旧システム項目タイプ","旧システム項目番号","旧システム計算式数",
        "旧システムデータ1","旧システムデータ2","旧システムデータ3","旧システムデータ4",
        "並び順","入力順","有効フラグ",
    };

    /// <summary>
    /// Item class value that selects the JB name types instead of JA, and the class checked for
    /// 介護保険料加算区分.
    /// </summary>
    const string ItemClassKoujyo = "4";
    const string InputNone = "0";
    const string InputStd = "1";
    const string InputKjn = "5";

    /// <summary>
    /// Maps an old type to a new type and a fixed set sequence number; for example, an old BL row
    /// becomes BH with sequence 3. Types not listed keep their own value with sequence 1, and AA is
    /// handled separately.
    /// </summary>
    static readonly IReadOnlyDictionary<string, (string Type, int Seq)> TypeRemap =
        new Dictionary<string, (string, int)>(StringComparer.Ordinal)
        {
            ["BJ"] = ("BH", 2), ["BL"] = ("BH", 3), ["BN"] = ("BH", 4),
            ["BK"] = ("BI", 2), ["BM"] = ("BI", 3), ["BO"] = ("BI", 4),
            ["CN"] = ("CM", 2), ["CO"] = ("CM", 3), ["CP"] = ("CM", 4), ["CQ"] = ("CM", 5),
            ["CS"] = ("CR", 2), ["CT"] = ("CR", 3), ["CU"] = ("CR", 4),
            ["DN"] = ("DM", 2), ["DO"] = ("DM", 3),
            ["FB"] = ("FA", 2), ["FC"] = ("FA", 3), ["FD"] = ("FA", 4), ["FE"] = ("FA", 5),
            ["FF"] = ("FA", 6), ["FG"] = ("FA", 7), ["FH"] = ("FA", 8), ["FI"] = ("FA", 9), ["FJ"] = ("FA", 10),
        };

    // 出力済み行のキー（固定項目・新専用項目の重複判定）
    sealed record Emitted(string Cls, string Type, string SetId, int SetSeq);

    readonly ISalaryItemMasterClient _masterClient;

    public KyItemExporter(ISalaryItemMasterClient masterClient) => _masterClient = masterClient;

    public string LogicalTable => "給与項目";
    public int Order => 120;

    /// <summary>項目連結キー生成（kyコピー.xlsx の命名規則 項目分類:項目番号）。</summary>
    public static string LinkKey(string itemClass, string itemNo) => itemClass + ":" + itemNo;

    /// <summary>
    /// Key for the JA/JB name rows; item class "2", item number "7" and slot 3 give "2:7:3".
    /// </summary>
    public static string VarLinkKey(string itemClass, string itemNo, int slot) =>
        itemClass + ":" + itemNo + ":" + slot;

    /// <summary>
    /// The master is loaded first, then both legacy tables are read in sequence from the same
    /// database file; the skipped count is not passed on by this path.
    /// </summary>
    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var master = await _masterClient.LoadAsync(ct);
        var kyItem  = await reader.ReadTableAsync(Db, "給与項目", ct);
        var shoteate = await reader.ReadTableAsync(Db, "諸手当諸控除名称", ct);
        return BuildTsv(kyItem, shoteate, master, out _);
    }

    public static string BuildTsv(DataTable kyItem, DataTable shoteate, SalaryItemMaster master, out int skipped)
    {
        skipped = 0;
        var sw = new TsvWriter(Columns);

        // 諸手当諸控除名称の索引（事業所+体系+項目分類+項目番号）
        var shoteLookup = new Dictionary<(string Galleno, string Taikei, string ItemClass, string ItemNo), DataRow>();
        foreach (DataRow r in shoteate.Rows)
        {
            var key = (
                Galleno:   MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事業所コード")),
                Taikei:    MigrationFieldUtil.ToIntFormat(AccessRow.Cell(r, "給与体系コード"), "00"),
                ItemClass: MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "項目分類")),
                ItemNo:    MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "項目番号")));
            // When two name rows share a key, the first one read is kept.
            if (!shoteLookup.ContainsKey(key)) shoteLookup[key] = r;
        }

        // (体系, 事業所) でグルーピング
        var order = new List<(string Galleno, string Taikei)>();
        var groups = new Dictionary<(string, string), List<DataRow>>();
        foreach (DataRow r in kyItem.Rows)
        {
            var galleno = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事業所コード"));
            // Rows with an empty office code belong to no group and are dropped without being
            // counted as skipped.
            if (galleno.Length == 0) continue;
            var taikei = MigrationFieldUtil.ToIntFormat(AccessRow.Cell(r, "給与体系コード"), "00");
            var key = (galleno, taikei);
            if (!groups.TryGetValue(key, out var list)) { groups[key] = list = new List<DataRow>(); order.Add(key); }
            list.Add(r);
        }

        // 旧行 → 新行 の出力（マスタ照合で出力要否が決まるため入力順＝出力順）
        foreach (var grp in order)
        {
            var galleno = grp.Galleno; var taikei = grp.Taikei;
            var emittedInGroup = new List<Emitted>();
            // Holds each distinct set ID and sequence pair from non-AA, non-JA main rows, together
            // with the first such row's item number, which becomes the sort order of the set-only
            // rows injected later.
            var didSet = new List<(string SetId, int SetSeq, int MainNum)>();
            // Counts AA rows only, and restarts for each group.
            int inputOrder = 0;

            foreach (var r in groups[(galleno, taikei)])
            {
                var itemClass = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "項目分類"));
                var rawType = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "項目タイプ"));
                var itemNo = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "項目番号"));

                string newType;
                int setSeqNo;
                if (rawType == "AA")
                {
                    newType = "AA";
                    // The first AA row in a group gets set sequence 1, the second gets 2, and so
                    // on.
                    setSeqNo = ++inputOrder;
                }
                else if (TypeRemap.TryGetValue(rawType, out var rem))
                {
                    newType = rem.Type;
                    setSeqNo = rem.Seq;
                }
                else
                {
                    newType = rawType;
                    setSeqNo = 1;
                }

                // The basis is looked up with the old item class and the new type; an unmatched
                // row is counted in skipped and produces no output.
                if (!master.BasisByClassType.TryGetValue((itemClass, newType), out var basis))
                {
                    skipped++;
                    continue;
                }
                SalaryItemSetDetailRow? setDtl = null;
                // Item class "9" needs no set detail, and BuildAccessRow then writes an empty set
                // ID and sequence "0"; any other class without set detail is skipped.
                if (basis.項目分類 != "9" &&
                    !master.SetDetailByClassType.TryGetValue((basis.項目分類, basis.項目タイプ), out setDtl))
                {
                    skipped++;
                    continue;
                }

                var v = BuildAccessRow(r, galleno, taikei, itemClass, rawType, newType, itemNo, basis, setDtl, setSeqNo);
                sw.AddRow(c => v.TryGetValue(c, out var x) ? x : "");

                // Parsing cannot fail, because BuildAccessRow always writes either a formatted int
                // or "0" here.
                var mainSetId = v["項目セットID"]; var mainSetSeq = int.Parse(v["項目セット連番"], CultureInfo.InvariantCulture);
                emittedInGroup.Add(new Emitted(basis.項目分類, basis.項目タイプ, mainSetId, mainSetSeq));

                // 新タイプ JA → 名称行（JA/JB 01～15）を追加
                if (newType == "JA")
                {
                    // For example, an old row of class "4" whose type maps to JA produces JB01 to
                    // JB15 rows; any other class produces JA01 to JA15.
                    var bType = itemClass == ItemClassKoujyo ? "JB" : "JA"; // 項目分類4(控除)→JB
                    shoteLookup.TryGetValue((galleno, taikei, itemClass,
                        MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "項目番号"))), out var shote);
                    var varItemNo = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "項目番号"));
                    var srcIn = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "入力順"));
                    for (int i = 1; i <= 15; i++)
                    {
                        var b2 = bType + i.ToString("00", CultureInfo.InvariantCulture);
                        // Slots with no master basis for that class and type are left out, so
                        // fewer than 15 rows can appear.
                        if (!master.BasisByClassType.TryGetValue((itemClass, b2), out var bb)) continue;
                        // With no matching name row, the name is empty, and BuildVarRow then falls
                        // back to the basis names.
                        var nm = shote == null ? "" : MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(shote, "名称" + i.ToString("00", CultureInfo.InvariantCulture)));
                        var vv = BuildVarRow(galleno, taikei, bb, nm, setSeqNo, varItemNo, srcIn, VarLinkKey(itemClass, itemNo, i));
                        sw.AddRow(c => vv.TryGetValue(c, out var x) ? x : "");
                        emittedInGroup.Add(new Emitted(vv["項目分類"], vv["項目タイプ"], vv["項目セットID"], setSeqNo));
                    }
                }
                else if (newType != "AA" && !didSet.Any(s => s.SetId == mainSetId && s.SetSeq == mainSetSeq))
                {
                    didSet.Add((mainSetId, mainSetSeq, int.Parse(MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "項目番号")), CultureInfo.InvariantCulture)));
                }
            }

            // 固定項目（旧にこの 分類+タイプ が無ければ追加行）
            foreach (var f in master.FixedItems)
            {
                // A fixed item is added only when no row already emitted in this group has the
                // same class and type, whatever its set.
                if (emittedInGroup.Any(it => it.Cls == f.Base.項目分類 && it.Type == f.Base.項目タイプ)) continue;
                // The master's 並び順 becomes this row's sort order, and the link key is "#FIX:"
                // followed by class and type.
                var v = BuildInjectedRow(galleno, taikei, f, f.セット連番,
                    MigrationFieldUtil.ToIntString(f.Base.並び順), "#FIX:" + f.Base.項目分類 + ":" + f.Base.項目タイプ);
                sw.AddRow(c => v.TryGetValue(c, out var x) ? x : "");
            }

            // 新専用項目（旧に対応する セットID+連番+分類+タイプ が無ければ追加行）
            foreach (var s in didSet)
            {
                foreach (var ji in master.JoinedItems)
                {
                    // Fixed items are left out here because the pass above handles them.
                    if (ji.項目固定有無 == "1") continue;
                    if ((ji.Base.項目セットID ?? "") != s.SetId) continue;
                    if (ji.セット連番 != s.SetSeq) continue;
                    // For set classification "2", a row of the same set, class and type counts as
                    // present at any sequence; otherwise the sequence must match as well.
                    var exist = ji.項目セット分類 == "2"
                        ? emittedInGroup.Any(it => it.SetId == s.SetId && it.Cls == ji.Base.項目分類 && it.Type == ji.Base.項目タイプ)
                        : emittedInGroup.Any(it => it.SetId == s.SetId && it.SetSeq == ji.セット連番 && it.Cls == ji.Base.項目分類 && it.Type == ji.Base.項目タイプ);
                    if (exist) continue;

                    var ck = "#SET:" + s.SetId + ":" + ji.セット連番 + ":" + ji.Base.項目分類 + ":" + ji.Base.項目タイプ;
                    // Sort order comes from the old item number recorded for this set, and
                    // applyMultiChar is true so that the suffix mark is added to the names.
                    var v = BuildInjectedRow(galleno, taikei, ji, ji.セット連番, s.MainNum.ToString(CultureInfo.InvariantCulture), ck, true);
                    sw.AddRow(c => v.TryGetValue(c, out var x) ? x : "");
                    // Recording the row prevents a later JoinedItems entry with the same set,
                    // sequence, class and type from being injected twice.
                    emittedInGroup.Add(new Emitted(ji.Base.項目分類, ji.Base.項目タイプ, s.SetId, ji.セット連番));
                }
            }
        }

        return sw.ToTsv();
    }

    /// <summary>
    /// Builds the output row for one old row: class and type come from the master basis, and the
    /// remaining values mostly come from the old row's own columns.
    /// </summary>
    static Dictionary<string, string> BuildAccessRow(DataRow r, string galleno, string taikei, string itemClass,
        string rawType, string newType, string itemNo, SalaryItemBaseRow basis, SalaryItemSetDetailRow? setDtl, int setSeqNo)
    {
        // The link key is class and item number, for example "2:7".
        var v = NewRow(galleno, taikei, LinkKey(itemClass, itemNo));

        // 項目分類／項目タイプは 新DB基本 の値
        v["項目分類"] = S(basis.項目分類);
        v["項目タイプ"] = S(basis.項目タイプ);

        // 項目名称は 項目名称1 と同値
        v["項目名称"]   = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "項目名称1"));
        v["項目名称1"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "項目名称1"));
        v["項目名称2"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "項目名称2"));
        v["項目名称3"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "項目名称3"));
        v["項目名称4"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "項目名称4"));

        // 項目セット（共通DBの項目タイプ存在確認済み＝setDtl!=null。項目分類9値は"0"で経由）
        if (setDtl != null)
        {
            v["項目セットID"]   = S(setDtl.項目セットID);
            v["項目セット連番"] = setSeqNo.ToString(CultureInfo.InvariantCulture);
        }
        else { v["項目セットID"] = ""; v["項目セット連番"] = "0"; }

        v["属性変更可否"]   = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "属性変更可否"));
        v["入力区分"]       = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "入力区分"));
        // Type MD always gets standard input "1", no matter what the old row holds.
        v["標準入力区分"]   = newType == "MD" ? InputStd : MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "標準入力区分")); // MD は 1 固定
        v["入力単位"]       = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "入力単位"));
        v["整数部桁数"]     = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "整数部桁数"));
        v["小数部桁数"]     = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "小数部桁数"));
        v["まるめ方法"]     = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "まるめ方法"));
        v["割増率"]         = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "割増率"));
        v["加算区分"]       = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "加算区分"));
        v["時間外基礎"]     = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "時間外基礎"));
        v["不就労基礎"]     = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "不就労基礎"));
        v["割増基礎区分"]   = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "割増基礎区分"));
        v["社保算定基礎"]   = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "社保算定基礎"));
        v["労保算定基礎"]   = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "労保算定基礎"));
        v["課税区分"]       = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "課税区分"));
        v["固定的賃金区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "固定的賃金区分"));
        // The daily proration flag is always "0" for migrated rows.
        v["日割り計算有無"] = InputNone;

        // The old 有休加算区分 and 割増率 cells are reused below as the source for several type-specific
        // columns; each column is filled only for its one class and old-type pair and is "0"
        // otherwise.
        var furiToKa = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "有休加算区分"));
        var wariritsu = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "割増率"));
        // These checks use the old type, not the remapped one; for example, class "3" with old
        // type BA puts the 割増率 cell into 有休加算区分.
        v["有休加算区分"]       = itemClass == "3" && rawType == "BA" ? wariritsu : InputNone;
        v["有休加算対象区分"]   = itemClass == "3" && rawType == "BA" ? furiToKa : InputNone;
        v["欠勤控除単価区分"]   = itemClass == "2" && rawType == "DY" ? furiToKa : InputNone;
        v["介護保険料加算区分"] = itemClass == ItemClassKoujyo && rawType == "MA" ? wariritsu : InputNone;
        v["まるめ時期"]         = itemClass == "3" && (rawType == "DL" || rawType == "FA") ? furiToKa : InputNone;
        v["通勤手当減額区分"]   = itemClass == "3" && rawType == "EA" ? furiToKa : InputNone;
        v["基礎単価使用区分"]   = itemClass == "2" && rawType == "CE" ? furiToKa : InputNone;
        v["手当消費税区分"]     = itemClass == "3" && rawType == "GA" ? furiToKa : InputNone;
        // For example, class "1" with old type FB and a decimal-digit count of 2 takes 有休加算区分; a
        // decimal-digit count of 0, or one that is unparseable, gives "0".
        v["小数非課税区分"]     = itemClass == "1" && rawType.StartsWith("F", StringComparison.Ordinal)
            && ToInt(AccessRow.Cell(r, "小数部桁数")) > 0 ? furiToKa : InputNone;

        v["印字有無"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "印字有無"));

        v["旧システム項目分類"] = itemClass;
        v["旧システム項目タイプ"] = rawType;
        v["旧システム項目番号"] = itemNo;
        v["旧システム計算式数"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "計算式数"));
        v["旧システムデータ1"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "データ1"));
        v["旧システムデータ2"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "データ2"));
        v["旧システムデータ3"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "データ3"));
        v["旧システムデータ4"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "データ4"));

        // The sort order is the old item number.
        v["並び順"] = itemNo;
        v["入力順"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "入力順"));
        v["有効フラグ"] = "1";

        return v;
    }

    /// <summary>
    /// Builds one JA/JB name row from the master basis; the name from 諸手当諸控除名称 overrides the basis
    /// names only when it is not empty.
    /// </summary>
    static Dictionary<string, string> BuildVarRow(string galleno, string taikei, SalaryItemBaseRow basis, string name,
        int setSeqNo, string sortOrder, string inputOrder, string linkKey)
    {
        var v = NewRow(galleno, taikei, linkKey);
        FillFromBasis(v, basis);
        // Without a name, the basis names are used and input class is "1"; with a name, input
        // class is "5".
        if (name.Length == 0)
        {
            v["項目名称"]   = S(basis.項目基礎名称);
            v["項目名称1"] = S(basis.項目名称1);
            v["項目名称2"] = S(basis.項目名称2);
            v["項目名称3"] = S(basis.項目名称3);
            v["項目名称4"] = S(basis.項目名称4);
            v["入力区分"] = InputStd;
        }
        else
        {
            // 名称ありは 項目名称2=12, 項目名称3=10, 項目名称4=8 バイトで切る
            v["項目名称"]   = name;
            v["項目名称1"] = name;
            // The name is passed to ByteLeft with widths 12, 10 and 8 for 項目名称2, 3 and 4, while
            // 項目名称 and 項目名称1 keep the full name.
            v["項目名称2"] = MigrationFieldUtil.ByteLeft(name, 12);
            v["項目名称3"] = MigrationFieldUtil.ByteLeft(name, 10);
            v["項目名称4"] = MigrationFieldUtil.ByteLeft(name, 8);
            v["入力区分"] = InputKjn;
        }
        v["項目セットID"] = S(basis.項目セットID);
        // The set sequence is the main row's sequence; the set ID comes from this row's own basis.
        v["項目セット連番"] = setSeqNo.ToString(CultureInfo.InvariantCulture);
        v["並び順"] = sortOrder;
        v["入力順"] = inputOrder;
        return v;
    }

    /// <summary>固定／新専用 項目の注入行は「並び順＝呼出側指定、入力順＝最大値」。</summary>
    static Dictionary<string, string> BuildInjectedRow(string galleno, string taikei,
        SalaryItemMaster.JoinedItem ji, int setSeqNo, string sortOrder, string linkKey,
        bool applyMultiChar = false)
    {
        var b = ji.Base;
        var v = NewRow(galleno, taikei, linkKey);
        FillFromBasis(v, b);
        v["項目名称"]   = S(b.項目基礎名称);
        v["項目名称1"] = S(b.項目名称1);
        v["項目名称2"] = S(b.項目名称2);
        v["項目名称3"] = S(b.項目名称3);
        v["項目名称4"] = S(b.項目名称4);
        // 複数付加文字: セット分類2以外は名称を桁幅で切り右端に付加文字を付ける
        var mark = MigrationFieldUtil.RemoveSpChar(ji.複数連番文字);
        // The mark is added only for set-only rows, only when the mark is not empty, and never for
        // set classification "2"; each name is cut to its width with ByteLeft (28, 14, 10, 8 or 6)
        // before the mark is appended.
        if (applyMultiChar && mark.Length > 0 && ji.項目セット分類 != "2")
        {
            v["項目名称"]   = MigrationFieldUtil.ByteLeft(v["項目名称"], 28) + mark;
            v["項目名称1"] = MigrationFieldUtil.ByteLeft(v["項目名称1"], 14) + mark;
            v["項目名称2"] = MigrationFieldUtil.ByteLeft(v["項目名称2"], 10) + mark;
            v["項目名称3"] = MigrationFieldUtil.ByteLeft(v["項目名称3"], 8) + mark;
            v["項目名称4"] = MigrationFieldUtil.ByteLeft(v["項目名称4"], 6) + mark;
        }
        v["項目セットID"] = S(b.項目セットID);
        v["項目セット連番"] = setSeqNo.ToString(CultureInfo.InvariantCulture);
        // Set classification "1" gives input class "0", and every other value gives "1".
        v["入力区分"] = ji.項目セット分類 == "1" ? InputNone : InputStd;
        v["並び順"] = sortOrder;
        v["入力順"] = "999999"; // 注入行の入力順は最大値
        return v;
    }

    /// <summary>
    /// Copies the attribute columns from the master basis; old-system numeric fields become "0" and
    /// the text fields become "".
    /// </summary>
    static void FillFromBasis(Dictionary<string, string> v, SalaryItemBaseRow b)
    {
        v["項目分類"] = S(b.項目分類);
        v["項目タイプ"] = S(b.項目タイプ);
        v["属性変更可否"] = S(b.属性変更可否);
        v["標準入力区分"] = S(b.標準入力区分);
        v["入力単位"] = S(b.入力単位);
        v["整数部桁数"] = Str(b.整数部桁数);
        v["小数部桁数"] = Str(b.小数部桁数);
        v["まるめ方法"] = S(b.まるめ方法);
        v["割増率"] = Str(b.割増率);
        v["加算区分"] = S(b.加算区分);
        v["時間外基礎"] = S(b.時間外基礎);
        v["不就労基礎"] = S(b.不就労基礎);
        v["割増基礎区分"] = S(b.割増基礎区分);
        v["社保算定基礎"] = S(b.社保算定基礎);
        v["労保算定基礎"] = S(b.労保算定基礎);
        v["課税区分"] = S(b.課税区分);
        v["固定的賃金区分"] = S(b.固定的賃金区分);
        v["日割り計算有無"] = InputNone;
        v["有休加算区分"] = S(b.有休加算区分);
        v["有休加算対象区分"] = S(b.有休加算対象区分);
        v["欠勤控除単価区分"] = S(b.欠勤控除単価区分);
        v["介護保険料加算区分"] = S(b.介護保険料加算区分);
        v["まるめ時期"] = S(b.まるめ時期);
        v["通勤手当減額区分"] = S(b.通勤手当減額区分);
        v["基礎単価使用区分"] = S(b.基礎単価使用区分);
        v["手当消費税区分"] = S(b.手当消費税区分);
        v["小数非課税区分"] = S(b.小数非課税区分);
        v["印字有無"] = S(b.印字有無);
        v["旧システム項目分類"] = S(b.旧システム項目分類);
        v["旧システム項目タイプ"] = S(b.旧システム項目タイプ);
        v["旧システム項目番号"] = "0";
        v["旧システム計算式数"] = "0";
        v["旧システムデータ1"] = "0";
        v["旧システムデータ2"] = "0";
        v["旧システムデータ3"] = "";
        v["旧システムデータ4"] = "";
        v["有効フラグ"] = "1";
    }

    /// <summary>
    /// Every column starts as "" so that any column a builder does not set is still written as an
    /// empty field.
    /// </summary>
    static Dictionary<string, string> NewRow(string galleno, string taikei, string linkKey)
    {
        var v = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal);
        foreach (var c in Columns) v[c] = "";
        v["事業所コード"] = galleno;
        v["体系グループコード"] = taikei;
        v["項目連結キー"] = linkKey;
        return v;
    }

    static string S(string? s) => s ?? "";

    /// <summary>
    /// Null becomes "0".
    /// </summary>
    static string Str(int? n) => (n ?? 0).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Falls back to 0 whenever the ToIntString result does not parse as an int.
    /// </summary>
    static int ToInt(object? value)
    {
        var s = MigrationFieldUtil.ToIntString(value);
        return int.TryParse(s, out var n) ? n : 0;
    }
}
