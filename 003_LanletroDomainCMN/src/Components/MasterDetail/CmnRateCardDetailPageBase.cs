/*
 * Abstract base for detail pages that edit a master record together with a list of rate cards
 * keyed by start date (yyyyMMdd); subclasses supply the card starts, the code field, validation,
 * and the create, update and delete bodies. Card labels are built from the sorted starts: each
 * card runs up to the month before the next start, and a card at the BeginningOfTime constant is
 * shown as open-ended backwards. Save runs validation, then a rate-card error check, then a server
 * duplicate-code check, then a confirm dialog, then create or update, then publishes a change
 * event and closes the page. Save and delete share the _busy flag against re-entry and the
 * _processing flag that drives the progress message, and both flags are cleared in finally.
 */
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Domain.CMN.Services.KenpoUnion;

namespace Lanletro.Domain.CMN.Components.MasterDetail;

/// <summary>
/// 料率カード型マスタ詳細（健保組合・厚生年金基金）の共通基底。
/// カードの展開状態（<see cref="_expanded"/>）、期間ラベル、料率編集の取消確認、
/// 保存・削除・画面を閉じる際の確認を共通化する。
/// </summary>
/// <typeparam name="TField">入力フィールドを識別する列挙型。</typeparam>
public abstract class CmnRateCardDetailPageBase<TField> : CmnMasterDetailPageBase<TField>
    where TField : struct, System.Enum
{
    /// <summary>期間の起点を表す料率開始年月日。</summary>
    private const string BeginningOfTime = "18000101";

    /// <summary>展開状態（料率開始年月日キー→展開中）。</summary>
    protected readonly Dictionary<string, bool> _expanded = new();

    /// <summary>選択中の料率開始年月日。</summary>
    protected string? _selectedStart;

    /// <summary>編集モーダルの対象開始年月日（空=新規登録）。</summary>
    protected string _edStart = "";

    /// <summary>編集モーダルを開いた時点の入力値シグネチャ。</summary>
    protected string _edBaselineSig = "";

    /// <summary>新規追加かどうか。</summary>
    protected bool _editIsNew;

    /// <summary>編集モーダルの入力検証の保持器。</summary>
    protected readonly RateModalValidation _rateValidation = new();

    /// <summary>和暦表示フラグ。</summary>
    protected bool _wareki = true;

    /// <summary>取消ダイアログの再入防止フラグ。</summary>
    protected bool _confirmingDiscard;

    /// <summary>編集モーダルの現在の入力値シグネチャ。</summary>
    protected abstract string RateEditSig();

    /// <summary>登録済みの料率開始年月日。</summary>
    protected abstract IEnumerable<string> RateCardStarts { get; }

    /// <summary>コード入力欄のフィールド。</summary>
    protected abstract TField CodeField { get; }

    /// <summary>コード重複時のエラーメッセージ。</summary>
    protected abstract string CodeDuplicateMessage { get; }

    /// <summary>入力中のコード。</summary>
    protected abstract string CurrentCodeValue { get; }

    /// <summary>入力中のコードがサーバーに既に存在するか。</summary>
    protected abstract Task<bool> ExistsOnServerAsync();

    /// <summary>入力検証（エラーなしでtrue）。</summary>
    protected abstract bool Validate();

    /// <summary>エラーのある料率カードがあるか。</summary>
    protected abstract bool HasAnyRateCardError { get; }

    /// <summary>登録されている料率カードの件数。</summary>
    protected abstract int RateCardCount { get; }

    /// <summary>新規登録の本体。</summary>
    protected abstract Task CreateCoreAsync();

    /// <summary>更新の本体。</summary>
    protected abstract Task UpdateCoreAsync();

    /// <summary>例外がコード重複によるものか。</summary>
    protected abstract bool IsCodeDuplicateException(System.Exception ex);

    /// <summary>マスタ変更通知のキー。</summary>
    protected abstract string MasterChangedKey { get; }

    /// <summary>削除確認に表示する対象名。</summary>
    protected abstract string DeleteTargetLabel { get; }

    /// <summary>削除の本体。</summary>
    protected abstract Task DeleteCoreAsync();

    /// <summary>開始年月日の表示用ラベル（<see cref="CmnFormat.MonthLabel"/>）。</summary>
    protected string MonthLabel(string yyyyMMdd) => CmnFormat.MonthLabel(yyyyMMdd, _wareki);

    /// <summary>料率の表示整形（小数3桁固定）。</summary>
    protected static string Fmt(decimal v) => v.ToString("0.000");

    /// <summary>新規追加の料率カード開始年月日の既定（当月の月初をyyyyMMddで返す）。</summary>
    protected static string NewCardDefaultStart() => System.DateTime.Today.ToString("yyyyMM") + "01";

    /// <summary>開始年月日（yyyyMMdd）の一つ前の月の月初をyyyyMMddで返す（解析不能はnull）。</summary>
    protected static string? PrevMonthOf(string? yyyyMMdd)
    {
        // Only the first six characters (year and month) are used and the day is forced to 01,
        // e.g. "20240315" gives "20240201" and "20240115" gives "20231201"; shorter input gives
        // null.
        if (yyyyMMdd == null || yyyyMMdd.Length < 6) return null;
        // A month outside 01–12, such as "202413", fails the parse and returns null instead of
        // throwing.
        if (!System.DateTime.TryParseExact(yyyyMMdd[..6] + "01", "yyyyMMdd",
            null, DateTimeStyles.None, out var dt)) return null;
        return dt.AddMonths(-1).ToString("yyyyMM") + "01";
    }

    /// <summary>指定開始年月日より後で最も近い料率開始年月日を返す（なければnull）。<see cref="RateCardStarts"/>から導出。</summary>
    private string? NextStartAfter(string start) =>
        RateCardStarts
            .Where(s => string.CompareOrdinal(s, start) > 0)
            .OrderBy(s => s, System.StringComparer.Ordinal)
            .FirstOrDefault();

    /// <summary>
    /// カードの表示期間。見出し（<see cref="PeriodHead"/>）と期間末（<see cref="PeriodTail"/>）をつなぐ。
    /// 次の開始がなければ「以降」、あれば次の開始の前月までを「～」で示す。起点のカードは「以前」で示す。
    /// </summary>
    protected string PeriodLabel(string start) => PeriodHead(start) + PeriodTail(start);

    /// <summary>起点の料率開始年月日かどうか。</summary>
    private static bool IsBeginningOfTime(string? start) =>
        (start ?? "").StartsWith(BeginningOfTime, System.StringComparison.Ordinal);

    /// <summary>
    /// A card at the BeginningOfTime start has no head, so its whole label comes from PeriodTail.
    /// </summary>
    protected string PeriodHead(string start) =>
        IsBeginningOfTime(start) ? "" : MonthLabel(start);

    /// <summary>削除確認用のカード名。起点は<see cref="PeriodLabel"/>、それ以外は月ラベル。</summary>
    protected string DeletedCardLabel(string start) =>
        IsBeginningOfTime(start) ? PeriodLabel(start) : MonthLabel(start);

    protected string PeriodTail(string start)
    {
        // Ordinal comparison orders correctly only because starts are fixed-width yyyyMMdd
        // strings.
        var next = NextStartAfter(start);
        // Example with starts 18000101, 20230401 and 20240401: the first gets the label of
        // 20230301 plus " 以前", the second gets " ～ " plus the label of 20240301, and the last gets
        // " 以降".
        if (IsBeginningOfTime(start))
        {
            // A BeginningOfTime card with no later card has an empty tail, so PeriodLabel returns
            // an empty string for it.
            if (next == null) return "";
            var nPrev = PrevMonthOf(next);
            return nPrev != null ? MonthLabel(nPrev) + " 以前" : "";
        }
        else
        {
            if (next == null) return " 以降";
            var prev = PrevMonthOf(next);
            // Example: start 20240401 and next 20240501 give prev 20240401, which equals start, so
            // the single-month card shows only its head.
            if (prev == null || prev == start) return "";   // 次の開始が翌月なら期間末を付けない
            return " ～ " + MonthLabel(prev);
        }
    }

    /// <summary>
    /// A start with no dictionary entry counts as collapsed, so cards begin closed until first
    /// clicked.
    /// </summary>
    protected bool IsExpanded(string start) => _expanded.TryGetValue(start, out var e) && e;

    protected void OnCardClick(string start)
    {
        _selectedStart = start;
        // Each click toggles only this card; other cards keep their state, and the clicked card
        // becomes selected whether it opens or closes.
        _expanded[start] = !IsExpanded(start);
    }

    /// <summary>
    /// 編集モーダルの取消で未保存変更があれば確認する。
    /// 変更の有無は<see cref="RateEditSig"/>と開いた時点のシグネチャの比較で判定する。
    /// </summary>
    protected async Task<bool> ConfirmDiscardRateEditAsync()
    {
        // While the discard dialog is already open, a second cancel returns false, so the modal
        // stays open rather than stacking another dialog.
        if (_confirmingDiscard) return false;                  // 再入防止
        if (RateEditSig() == _edBaselineSig) return true;      // 変更なし→そのまま取消
        _confirmingDiscard = true;
        // The finally block clears the flag even if the dialog throws, so later cancels are not
        // blocked.
        try { return await MsgBoxPresets.ConfirmDiscardChanges(MsgBox); }
        finally { _confirmingDiscard = false; }
    }

    /// <summary>画面を閉じてよいか（読込中は確認なし、モーダル表示中はモーダルを閉じる、未保存変更があれば確認）。</summary>
    public override async Task<bool> CanCloseAsync()
    {
        var canClose = true;
        // The checks run through InvokeAsync so they execute on the component's render context;
        // the result is passed out through the captured canClose.
        await InvokeAsync(async () =>
        {
            if (NsCloseGuard.SkipConfirmWhileLoading(!_loaded))
            {
                canClose = true;
                return;
            }
            if (_activeModalCloseBridge is not null)
            {
                // An open modal is asked to close itself and the page stays open; a further close
                // request then falls through to the checks below.
                await _activeModalCloseBridge.RequestCloseAsync();
                canClose = false;
                return;
            }
            if (!HasUnsavedChanges)
            {
                canClose = true;
                return;
            }
            canClose = await MsgBoxPresets.ConfirmDiscardChanges(MsgBox);
        });
        return canClose;
    }

    /// <summary>入力中のコードが重複しているか（空、または既存で元のコードのままなら重複なし）。</summary>
    protected async Task<bool> IsCodeDuplicateAsync()
    {
        var code = CurrentCodeValue;
        // An empty code is never reported as a duplicate here; catching it is left to Validate.
        if (string.IsNullOrEmpty(code)) return false;
        // When editing an existing record whose code is unchanged, the server check is skipped
        // because that code belongs to this record.
        if (!_isNew && code == Code) return false;
        return await ExistsOnServerAsync();
    }

    /// <summary>コード欄に重複エラーを出す。</summary>
    protected void ShowCodeDuplicateError()
    {
        // Called while the "確認中..." progress state is still on, so it turns the overlay off before
        // showing the error.
        _processing = false;
        // Replace leaves the code field as the only entry in the error set, carrying the
        // subclass's duplicate message.
        _fieldErrors.Replace(new Dictionary<TField, IReadOnlyList<string>>
        {
            [CodeField] = new List<string> { CodeDuplicateMessage },
        });
        _errorFocus.Request(ExpandSectionOfFirstError());
        SnackbarPresets.ErrorInputInvalid(Snackbar);
        StateHasChanged();
    }

    /// <summary>保存（検証・コード重複確認・保存確認の後に登録または更新）。</summary>
    protected async Task OnSave()
    {
        if (_busy) return;
        // With no unsaved changes, save does nothing at all: no dialog and no usage log entry.
        if (!HasUnsavedChanges) return;
        if (!Validate())
        {
            _errorFocus.Request(ExpandSectionOfFirstError());
            UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Invalid, null);
            return;
        }
        // Rate-card errors are checked separately from Validate and only raise a snackbar, with no
        // focus move.
        if (HasAnyRateCardError)
        {
            Snackbar.Warning("料率にエラーがあるカードがあります。修正してください。");
            UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Invalid, null);
            return;
        }

        // _busy is set before the first await, so a second click during any dialog or server call
        // returns immediately.
        _busy = true;
        try
        {
            _processing = true;
            _processingMessage = "確認中...";
            StateHasChanged();
            if (await IsCodeDuplicateAsync())
            {
                ShowCodeDuplicateError();
                UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Conflict, null);
                return;
            }
            // The progress overlay is cleared before the confirm dialog so it does not cover the
            // dialog.
            _processing = false;
            StateHasChanged();

            // When no rate card is registered, the confirm text warns about that instead of using
            // the plain save prompt.
            var message = RateCardCount == 0
                ? "保険料率が1件も登録されていません。\nこのまま保存しますか？"
                : "保存します。よろしいですか？";
            if (!await MsgBox.Confirm(message, "確認"))
            {
                UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Cancelled, null);
                return;
            }

            _processing = true;
            _processingMessage = "保存中...";
            StateHasChanged();
            if (_isNew)
                await CreateCoreAsync();
            else
                await UpdateCoreAsync();

            UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Success, null);
            EventBus.Publish(new CmnMasterChangedEvent(MasterChangedKey, CmnMasterChangeKind.Saved));
            // The page closes only after a successful create or update; every failure path below
            // keeps it open for correction.
            CloseSelf();
        }
        catch (System.Exception ex) when (IsCodeDuplicateException(ex))
        {
            ShowCodeDuplicateError();
            UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Conflict, null);
        }
        catch (RateStartMonthConflictException ex)
        {
            await MsgBox.Warning(ex.Message, "警告");
            UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Conflict, null);
        }
        catch (System.Exception)
        {
            SnackbarPresets.ErrorSaveFailed(Snackbar);
            UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Failed, null);
        }
        finally
        {
            // This also runs on the early returns inside try, so the duplicate and cancel paths
            // release _busy as well.
            _processing = false;
            _busy = false;
        }
    }

    /// <summary>削除（確認の後に削除して画面を閉じる）。</summary>
    protected async Task OnDelete()
    {
        if (_busy) return;
        _busy = true;
        try
        {
            // Focus defaults to No, so pressing Enter right away does not delete.
            var result = await MsgBox.ShowCustom(new MessageBoxOptions
            {
                Type = MessageBoxType.Warning,
                Title = "削除確認",
                Message = new MarkupString(MsgText.ConfirmDelete(DeleteTargetLabel)),
                YesButtonText = "削除",
                NoButtonText = "キャンセル",
                DefaultFocusButton = MessageBoxResult.No,
            });
            // Any result other than Yes, including a dismissed dialog, cancels; finally still
            // clears _busy.
            if (result != MessageBoxResult.Yes) return;

            _processing = true;
            _processingMessage = "削除中...";
            StateHasChanged();
            await DeleteCoreAsync();
            EventBus.Publish(new CmnMasterChangedEvent(MasterChangedKey, CmnMasterChangeKind.Deleted));
            CloseSelf();
        }
        catch (System.Exception)
        {
            SnackbarPresets.ErrorDeleteFailed(Snackbar);
        }
        finally
        {
            _processing = false;
            _busy = false;
        }
    }
}
