/*
 * Declares one FieldDef per health insurance union master column from a key string, a display
 * label and, for most, the name of a Keys member. Keys repeats each key string as a compile-time
 * constant. Export columns read the FieldDef DbKey, and the import labels read Display.
 * KenpoUnionImport takes its field Ids from Keys through a using static directive, so each Keys
 * value must stay equal to the first string passed to the FieldDef of the same name, as every
 * definition here keeps it.
 */
using Lanletro.Shared.Fields;

namespace Lanletro.Domain.CMN.Fields;

/// <summary>健保組合マスタのフィールド契約 — DB キー / 表示名 / ローカライズのキー（単一)。</summary>
public static class KenpoUnionFields
{
    /// <summary>ログ／書式向けの短名（表示は各項目が <c>.Display</c>）。</summary>
    public const string MasterName = "健保組合マスタ";

    /// <summary>
    /// 健保組合コード — DB は文字列キー (<c>健保組合コード</c>)。
    /// </summary>
    public static readonly FieldDef Code = new("健保組合コード", "健保組合コード", nameof(Keys.Code));

    /// <summary>健保組合名称。</summary>
    public static readonly FieldDef Name = new("健保組合名称", "健保組合名称", nameof(Keys.Name));

    /// <summary>保険者番号。</summary>
    public static readonly FieldDef InsurerNumber = new("保険者番号", "保険者番号", nameof(Keys.InsurerNumber));

    /// <summary>都道府県コード（コードキー引き）。</summary>
    public static readonly FieldDef PrefectureCode = new("都道府県コード", "都道府県", nameof(Keys.PrefectureCode));

    /// <summary>郵便番号。</summary>
    public static readonly FieldDef PostalCode = new("郵便番号", "郵便番号", nameof(Keys.PostalCode));

    /// <summary>住所1。</summary>
    public static readonly FieldDef Address1 = new("住所1", "住所1", nameof(Keys.Address1));

    /// <summary>住所2。</summary>
    public static readonly FieldDef Address2 = new("住所2", "住所2", nameof(Keys.Address2));

    /// <summary>電話番号。</summary>
    public static readonly FieldDef Tel = new("電話番号", "電話番号", nameof(Keys.Tel));

    /// <summary>FAX番号。</summary>
    public static readonly FieldDef Fax = new("FAX番号", "FAX番号", nameof(Keys.Fax));

    /// <summary>健組介護保険料調整方法（健組介護保険料調整方法）。表示は「保険料計算方法」。</summary>
    public static readonly FieldDef KaigoAdjustMethod = new("健組介護保険料調整方法", "保険料計算方法", nameof(Keys.KaigoAdjustMethod));

    /// <summary>健組調整保険料調整方法（健組調整保険料調整方法）。表示は「調整保険料計算方法」。</summary>
    public static readonly FieldDef ChoseiAdjustMethod = new("健組調整保険料調整方法", "調整保険料計算方法", nameof(Keys.ChoseiAdjustMethod));

    /// <summary>メモ。</summary>
    public static readonly FieldDef Memo = new("メモ", "メモ");

    /// <summary>資格取得届名称。</summary>
    public static readonly FieldDef ShikakuShutokuName = new("資格取得届名称", "資格取得届", nameof(Keys.ShikakuShutokuName));

    /// <summary>資格喪失届名称。</summary>
    public static readonly FieldDef ShikakuSoushitsuName = new("資格喪失届名称", "資格喪失届", nameof(Keys.ShikakuSoushitsuName));

    /// <summary>算定基礎届名称。</summary>
    public static readonly FieldDef SanteiKisoName = new("算定基礎届名称", "算定基礎届", nameof(Keys.SanteiKisoName));

    /// <summary>月額変更届名称。</summary>
    public static readonly FieldDef GetsugakuHenkouName = new("月額変更届名称", "月額変更届", nameof(Keys.GetsugakuHenkouName));

    /// <summary>賞与支払届名称。</summary>
    public static readonly FieldDef ShoyoShiharaiName = new("賞与支払届名称", "賞与支払届", nameof(Keys.ShoyoShiharaiName));

    /// <summary>被扶養者異動届名称。</summary>
    public static readonly FieldDef HifuyoshaIdouName = new("被扶養者異動届名称", "被扶養者異動届", nameof(Keys.HifuyoshaIdouName));

    /// <summary>DB キー文字列（属性など定数を要する箇所用）。</summary>
    public static class Keys
    {
        /// <summary>
        /// KenpoUnionImport uses this both as the Code field Id and as the only entry of
        /// KeyFieldIds. By contrast, nameof(Keys.Code) in the FieldDef above yields the member name
        /// "Code", not this string.
        /// </summary>
        public const string Code = "健保組合コード";
        public const string Name = "健保組合名称";
        public const string InsurerNumber = "保険者番号";
        /// <summary>
        /// The FieldDef for this key displays 都道府県 without the コード suffix, so the key and the label
        /// users see differ.
        /// </summary>
        public const string PrefectureCode = "都道府県コード";
        public const string PostalCode = "郵便番号";
        public const string Address1 = "住所1";
        public const string Address2 = "住所2";
        public const string Tel = "電話番号";
        public const string Fax = "FAX番号";
        /// <summary>
        /// The key names an adjustment-method column, while the FieldDef displays a
        /// calculation-method label; the same holds for the next constant. The import reads this
        /// field through the kaigo_adjust_method code list.
        /// </summary>
        public const string KaigoAdjustMethod = "健組介護保険料調整方法";
        public const string ChoseiAdjustMethod = "健組調整保険料調整方法";
        /// <summary>
        /// Memo is the only FieldDef built without a third argument, but its key is still listed
        /// here because the import uses it as a field Id.
        /// </summary>
        public const string Memo = "メモ";
        public const string ShikakuShutokuName = "資格取得届名称";
        public const string ShikakuSoushitsuName = "資格喪失届名称";
        public const string SanteiKisoName = "算定基礎届名称";
        public const string GetsugakuHenkouName = "月額変更届名称";
        public const string ShoyoShiharaiName = "賞与支払届名称";
        /// <summary>
        /// KenpoUnionImport refers to these constants by bare name, so any field added to the
        /// import needs a constant here.
        /// </summary>
        public const string HifuyoshaIdouName = "被扶養者異動届名称";
    }
}
