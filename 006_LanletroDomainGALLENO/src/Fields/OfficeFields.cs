/// <summary>事業所基本情報（文書B/C.2）の表記・照合キー・取込別名。論理名·画面表記は文書02.2に従う。</summary>
namespace Lanletro.Domain.GALLENO.Fields;

using System;
using System.Collections.Generic;
using Lanletro.Shared.Fields;
using Lanletro.Shared.Models.Import;

/// <summary>
/// Each FieldDef pairs a key string with a screen label; the display variants at the end reuse
/// existing keys with other labels, so the second argument is the label shown and the first the
/// shared key.
/// </summary>
public static class OfficeFields
{
    /// <summary>スペース区切りの旧外字ファイル向け全角スペース別名（外字CSVはスペースを正規化しない）。</summary>
    const char IdeographicSpace = '　';

    public static string WideSpaceAlias(FieldDef field) =>
        field.Display.Replace(' ', IdeographicSpace);

    /// <summary>
    /// Returns at most one alias.
    /// </summary>
    public static IReadOnlyList<string> WideSpaceAliases(FieldDef field)
    {
        var alias = WideSpaceAlias(field);
        // The comparison drops the alias when no space was replaced, so no alias ever equals the
        // label itself.
        return alias != field.Display ? [alias] : Array.Empty<string>();
    }

    /// <summary>
    /// Builds an import column with Id from DbKey, label from Display, and the wide-space alias
    /// when there is one; requirement and key canonicaliser are left at their defaults.
    /// </summary>
    public static ImportMasterField Import(FieldDef field) => new()
    {
        Id = field.DbKey,
        Label = field.Display,
        Aliases = WideSpaceAliases(field),
    };

    /// <summary>
    /// When key and label are the same and contain no space, Import gives a column with an empty
    /// alias list.
    /// </summary>
    public static readonly FieldDef 事業所コード = new("事業所コード", "事業所コード");
    public static readonly FieldDef 事業所名称 = new("事業所名称", "事業所名称");

    /// <summary>CSV 取込専用（文書C.4）。画面入力欄は持たない。表記は事業所名称に合わせる。</summary>
    public static readonly FieldDef 事業所カナ名 = new("事業所カナ名", "事業所カナ名");

    public static readonly FieldDef 事業所略称 = new("事業所略称", "事業所略称");
    /// <summary>文書B 論理名「事業所カナ略称」。CSV 取込専用。</summary>
    public static readonly FieldDef 事業所カナ略称 = new("事業所カナ略称", "事業所カナ略称");
    /// <summary>
    /// From here some keys differ from labels, as 事業形態区分 shown as 事業形態; code that matches by key
    /// must use the first string.
    /// </summary>
    public static readonly FieldDef 事業形態区分 = new("事業形態区分", "事業形態");
    public static readonly FieldDef 法人番号 = new("法人番号", "法人番号");
    public static readonly FieldDef 郵便番号 = new("郵便番号", "郵便番号");
    /// <summary>
    /// Key names a code while the label drops the word, so stored values are codes even though the
    /// screen reads 都道府県.
    /// </summary>
    public static readonly FieldDef 都道府県コード = new("都道府県コード", "都道府県");
    public static readonly FieldDef 住所1 = new("住所1", "住所1");
    public static readonly FieldDef 住所2 = new("住所2", "住所2");
    public static readonly FieldDef 住所カナ1 = new("住所カナ1", "住所カナ1");
    public static readonly FieldDef 住所カナ2 = new("住所カナ2", "住所カナ2");
    public static readonly FieldDef 電話番号 = new("電話番号", "電話番号");
    public static readonly FieldDef FAX番号 = new("FAX番号", "FAX番号");

    public static readonly FieldDef 代表者氏名 = new("代表者氏名", "代表者氏名");

    /// <summary>代表者氏名カナ（源泉徴収票のカタカナ氏名欄に印字する）。CSV 取込専用。</summary>
    public static readonly FieldDef 代表者カナ名 = new("代表者カナ名", "代表者カナ氏名");

    /// <summary>
    /// The representative group repeats the office address and contact fields with a 代表者 prefix on
    /// both key and label.
    /// </summary>
    public static readonly FieldDef 代表者職名 = new("代表者職名", "代表者職名");
    public static readonly FieldDef 代表者生年月日 = new("代表者生年月日", "代表者生年月日");
    public static readonly FieldDef 代表者郵便番号 = new("代表者郵便番号", "代表者郵便番号");
    public static readonly FieldDef 代表者都道府県コード = new("代表者都道府県コード", "代表者都道府県");
    public static readonly FieldDef 代表者住所1 = new("代表者住所1", "代表者住所1");
    public static readonly FieldDef 代表者住所2 = new("代表者住所2", "代表者住所2");
    public static readonly FieldDef 代表者住所1カナ = new("代表者住所1カナ", "代表者住所1カナ");
    public static readonly FieldDef 代表者住所2カナ = new("代表者住所2カナ", "代表者住所2カナ");
    public static readonly FieldDef 代表者電話番号 = new("代表者電話番号", "代表者電話番号");
    public static readonly FieldDef 代表者FAX番号 = new("代表者FAX番号", "代表者FAX番号");
    /// <summary>
    /// Key says 携帯電話番号 but the label shortens it to 携帯番号.
    /// </summary>
    public static readonly FieldDef 代表者携帯電話番号 = new("代表者携帯電話番号", "代表者携帯番号");
    public static readonly FieldDef 代表者メールアドレス = new("代表者メールアドレス", "代表者メールアドレス");
    /// <summary>
    /// Key 事業開始年月日 is labelled 設立年月日 on screen.
    /// </summary>
    public static readonly FieldDef 事業開始年月日 = new("事業開始年月日", "設立年月日");
    public static readonly FieldDef 決算月 = new("決算月", "決算月");
    public static readonly FieldDef 処理コード = new("処理コード", "処理コード");
    public static readonly FieldDef 地区コード = new("地区コード", "地区コード");
    public static readonly FieldDef 産業分類コード = new("産業分類コード", "産業分類コード");
    public static readonly FieldDef メモ = new("メモ", "メモ");
    public static readonly FieldDef 契約終了日 = new("契約終了日", "契約終了日");
    public static readonly FieldDef 部門使用有無 = new("部門使用有無", "部門使用有無");
    public static readonly FieldDef 給与計算有無 = new("給与計算有無", "給与計算");
    public static readonly FieldDef 賃金入力方法区分 = new("賃金入力方法区分", "賃金入力方法区分");
    public static readonly FieldDef 給与現金支払初期値設定区分 = new("給与現金支払初期値設定区分", "給与現金支払初期設定");
    /// <summary>
    /// Income-tax fields carry a 所得税_ prefix in the key only; labels are short forms such as 年末調整.
    /// </summary>
    public static readonly FieldDef 所得税_年末調整有無 = new("所得税_年末調整有無", "年末調整");
    public static readonly FieldDef 所得税_計算区分 = new("所得税_計算区分", "源泉徴収計算方法");
    public static readonly FieldDef 所得税_税務署コード = new("所得税_税務署コード", "管轄税務署");
    /// <summary>
    /// Paid-leave settings share the 有給_ key prefix, while labels such as 更新方法 or 基準日 carry no such
    /// prefix.
    /// </summary>
    public static readonly FieldDef 有給_有給管理区分 = new("有給_有給管理区分", "有給管理");
    public static readonly FieldDef 有給_繰越区分 = new("有給_繰越区分", "次年度繰越");
    public static readonly FieldDef 有給_付与月_区分 = new("有給_付与月_区分", "更新方法");
    public static readonly FieldDef 有給_付与月_初年度 = new("有給_付与月_初年度", "初年度付与月");
    public static readonly FieldDef 有給_付与月_開始月_事業所単位 = new("有給_付与月_開始月_事業所単位", "有給更新年度");
    public static readonly FieldDef 有給_付与日数_区分 = new("有給_付与日数_区分", "付与日数区分");
    public static readonly FieldDef 有給_付与日数_初年度 = new("有給_付与日数_初年度", "初年度付与日数");
    public static readonly FieldDef 有給_付与日数_次年度増加日数 = new("有給_付与日数_次年度増加日数", "次年度増加日数");
    public static readonly FieldDef 有給_付与日数_次次年度増加日数 = new("有給_付与日数_次次年度増加日数", "次々年度以降増加日数");
    public static readonly FieldDef 有給_付与日数_上限 = new("有給_付与日数_上限", "最高付与日数");
    public static readonly FieldDef 有給_管理簿作成区分 = new("有給_管理簿作成区分", "有給管理簿");
    public static readonly FieldDef 有給_基準日区分 = new("有給_基準日区分", "基準日");
    /// <summary>
    /// Labels with an ASCII space, like these social-insurance rows, are the ones for which
    /// WideSpaceAliases yields an alias.
    /// </summary>
    public static readonly FieldDef 社保_健保_端数処理法令区分 = new("社保_健保_端数処理法令区分", "健康保険 端数処理法令区分");
    public static readonly FieldDef 社保_健保_端数処理区分 = new("社保_健保_端数処理区分", "健康保険 端数処理区分");
    public static readonly FieldDef 社保_健保_切上額 = new("社保_健保_切上額", "健康保険 切上額");
    public static readonly FieldDef 社保_厚年_端数処理法令区分 = new("社保_厚年_端数処理法令区分", "厚生年金 端数処理法令区分");
    public static readonly FieldDef 社保_厚年_端数処理区分 = new("社保_厚年_端数処理区分", "厚生年金 端数処理区分");
    public static readonly FieldDef 社保_厚年_切上額 = new("社保_厚年_切上額", "厚生年金 切上額");
    public static readonly FieldDef 社保_健保_介護保険料調整方法 = new("社保_健保_介護保険料調整方法", "保険料計算方法");
    public static readonly FieldDef 社保_控除月区分 = new("社保_控除月区分", "控除月");
    public static readonly FieldDef 労保_端数処理区分 = new("労保_端数処理区分", "端数処理雇用保険料");
    public static readonly FieldDef 日付入力形式 = new("日付入力形式", "日付形式区分");
    /// <summary>
    /// KenpoTekiyoChoices.Offer filters the choices for this field, keeping codes 3 and 5 only when
    /// already current.
    /// </summary>
    public static readonly FieldDef 健保_保険者区分 = new("健保_保険者区分", "健保適用区分");
    public static readonly FieldDef 健保_協会支部コード = new("健保_協会支部コード", "協会けんぽ");
    public static readonly FieldDef 健保_最終番号 = new("健保_最終番号", "健保最終番号");
    public static readonly FieldDef 健保_自動採番 = new("健保_自動採番", "健保番号自動採番");
    public static readonly FieldDef 健保_適用年月日 = new("健保_適用年月日", "健保適用年月日");
    public static readonly FieldDef 健保組合コード = new("健保組合コード", "健康保険組合");
    public static readonly FieldDef 健組_編入年月日 = new("健組_編入年月日", "健保組合 編入年月日");
    public static readonly FieldDef 健組_社会保険事業所整理記号_前 = new("健組_社会保険事業所整理記号_前", "健保組合 整理記号1");
    public static readonly FieldDef 健組_社会保険事業所整理記号_後 = new("健組_社会保険事業所整理記号_後", "健保組合 整理記号2");
    public static readonly FieldDef 健組_社会保険事業所番号 = new("健組_社会保険事業所番号", "健保組合 事業所番号");
    public static readonly FieldDef 厚年_適用区分 = new("厚年_適用区分", "厚生年金 適用区分");
    public static readonly FieldDef 厚年_適用年月日 = new("厚年_適用年月日", "厚生年金 適用年月日");
    public static readonly FieldDef 基金団体コード = new("基金団体コード", "厚年基金団体");
    public static readonly FieldDef 基金_加入年月日 = new("基金_加入年月日", "基金団体 加入年月日");
    public static readonly FieldDef 基金_事業所整理記号_前 = new("基金_事業所整理記号_前", "基金団体 整理記号1");
    public static readonly FieldDef 基金_事業所整理記号_後 = new("基金_事業所整理記号_後", "基金団体 整理記号2");
    public static readonly FieldDef 基金_事業所番号 = new("基金_事業所番号", "基金団体 事業所番号");
    /// <summary>
    /// "事業所整理記号 漢字" contains a space, so its import column gets the full-width-space alias.
    /// </summary>
    public static readonly FieldDef 健保_社会保険事業所整理記号_漢字 = new("健保_社会保険事業所整理記号_漢字", "事業所整理記号 漢字");
    public static readonly FieldDef 健保_社会保険事業所整理記号_カナ = new("健保_社会保険事業所整理記号_カナ", "事業所整理記号 カナ");
    /// <summary>
    /// These labels use full-width parentheses but no ASCII space, so they get no alias.
    /// </summary>
    public static readonly FieldDef 健保_社会保険事業所整理記号_協会けんぽ_前 = new("健保_社会保険事業所整理記号_協会けんぽ_前", "事業所整理記号（健保協会用）1");
    public static readonly FieldDef 健保_社会保険事業所整理記号_協会けんぽ_後 = new("健保_社会保険事業所整理記号_協会けんぽ_後", "事業所整理記号（健保協会用）2");
    public static readonly FieldDef 健保_社会保険事業所整理記号_CSV用_数字 = new("健保_社会保険事業所整理記号_CSV用_数字", "事業所整理記号（電子申請CSV添付方式用）数字");
    public static readonly FieldDef 健保_社会保険事業所整理記号_CSV用_カナ = new("健保_社会保険事業所整理記号_CSV用_カナ", "事業所整理記号（電子申請CSV添付方式用）カナ");
    public static readonly FieldDef 管轄年金事務所コード = new("管轄年金事務所コード", "管轄年金事務所");
    public static readonly FieldDef 健保_社会保険事業所番号 = new("健保_社会保険事業所番号", "事業所番号");
    public static readonly FieldDef 特定適用事業所区分 = new("特定適用事業所区分", "特定適用事業所");
    public static readonly FieldDef 主となる労災業種 = new("主となる労災業種", "主となる労災業種");
    public static readonly FieldDef 主となる雇用保険事業種類 = new("主となる雇用保険事業種類", "主となる雇用保険事業種類");

    // 表示ラベルはこちらに集約。表記を変える場合はここだけを編集する。
    public static readonly FieldDef 健保組合整理記号_表示 = new("健組_社会保険事業所整理記号_前", "健保組合 整理記号");
    /// <summary>
    /// Display variants reuse the key of an existing first-part or kanji field with a caption
    /// lacking the trailing number or suffix, so two FieldDefs share one key here.
    /// </summary>
    public static readonly FieldDef 基金団体整理記号_表示 = new("基金_事業所整理記号_前", "基金団体 整理記号");
    public static readonly FieldDef 事業所整理記号_表示 = new("健保_社会保険事業所整理記号_漢字", "事業所整理記号");
    public static readonly FieldDef 事業所整理記号_健保協会用_表示 = new("健保_社会保険事業所整理記号_協会けんぽ_前", "事業所整理記号（健保協会用）");
    /// <summary>
    /// Keyed like the 数字 part; only the label differs from the field above.
    /// </summary>
    public static readonly FieldDef 事業所整理記号_CSV用_表示 = new("健保_社会保険事業所整理記号_CSV用_数字", "事業所整理記号（電子申請CSV添付方式用）");
}
