using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Lanletro.Core.Entities;
using Lanletro.Core.Interfaces;
using Lanletro.Core.Services.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;
using Lanletro.Core.Services.Dto;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Components;
using Lanletro.Core.Data;
using Lanletro.Shared.Constants.HelpText;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;


public partial class GallenoNsj100Page : ComponentBase, IAsyncDisposable
{
    // 一括変更用の getter。DTO プロパティのみを参照する。
    private static readonly IReadOnlyList<Func<OfficeDto, string>> BulkEditGetters = new Func<OfficeDto, string>[]
    {
        x => x.事業所名称, x => x.事業所カナ名, x => x.事業所略称,
        x => x.事業所カナ略称, x => x.事業形態区分, x => x.法人番号,
        x => x.郵便番号, x => x.都道府県コード, x => x.住所1,
        x => x.住所2, x => x.住所カナ1, x => x.住所カナ2,
        x => x.電話番号, x => x.FAX番号, x => x.代表者氏名,
        x => x.代表者カナ名, x => x.代表者職名, x => x.代表者生年月日?.ToString("yyyyMMdd"),
        x => x.代表者郵便番号, x => x.代表者都道府県コード, x => x.代表者住所1,
        x => x.代表者住所2, x => x.代表者住所1カナ, x => x.代表者住所2カナ,
        x => x.代表者電話番号, x => x.代表者FAX番号, x => x.代表者携帯電話番号,
        x => x.代表者メールアドレス, x => x.事業開始年月日, x => x.決算月,
        x => x.処理コード, x => x.地区コード, x => x.産業分類コード,
        x => x.メモ, x => x.給与計算有無, x => x.賃金入力方法区分,
        x => x.所得税_年末調整有無, x => x.所得税_計算区分, x => x.部門使用有無,
        x => x.所得税_徴収義務者番号, x => x.健保_保険者区分, x => x.健保_適用年月日,
        x => x.厚年_適用区分, x => x.厚年_適用年月日, x => x.管轄年金事務所コード,
        x => x.特定適用事業所区分, x => x.主となる労災業種,
    };

    #region 部品参照

    // 部品定義そのものは OfficeFields に集約。
    private static readonly IReadOnlyList<(string FormatCtl, Field Field)> KenpoUnionSeiriParts = Parts(
        OfficeFields.健組_社会保険事業所整理記号_前,
        r => r.健組_社会保険事業所整理記号_前,
        OfficeFields.健組_社会保険事業所整理記号_後,
        r => r.健組_社会保険事業所整理記号_後);

    /// <summary>
    /// The pension-fund office reference symbol is split into a front part and a back part. Parts
    /// pairs each field definition with the getter for the same-named entity property. The front
    /// part must be paired with the front getter and the back with the back getter. If they are
    /// crossed, the two halves are read into the wrong fields.
    /// </summary>
    private static readonly IReadOnlyList<(string FormatCtl, Field Field)> KikinSeiriParts = Parts(
        OfficeFields.基金_事業所整理記号_前,
        r => r.基金_事業所整理記号_前,
        OfficeFields.基金_事業所整理記号_後,
        r => r.基金_事業所整理記号_後);

    /// <summary>
    /// Same pairing for the health-insurance office reference symbol, with a kanji part and a kana
    /// part. Each OfficeFields entry must be followed by the getter for the same property.
    /// </summary>
    private static readonly IReadOnlyList<(string FormatCtl, Field Field)> OfficeSeiriParts = Parts(
        OfficeFields.健保_社会保険事業所整理記号_漢字,
        r => r.健保_社会保険事業所整理記号_漢字,
        OfficeFields.健保_社会保険事業所整理記号_カナ,
        r => r.健保_社会保険事業所整理記号_カナ);

    /// <summary>
    /// Front and back parts of the reference symbol used for the Japan Health Insurance Association
    /// (協会けんぽ). These are kept separate from the kanji and kana pair above, and each has its own
    /// front and back columns in the social-insurance CSV.
    /// </summary>
    private static readonly IReadOnlyList<(string FormatCtl, Field Field)> OfficeSeiriKyokaiParts = Parts(
        OfficeFields.健保_社会保険事業所整理記号_協会けんぽ_前,
        r => r.健保_社会保険事業所整理記号_協会けんぽ_前,
        OfficeFields.健保_社会保険事業所整理記号_協会けんぽ_後,
        r => r.健保_社会保険事業所整理記号_協会けんぽ_後);

    /// <summary>
    /// Digit and kana parts of the reference symbol in the form used for CSV. These two fields also
    /// appear as separate columns in OfficeSyahoImportFields, so the pairing here and the column
    /// definitions there must stay aligned.
    /// </summary>
    private static readonly IReadOnlyList<(string FormatCtl, Field Field)> OfficeSeiriCsvParts = Parts(
        OfficeFields.健保_社会保険事業所整理記号_CSV用_数字,
        r => r.健保_社会保険事業所整理記号_CSV用_数字,
        OfficeFields.健保_社会保険事業所整理記号_CSV用_カナ,
        r => r.健保_社会保険事業所整理記号_CSV用_カナ);

    /// <summary>
    /// Maps the stored calculation-class codes "1" and "2" to their display labels. Any code not
    /// listed here has no entry in this dictionary.
    /// </summary>
    private static readonly Dictionary<string, string> _calcClassLabels = new()
    {
        ["1"] = "賃金集計より算出",
        ["2"] = "請負金額より算出",
    };
    /// <summary>
    /// Confirmation shown before opening the legacy print menu. The message tells the user that
    /// this menu reads data from the old system, so edits made in the current system will not
    /// appear in the printout. The options are static and shared by every page instance, so treat
    /// them as read-only.
    /// </summary>
    private static readonly Lanletro.Shared.Models.MessageBoxOptions LegacyPrintConfirmOptions = new()
    {
        Type = MessageBoxType.Confirm,
        Title = "確認",
        Message = new MarkupString("この印刷メニューでは旧システムのデータを参照します。<br>Lunomaで登録・変更した内容は反映されませんので、ご注意ください。"),
        YesButtonText = "OK",
        CancelButtonText = "キャンセル",
    };

    #endregion

    #region インポート/エクスポート

    // インポート/エクスポートのモード定義。
    private static readonly IReadOnlyList<NsModeDefinition<NsListSelectMode>> ModeDefs =
    [
        new(NsListSelectMode.Import, "インポート", IconKey.Import),
        new(NsListSelectMode.Export, "エクスポート", IconKey.Export),
    ];

    // 事業所基本情報の CSV 項目一覧。
    private static readonly List<ImportMasterField> OfficeImportFields = ImportFieldRules.Bind(
        OfficeValidation.ValidateOfficeImportField,
        Fld(OfficeFields.事業所コード) with { BindingRequirement = ImportBindingRequirement.Required },
        Fld(OfficeFields.事業所名称) with { BindingRequirement = ImportBindingRequirement.Optional },
        Fld(OfficeFields.事業所カナ名) with { BindingRequirement = ImportBindingRequirement.Optional },
        Fld(OfficeFields.事業所略称),
        Fld(OfficeFields.事業所カナ略称),
        Fld(OfficeFields.事業形態区分) with { IsKubun = true, KubunCodeKey = "business_type_id" },
        Fld(OfficeFields.法人番号),
        Fld(OfficeFields.郵便番号) with { BindingRequirement = ImportBindingRequirement.Optional, Normalization = ImportValueNormalization.ZipAutoHyphen },
        Lanletro.Shared.Import.CommonImportFields.PrefectureCode("都道府県コード", OfficeFields.都道府県コード.Display) with { BindingRequirement = ImportBindingRequirement.Optional },
        Fld(OfficeFields.住所1) with { BindingRequirement = ImportBindingRequirement.Optional, IsConcat = true },
        Fld(OfficeFields.住所2) with { IsConcat = true },
        Fld(OfficeFields.住所カナ1) with { IsConcat = true },
        Fld(OfficeFields.住所カナ2) with { IsConcat = true },
        Fld(OfficeFields.電話番号) with { BindingRequirement = ImportBindingRequirement.Optional, IsConcat = true },
        Fld(OfficeFields.FAX番号) with { IsConcat = true },
        Fld(OfficeFields.代表者氏名) with { BindingRequirement = ImportBindingRequirement.Optional, IsConcat = true },
        Fld(OfficeFields.代表者カナ名) with { IsConcat = true },
        Fld(OfficeFields.代表者職名) with { IsConcat = true },
        Fld(OfficeFields.代表者生年月日) with { IsConcat = true },
        Fld(OfficeFields.代表者郵便番号) with { Normalization = ImportValueNormalization.ZipAutoHyphen, IsConcat = true },
        Lanletro.Shared.Import.CommonImportFields.PrefectureCode(OfficeFields.代表者都道府県コード.DbKey, OfficeFields.代表者都道府県コード.Display) with { IsConcat = true },
        Fld(OfficeFields.代表者住所1) with { IsConcat = true },
        Fld(OfficeFields.代表者住所2) with { IsConcat = true },
        Fld(OfficeFields.代表者住所1カナ) with { IsConcat = true },
        Fld(OfficeFields.代表者住所2カナ) with { IsConcat = true },
        Fld(OfficeFields.代表者電話番号) with { IsConcat = true },
        Fld(OfficeFields.代表者FAX番号) with { IsConcat = true },
        Fld(OfficeFields.代表者携帯電話番号) with { IsConcat = true },
        Fld(OfficeFields.代表者メールアドレス) with { IsConcat = true },
        Fld(OfficeFields.事業開始年月日),
        Fld(OfficeFields.決算月) with { IsKubun = true, KubunCodeKey = "settlement_month", BindingRequirement = ImportBindingRequirement.Optional },
        Fld(OfficeFields.処理コード),
        Fld(OfficeFields.地区コード),
        Fld(OfficeFields.産業分類コード),
        Fld(OfficeFields.メモ),
        Fld(OfficeFields.契約終了日));

    // 事業所(給与) の CSV 項目一覧 (29 列)。
    private static readonly List<ImportMasterField> OfficeSettingImportFields = ImportFieldRules.Bind(
        OfficeValidation.ValidateOfficeSettingImportField,
        Fld(OfficeFields.部門使用有無) with { IsKubun = true, KubunCodeKey = "dept_use_flg" },
        Fld(OfficeFields.給与計算有無) with { IsKubun = true, KubunCodeKey = "ky_calc_flg" },
        Fld(OfficeFields.賃金入力方法区分) with { IsKubun = true, KubunCodeKey = "pay_input_id" },
        Fld(OfficeFields.給与現金支払初期値設定区分) with { IsKubun = true, KubunCodeKey = "yes_no_flg" },
        Fld(OfficeFields.所得税_年末調整有無) with { IsKubun = true, KubunCodeKey = "nencyo_flg" },
        Fld(OfficeFields.所得税_計算区分) with { IsKubun = true, KubunCodeKey = "income_tax_calc_id" },
        Fld(OfficeFields.所得税_税務署コード),
        Fld(OfficeFields.有給_有給管理区分) with { IsKubun = true, KubunCodeKey = "paid_leave_mng_id" },
        Fld(OfficeFields.有給_繰越区分) with { IsKubun = true, KubunCodeKey = "paid_leave_rest_id" },
        Fld(OfficeFields.有給_付与月_区分) with { IsKubun = true, KubunCodeKey = "paid_leave_grand_id" },
        Fld(OfficeFields.有給_付与月_初年度),
        Fld(OfficeFields.有給_付与月_開始月_事業所単位) with { IsKubun = true, KubunCodeKey = "paid_leave_grand_start_galleno" },
        Fld(OfficeFields.有給_付与日数_区分) with { IsKubun = true, KubunCodeKey = "paid_leave_grand_day_id" },
        Fld(OfficeFields.有給_付与日数_初年度),
        Fld(OfficeFields.有給_付与日数_次年度増加日数),
        Fld(OfficeFields.有給_付与日数_次次年度増加日数),
        Fld(OfficeFields.有給_付与日数_上限),
        Fld(OfficeFields.有給_管理簿作成区分) with { IsKubun = true, KubunCodeKey = "paid_leave_record_id" },
        Fld(OfficeFields.有給_基準日区分) with { IsKubun = true, KubunCodeKey = "paid_leave_std_date_id" },
        Fld(OfficeFields.社保_健保_端数処理法令区分) with { IsKubun = true, KubunCodeKey = "konen_round_leagal_id" },
        Fld(OfficeFields.社保_健保_端数処理区分) with { IsKubun = true, KubunCodeKey = "konen_round_id" },
        Fld(OfficeFields.社保_健保_切上額),
        Fld(OfficeFields.社保_厚年_端数処理法令区分) with { IsKubun = true, KubunCodeKey = "konen_round_leagal_id" },
        Fld(OfficeFields.社保_厚年_端数処理区分) with { IsKubun = true, KubunCodeKey = "konen_round_id" },
        Fld(OfficeFields.社保_厚年_切上額),
        Fld(OfficeFields.社保_健保_介護保険料調整方法) with { IsKubun = true, KubunCodeKey = "kaigo_adjust_method" },
        Fld(OfficeFields.社保_控除月区分) with { IsKubun = true, KubunCodeKey = "syaho_deduction_mm_id" },
        Fld(OfficeFields.労保_端数処理区分) with { IsKubun = true, KubunCodeKey = "rouho_round_id" },
        Fld(OfficeFields.日付入力形式) with { IsKubun = true, KubunCodeKey = "date_fmt_inp" });

    // 事業所(社保) の CSV 項目一覧。
    private static readonly List<ImportMasterField> OfficeSyahoImportFields = ImportFieldRules.Bind(
        OfficeValidation.ValidateOfficeSyahoImportField,
        Fld(OfficeFields.健保_保険者区分) with { IsKubun = true, KubunCodeKey = "galleno_kenpo_insurer_id" },
        Lanletro.Shared.Import.CommonImportFields.PrefectureCode(OfficeFields.健保_協会支部コード.DbKey, OfficeFields.健保_協会支部コード.Display, OfficeFields.WideSpaceAliases(OfficeFields.健保_協会支部コード)),
        Fld(OfficeFields.健保_最終番号),
        Fld(OfficeFields.健保_自動採番) with { IsKubun = true, KubunCodeKey = "galleno_kenpo_auto" },
        Fld(OfficeFields.健保_適用年月日),
        Fld(OfficeFields.健保組合コード),
        Fld(OfficeFields.健組_編入年月日),
        Fld(OfficeFields.健組_社会保険事業所整理記号_前),
        Fld(OfficeFields.健組_社会保険事業所整理記号_後),
        Fld(OfficeFields.健組_社会保険事業所番号),
        Fld(OfficeFields.厚年_適用区分) with { IsKubun = true, KubunCodeKey = "galleno_konen_id" },
        Fld(OfficeFields.厚年_適用年月日),
        Fld(OfficeFields.基金団体コード),
        Fld(OfficeFields.基金_加入年月日),
        Fld(OfficeFields.基金_事業所整理記号_前),
        Fld(OfficeFields.基金_事業所整理記号_後),
        Fld(OfficeFields.基金_事業所番号),
        Fld(OfficeFields.健保_社会保険事業所整理記号_漢字),
        Fld(OfficeFields.健保_社会保険事業所整理記号_カナ),
        Fld(OfficeFields.健保_社会保険事業所整理記号_協会けんぽ_前),
        Fld(OfficeFields.健保_社会保険事業所整理記号_協会けんぽ_後),
        Fld(OfficeFields.健保_社会保険事業所整理記号_CSV用_数字),
        Fld(OfficeFields.健保_社会保険事業所整理記号_CSV用_カナ),
        Fld(OfficeFields.管轄年金事務所コード),
        Fld(OfficeFields.健保_社会保険事業所番号),
        Fld(OfficeFields.特定適用事業所区分) with { IsKubun = true, KubunCodeKey = "spec_galleno_id" });

    // 事業所(労保) の CSV 項目一覧。
    private static readonly List<ImportMasterField> OfficeRouhoSettingImportFields = ImportFieldRules.Bind(
        OfficeValidation.ValidateOfficeRouhoSettingImportField,
        Fld(OfficeFields.主となる労災業種) with { IsKubun = true, KubunSource = KubunSource.ApiEndpoint, KubunApiUrl = RosaiKubunOptionsUrl },
        Fld(OfficeFields.主となる雇用保険事業種類) with { IsKubun = true, KubunCodeKey = "koho_id" });

    /// <summary>事業所基本情報/給与/社保/労保マスタのインポート対象キー列(事業所コード)。</summary>
    private static readonly IReadOnlyList<string> OfficeImportKeyFieldIds = ["事業所コード"];

    /// <summary>
    /// Each table is constructed with its table key passed for both of its first two arguments, and
    /// each key is paired with its own field list. The four tables correspond to the basic,
    /// payroll, social-insurance and labour-insurance CSV column sets above. Each of those sets is
    /// bound to its own validator, so swapping a key or a list here would run one set's columns
    /// through another set's validator. All four share OfficeImportKeyFieldIds, a single key
    /// column. Of the four field lists, only OfficeImportFields declares 事業所コード, and marks it
    /// Required.
    /// </summary>
    private static readonly IReadOnlyList<ImportMasterTable> OfficeMasterTables =
    [
        new(OfficeBasicTableKey, OfficeBasicTableKey, OfficeImportFields),
        new(OfficeSettingTableKey, OfficeSettingTableKey, OfficeSettingImportFields),
        new(OfficeSyahoTableKey, OfficeSyahoTableKey, OfficeSyahoImportFields),
        new(OfficeRouhoSettingTableKey, OfficeRouhoSettingTableKey, OfficeRouhoSettingImportFields),
    ];

    #endregion

    #region 事業所労保(一括インポート/エクスポート)

    /// <summary>
    /// 事業所労保マスタの CSV 項目一覧。
    /// </summary>
    private static readonly List<ImportMasterField> OfficeRouhoImportFields = ImportFieldRules.Bind(
        RouhoEntryValidation.ValidateImportField,
        RFld(OfficeRouhoFields.事業所コード) with { BindingRequirement = ImportBindingRequirement.Required },
        RFld(OfficeRouhoFields.事業所労保コード) with { BindingRequirement = ImportBindingRequirement.Required, KeyCanonicalizer = RouhoEntryValidation.CanonicalizeCode },
        RFld(OfficeRouhoFields.労働保険名称) with { BindingRequirement = ImportBindingRequirement.Optional },
        RFld(OfficeRouhoFields.労保関係成立区分) with { BindingRequirement = ImportBindingRequirement.Optional, IsKubun = true, KubunCodeKey = "rouho_start_id" },
        RFld(OfficeRouhoFields.事務組合コード) with { BindingRequirement = ImportBindingRequirement.Optional },
        RFld(OfficeRouhoFields.労保末尾番号) with { BindingRequirement = ImportBindingRequirement.Optional },
        RFld(OfficeRouhoFields.労保番号1), RFld(OfficeRouhoFields.労保番号2),
        RFld(OfficeRouhoFields.労保番号3), RFld(OfficeRouhoFields.労保番号4),
        RFld(OfficeRouhoFields.労保枝番号),
        RFld(OfficeRouhoFields.労保関係適用区分) with { BindingRequirement = ImportBindingRequirement.Optional, IsKubun = true, KubunCodeKey = "rouho_apply_id" },
        RFld(OfficeRouhoFields.労保関係成立年月日),
        RFld(OfficeRouhoFields.事業場コード),
        RFld(OfficeRouhoFields.労保保険料支払区分) with { BindingRequirement = ImportBindingRequirement.Optional, IsKubun = true, KubunCodeKey = "rouho_pay_id" },
        RFld(OfficeRouhoFields.労保関係計算区分) with { BindingRequirement = ImportBindingRequirement.Optional, IsKubun = true, KubunCodeKey = "rouho_calc_id" },
        RFld(OfficeRouhoFields.取引銀行コード),
        RFld(OfficeRouhoFields.事務組合銀行コード),
        RFld(OfficeRouhoFields.労保関係消滅年月日),
        RFld(OfficeRouhoFields.労保関係消滅理由) with { IsKubun = true, KubunCodeKey = "rouho_end_reason" },
        RFld(OfficeRouhoFields.労保担当者氏名) with { IsConcat = true },
        RFld(OfficeRouhoFields.監督署コード),
        RFld(OfficeRouhoFields.事業概要),
        RFld(OfficeRouhoFields.事業種類コード) with { BindingRequirement = ImportBindingRequirement.Optional,
            IsKubun = true, KubunSource = KubunSource.ApiEndpoint, KubunApiUrl = RosaiKubunOptionsUrl },
        RFld(OfficeRouhoFields.事業種類細目コード) with { BindingRequirement = ImportBindingRequirement.Optional },
        RFld(OfficeRouhoFields.雇保事業所番号1) with { BindingRequirement = ImportBindingRequirement.Optional },
        RFld(OfficeRouhoFields.雇保事業所番号2) with { BindingRequirement = ImportBindingRequirement.Optional },
        RFld(OfficeRouhoFields.雇保事業所番号3) with { BindingRequirement = ImportBindingRequirement.Optional },
        RFld(OfficeRouhoFields.雇保区分) with { BindingRequirement = ImportBindingRequirement.Optional, IsKubun = true, KubunCodeKey = "koho_id" },
        RFld(OfficeRouhoFields.安定所コード));

    /// <summary>事業所労保マスタ(インポート/エクスポートで共通に使う参照テーブル)。</summary>
    public static readonly IReadOnlyList<ImportMasterTable> GallenoDetailRouhoMasterTables =
    [
        new("事業所労保マスタ", "事業所労保マスタ", OfficeRouhoImportFields),
    ];

    /// <summary>
    /// Composite key for the labour-insurance master import: an incoming row is matched on both the
    /// office code and the office labour-insurance code. The office code alone is not enough,
    /// because one office can have several labour-insurance entries. The second key column is
    /// declared with KeyCanonicalizer = RouhoEntryValidation.CanonicalizeCode, so it is compared in
    /// canonical form when rows are keyed. If you reorder or rename these ids, they must still
    /// match the field ids declared in OfficeRouhoImportFields.
    /// </summary>
    private static readonly IReadOnlyList<string> OfficeRouhoImportKeyFieldIds = ["事業所コード", "事業所労保コード"];

    #endregion
}
