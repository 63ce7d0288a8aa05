/*
 * Drives a dialog that lets the user pick which union data to export and then writes it either as
 * one file or as several CSV files in a folder. Four checkbox flags hold the selection, and
 * computed properties derive the parent checkbox state, the export route and whether the button is
 * enabled. ExecuteAsync picks the route from those flags, and both routes share the busy flag and
 * the same finish sequence: snackbar, OnExported, then close. The static Build*Definition methods
 * map each DTO type to its header names and cell values.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Export;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.Snackbar;

namespace Lanletro.Domain.CMN.Internal;

// =====================================================================
// 事務組合設定: エクスポート対象選択ダイアログ
//
// 事務組合情報[基本情報][予備]
//   労働保険番号
//   銀行口座
//
// チェックボックスの親子階層:
//   「事務組合情報」親 → 「基本情報」「総コン用予備欄」
// 親=ON は子を一斉に ON、親=OFF は子全部 OFF、子の個別切替後、全部ONで親が自動ON。
//
// 単一ファイル保存(＝事務組合情報のみ)はフォーマット選択( Excel / CSV )を経由する。
// フォルダ一括は選択したフォルダ配下に CSV で出力する。
// =====================================================================

public partial class CmnNsc004ExportTargetDialog
{
    // =====================================================================
    // 固定値（外部から指定できないようにする）
    // 単一ファイル名は引数で受け取るが、フォルダ一括のフォルダ名と
    // 各ファイル名は、仕様として固定する。
    // =====================================================================

    /// <summary>フォルダ一括時のフォルダ名</summary>
    public const string FolderName = "事務組合情報";

    /// <summary>
    /// These names are used as-is for the files written inside the selected folder, one per checked
    /// target.
    /// </summary>
    public const string MasterFileName = "事務組合情報.csv";
    public const string RohoFileName   = "労働保険番号.csv";
    public const string BankFileName   = "銀行口座.csv";

    /// <summary>単一ファイル保存時のファイル名</summary>
    [Parameter] public string FileName { get; set; } = "労働保険事務組合詳細";

    // 事務組合情報／全部コン（基本情報）既定ON／予備（総コン用予備欄）既定ON
    private bool _expBasic = true;
    private bool _expYobi  = true;

    // 労働保険番号・銀行口座 既定ON
    private bool _expRoho  = true;
    private bool _expBank  = true;

    /// <summary>
    /// The cascaded dialog instance is only used to close the dialog after a successful export or
    /// on cancel.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Parameter, EditorRequired] public JimuUnionEditWork Work { get; set; } = default!;

    /// <summary>エクスポート完了後に親が実行するコールバック（任意）</summary>
    [Parameter] public EventCallback OnExported { get; set; }

    [Inject] private IExportService ExportService { get; set; } = default!;
    [Inject] private IFolderExportService FolderExportService { get; set; } = default!;
    [Inject] private ISnackbarService Snackbar { get; set; } = default!;

    // エクスポート中はボタンをグレーアウトして二重実行を防ぐ
    private bool _isBusy;

    // =====================================================================
    // 親子チェックボックスのUI状態計算
    // =====================================================================

    /// <summary>事務組合情報親 = 子2つ(基本情報／予備)とも ON のとき</summary>
    private bool AllMasterChecked => _expBasic && _expYobi;

    /// <summary>
    /// A single assignment sets both children, so AllMasterChecked recomputes to the same value and
    /// the parent box follows without extra state.
    /// </summary>
    private void ToggleMaster(bool value)
    {
        _expBasic = _expYobi = value;
    }

    /// <summary>いずれかの事務組合情報の子にチェックが入っているか</summary>
    private bool AnyMasterChecked => _expBasic || _expYobi;

    // =====================================================================
    // エクスポート処理
    //
    // 【分岐】
    //   労働保険番号／銀行口座のいずれかにチェック →
    //     フォルダ選択ダイアログから選択 → その配下に複数ファイル
    //   いずれも未チェック → フォーマット選択( Excel / CSV )→単一ファイル保存
    // =====================================================================

    private bool NeedsFolder => _expRoho || _expBank;

    /// <summary>
    /// With all four flags off this is false, and it is also false while an export runs; both
    /// export methods check it again at entry.
    /// </summary>
    private bool CanExport => !_isBusy && (AnyMasterChecked || NeedsFolder);

    private void Cancel()
    {
        MudDialog.Close();
    }

    /// <summary>
    /// Any check on Roho or Bank sends everything through the folder route, even when the master is
    /// also checked; for example, Bank only gives a folder holding just the bank CSV.
    /// </summary>
    private Task ExecuteAsync()
        => NeedsFolder ? ExecuteFolderExportAsync() : ExecuteSingleFileExportAsync();

    /// <summary>
    /// 事務組合情報のみ(＝基本情報 × 予備)の単一ファイル保存。
    /// 単一ファイル保存はフォーマット選択( Excel / CSV )を経由する。
    /// </summary>
    private async Task ExecuteSingleFileExportAsync()
    {
        if (!CanExport) return;
        // The flag is set before the first await and cleared in finally, so early returns,
        // cancellation and exceptions all re-enable the button.
        _isBusy = true;
        try
        {
            var def = BuildMasterDefinition(_expBasic, _expYobi);
            if (def is null)
            {
                Snackbar.Warning("エクスポート対象の列が見つかりませんでした");
                return;
            }

            // フォーマット選択( Excel .xlsx / CSV )→単一ファイル保存
            var exported = await ExportService.ExportWithFormatChoiceAsync(
                new[] { Work.Master.ToDto() }, def, FileName);

            // フォーマット選択でキャンセルされた場合は何もしない
            if (!exported) return;

            // Reached only when the format choice returned true; a false result leaves the dialog
            // open with no message.
            SnackbarPresets.ExportCompleted(Snackbar);
            await OnExported.InvokeAsync();

            // The dialog closes only after the parent's callback has finished.
            MudDialog.Close();
        }
        finally
        {
            _isBusy = false;
        }
    }

    /// <summary>
    /// フォルダ一括エクスポート。選択したフォルダ配下に
    /// チェックした対象ごとのファイルを出力する。
    /// </summary>
    private async Task ExecuteFolderExportAsync()
    {
        // The guard matters because the method can be entered while a previous run is still
        // awaiting.
        if (!CanExport) return;
        _isBusy = true;
        try
        {
            // ===== Step1: 出力対象の組み立て =====
            var entries = new List<ExportFileEntry>();

            // 事務組合情報(=基本+予備)
            if (AnyMasterChecked)
            {
                var def = BuildMasterDefinition(_expBasic, _expYobi);
                if (def is null)
                {
                    Snackbar.Warning("エクスポート対象の列が見つかりませんでした");
                    return;
                }
                // The master record is wrapped in a one-element array, so this file always has a
                // single data row, while the Roho and Bank files take whatever collection
                // BuildForSave returns.
                entries.Add(ExportFileEntry.Of(
                    MasterFileName, new[] { Work.Master.ToDto() }, def));
            }

            // 労働保険番号
            if (_expRoho)
            {
                var def = BuildRohoDefinition();
                entries.Add(ExportFileEntry.Of(
                    RohoFileName, Work.Roho.BuildForSave(), def));
            }

            // 銀行口座
            if (_expBank)
            {
                var def = BuildBankDefinition();
                entries.Add(ExportFileEntry.Of(
                    BankFileName, Work.Bank.BuildForSave(), def));
            }

            // ===== Step2: フォルダ選択 =====
            var folder = await FolderExportService.PrepareFolderAsync(FolderName, "エクスポート先フォルダを選択");
            // ユーザーがキャンセルした場合は何もしない。
            if (folder is null) return;

            // The format is fixed to CSV here, so the Excel choice exists only on the single-file
            // route.
            await FolderExportService.WriteAsync(folder, entries, ExportFormat.Csv);

            SnackbarPresets.ExportCompleted(Snackbar);
            await OnExported.InvokeAsync();
            MudDialog.Close();
        }
        finally
        {
            _isBusy = false;
        }
    }

    // =====================================================================
    // 出力定義
    //
    // 入力は Lanletro.Domain.CMN の JimuUnion DTO。
    // =====================================================================

    /// <summary>
    /// 事務組合情報CSVの出力定義。
    /// ・基本情報・後継ソフト用予備欄がともに未選択なら null
    /// </summary>
    internal static ExportDefinition<JimuUnionDto>? BuildMasterDefinition(bool includeBasic, bool includeYobi)
    {
        // Returning null lets both callers show a warning instead of writing a file with no
        // columns.
        if (!includeBasic && !includeYobi) return null;

        var def = new ExportDefinition<JimuUnionDto>();

        // The basic block adds 14 columns before the 3 spare columns; with both flags on the file
        // has 17 columns, with only Yobi it has 3.
        if (includeBasic)
        {
            // 基本情報
            def
                .AddColumn("事務組合コード", x => x.事務組合コード)
                .AddColumn("事務組合名称",   x => x.事務組合名称)
                .AddColumn("都道府県コード", x => CmnFormat.Prefecture(x.都道府県コード))
                .AddColumn("郵便番号",       x => x.郵便番号)
                .AddColumn("住所1",          x => x.住所1)
                .AddColumn("住所2",          x => x.住所2)
                .AddColumn("電話番号",       x => x.電話番号)
                .AddColumn("FAX番号",       x => x.FAX番号)
                .AddColumn("代表者職名",    x => x.代表者職名)
                .AddColumn("代表者氏名",    x => x.代表者氏名)
                .AddColumn("担当者氏名",    x => x.担当者氏名)
                .AddColumn("法人番号登録有無", x => x.法人番号登録有無)
                .AddColumn("法人番号",       x => x.法人番号)
                .AddColumn("登録番号",       x => x.登録番号);
        }

        if (includeYobi)
        {
            // 後継ソフト用予備欄
            def
                .AddColumn("予備欄01", x => x.予備欄01)
                .AddColumn("予備欄02", x => x.予備欄02)
                .AddColumn("予備欄03", x => x.予備欄03);
        }

        return def;
    }

    /// <summary>
    /// 労働保険番号CSVの出力定義。
    /// </summary>
    internal static ExportDefinition<JimuUnionRohoDto> BuildRohoDefinition()
    {
        // The header names are shorter than the property names they read, so renaming a header
        // does not affect the DTO binding.
        return new ExportDefinition<JimuUnionRohoDto>()
            .AddColumn("設定区分", r => r.事務組合労働保険設定区分)
            .AddColumn("末尾区分",  r => r.事務組合労働保険末尾区分)
            .AddColumn("労保番号1", r => r.労保番号1)
            .AddColumn("労保番号2", r => r.労保番号2)
            .AddColumn("労保番号3", r => r.労保番号3)
            .AddColumn("労保番号4", r => r.労保番号4);
    }

    /// <summary>
    /// 銀行口座CSVの出力定義。
    /// </summary>
    internal static ExportDefinition<JimuUnionBankAccountDto> BuildBankDefinition()
    {
        // The deposit type is written twice, once as the raw code and once through
        // DepositType.Label.
        return new ExportDefinition<JimuUnionBankAccountDto>()
            .AddColumn("口座コード",       a => a.事務組合口座コード)
            .AddColumn("銀行コード",       a => a.全銀銀行コード)
            .AddColumn("銀行名",           a => a.銀行名称)
            .AddColumn("支店コード",       a => a.全銀支店コード)
            .AddColumn("支店名",           a => a.支店名称)
            .AddColumn("預金種別コード",   a => a.預金種別)
            .AddColumn("預金種別",         a => DepositType.Label(a.預金種別))
            .AddColumn("口座番号",         a => a.口座番号)
            .AddColumn("口座名義",         a => a.口座名義);
    }
}
