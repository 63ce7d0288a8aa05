using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Input;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.Import;
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Shared.Enums;
using Lanletro.Domain.CMN.Fields;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Domain.CMN.Components.ImportTip;
using Lanletro.Domain.CMN.Components.SearchBar;
using Lanletro.Domain.CMN.Components.MasterDetail;
using Lanletro.Domain.CMN.Components.SearchBar.Configs;
using Lanletro.Shared.Messages;
using Lanletro.Shared.SubWindows;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Pages.SubContents;

/// <summary>
/// CMN事務組合詳細 — <see cref="CmnMasterDetailPageBase{TFields}"/> 直下。
/// 仕様: CMN_事務組合詳細.md。
/// </summary>
public partial class CmnNsc004DetailPage
    : CmnMasterDetailPageBase<JimuUnionField>, IAsyncDisposable
{
    // ─── 保存・削除 ───────────────────────────────

    private async Task OnSave()
    {
        if (_busy) return;
        // Nothing is sent and nothing is logged when there is nothing to save.
        if (!HasSavableChanges) return;          // 変更ゼロは画面保存ボタンを無効化する運用の防御

        var houjinNumber = ResolvedHoujinNumber;
        if (!Validate(houjinNumber))
        {
            // The section holding the first error is expanded before focus is requested, otherwise
            // the target input is not rendered.
            _errorFocus.Request(ExpandSectionOfFirstError());
            UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Failed);
            return;
        }
        // The extended checks run only after the basic field checks pass, and each failure stops
        // the save before the confirm dialog.
        if (!await ValidateExtendedAsync()) { UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Failed); return; }
        if (!await MarkBankAccountErrorsForSave()) { UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Failed); return; }

        // The busy flag is set only after validation, so a failed check never leaves the page
        // locked; finally clears it on every exit, including cancel.
        _busy = true;
        try
        {
            var result = await MsgBox.Confirm("保存します。よろしいですか？");
            if (!result)
            {
                UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Cancelled);
                return;
            }
            if (_isNew)
            {
                var createRequest = new CreateJimuUnionRequest
                {
                    事務組合コード = JimuUnionCode.FromInput(_work.Master.事務組合コード.Value),   // 記録形式 (前ゼロ付与)
                    事務組合名称 = _work.Master.事務組合名称,
                    都道府県コード = _work.Master.都道府県コード,
                    郵便番号 = _work.Master.郵便番号,
                    住所1 = _work.Master.住所1,
                    住所2 = _work.Master.住所2,
                    住所3 = _work.Master.住所3,
                    電話番号 = _work.Master.電話番号,
                    FAX番号 = _work.Master.FAX番号,
                    代表者職名 = _work.Master.代表者職名,
                    代表者氏名 = _work.Master.代表者氏名,
                    担当者氏名 = _work.Master.担当者氏名,
                    法人番号登録有無 = _work.Houjin.RegisteredCode,
                    法人番号 = houjinNumber,
                    登録番号 = _work.Master.登録番号,
                    予備欄01 = _work.Master.予備欄01,
                    予備欄02 = _work.Master.予備欄02,
                    予備欄03 = _work.Master.予備欄03,
                    RohoNumbers = _work.Roho.BuildForSave(),
                    BankAccounts = _work.Bank.BuildForSave(),
                };
                // The progress overlay appears only after the user confirms, so it never covers
                // the confirm dialog.
                _processing = true; _processingMessage = "保存中..."; StateHasChanged();
                await Service.CreateAsync(createRequest);
            }
            else
            {
                var changed = _snapshot!.MasterChangedFields(_work.Master, _work.Houjin.Registered, houjinNumber);
                // Roho and bank rows are compared as whole collections, so either list is resent
                // in full only when something in it differs from the baseline.
                var rohoDirty = _snapshot!.IsRohoDirty(_work.Roho.AllRows(), _work.Roho.Ex2Combined(), _work.Roho.Ex3Combined());
                var bankDirty = _snapshot!.IsBankDirty(_work.Bank.Rows);
                // With no difference from the snapshot the update call is skipped, yet success is
                // still logged, the change event published and the page closed.
                if (changed.Count > 0 || rohoDirty || bankDirty)
                {
                    // The request carries every master value, but ChangedFields lists the ones the
                    // snapshot saw change; collections stay unset unless dirty.
                    var updateRequest = BuildUpdateRequest(changed, houjinNumber);
                    if (rohoDirty)
                    {
                        updateRequest = updateRequest with { RohoNumbers = _work.Roho.BuildForSave() };
                    }
                    if (bankDirty)
                    {
                        updateRequest = updateRequest with { BankAccounts = _work.Bank.BuildForSave() };
                    }
                    _processing = true; _processingMessage = "保存中..."; StateHasChanged();
                    await Service.UpdateAsync(TargetCode, updateRequest);
                }
            }
            UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Success);
            // Other screens are notified only after the service call returns, so they reload data
            // that is already stored.
            EventBus.Publish(new CmnMasterChangedEvent("JimuUnion", CmnMasterChangeKind.Saved));
            CloseSelf();
        }
        catch (JimuUnionCodeDuplicateException ex)
        {
            // 保存時再検証で発覚した事務組合コードの重複。
            var fieldErrors = new Dictionary<JimuUnionField, IReadOnlyList<string>>(_fieldErrors.Current)
            {
                [JimuUnionField.Code] = new List<string> { ex.Message },
            };
            _fieldErrors.Replace(fieldErrors);
            Snackbar.Warning(ex.Message);
            _errorFocus.Request(ExpandSectionOfFirstError());
            UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Invalid);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "事務組合の保存に失敗 (isNew={IsNew}, 事務組合コード={Code})", _isNew, Code);
            SnackbarPresets.ErrorSaveFailed(Snackbar);
            UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Failed);
        }
        finally
        {
            _processing = false;
            _busy = false;
        }
    }

    private async Task OnDelete()
    {
        if (_busy) return;
        // The flag is set before the confirm dialog, so a second delete click during the prompt is
        // ignored; finally clears it when the user cancels.
        _busy = true;
        try
        {
            if (!await MsgBoxPresets.ConfirmDelete(MsgBox, "事務組合")) return;

            _processing = true; _processingMessage = "削除中..."; StateHasChanged();
            await Service.DeleteAsync(TargetCode);
            // Unlike save, deletion is not written to the usage log; only the change event is
            // published.
            EventBus.Publish(new CmnMasterChangedEvent("JimuUnion", CmnMasterChangeKind.Deleted));

            CloseSelf();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "事務組合の削除に失敗 事務組合コード={Code}", Code);
            SnackbarPresets.ErrorDeleteFailed(Snackbar);
        }
        finally
        {
            _processing = false;
            _busy = false;
        }
    }

    // ─── インポート ───────────────────────────────

    /// <summary>
    /// 詳細のファイルインポート。取り込んだ内容は入力域のみに反映し、
    /// 保存はこの詳細の「保存」ボタン経由で行う。
    /// </summary>
    internal async Task HandleImportClick()
    {
        var import = new DetailImportController(FileOpen, Snackbar, MsgBox, ImportMapper);
        var loaded = await import.OpenFileAsync();
        if (loaded is null) return;

        try
        {
            // The key selector pads the code to its stored form, so the match against the current
            // record compares like with like.
            var result = await import.LoadAsync<JimuUnionImportRowDto>(
                loaded, JimuUnionImport.Fields,
                row => JimuUnionCode.FromInput(row.事務組合コード).Value, "事務組合コード", "事務組合コード",
                isNew: _isNew, currentCode: TargetCode.Value);
            // Null here covers a cancelled or rejected load; the inputs are left unchanged.
            if (result is null) return;

            // 入力変換 (郵便番号のハイフン除去・都道府県コードの正規化)。
            var imported = result.Row;
            // A null postal code stays null, so the null check below still leaves the current
            // value in place.
            imported.郵便番号 = imported.郵便番号?.Replace("-", "");
            imported.都道府県コード = CmnFormat.NormalizePrefecture(imported.都道府県コード);

            // 法人番号の登録有無・値を非表示補正する。
            JimuUnionVisibilityNormalizer.ApplyImportDetail(imported);

            // Each field is overwritten only when the file supplied it; null leaves the current
            // input untouched, so a partial file merges rather than clears.
            if (imported.事務組合コード is not null) { _work.Master.事務組合コード = JimuUnionCode.FromInput(imported.事務組合コード); }
            if (imported.事務組合名称 is not null) { _work.Master.事務組合名称 = imported.事務組合名称!; }
            if (imported.都道府県コード is not null) { _work.Master.都道府県コード = imported.都道府県コード!; }
            if (imported.郵便番号 is not null) { _work.Master.郵便番号 = imported.郵便番号!; }
            if (imported.住所1 is not null) { _work.Master.住所1 = imported.住所1!; }
            if (imported.住所2 is not null) { _work.Master.住所2 = imported.住所2!; }
            if (imported.住所3 is not null) { _work.Master.住所3 = imported.住所3!; }
            if (imported.電話番号 is not null) { _work.Master.電話番号 = imported.電話番号!; }
            if (imported.FAX番号 is not null) { _work.Master.FAX番号 = imported.FAX番号!; }
            if (imported.代表者職名 is not null) { _work.Master.代表者職名 = imported.代表者職名!; }
            if (imported.代表者氏名 is not null) { _work.Master.代表者氏名 = imported.代表者氏名!; }
            if (imported.担当者氏名 is not null) { _work.Master.担当者氏名 = imported.担当者氏名!; }
            // 法人番号ブロック: 法人番号か登録有無が与えられた行だけブロックへ反映する。
            // どちらも持たない明細では現在の番号を温存する。
            if (imported.法人番号登録有無 is not null) { _work.Master.法人番号登録有無 = imported.法人番号登録有無!; }
            // Hyphens are removed from the corporate number before splitting, so the value stored
            // is the bare digit string.
            if (imported.法人番号 is not null) { _work.Master.法人番号 = imported.法人番号!.Replace("-", ""); }
            // The registration number is kept without its T prefix, the same form the inputs use.
            if (imported.登録番号 is not null) { _work.Master.登録番号 = InvoiceRegistrationNumberRules.StripTPrefix(imported.登録番号!); }
            if (imported.予備欄01 is not null) { _work.Master.予備欄01 = imported.予備欄01!; }
            if (imported.予備欄02 is not null) { _work.Master.予備欄02 = imported.予備欄02!; }
            if (imported.予備欄03 is not null) { _work.Master.予備欄03 = imported.予備欄03!; }
            // Splitting runs only when the file supplied a number or a registered flag, so rows
            // without either leave the current corporate-number inputs as they were.
            if (imported.法人番号 is not null || imported.法人番号登録有無 is not null)
            {
                _work.Houjin.SplitFrom(_work.Master.法人番号登録有無, _work.Master.法人番号);
            }

            import.NotifyApplied(result.Match);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "事務組合詳細のファイルインポートに失敗 事務組合コード={Code}", Code);
            Snackbar.Error("ファイルの読み込みに失敗しました。");
        }
    }

    // ─── 入力検証 ───────────────────────────────

    private bool Validate(string houjinNumber)
    {
        return ReportFieldErrors(JimuUnionValidation.ValidateAllDetailed(_work.Master, _work.Houjin.Registered, houjinNumber, EnforcesCodeRange));
    }

    /// <summary>拡張②③の共通NOを検証し、問題があれば警告して保存を中止する。</summary>
    private async Task<bool> ValidateExtendedAsync()
    {
        var rohoWarning = JimuUnionValidation.ValidateExtendedCommonNo(_work.Roho.Ex2Combined(), "②");
        var sankouWarning = JimuUnionValidation.ValidateExtendedCommonNo(_work.Roho.Ex3Combined(), "③");
        var confirmMessage = rohoWarning ?? sankouWarning;
        if (confirmMessage is not null)
        {
            // Ex2 takes precedence: when both extended numbers are bad, the ②tab is shown and only
            // its message is raised.
            _rohoView = rohoWarning is not null ? RohoView.Ex2 : RohoView.Ex3;   // 対象の拡張タブを表示する
            // The section must be open before the modal warning appears, so the field exists once
            // the user presses OK.
            _expRoho = true;   // 対象を含む大見出しを開く (警告の前)
            await MsgBox.Warning(confirmMessage);
            // Focus is deferred to a flag because the common-number input can only be focused
            // after the page re-renders.
            _focusRohoCommonPending = true;   // OK 後、該当項目の共通NOへ
            return false;
        }
        // The code is brought to its stored form only after every check has passed, so a failed
        // save never rewrites what the user typed.
        _work.Master.事務組合コード = JimuUnionCode.FromInput(_work.Master.事務組合コード.Value); // 正規化
        return true;
    }

    // ─── 表示折りたたみ ───────────────────────────

    /// <summary>最初のエラー項目を含むセクションを展開する (展開した場合 true)。</summary>
    protected override bool ExpandSectionOfFirstError()
    {
        var first = JimuUnionValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current);
        if (first is null)
        {
            return false;
        }

        switch (JimuUnionValidation.SectionOf(first.Value))
        {
            case JimuUnionSection.Basic:
                // Already open means nothing changed, so false is returned; sections other than
                // these two are never expanded here.
                if (_expBasic) return false;
                _expBasic = true;
                return true;
            case JimuUnionSection.Yobi:
                if (_expYobi) return false;
                _expYobi = true;
                return true;
            default:
                return false;
        }
    }

    /// <summary>表示順で最初のエラー項目。</summary>
    protected override JimuUnionField? FirstErrorFieldInDisplayOrder =>
        JimuUnionValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current);

    // ─── スナップショット ───────────────────────

    private UpdateJimuUnionRequest BuildUpdateRequest(List<string> changedFields, string houjinNumber)
    {
        var request = new UpdateJimuUnionRequest
        {
            ChangedFields = changedFields.ToArray(),
            事務組合コード = JimuUnionCode.FromInput(_work.Master.事務組合コード.Value), // 記録形式
            事務組合名称 = _work.Master.事務組合名称,
            都道府県コード = _work.Master.都道府県コード,
            郵便番号 = _work.Master.郵便番号,
            住所1 = _work.Master.住所1,
            住所2 = _work.Master.住所2,
            住所3 = _work.Master.住所3,
            電話番号 = _work.Master.電話番号,
            FAX番号 = _work.Master.FAX番号,
            代表者職名 = _work.Master.代表者職名,
            代表者氏名 = _work.Master.代表者氏名,
            担当者氏名 = _work.Master.担当者氏名,
            法人番号登録有無 = _work.Houjin.RegisteredCode,
            法人番号 = houjinNumber,
            登録番号 = _work.Master.登録番号,
            予備欄01 = _work.Master.予備欄01,
            予備欄02 = _work.Master.予備欄02,
            予備欄03 = _work.Master.予備欄03,
        };
        return request;
    }

    private void SnapshotBaseline()
    {
        // The baseline records only existing, active bank rows, so later dirty checks compare
        // against the state as loaded.
        _snapshot = JimuUnionEditSnapshot.Take(_work.Master, _work.Houjin.Registered,
            _work.Roho.AllRows(), _work.Roho.Ex2Combined(), _work.Roho.Ex3Combined(),
            _work.Bank.ActiveExistingForBaseline());
    }

    /// <summary>エクスポート対象の選択ダイアログを開く。</summary>
    protected override async Task ExportProcess()
    {
        await NsModal.ShowAsync<Internal.CmnNsc004ExportTargetDialog>(
            new Lanletro.Shared.Models.NsModalOptions
            {
                Title = "対象を選択",
                ShowCloseButton = true,
                ShowFooter = false,
                Width = "360px",
                Icon = Lanletro.Shared.Enums.IconKey.Foundation_Export,
                BackdropClick = true,
            },
            new Dictionary<string, object?> { ["Work"] = _work });
    }
}
