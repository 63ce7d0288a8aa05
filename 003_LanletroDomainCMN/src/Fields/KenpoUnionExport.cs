/*
 * Builds the column list for exporting KenpoUnionDto records, pairing each key from
 * KenpoUnionFields with a selector that reads one DTO property. The definition is created once,
 * when the class is first used, and every caller reads that same instance.
 */
using Lanletro.Domain.CMN.Services.KenpoUnion;
using Lanletro.Shared.Export;

namespace Lanletro.Domain.CMN.Fields;

/// <summary>健保組合エクスポート定義（UI / API 共通）。</summary>
public static class KenpoUnionExport
{
    /// <summary>
    /// Each AddColumn returns the definition, so the whole chain is one expression assigned to
    /// Definition. Every column copies the DTO value unchanged except the prefecture, which goes
    /// through Internal.CmnFormat.Prefecture first. Column keys come from the FieldDef DbKey
    /// values, so changing a key in KenpoUnionFields changes it here too.
    /// </summary>
    public static readonly ExportDefinition<KenpoUnionDto> Definition = new ExportDefinition<KenpoUnionDto>()
        .AddColumn(KenpoUnionFields.Code.DbKey, x => x.健保組合コード)
        .AddColumn(KenpoUnionFields.Name.DbKey, x => x.健保組合名称)
        .AddColumn(KenpoUnionFields.InsurerNumber.DbKey, x => x.保険者番号)
        .AddColumn(KenpoUnionFields.PrefectureCode.DbKey, x => Internal.CmnFormat.Prefecture(x.都道府県コード))
        .AddColumn(KenpoUnionFields.PostalCode.DbKey, x => x.郵便番号)
        .AddColumn(KenpoUnionFields.Address1.DbKey, x => x.住所1)
        .AddColumn(KenpoUnionFields.Address2.DbKey, x => x.住所2)
        .AddColumn(KenpoUnionFields.Tel.DbKey, x => x.電話番号)
        .AddColumn(KenpoUnionFields.Fax.DbKey, x => x.FAX番号)
        .AddColumn(KenpoUnionFields.KaigoAdjustMethod.DbKey, x => x.健組介護保険料調整方法)
        .AddColumn(KenpoUnionFields.ChoseiAdjustMethod.DbKey, x => x.健組調整保険料調整方法)
        .AddColumn(KenpoUnionFields.Memo.DbKey, x => x.メモ)
        .AddColumn(KenpoUnionFields.ShikakuShutokuName.DbKey, x => x.資格取得届名称)
        .AddColumn(KenpoUnionFields.ShikakuSoushitsuName.DbKey, x => x.資格喪失届名称)
        .AddColumn(KenpoUnionFields.SanteiKisoName.DbKey, x => x.算定基礎届名称)
        .AddColumn(KenpoUnionFields.GetsugakuHenkouName.DbKey, x => x.月額変更届名称)
        .AddColumn(KenpoUnionFields.ShoyoShiharaiName.DbKey, x => x.賞与支払届名称)
        .AddColumn(KenpoUnionFields.HifuyoshaIdouName.DbKey, x => x.被扶養者異動届名称);
}
