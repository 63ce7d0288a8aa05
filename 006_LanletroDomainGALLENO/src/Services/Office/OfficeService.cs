/*
 * Defines the office detail aggregate, which is loaded, edited and saved as one unit: basic data,
 * settings, Syaho data, the Rouho entries with their set values, and the Syotei entries. The two
 * entry lists have private setters and change only through ReplaceRouhoList and ReplaceSyoteiList,
 * which copy the given entries into new lists. Supporting types hold code options with typed SEQs,
 * labour-insurance number parts and union bank accounts.
 */
using System.Text.Json.Serialization;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Shared.Domain;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Office;

public class OfficeDetailWork : IAggregateRoot
{
    public GallenoSeq 事業所SEQ { get; set; }

    /// <summary>
    /// IsNew is worked out from 事業所SEQ on every read, so assigning a persisted SEQ is what makes
    /// the detail stop counting as new.
    /// </summary>
    public bool IsNew => !事業所SEQ.IsPersisted();

    /// <summary>
    /// The sections start as empty instances, so a fresh detail never has a null section.
    /// </summary>
    public OfficeBasic Basic { get; set; } = new();
    public OfficeSetting Setting { get; set; } = new();
    public OfficeSyaho Syaho { get; set; } = new();

    /// <summary>
    /// JsonInclude lets the deserializer fill this list despite the private setter. The JSON deep
    /// copy in OfficeDeptUseGate needs this to keep the entries.
    /// </summary>
    [JsonInclude]
    public IReadOnlyList<OfficeRouhoEntry> RouhoList { get; private set; } = new List<OfficeRouhoEntry>();

    public OfficeRouhoSet RouhoSet { get; set; } = new();

    /// <summary>
    /// Included for JSON for the same reason as RouhoList, so round-trips keep these entries.
    /// </summary>
    [JsonInclude]
    public IReadOnlyList<OfficeSyoteiEntry> SyoteiList { get; private set; } = new List<OfficeSyoteiEntry>();

    public void ReplaceRouhoList(IEnumerable<OfficeRouhoEntry> entries)
    {
        // ToList takes a snapshot, so later changes to the caller's sequence do not reach the
        // aggregate, and a null argument throws.
        RouhoList = entries.ToList();
    }

    public void ReplaceSyoteiList(IEnumerable<OfficeSyoteiEntry> entries)
    {
        SyoteiList = entries.ToList();
    }
}

public class OfficeBasic
{
    public string? 事業所コード { get; set; }
    public string? 事業所名称 { get; set; }
    public string? 事業所カナ名 { get; set; }
    public string? 事業所略称 { get; set; }
    public string? 事業所カナ略称 { get; set; }
    public string? 事業形態区分 { get; set; }
    public string? 法人番号 { get; set; }
    public string? 郵便番号 { get; set; }
    public string? 都道府県コード { get; set; }
    public string? 住所1 { get; set; }
    public string? 住所2 { get; set; }
    public string? 住所3 { get; set; }
    public string? 住所カナ1 { get; set; }
    public string? 住所カナ2 { get; set; }
    public string? 住所カナ3 { get; set; }
    public string? 電話番号 { get; set; }
    public string? FAX番号 { get; set; }
    public string? 代表者氏名 { get; set; }
    public string? 代表者カナ名 { get; set; }
    public string? 代表者職名 { get; set; }
    /// <summary>
    /// Unlike the other dates in this class, this one is a DateTime? rather than a string.
    /// </summary>
    public DateTime? 代表者生年月日 { get; set; }
    public string? 代表者郵便番号 { get; set; }
    public string? 代表者都道府県コード { get; set; }
    public string? 代表者住所1 { get; set; }
    public string? 代表者住所2 { get; set; }
    public string? 代表者住所3 { get; set; }
    public string? 代表者住所1カナ { get; set; }
    public string? 代表者住所2カナ { get; set; }
    public string? 代表者住所3カナ { get; set; }
    public string? 代表者電話番号 { get; set; }
    public string? 代表者FAX番号 { get; set; }
    public string? 代表者携帯電話番号 { get; set; }
    public string? 代表者メールアドレス { get; set; }
    /// <summary>
    /// Held as a string, so its format has to be checked by validation rather than by the type.
    /// </summary>
    public string? 事業開始年月日 { get; set; }
    public string? 契約終了日 { get; set; }
    public string? 決算月 { get; set; }
    public string? 処理コード { get; set; }
    public string? 地区コード { get; set; }
    public string? 産業分類コード { get; set; }
    public string? メモ { get; set; }
}

public class OfficeSetting
{
    public string? 給与計算有無 { get; set; }
    public string? 給与体系使用区分 { get; set; }
    public string? 賃金入力方法区分 { get; set; }
    /// <summary>
    /// OfficeDeptUseGate treats "0" as off and writes "1" to turn it on; only exactly "0" triggers
    /// that gate.
    /// </summary>
    public string? 部門使用有無 { get; set; }
    public string? 給与現金支払初期値設定区分 { get; set; }
    public string? 所得税_年末調整有無 { get; set; }
    public string? 所得税_計算区分 { get; set; }
    public string? 所得税_税務署コード { get; set; }
    public string? 所得税_徴収義務者番号 { get; set; }
    public string? 社保_控除月区分 { get; set; }
    public string? 社保_健保_端数処理法令区分 { get; set; }
    public string? 社保_健保_端数処理区分 { get; set; }
    /// <summary>
    /// Round-up amounts are nullable ints, unlike the string codes around them.
    /// </summary>
    public int? 社保_健保_切上額 { get; set; }
    public string? 社保_健保_介護保険料調整方法 { get; set; }
    public string? 社保_厚年_端数処理法令区分 { get; set; }
    public string? 社保_厚年_端数処理区分 { get; set; }
    public int? 社保_厚年_切上額 { get; set; }
    public string? 労保_端数処理区分 { get; set; }
    public string? 雇保_計算区分 { get; set; }
    public string? 有給_有給管理区分 { get; set; }
    public string? 有給_繰越区分 { get; set; }
    public string? 有給_管理簿作成区分 { get; set; }
    public string? 有給_基準日区分 { get; set; }
    public string? 有給_付与月_区分 { get; set; }
    public string? 有給_付与月_開始月_事業所単位 { get; set; }
    public string? 有給_付与月_初年度 { get; set; }
    public string? 有給_付与日数_区分 { get; set; }
    public decimal? 有給_付与日数_初年度 { get; set; }
    public decimal? 有給_付与日数_次年度増加日数 { get; set; }
    public decimal? 有給_付与日数_次次年度増加日数 { get; set; }
    public decimal? 有給_付与日数_上限 { get; set; }
    public string? 日付入力形式 { get; set; }
}

public class OfficeSyaho
{
    public KenpoUnionSeq 健保組合SEQ { get; set; }
    public string? 業態分類コード { get; set; }
    public string? 健保_保険者区分 { get; set; }
    public string? 健保_協会支部コード { get; set; }
    public string? 健保_適用年月日 { get; set; }
    public string? 健保_社会保険事業所整理記号_漢字 { get; set; }
    public string? 健保_社会保険事業所整理記号_カナ { get; set; }
    public string? 健保_社会保険事業所整理記号_協会けんぽ_前 { get; set; }
    public string? 健保_社会保険事業所整理記号_協会けんぽ_後 { get; set; }
    public string? 健保_社会保険事業所整理記号_CSV用_数字 { get; set; }
    public string? 健保_社会保険事業所整理記号_CSV用_カナ { get; set; }
    public string? 健保_社会保険事業所番号 { get; set; }
    /// <summary>
    /// Non-nullable, so it is 0 when never set.
    /// </summary>
    public int 健保_最終番号 { get; set; }
    public string? 健保_自動採番 { get; set; }
    public string? 健組_編入年月日 { get; set; }
    public string? 健組_社会保険事業所整理記号_前 { get; set; }
    public string? 健組_社会保険事業所整理記号_後 { get; set; }
    public string? 健組_社会保険事業所番号 { get; set; }
    public string? 厚年_適用区分 { get; set; }
    public string? 厚年_適用年月日 { get; set; }
    public string? 基金_加入年月日 { get; set; }
    public KikinOrgSeq 基金_団体SEQ { get; set; }
    public string? 基金_事業所整理記号_前 { get; set; }
    public string? 基金_事業所整理記号_後 { get; set; }
    public string? 基金_事業所番号 { get; set; }
    public string? 管轄年金事務所コード { get; set; }
    public string? 特定適用事業所区分 { get; set; }
}

public class OfficeRouhoEntry
{
    public GallenoRouhoSeq 事業所労保SEQ { get; set; }
    public string? 事業所労保コード { get; set; }
    public string? 労働保険名称 { get; set; }
    public LocationSeq 事業場SEQ { get; set; }
    public string? 事業場コード { get; set; }
    public string? 事業場名称 { get; set; }
    public string? 労保番号1 { get; set; }
    public string? 労保番号2 { get; set; }
    public string? 労保番号3 { get; set; }
    public string? 労保番号4 { get; set; }
    public string? 労保枝番号 { get; set; }
    public string? 労保末尾番号 { get; set; }
    public string? 労保関係成立区分 { get; set; }
    public DateTime? 労保関係成立年月日 { get; set; }
    public string? 労保関係適用区分 { get; set; }
    public string? 労保関係計算区分 { get; set; }
    public DateTime? 労保関係消滅年月日 { get; set; }
    public string? 雇保区分 { get; set; }
    public string? 事業種類コード { get; set; }
    public string? 労保保険料支払区分 { get; set; }
    public string? 労保関係消滅理由 { get; set; }
    public string? 労保担当者氏名 { get; set; }
    public JimuUnionSeq 事務組合SEQ { get; set; }
    public TransBankSeq 取引銀行SEQ { get; set; }
    public JimuUnionBankSeq 事務組合銀行SEQ { get; set; }
    public string? 監督署コード { get; set; }
    public string? 事業概要 { get; set; }
    public string? 事業種類細目コード { get; set; }
    public string? 雇保事業所番号1 { get; set; }
    public string? 雇保事業所番号2 { get; set; }
    public string? 雇保事業所番号3 { get; set; }
    public string? 安定所コード { get; set; }
    /// <summary>
    /// Joins the number parts that are neither null nor empty with hyphens. For example,
    /// "12","3",null,"4567","89" gives "12-3-4567-89". Whitespace-only parts are kept, and 労保末尾番号
    /// is not included.
    /// </summary>
    public string 労働保険番号表示 =>
        string.Join("-", new[] { 労保番号1, 労保番号2, 労保番号3, 労保番号4, 労保枝番号 }
            .Where(p => !string.IsNullOrEmpty(p)));

    /// <summary>
    /// A shallow copy through MemberwiseClone, so setting properties on the clone leaves the
    /// original's properties as they were.
    /// </summary>
    public OfficeRouhoEntry Clone() => (OfficeRouhoEntry)MemberwiseClone();
}

/// <summary>
/// TSeq is constrained to a struct seq type, so SEQ is never null.
/// </summary>
public class OfficeCodeOption<TSeq> where TSeq : struct, ISeqValue<TSeq>
{
    public TSeq SEQ { get; set; }
    public string? コード { get; set; }
    public string? 名称 { get; set; }
}

public class OfficeRouhoSet
{
    public string? 主となる労災業種 { get; set; }
    public string? 主となる雇用保険事業種類 { get; set; }
}

public class JimuUnionRohoNumber
{
    public string? 事務組合労働保険設定区分 { get; set; }
    public string? 事務組合労働保険末尾区分 { get; set; }
    public string? 労保番号1 { get; set; }
    public string? 労保番号2 { get; set; }
    public string? 労保番号3 { get; set; }
    public string? 労保番号4 { get; set; }
}

public class JimuUnionBankAccountDto
{
    public JimuUnionBankSeq 事務組合口座SEQ { get; set; }
    public string? 事務組合口座コード { get; set; }
    public string? 銀行名称 { get; set; }
    public string? 支店名称 { get; set; }
}
