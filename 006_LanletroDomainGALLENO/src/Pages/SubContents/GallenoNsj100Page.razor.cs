/*
 * Backs the office list page with bulk in-grid editing, the CSV import field and table
 * definitions, cell display formatters and the contract-expiry filter menu. Bulk editing starts by
 * cloning the loaded offices into an editable list plus a snapshot keyed by office SEQ. Dirtiness
 * is found by comparing the two through a fixed set of getters. Saving validates only dirty rows
 * against the collected grid columns, asks for confirmation, trims and sends the rows, then
 * reloads and re-enters bulk mode. Rows the service reports as failed are put back with the user's
 * input and kept marked as errors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Components.ContextMenu;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Fields;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Components;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.Services.CodeMaster;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// GALLENO_NSJ100 : 事業所一覧
///   menu_id='GALLENO_NSJ100' / prog_id='NSJ100'
///   フィルタ: 契約満期（含めない／含める／のみ）。
///   一括入力は一覧上で行内の項目を編集し、まとめて保存する。
/// </summary>
[Route("/galleno/nsj100")]
public partial class GallenoNsj100Page : ComponentBase, IAsyncDisposable
{
    private const string ProgramId = "NSJ100";
    private const string ListId = "spGallenoMst";
    /// <summary>
    /// MenuId tags every usage-log entry written by the bulk save, whether the outcome is Invalid,
    /// Cancelled, Failed or Applied.
    /// </summary>
    private const string MenuId = "GALLENO_NSJ100";

    private bool _searchUsedLogged;

    // ---- 検索パネル（データ切替型の AND 絞込） ----
    private NsKeywordMode _searchMode = NsKeywordMode.All;
    /// <summary>
    /// Starts at Exclude. The expiry context menu changes it and reapplies the filter, and the
    /// menu's check mark follows this value.
    /// </summary>
    private OfficeExpiryFilter _contractExpiry = OfficeExpiryFilter.Exclude;
    private bool _bulkNavInited;

    // 一括入力で入力エラーがあったとき、最初のエラー行へフォーカスを移す
    private bool _focusFirstErrorPending;
    // 保存成功後の再取り込みで SEQ が揃ったら、最初の編集可能セル（事業所SEQ）へ着地させる
    private bool _focusFirstCellPending;

    // 一括編集中の変更判定に使う項目の取得関数
    // 一括変更用の getter。DTO プロパティのみを参照する。
    private static readonly Func<OfficeDto, string?>[] BulkEditGetters = new Func<OfficeDto, string>[]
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

    /// <summary>
    /// Id selectors for the page's host elements. The button selectors target the button inside the
    /// host element rather than the host itself.
    /// </summary>
    private const string GridRootSelector = "#nsj100-grid-host";
    // 一括編集中だけ出す『保存』ボタン
    private const string BulkSaveSelector = "#nsj100-bulk-save-host button";
    // 一覧テーブル本体
    private const string ListRootSelector = "#nsj100-list-root";
    private const string ExecButtonSelector = "#nsj100-exec-host button";

    // JS から呼び出すための自分自身の参照
    private DotNetObjectReference<GallenoNsj100Page>? _selfRef;

    private NsSpreadDataGrid<OfficeDto>? _spread;
    private NsRecordCursorController? _cursor;
    private NsListShortcutController? _shortcuts;
    private bool _loading;
    /// <summary>
    /// The bulk save and HasBulkDirty act only when this is Bulk. GridClass also reads it to hide
    /// the selection column in None and Bulk modes.
    /// </summary>
    private NsListSelectMode _mode;

    /// <summary>
    /// The message is a MarkupString, so its &lt;br&gt; renders as a line break instead of being
    /// shown as escaped text. The options object is static and shared by every page instance.
    /// </summary>
    private static readonly MessageBoxOptions LegacyPrintConfirmOptions = new()
    {
        Type = MessageBoxType.Confirm,
        Title = "確認",
        Message = new MarkupString("この印刷メニューでは旧システムのデータを参照します。<br>Lunomaで登録・変更した内容は反映されませんので、ご注意ください。"),
        YesButtonText = "OK",
        CancelButtonText = "キャンセル",
    };
    // インポート/エクスポートのモード定義。
    private static readonly NsModeDefinition<NsListSelectMode>[] ModeDefs =
    [
        new(NsListSelectMode.Import, "インポート", IconKey.Import),
        new(NsListSelectMode.Export, "エクスポート", IconKey.Export),
    ];

    // ---- 取込 ----
    private const int OfficeImportBlockRows = 50;
    /// <summary>
    /// Declared readonly, so the duplicate policy for office imports cannot change while the page
    /// is alive.
    /// </summary>
    private readonly DuplicateHandling _officeImportDuplicateHandling = DuplicateHandling.Skip;
    /// <summary>
    /// Progress text and current/total counters for a running import, held on the page so the UI
    /// can redraw them as work advances.
    /// </summary>
    private string? _importProgressMessage;
    private int _importProgressCurrent;
    private int _importProgressTotal;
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
    /// <summary>
    /// This is a const, so its value is substituted at compile time. The static field initializers
    /// above can therefore use it even though it is declared after them. A static readonly field
    /// here would still be null when those initializers run.
    /// </summary>
    private const string RosaiKubunOptionsUrl = "api/system-db/workers-comp-business-type-masters/kubun-options";
    /// <summary>
    /// Each table key doubles as both the key and the display name in OfficeMasterTables below.
    /// </summary>
    private const string OfficeBasicTableKey = "事業所基本情報";
    private const string OfficeSettingTableKey = "事業所基本設定";
    private const string OfficeSyahoTableKey = "事業所社保情報";
    private const string OfficeRouhoSettingTableKey = "事業所労保設定";
    /// <summary>事業所基本情報/給与/社保/労保マスタのインポート対象キー列(事業所コード)。</summary>
    private static readonly IReadOnlyList<string> OfficeImportKeyFieldIds = ["事業所コード"];
    /// <summary>
    /// Static initializers run in textual order, so this list must stay below the four field lists
    /// it references. Moved above them, it would capture null field lists.
    /// </summary>
    private static readonly List<ImportMasterTable> OfficeMasterTables =
    [
        new(OfficeBasicTableKey, OfficeBasicTableKey, OfficeImportFields),
        new(OfficeSettingTableKey, OfficeSettingTableKey, OfficeSettingImportFields),
        new(OfficeSyahoTableKey, OfficeSyahoTableKey, OfficeSyahoImportFields),
        new(OfficeRouhoSettingTableKey, OfficeRouhoSettingTableKey, OfficeRouhoSettingImportFields),
    ];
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
    private static readonly List<ImportMasterTable> GallenoDetailRouhoMasterTables =
    [
        new("事業所労保マスタ", "事業所労保マスタ", OfficeRouhoImportFields),
    ];
    /// <summary>
    /// Office rows in the 労保 master are identified by this pair of columns, not by office code
    /// alone. The 事業所労保コード field above carries a KeyCanonicalizer so that key values can be
    /// canonicalized by RouhoEntryValidation.CanonicalizeCode.
    /// </summary>
    private static readonly IReadOnlyList<string> OfficeRouhoImportKeyFieldIds = ["事業所コード", "事業所労保コード"];

    // ---- sp_nsj100_Search 由来フィルタ ----
    private string? _bizType;
    private string? _kyCalc;
    private string? _payInput;
    private bool _payInputNot;
    private string? _nencho;
    private string? _yukyu;
    private string? _kenpo;
    private bool _kenpoNot;
    private string? _konen;
    private bool _konenNot;
    private string? _kenpoUnion;
    private string? _kikin;
    private string? _close;
    private string? _calc;

    // ---- 計算区分の自然文表示 ----
    /// <summary>
    /// Maps the stored calculation-class codes "1" and "2" to their display labels. Any code not
    /// listed here has no entry in this dictionary.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> _calcClassLabels =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["1"] = "賃金集計より算出",
            ["2"] = "請負金額より算出",
        };

    /// <summary>
    /// Both date conditions default to Between with both bounds null.
    /// </summary>
    private NsCompareOp _kenpoDateOp = NsCompareOp.Between;
    private DateTime? _kenpoDateFrom, _kenpoDateTo;

    private NsCompareOp _konenDateOp = NsCompareOp.Between;
    private DateTime? _konenDateFrom, _konenDateTo;

    private bool _isAdmin;

    // ---------------------------------------------------------------------
    // 一括入力
    //   _bulkRows      編集行（_allOffices の clone）
    //   _bulkOrig      dirty 判定用のスナップショット
    // ---------------------------------------------------------------------
    private void EnterBulk()
    {
        // Each row is cloned, so edits in the grid never touch _allOffices until a save and reload
        // replace it.
        _bulkRows = _allOffices.Select(r => r.Clone()).ToList();
        // A second, independent clone per row serves as the untouched baseline for IsDirty.
        // ToDictionary throws ArgumentException if two loaded rows share a 事業所SEQ.
        _bulkOrig = _allOffices.ToDictionary(r => r.事業所SEQ, r => r.Clone());
        // Entering bulk mode always starts with no error rows and no error cells.
        _bulkErrorSeqs = new HashSet<GallenoSeq>();
        _bulkErrorCells = new HashSet<(GallenoSeq, string)>();
    }

    private void ResetBulk()
    {
        // With an empty snapshot dictionary, IsDirty returns false for every row, so nothing
        // counts as changed after a reset.
        _bulkRows = new List<OfficeDto>();
        _bulkOrig = new Dictionary<GallenoSeq, OfficeDto>();
        _bulkErrorSeqs = new HashSet<GallenoSeq>();
        _bulkErrorCells = new HashSet<(GallenoSeq, string)>();
    }

    /// <summary>
    /// Treats null and an empty string as equal. For example, a field that was null and is cleared
    /// to "" in the grid does not make the row dirty.
    /// </summary>
    private static string Norm(string? s) => s ?? "";

    /// <summary>
    /// Only the fields read by BulkEditGetters count toward dirtiness. A row with no snapshot entry
    /// is never dirty. The birth date is compared as its yyyyMMdd string, so two DateTime values on
    /// the same day with different times compare equal.
    /// </summary>
    private bool IsDirty(OfficeDto item) =>
        _bulkOrig.TryGetValue(item.事業所SEQ, out var o)
        && BulkEditGetters.Any(get => Norm(get(item)) != Norm(get(o)));

    /// <summary>
    /// Always false outside bulk mode, whatever the edited rows contain.
    /// </summary>
    private bool HasBulkDirty() =>
        _mode == NsListSelectMode.Bulk && _bulkRows.Any(IsDirty);

    /// <summary>
    /// Clears the row's error marks as soon as the user edits it. The row is checked again only on
    /// the next save.
    /// </summary>
    private void OnBulkCellChanged(OfficeDto item)
    {
        // 編集した行のエラー表示を解除して再描画する
        _bulkErrorSeqs.Remove(item.事業所SEQ);
        // Removes every error cell whose first tuple element is this row's SEQ, whatever its item
        // id.
        _bulkErrorCells.RemoveWhere(c => c.Item1 == item.事業所SEQ);
        StateHasChanged();
    }

    /// <summary>
    /// The row class combines four facts: contract expiry, bulk mode, error state and dirty state.
    /// IsDirty runs on each call, so the dirty styling follows every edit after a redraw.
    /// </summary>
    private string BulkRowClass(OfficeDto item, int index) =>
        GallenoOfficeListRowClass.For(item.契約満期, _mode == NsListSelectMode.Bulk, _bulkErrorSeqs.Contains(item.事業所SEQ), IsDirty(item));

    /// <summary>
    /// A cell is marked only when the exact (SEQ, item id) pair was recorded by the last validation
    /// in OnBulkSave.
    /// </summary>
    private bool CellHasError(OfficeDto row, string itemId) =>
        _bulkErrorCells.Contains((row.事業所SEQ, itemId));

    /// <summary>
    /// Entry point for script code calling through a DotNetObjectReference to this page. It runs
    /// the same path as the in-page save.
    /// </summary>
    [JSInvokable]
    public Task OnBulkSaveRequested() => OnBulkSave();

    /// <summary>
    /// The steps run in this order: validate dirty rows, confirm, normalize and convert, save, log
    /// and notify, reload, rebuild the bulk state, then restore failed rows. Any validation error
    /// stops the save before the confirmation dialog.
    /// </summary>
    private async Task OnBulkSave()
    {
        if (_mode != NsListSelectMode.Bulk) return;
        // Materialized once, so the validation loop, the confirmation count and the SEQ lookup all
        // see the same set of rows.
        var dirtyRows = _bulkRows.Where(IsDirty).ToList();
        // When nothing changed, a no-changes notice is shown and no service call or log entry is
        // made.
        if (dirtyRows.Count == 0)
        {
            SnackbarPresets.NoChanges(Snackbar);
            return;
        }

        // The CodeName method group is passed in, so the labels used for validation and
        // normalization resolve through the same MasterCache lookup as the grid cells.
        var bulkLabels = OfficeVisibilityLabels.FromCodeName(CodeName);
        // The error sets are replaced rather than added to, so marks left by an earlier save
        // attempt disappear for rows that now pass.
        _bulkErrorSeqs = new HashSet<GallenoSeq>();
        _bulkErrorCells = new HashSet<(GallenoSeq, string)>();
        foreach (var row in dirtyRows)
        {
            // A row that fails gets a row-level mark plus one mark per failing item id. The item
            // ids come from the same columns and labels as the pass/fail check.
            if (OfficeBulkValidation.HasError(_collectedColumns, row, bulkLabels))
            {
                _bulkErrorSeqs.Add(row.事業所SEQ);
                foreach (var itemId in OfficeBulkValidation.FindErrorItemIds(_collectedColumns, row, bulkLabels))
                    _bulkErrorCells.Add((row.事業所SEQ, itemId));
            }
        }
        // If any row fails, nothing is sent. The flag asks the next render to move focus to the
        // first error row.
        if (_bulkErrorSeqs.Count > 0)
        {
            SnackbarPresets.ErrorInputInvalid(Snackbar);
            _focusFirstErrorPending = true;   // 最初の赤線行へ着地させる
            StateHasChanged();
            UsageLog.PageAction(MenuId, PageActionKind.BulkSave, ActionOutcome.Invalid);
            return;
        }

        // The confirmation shows the number of dirty rows. If the user declines, only a Cancelled
        // log entry is written and the edits stay in the grid.
        if (!await MsgBoxPresets.ConfirmSave(MsgBox, dirtyRows.Count))
        {
            UsageLog.PageAction(MenuId, PageActionKind.BulkSave, ActionOutcome.Cancelled);
            return;
        }

        // Checked again after the awaited dialog because the mode may have changed while it was
        // open. Without this check, rows from a closed bulk session could be saved.
        if (_mode != NsListSelectMode.Bulk) return;

        // Each dirty row is first normalized with the visibility labels and then mapped to the
        // service item, which trims its free-text fields.
        var items = dirtyRows
            .Select(r => OfficeVisibilityNormalizer.NormalizeForBulk(r, bulkLabels))
            .Select(ToBulkItem)
            .ToList();

        // 保存した行（SEQ 引き渡し）から dirty オリジナルを引けるようにしておく
        var savedBySeq = dirtyRows.ToDictionary(r => r.事業所SEQ);

        // If the service throws, a failure notice and a Failed log entry are written and the
        // method returns. The edited rows and their dirty state stay as they were, so the user can
        // retry.
        BulkOfficeSaveResult result;
        try { result = await OfficeService.SaveBulkAsync(items); }
        catch (Exception)
        {
            SnackbarPresets.ErrorBulkSaveFailed(Snackbar);
            UsageLog.PageAction(
                MenuId, PageActionKind.BulkSave, ActionOutcome.Failed);
            return;   // 保存失敗の旨を通知・行は Current のまま
        }

        // The Applied log entry carries the updated count even when some rows were skipped or
        // failed.
        UsageLog.PageAction(
            MenuId, PageActionKind.BulkSave, ActionOutcome.Applied, result.Updated);
        // A plain saved notice appears only when nothing was skipped or failed. Otherwise a
        // warning is built from each non-zero count. For example, Updated 3, Skipped 1 and Failed
        // 2 give three message parts joined with no separator.
        if (result.Skipped == 0 && result.Failed == 0)
            SnackbarPresets.Saved(Snackbar, result.Updated);
        else
        {
            var parts = new List<string>();
            if (result.Updated > 0) parts.Add(MsgText.SavedCount(result.Updated));
            if (result.Skipped > 0) parts.Add(MsgText.SkippedByOthers(result.Skipped));
            if (result.Failed > 0) parts.Add($"{result.Failed}件は保存できませんでした。赤線の行の内容を確認して再度保存してください。");
            Snackbar.Warning(string.Join("", parts));
        }

        // The order matters. LoadAsync must finish first so that EnterBulk clones the freshly
        // loaded rows. The other way round, the new snapshot would hold pre-save data and saved
        // rows would still look dirty.
        await LoadAsync();        // 再取り込み（保存済みの全行・SEQ が揃う）
        EnterBulk();              // 編集オリジナルを取り直し、dirty を解消した状態で編集を継続（行・行色は最新に）

        // 保存できなかった行は入力内容を戻して赤線のまま残す
        foreach (var seq in result.FailedSeqs)
        {
            // savedBySeq holds the user's edited rows, while the new snapshot holds the reloaded
            // values. A restored failed row therefore shows as dirty again and will be sent on the
            // next save. Failed SEQs missing from the reloaded list are skipped.
            var i = _bulkRows.FindIndex(r => r.事業所SEQ == seq);
            if (i >= 0 && savedBySeq.TryGetValue(seq, out var orig))
            {
                // Stored as a clone so the grid row does not share an instance with the dictionary
                // entry.
                _bulkRows[i] = orig.Clone();
                _bulkErrorSeqs.Add(seq);
            }
        }

        // NG 行があれば最初の NG 行へ、無ければ保存後の編集再開行（一番上の行先頭）へ着地
        if (_bulkErrorSeqs.Count > 0)
            _focusFirstErrorPending = true;
        else
            _focusFirstCellPending = true;
        // Redraws so the pending focus flag, set either for the first error row or for the first
        // editable cell, can take effect on the next render.
        StateHasChanged();
    }

    /// <summary>
    /// Free-text and date-string fields are trimmed, and null stays null through the ?. operator.
    /// Code-like fields, such as the prefecture code, the 区分 values and the DateTime birth date,
    /// are copied unchanged.
    /// </summary>
    private static BulkOfficeItem ToBulkItem(OfficeDto r) => new BulkOfficeItem
    {
        事業所SEQ = r.事業所SEQ,
        事業所名称 = r.事業所名称?.Trim(),
        事業所カナ名 = r.事業所カナ名?.Trim(),
        事業所略称 = r.事業所略称?.Trim(),
        事業所カナ略称 = r.事業所カナ略称?.Trim(),
        事業形態区分 = r.事業形態区分,
        法人番号 = r.法人番号?.Trim(),
        郵便番号 = r.郵便番号?.Trim(),
        都道府県コード = r.都道府県コード,
        住所1 = r.住所1?.Trim(),
        住所2 = r.住所2?.Trim(),
        住所カナ1 = r.住所カナ1?.Trim(),
        住所カナ2 = r.住所カナ2?.Trim(),
        電話番号 = r.電話番号?.Trim(),
        FAX番号 = r.FAX番号?.Trim(),
        代表者氏名 = r.代表者氏名?.Trim(),
        代表者カナ名 = r.代表者カナ名?.Trim(),
        代表者職名 = r.代表者職名?.Trim(),
        代表者生年月日 = r.代表者生年月日,
        代表者郵便番号 = r.代表者郵便番号?.Trim(),
        代表者都道府県コード = r.代表者都道府県コード,
        代表者住所1 = r.代表者住所1?.Trim(),
        代表者住所2 = r.代表者住所2?.Trim(),
        代表者住所1カナ = r.代表者住所1カナ?.Trim(),
        代表者住所2カナ = r.代表者住所2カナ?.Trim(),
        代表者電話番号 = r.代表者電話番号?.Trim(),
        代表者FAX番号 = r.代表者FAX番号?.Trim(),
        代表者携帯電話番号 = r.代表者携帯電話番号?.Trim(),
        代表者メールアドレス = r.代表者メールアドレス?.Trim(),
        事業開始年月日 = r.事業開始年月日?.Trim(),
        決算月 = r.決算月?.Trim(),
        処理コード = r.処理コード?.Trim(),
        地区コード = r.地区コード?.Trim(),
        産業分類コード = r.産業分類コード?.Trim(),
        メモ = r.メモ?.Trim(),
        給与計算有無 = r.給与計算有無,
        賃金入力方法区分 = r.賃金入力方法区分,
        所得税_年末調整有無 = r.所得税_年末調整有無,
        所得税_計算区分 = r.所得税_計算区分,
        部門使用有無 = r.部門使用有無,
        所得税_徴収義務者番号 = r.所得税_徴収義務者番号?.Trim(),
        健保_保険者区分 = r.健保_保険者区分,
        健保_適用年月日 = r.健保_適用年月日?.Trim(),
        厚年_適用区分 = r.厚年_適用区分,
        厚年_適用年月日 = r.厚年_適用年月日?.Trim(),
        管轄年金事務所コード = r.管轄年金事務所コード,
        特定適用事業所区分 = r.特定適用事業所区分,
        主となる労災業種 = r.主となる労災業種
    };

    /// <summary>
    /// For example, in Bulk mode the result is "galleno-list-grid ns-grid-sortui ns-frozen-cols
    /// galleno-hide-select galleno-mode-bulk". In None mode only the hide-select class is added.
    /// </summary>
    private string GridClass
    {
        get
        {
            var cls = "galleno-list-grid ns-grid-sortui ns-frozen-cols";
            if (_mode == NsListSelectMode.None || _mode == NsListSelectMode.Bulk)
                cls += " galleno-hide-select";
            if (_mode == NsListSelectMode.Bulk)
                cls += " galleno-mode-bulk";
            return cls;
        }
    }

    /// <summary>
    /// The grid reports its columns here. OnBulkSave passes the stored list to
    /// OfficeBulkValidation, so bulk validation follows the grid's actual columns. The catalog is
    /// rebuilt from the same list.
    /// </summary>
    private void OnColumnsCollected(IReadOnlyList<NsGridColumn<OfficeDto>> columns)
    {
        _collectedColumns = columns;
        _catalog = SpreadCatalogProjector.ToCatalog(columns);   // カタログも一覧の列から復元する
        StateHasChanged();
    }

    /// <summary>
    /// Stores the column order the grid applied and redraws so the page reflects it.
    /// </summary>
    private void OnAppliedOrderChanged(IReadOnlyList<string> order)
    {
        _columnOrder = order;
        StateHasChanged();
    }

    // ---------------------------------------------------------------------
    // セル表示用ヘルパ
    //   コード系フィールドはマスタ項目（MasterCache）から変換。
    // ---------------------------------------------------------------------

    /// <summary>コード名の解決（MasterCache）。</summary>
    private string CodeName(string codeKey, string? code) => MasterCache.CodeName(codeKey, code);

    /// <summary>都道府県コード → 都道府県名</summary>
    private string Pref(string? code) => MasterCache.PrefName(code);
    /// <summary>年金事務所コード → 名称</summary>
    private string Nenkin(string? code) => MasterCache.PensionName(code);
    /// <summary>労災コード → 名称</summary>
    private string Rosai(string? code) => MasterCache.RosaiName(code);

    /// <summary>税務署コード → 名称（0／空は空表示）</summary>
    private string Tax(string? code) => IsZeroOrEmpty(code) ? "" : MasterCache.TaxName(code);

    /// <summary>決算月（0／空は空表示）</summary>
    private static string Kessan(string? month) => IsZeroOrEmpty(month) ? "" : month!.Trim() + "月";

    /// <summary>法人番号: 頭1桁-以下4桁×3 をハイフン表示。非 13 桁はそのまま</summary>
    private static string Houjin(string? s)
    {
        // A null or blank input returns "". Only a trimmed value of exactly 13 ASCII digits is
        // split into 1-4-4-4 groups. For example, "1234567890123" becomes "1-2345-6789-0123". Any
        // other value is returned trimmed as it is.
        var v = s?.Trim();
        if (string.IsNullOrEmpty(v)) return "";
        return v.Length == 13 && v.All(c => c >= '0' && c <= '9')
            ? $"{v[..1]}-{v.Substring(1, 4)}-{v.Substring(5, 4)}-{v[9..]}" : v;
    }

    // "0" の並び／空＝未入力
    private static bool IsZeroOrEmpty(string? c) => string.IsNullOrWhiteSpace(c) || c.Trim().All(ch => ch == '0');

    /// <summary>
    /// Requires exactly eight digits in yyyyMMdd order with the invariant culture. Null, a
    /// different length or an impossible day all give null, and Ymd then shows "".
    /// </summary>
    private static DateTime? ParseYmd(string? s) =>
        DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    /// <summary>yyyyMMdd → yyyy/MM/dd（解釈できなければ空表示）</summary>
    private static string Ymd(string? s) => ParseYmd(s) is DateTime d ? d.ToString("yyyy/MM/dd") : "";

    /// <summary>
    /// A null date stays null, and other dates become the same yyyyMMdd text that ParseYmd accepts.
    /// </summary>
    private static string? FmtYmd(DateTime? d) => d?.ToString("yyyyMMdd");

    /// <summary>
    /// Blank or all-zero input shows nothing. Otherwise, for example, " 3" becomes "入社後3ヶ月".
    /// </summary>
    private static string NyusyaMonths(string? s) => IsZeroOrEmpty(s) ? "" : $"入社後{s!.Trim()}ヶ月";

    /// <summary>
    /// Each label helper resolves one code through MasterCache with a fixed code key. The key
    /// strings must match the KubunCodeKey values used by the import field definitions above.
    /// </summary>
    private string BizTypeLabel(string? c) => CodeName("business_type_id", c);
    private string KenpoLabel(string? c) => CodeName("galleno_kenpo_insurer_id", c);
    private string KonenLabel(string? c) => CodeName("galleno_konen_id", c);

    private string KyCalcLabel(string? c) => CodeName("ky_calc_flg", c);
    private string NenchoLabel(string? c) => CodeName("nencyo_flg", c);

    /// <summary>金額（0／空は空表示）</summary>
    private static string Amount(int? v) => v == null || v == 0 ? "" : v.Value.ToString();

    /// <summary>
    /// Resolves the closing-day code through the close_day code key.
    /// </summary>
    private string CloseLabel(string? c) => CodeName("close_day", c);
    /// <summary>計算区分の自然文。</summary>
    private string CalcLabel(string? c) =>
        _calcClassLabels.TryGetValue(c ?? "", out var label) ? label : c ?? "";

    /// <summary>
    /// All of these pass the code straight to MasterCache, so an empty or zero code is resolved by
    /// the cache rather than blanked here, unlike Tax, Kessan and KohoLabel.
    /// </summary>
    private string SpecLabel(string? c) => CodeName("spec_galleno_id", c);
    private string PayInputLabel(string? c) => CodeName("pay_input_id", c);
    private string IncomeTaxLabel(string? c) => CodeName("income_tax_calc_id", c);
    private string DeptUseLabel(string? c) => CodeName("dept_use_flg", c);
    private string KyPayCashLabel(string? c) => CodeName("ky_pay_cash_flg", c);
    private string PaidLeaveMngLabel(string? c) => CodeName("paid_leave_mng_id", c);
    private string PaidLeaveRestLabel(string? c) => CodeName("paid_leave_rest_id", c);
    private string PaidLeaveGrandLabel(string? c) => CodeName("paid_leave_grand_id", c);
    private string PaidLeaveGrandDayLabel(string? c) => CodeName("paid_leave_grand_day_id", c);
    private string PaidLeaveRecordLabel(string? c) => CodeName("paid_leave_record_id", c);
    private string PaidLeaveStdDateLabel(string? c) => CodeName("paid_leave_std_date_id", c);
    private string KenpoAutoLabel(string? c) => CodeName("galleno_kenpo_auto", c);
    private string KonenRoundLegalLabel(string? c) => CodeName("konen_round_leagal_id", c);

    private string KonenRoundLabel(string? c) => CodeName("konen_round_id", c);

    /// <summary>端数処理（法令どおりなら空、指定なら指定の区分）</summary>
    private string SyahoRoundLabel(string? legalCode, string? siteiCode) =>
        IsRoundFollowLaw(legalCode) ? "" : KonenRoundLabel(siteiCode);

    /// <summary>
    /// Shows nothing when rounding follows the law, because the value becomes null, or when the
    /// amount is null or zero. Otherwise it shows the amount as an integer.
    /// </summary>
    private string SyahoRoundUpSen(string? legalCode, int? amount) =>
        Amount(SyahoRoundUpSenValue(legalCode, amount));

    /// <summary>
    /// The amount is suppressed whenever the legal-rounding code means the statutory rule applies,
    /// so a leftover amount from a designated setting is ignored.
    /// </summary>
    private int? SyahoRoundUpSenValue(string? legalCode, int? amount) =>
        IsRoundFollowLaw(legalCode) ? null : amount;

    /// <summary>
    /// Treated as following the law whenever OfficeRoundNormalizer does not see the code as
    /// designated. KonenRoundLegalLabel is passed so that the decision can use the code's label.
    /// </summary>
    private bool IsRoundFollowLaw(string? legalCode) =>
        !OfficeRoundNormalizer.IsSitei(legalCode, KonenRoundLegalLabel);

    /// <summary>
    /// Resolves through NumberedCodeLabel over the whole kaigo_adjust_method code map instead of a
    /// single CodeName lookup.
    /// </summary>
    private string KaigoAdjustLabel(string? c) => NumberedCodeLabel.Resolve(MasterCache.CodeMap("kaigo_adjust_method"), c);

    private string SyahoDeductionMmLabel(string? c) => CodeName("syaho_deduction_mm_id", c);

    /// <summary>
    /// Blank or all-zero codes are blanked before the cache lookup, so an unset code never reaches
    /// CodeName.
    /// </summary>
    private string KohoLabel(string? c) => IsZeroOrEmpty(c) ? "" : CodeName("koho_id", c);

    private string RouhoRoundLabel(string? c) => CodeName("rouho_round_id", c);

    private string DateFmtInpLabel(string? c) => CodeName("date_fmt_inp", c);

    // ---------------------------------------------------------------------
    // 出力用の結合列
    // ---------------------------------------------------------------------
    private static IReadOnlyList<NsGridExportPart<OfficeDto>> Parts(
        FieldDef first, Func<OfficeDto, string> firstGet, FieldDef second, Func<OfficeDto, string> secondGet) =>
        [new NsGridExportPart<OfficeDto>(first.Display, firstGet), new NsGridExportPart<OfficeDto>(second.Display, secondGet)];

    // 部品定義そのものは OfficeFields に集約。
    private static IReadOnlyList<NsGridExportPart<OfficeDto>> KenpoUnionSeiriParts { get; } = Parts(
        OfficeFields.健組_社会保険事業所整理記号_前,
        r => r.健組_社会保険事業所整理記号_前,
        OfficeFields.健組_社会保険事業所整理記号_後,
        r => r.健組_社会保険事業所整理記号_後);
    /// <summary>
    /// Each parts list gives two export parts, in front-then-back order. Each part's header is the
    /// field's display name and its value comes from the matching DTO property. The static property
    /// initializer builds the list once for all page instances.
    /// </summary>
    private static IReadOnlyList<NsGridExportPart<OfficeDto>> KikinSeiriParts { get; } = Parts(
        OfficeFields.基金_事業所整理記号_前,
        r => r.基金_事業所整理記号_前,
        OfficeFields.基金_事業所整理記号_後,
        r => r.基金_事業所整理記号_後);
    private static IReadOnlyList<NsGridExportPart<OfficeDto>> OfficeSeiriParts { get; } = Parts(
        OfficeFields.健保_社会保険事業所整理記号_漢字,
        r => r.健保_社会保険事業所整理記号_漢字,
        OfficeFields.健保_社会保険事業所整理記号_カナ,
        r => r.健保_社会保険事業所整理記号_カナ);
    private static IReadOnlyList<NsGridExportPart<OfficeDto>> OfficeSeiriKyokaiParts { get; } = Parts(
        OfficeFields.健保_社会保険事業所整理記号_協会けんぽ_前,
        r => r.健保_社会保険事業所整理記号_協会けんぽ_前,
        OfficeFields.健保_社会保険事業所整理記号_協会けんぽ_後,
        r => r.健保_社会保険事業所整理記号_協会けんぽ_後);
    private static IReadOnlyList<NsGridExportPart<OfficeDto>> OfficeSeiriCsvParts { get; } = Parts(
        OfficeFields.健保_社会保険事業所整理記号_CSV用_数字,
        r => r.健保_社会保険事業所整理記号_CSV用_数字,
        OfficeFields.健保_社会保険事業所整理記号_CSV用_カナ,
        r => r.健保_社会保険事業所整理記号_CSV用_カナ);

    /// <summary>前後を "-" で結合（片方が空ならもう片方のみ）</summary>
    private static string Combine(string? before, string? after)
    {
        // Both sides are trimmed first, so whitespace-only values count as empty.
        var b = (before ?? "").Trim();
        var a = (after ?? "").Trim();
        // For example, (" 12 ", "ab") gives "12-ab", ("", "ab") gives "ab", and two blanks give
        // "". A hyphen appears only when both sides have text.
        if (b.Length == 0 && a.Length == 0) return "";
        if (b.Length == 0) return a;
        if (a.Length == 0) return b;
        return b + "-" + a;
    }

    // ---- 契約満期フィルタのメニュー ----
    private List<NsContextMenuItemData> _contractExpiryMenuItems => new()
    {
        ContractExpiryMenuItem("含めない", OfficeExpiryFilter.Exclude),
        ContractExpiryMenuItem("含める", OfficeExpiryFilter.Include),
        ContractExpiryMenuItem("のみ", OfficeExpiryFilter.Only)
    };

    /// <summary>
    /// The check icon marks only the item whose value equals the current filter. The menu list
    /// property builds new items on every read, so the check mark follows the latest choice.
    /// </summary>
    private NsContextMenuItemData ContractExpiryMenuItem(string text, OfficeExpiryFilter value) => new()
    {
        Text = text,
        IconKey = _contractExpiry == value ? IconKey.Check : IconKey.None,
        OnClick = () =>
        {
            // The value is set before ApplyFilter runs so the filter uses the new choice. The
            // explicit redraw follows so the list and the check mark update together.
            _contractExpiry = value;
            ApplyFilter();
            StateHasChanged();
            return Task.CompletedTask;
        }
    };
}
