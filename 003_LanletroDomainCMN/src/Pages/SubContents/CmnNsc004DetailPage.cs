/*
 * A Blazor sub-window page that views, creates, edits, deletes, imports and exports one labour
 * insurance union record, keyed by the Code parameter. On start it loads the prefecture list. It
 * then either begins a blank record or fills the shared _work model with the master row, the
 * labour insurance number rows and the bank accounts, and takes a _snapshot baseline of that
 * state. Every dirty flag, row colour and save decision comes from comparing _work with that
 * baseline. Key handlers and validation only set pending-focus flags; OnAfterRenderAsync acts on
 * them once the new markup exists. Saving runs field, extended-number and bank checks, asks for
 * confirmation, then either creates the record or sends an update carrying the changed-field list.
 */
using Lanletro.Domain.CMN.Components.MasterDetail;
using Lanletro.Domain.CMN.Fields;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Services.PrefectureMaster;
using Lanletro.Shared.Dirty;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.SubWindows;
using Lanletro.Shared.ValueObjects;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Enums;

namespace Lanletro.Domain.CMN.Pages.SubContents;

#pragma warning disable IL2111, BL0007

[SubWindowMinSize(1030, 525)]
public partial class CmnNsc004DetailPage : CmnMasterDetailPageBase<JimuUnionField>, IAsyncDisposable
{
    /// <summary>
    /// The element id of the bank grid host and the same id written as a CSS selector; the two
    /// values must stay in step.
    /// </summary>
    private const string BankGridHostId = "nsc004-bank-grid-host";
    private const string BankGridHostSelector = "#nsc004-bank-grid-host";
    private const string HelpPage = "NSC004";
    private const int MaxBankAccounts = 20;

    // 変更検知の基準となる編集前状態
    private JimuUnionEditSnapshot? _snapshot;
    /// <summary>
    /// Starts at Basic. It is changed by OnActiveSection when the JS section spy reports scrolling,
    /// and by GoToSection on explicit navigation.
    /// </summary>
    private Section _activeSection = Section.Basic;
    /// <summary>
    /// Selects which labour insurance number view is shown. The common-number inputs appear only
    /// for Ex2 and Ex3.
    /// </summary>
    private RohoView _rohoView = RohoView.Standard;
    private ElementReference _rohoContent;
    /// <summary>
    /// The pending flags are set in event handlers and cleared in OnAfterRenderAsync, because the
    /// element to focus only exists, or only holds the new view's fields, after the next render.
    /// </summary>
    private bool _pendingRohoFocus;
    /// <summary>
    /// Stays null until the Yobi field has been rendered, so the focus step checks it first.
    /// </summary>
    private NsTextBox? _yobi1;
    private bool _pendingYobiFocus;
    private bool _pendingRohoFocusLast;
    // セクションスパイからのアクティブセクション通知の受け口
    private DotNetObjectReference<CmnNsc004DetailPage>? _selfRef;

    [Inject] private IJimuUnionService Service { get; set; } = null!;

    [Inject] private ILogger<CmnNsc004DetailPage> Logger { get; set; } = null!;
    [Inject] private IPrefectureMasterService PrefectureMasterService { get; set; } = null!;

    protected override string UsageMenuId => "CMN_NSC004";

    /// <summary>
    /// Rebuilt from the Code parameter on every read. For a new record Code is empty, and service
    /// calls using it only happen on existing-record paths, with one exception: the import passes
    /// its value as currentCode.
    /// </summary>
    private JimuUnionCode TargetCode => JimuUnionCode.FromRaw(Code);

    /// <summary>
    /// Also passed to the JS spy teardown in DisposeAsync, so it must match what
    /// InitSectionSpyAsync registered.
    /// </summary>
    protected override string ScrollSelector => ".cmn-nsc004-scroll";

    /// <summary>
    /// These references are the scroll targets used by GoToSection.
    /// </summary>
    private ElementReference _secBasic;
    private ElementReference _secRoho;
    private ElementReference _secBank;
    private ElementReference _secYobi;

    /// <summary>
    /// Passed with _formRoot to nsForm.focusFirst after an extended common-number warning.
    /// </summary>
    private const string RohoCommonNoSelector = "[data-ns-roho-common] input,textarea,select";
    private bool _focusRohoCommonPending;

    /// <summary>
    /// Moving forward focuses the first field of the new view; SwitchRohoViewBack instead focuses
    /// the last field, so Shift+Enter appears to step backwards.
    /// </summary>
    private void SwitchRohoView(RohoView target)
    {
        _rohoView = target;
        _pendingRohoFocus = true;
    }

    private void SwitchRohoViewBack(RohoView target)
    {
        _rohoView = target;
        _pendingRohoFocusLast = true;
    }

    // 福健保共通欄の Shift+Enter で一つ前のビューへ戻す（Ex②→Ex①、Ex③→Ex②）。
    private void OnCommonFukenKeyDown(KeyboardEventArgs e)
    {
        // Only a plain Shift+Enter counts; any extra Ctrl, Alt or Meta is ignored. In Standard and
        // Ex1 this handler does nothing.
        if (e.Key == "Enter" && e.ShiftKey && !e.CtrlKey && !e.AltKey && !e.MetaKey)
        {
            if (_rohoView == RohoView.Ex2)
                SwitchRohoViewBack(RohoView.Ex1);
            else if (_rohoView == RohoView.Ex3)
                SwitchRohoViewBack(RohoView.Ex2);
        }
    }

    // 予備1 の Shift+Enter を Ex③ へ戻す。
    private void OnYobi1KeyDown(KeyboardEventArgs e)
    {
        // Returns to Ex3 whatever view is current, because Yobi1 follows the Ex3 common fields in
        // the Enter order.
        if (e.Key == "Enter" && e.ShiftKey && !e.CtrlKey && !e.AltKey && !e.MetaKey)
            SwitchRohoViewBack(RohoView.Ex3);
    }

    // 共通欄（期間）の Enter: Ex②→Ex③、Ex③→予備1。
    private void OnCommonKikanKeyDown(KeyboardEventArgs e)
    {
        // Reacts only to an unmodified Enter. From Ex3 it leaves the view unchanged, opens the
        // Yobi section and queues focus on Yobi1.
        if (e.Key != "Enter" || e.ShiftKey || e.CtrlKey || e.AltKey || e.MetaKey) return;
        if (_rohoView == RohoView.Ex2)
            SwitchRohoView(RohoView.Ex3);
        else if (_rohoView == RohoView.Ex3)
        {
            _expYobi = true;
            _pendingYobiFocus = true;
        }
    }

    /// <summary>
    /// Returns the active class only for the view currently shown, for example
    /// "cmn-roho-mode-active" for Ex2 while _rohoView is Ex2, and an empty string for the other
    /// views.
    /// </summary>
    private string RohoModeClass(RohoView view) =>
          _rohoView != view
         ? ""
         : "cmn-roho-mode-active";

    /// <summary>
    /// Standard and Ex1 also yield "2", but the common inputs are hidden in those views, so the id
    /// is not used there.
    /// </summary>
    private bool CommonInputsVisible => _rohoView is RohoView.Ex2 or RohoView.Ex3;
    private string CommonSetId => _rohoView == RohoView.Ex3 ? "3" : "2";

    /// <summary>
    /// Returns an empty string while the common inputs are hidden. Otherwise it reads set Ex3 when
    /// in Ex3 and set Ex2 otherwise.
    /// </summary>
    private string CommonNo(int no) => CommonInputsVisible ? _work.Roho.CommonNo(_rohoView == RohoView.Ex3, no) : "";

    /// <summary>
    /// An existing record shows the pinned name captured at load, not the name currently being
    /// typed.
    /// </summary>
    private string Title => _isNew
        ? "労働保険事務組合 — 新規作成"
        : $"労働保険事務組合 — 編集 ({PinnedRecordName})";

    // ============================================================
    // バリデーション
    // ============================================================

    protected override bool ValidatesOnBlur(JimuUnionField field)
        => JimuUnionValidation.ValidatesOnBlur(field);

    /// <summary>
    /// Blur validation receives the houjin number as it would be saved (ResolvedHoujinNumber), not
    /// the raw split inputs, plus the code-range switch.
    /// </summary>
    protected override IEnumerable<string> ValidateFieldOnBlur(JimuUnionField field)
        => JimuUnionValidation.ValidateField(field, _work.Master, _work.Houjin.Registered, ResolvedHoujinNumber, EnforcesCodeRange);

    // 新規、またはコードを変更した場合のみコード範囲を検査する。
    private bool EnforcesCodeRange => _isNew || !string.Equals(
        JimuUnionValidation.CanonicalizeCode(Code),
        JimuUnionValidation.CanonicalizeCode(_work.Master.事務組合コード.Value),
        StringComparison.Ordinal);

    // 保存・可視項目の出し分けは Fields の判定式を呼ぶ（法人部の基準を表示側に写さない）。
    private bool HoujinRegistered => JimuUnionVisibility.HoujinRegistered(JimuUnionVisibilitySource.For(_work));
    /// <summary>
    /// Recomputed on every read by running the whole _work through the save normalizer. It is used
    /// by validation, by the savable-change test and by both request builders.
    /// </summary>
    private string ResolvedHoujinNumber => JimuUnionVisibilityNormalizer.NormalizeForSave(_work).法人番号;

    // 各セクションの DIRTY の OR。
    public override bool HasUnsavedChanges => !_loaded
        ? false
        : _snapshot?.HasChanges(
              _work.Master, _work.Houjin.Registered, _work.Houjin.Combined(),
              _work.Roho.AllRows(), _work.Roho.Ex2Combined(), _work.Roho.Ex3Combined(), _work.Bank.Rows)
            ?? false;

    // 保存ボタンの enabled：非表示の項目は入力状態に依らず保存しない。
    private bool HasSavableChanges => !_loaded
        ? false
        : _snapshot?.HasChanges(
              _work.Master, _work.Houjin.Registered, ResolvedHoujinNumber,
              _work.Roho.AllRows(), _work.Roho.Ex2Combined(), _work.Roho.Ex3Combined(), _work.Bank.Rows)
            ?? false;

    // ============================================================
    // 初期化
    // ============================================================

    protected override async Task OnInitializedAsync()
    {
        // These run before the first await. Blazor renders when OnInitializedAsync first yields,
        // so they are in place before that render.
        InitPageControllers();
        RegisterGuards();
        // Prefectures are needed for both new and existing records, so they load before the
        // branch.
        await LoadPrefecturesAsync();

        // An empty Code means a new record; no service read is made for it.
        _isNew = string.IsNullOrEmpty(Code);
        if (_isNew)
        {
            // The baseline is the blank work, so any typed value counts as a change. _loaded is
            // set afterwards because both dirty properties report false until it is true.
            SnapshotBaseline();
            _loaded = true;
            return;
        }

        try
        {
            // A null result means the record no longer exists. The user is told and the window
            // closes without a baseline.
            var dto = await Service.GetAsync(TargetCode);
            if (dto == null)
            {
                SnackbarPresets.NotFound(Snackbar, "事務組合");
                CloseSelf();
                return;
            }

            _work.LoadMaster(dto);
            // The pinned code and name feed Title and WindowTitle and stay fixed while the user
            // edits.
            PinRecordIdentity(_work.Master.事務組合コード.Value, _work.Master.事務組合名称);
            // Both loaders catch and report their own failures. A failure there leaves that part
            // as it was and the page still opens, whereas a master read failure closes it.
            await LoadRohoAsync();
            await LoadBankAccountsAsync();
        }
        catch (Exception ex)
        {
            // Reached when the master read or LoadMaster throws. The window closes and _loaded
            // stays false, so CanCloseAsync skips the discard prompt.
            Logger.LogError(ex, "事務組合詳細の初期表示に失敗 事務組合コード={Code}", Code);
            SnackbarPresets.ErrorLoadFailedFor(Snackbar, "事務組合");
            CloseSelf();
            return;
        }
        // The baseline is taken after all three loads, so loaded rows count as unchanged.
        SnapshotBaseline();
        _loaded = true;
    }

    private async Task LoadPrefecturesAsync()
    {
        var pref = await PrefectureMasterService.GetAllAsync();
        // An empty list leaves _prefCodes and _prefLabel at their existing values.
        if (pref.Count == 0) return;
        _prefCodes = pref.Select(p => p.Code).ToList();
        // Codes must be unique here, because ToDictionary throws on a duplicate key.
        var map = pref.ToDictionary(p => p.Code, p => p.Name);
        // The label falls back to CmnFormat.Prefecture(code) when the code is not in the map or
        // its name is empty.
        _prefLabel = c => map.TryGetValue(c, out var n) && !string.IsNullOrEmpty(n) ? n : CmnFormat.Prefecture(c);
    }

    // ============================================================
    // 描画後処理
    // ============================================================

#pragma warning restore IL2111

#pragma warning disable BL0007
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The .NET reference is created once, and the spy starts only after the first render, when
        // the scroll container exists.
        if (firstRender)
        {
            _selfRef ??= DotNetObjectReference.Create(this);
            await InitSectionSpyAsync(_selfRef);
        }

        // These run after every render, so window keys and error focus follow each re-render.
        await EnsureWindowKeysAsync();
        await FocusFirstErrorIfRequestedAsync();

        // 福健保の共通 No. 欄の先頭へフォーカス
        if (_focusRohoCommonPending)
        {
            // Each flag is cleared before its await, so a render that happens during the JS call
            // does not repeat the focus.
            _focusRohoCommonPending = false;
            // The search is scoped to _formRoot, so it reaches the common-number field of
            // whichever extended view was just switched to.
            await JS.InvokeVoidAsync("nsForm.focusFirst", _formRoot, RohoCommonNoSelector);
        }
        // ビューを進めた直後は福健保欄の先頭へフォーカス
        if (_pendingRohoFocus)
        {
            _pendingRohoFocus = false;
            // A null selector is passed, so the JS helper searches the whole roho content element.
            await JS.InvokeVoidAsync("nsForm.focusFirst", _rohoContent, null);
        }
        // Shift+Enter でビューを戻したときは福健保欄の末尾へフォーカス
        if (_pendingRohoFocusLast)
        {
            _pendingRohoFocusLast = false;
            await JS.InvokeVoidAsync("nsForm.focusLast", _rohoContent, null);
        }
        // Ex③ の共通欄（期間）の Enter で予備1 へ
        if (_pendingYobiFocus)
        {
            _pendingYobiFocus = false;
            // The Yobi field may not be rendered yet, for example while its section is collapsed;
            // in that case no focus is attempted.
            if (_yobi1 != null) await _yobi1.FocusAsync();
        }
    }
#pragma warning restore BL0007

    /// <summary>
    /// JS のセクションスパイから呼ばれ、表示中のセクションを更新する。
    /// </summary>
    [JSInvokable]
    public Task OnActiveSection(string key)
    {
        // Any key other than Roho, Bank or Yobi, including an unknown one, maps to Basic.
        var next = key switch
        {
            "Roho" => Section.Roho,
            "Bank" => Section.Bank,
            "Yobi" => Section.Yobi,
            _ => Section.Basic,
        };
        // Skips re-rendering when the spy repeats the same section, which it can do on every
        // scroll event.
        if (_activeSection == next) return Task.CompletedTask;
        _activeSection = next;
        // JS callbacks run outside the renderer's context, so StateHasChanged is dispatched
        // through InvokeAsync.
        return InvokeAsync(StateHasChanged);
    }

    // ============================================================
    // Dispose
    // ============================================================

    public async ValueTask DisposeAsync()
    {
        // Registrations are removed first. The JS teardown calls swallow failures (for example
        // when the circuit is gone), so disposal always reaches the reference dispose.
        DirtyRegistry.Unregister(this, WindowId);
        SubWindow.UnregisterCloseHandler(WindowId);
        try { await JS.InvokeVoidAsync("NsBlade.disposeSectionSpy", ScrollSelector); } catch { }
        try { await JS.InvokeVoidAsync("nsForm.disposeWindowKeys", _pageRoot); } catch { }
        // The reference is disposed after the spy is torn down, so the spy cannot call
        // OnActiveSection on a disposed reference.
        _selfRef?.Dispose();
    }

    // ============================================================
    // 閉じる確認
    // ============================================================
    public override async Task<bool> CanCloseAsync()
    {
        // 初期表示のロード中は離脱確認を出さない。
        if (NsCloseGuard.SkipConfirmWhileLoading(!_loaded)) return true;

        // While a modal is open, closing is turned into a request to close that modal, and the
        // page stays open.
        if (_activeModalCloseBridge is not null) { await _activeModalCloseBridge.RequestCloseAsync(); return false; }
        // The discard prompt appears only when HasUnsavedChanges is true; answering no keeps the
        // window open.
        if (HasUnsavedChanges && !await MsgBox.ConfirmDiscardChanges()) return false;
        return true;
    }

    // ============================================================
    // セクション移動
    // ============================================================

    private async Task GoToSection(Section section)
    {
        // The section is marked active immediately instead of waiting for the spy to report it
        // after the scroll.
        _activeSection = section;
        // The default arm sends Yobi, or any other value, to the Yobi element.
        var target = _activeSection switch
        {
            Section.Basic => _secBasic,
            Section.Roho => _secRoho,
            Section.Bank => _secBank,
            _ => _secYobi,
        };
        switch (section)
        {
            case Section.Basic: _expBasic = true; break;
            case Section.Roho: _expRoho = true; break;
            case Section.Bank: _expBank = true; break;
            case Section.Yobi: _expYobi = true; break;
        }
        // The section is expanded and rendered before scrolling, so the target has its full height
        // when it is scrolled into view.
        await InvokeAsync(StateHasChanged);
        await ScrollIntoViewAsync(target);
    }

    // ============================================================
    // ウィンドウタイトル（既存レコードはコード＋名称）
    // ============================================================
    protected override string WindowTitle => SubWindowTitle.Detail("労働保険事務組合詳細", null,
        _isNew ? null : SubWindowTitle.Entity(PinnedRecordCode, PinnedRecordName));

    // ============================================================
    // CmnAddressGroup 双方向バインド
    // ============================================================

    protected override string MasterPostalCode { get => _work.Master.郵便番号; set => _work.Master.郵便番号 = value; }
    /// <summary>
    /// These accessors read and write _work.Master directly, so address-group edits take part in
    /// the snapshot comparison like any other master field.
    /// </summary>
    protected override string MasterPrefectureCode { get => _work.Master.都道府県コード; set => _work.Master.都道府県コード = value; }
    protected override string MasterAddress1 { get => _work.Master.住所1; set => _work.Master.住所1 = value; }
    protected override string MasterAddress2 { get => _work.Master.住所2; set => _work.Master.住所2 = value; }
    /// <summary>
    /// The field keys the base class uses for the postal code and second address line.
    /// </summary>
    protected override JimuUnionField PostalCodeField => JimuUnionField.PostalCode;
    protected override JimuUnionField Address2Field => JimuUnionField.Address2;

    // ============================================================
    // 労働保険番号の読み込み
    // ============================================================

    private async Task LoadRohoAsync()
    {
        IReadOnlyList<JimuUnionRohoDto> rows;
        try
        {
            // Throws are caught below, so a failed read only leaves this part as it was;
            // OnInitializedAsync continues.
            rows = await Service.GetRohoNumbersAsync(TargetCode);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "労働保険番号の取得に失敗 事務組合コード={Code}", Code);
            SnackbarPresets.ErrorLoadFailedFor(Snackbar, "労働保険番号");
            return;
        }

        // Database rows are merged into the existing roho rows instead of replacing the
        // collection.
        _work.Roho.MergeFromDb(rows);
    }

    // setId は CommonSetId（Ex②:"2" / Ex③:"3"）。
    private void OnCommonNoChanged(string setId, int no, string value) => _work.Roho.ApplyCommonNo(setId, no, value);

    // ============================================================
    // 口座情報
    // ============================================================

    private async Task LoadBankAccountsAsync()
    {
        IReadOnlyList<JimuUnionBankAccountDto> rows;
        try
        {
            // Failures are handled in the same way as the roho load: logged, reported and not
            // rethrown.
            rows = await Service.GetBankAccountsAsync(TargetCode);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "銀行口座の取得に失敗 事務組合コード={Code}", Code);
            SnackbarPresets.ErrorLoadFailedFor(Snackbar, "銀行口座");
            return;
        }
        // This seeds the bank rows that SnapshotBaseline later reads through
        // ActiveExistingForBaseline.
        _work.Bank.SeedFromDb(rows);
    }

    // 行のダブルクリックで変更ダイアログを開く。
    private async Task OnBankRowClick(DataGridRowClickEventArgs<JimuUnionBankLine> e)
    {
        // MouseEventArgs.Detail is the click count, so only the second click of a double-click
        // opens the editor; a single click does nothing.
        if (e.MouseEventArgs.Detail == 2) await OpenBankEditDialogAsync(e.Item);
    }

    private Task OpenBankAddDialogAsync()
    {
        // Does nothing when the bank model refuses another account.
        if (!_work.Bank.CanAddAccount) return Task.CompletedTask;
        // The new account starts with a suggested code so the dialog opens prefilled.
        var blank = new JimuUnionBankAccountDto { 事務組合口座コード = _work.Bank.SuggestNextCode() };
        return OpenBankDialogAsync(null, blank, initiallyDeleted: false);
    }

    /// <summary>
    /// The dialog receives row.Account.Clone(), not the row's own account, together with the row's
    /// pending-delete state and its RowId, which directs the result back to this row.
    /// </summary>
    private Task OpenBankEditDialogAsync(JimuUnionBankLine row) => OpenBankDialogAsync(row.RowId, row.Account.Clone(), row.IsPendingDelete);

    private void OnBankConfirmed(CmnBankEditResult result)
    {
        // A null RowId marks a result from the add dialog.
        if (result.RowId is null)
            _work.Bank.AddNew(result.Account, result.Deleted);
        else
            _work.Bank.UpdateRow(result.RowId.Value, result.Account, result.Deleted);
        // Error marks are cleared after any confirmed edit; they are rebuilt only by
        // MarkBankAccountErrorsForSave on the next save.
        ClearBankErrorMarks();
    }

    // 行の背景：エラー行（赤）＞ 変更済み行・削除行（薄橙）
    private bool BankRowDirty(JimuUnionBankLine row) => !row.IsPendingDelete && (_snapshot?.BankRowDirty((int)row.Seq, row.Account) ?? false);

    /// <summary>
    /// Errors take precedence over dirty marking. A pending-delete row without errors gets
    /// "cmn-bank-row-dirty cmn-bank-row-deleted"; an unchanged live row gets an empty string.
    /// </summary>
    private string BankRowClass(JimuUnionBankLine row, int index) =>
          BankRowHasError(row) ? "cmn-bank-row-error"
        : string.Join(" ", new[] { row.IsPendingDelete || BankRowDirty(row) ? "cmn-bank-row-dirty" : null,
                                   row.IsPendingDelete ? "cmn-bank-row-deleted" : null }.Where(s => s != null));

    /// <summary>
    /// A null account code is looked up as an empty string, and a row with any overlong field
    /// counts as an error row.
    /// </summary>
    private bool BankRowHasError(JimuUnionBankLine row)
        => _bankDupCodes.Contains(row.Account.事務組合口座コード ?? "")
        || (_bankOverlongByRowId.TryGetValue(row.RowId, out var over) && over.Count > 0);

    /// <summary>
    /// NB01 is checked against duplicate codes and NB06 is never marked. The other known columns
    /// are marked when their own byte field is overlong, and unknown column ids return false.
    /// </summary>
    private bool IsBankErrorCell(JimuUnionBankLine row, string colItemId) => colItemId switch
    {
        "NB01" => _bankDupCodes.Contains(row.Account.事務組合口座コード ?? ""),
        "NB06" => false,
        _ => _bankOverlongByRowId.TryGetValue(row.RowId, out var over) && colItemId switch
        {
            "NB02" => over.Contains(JimuUnionBankByteField.BankCode),
            "NB03" => over.Contains(JimuUnionBankByteField.BankName),
            "NB04" => over.Contains(JimuUnionBankByteField.BranchCode),
            "NB05" => over.Contains(JimuUnionBankByteField.BranchName),
            "NB07" => over.Contains(JimuUnionBankByteField.AccountNumber),
            "NB08" => over.Contains(JimuUnionBankByteField.AccountHolder),
            _ => false,
        },
    };

    private string BankCellDirtyClass(JimuUnionBankLine row, string colItemId)
    {
        // An error cell returns only the error class, never the dirty class as well.
        if (IsBankErrorCell(row, colItemId)) return "cmn-bank-cell-error";
        Func<JimuUnionBankAccountDto, string?>? field = colItemId switch
        {
            "NB01" => a => a.事務組合口座コード,
            "NB02" => a => a.全銀銀行コード,
            "NB03" => a => a.銀行名称,
            "NB04" => a => a.全銀支店コード,
            "NB05" => a => a.支店名称,
            "NB06" => a => a.預金種別,
            "NB07" => a => a.口座番号,
            "NB08" => a => a.口座名義,
            _ => null,
        };
        // Unknown column ids get no class.
        if (field is not { } f) return "";
        // A pending-delete row returns before the snapshot comparison; that is why BankCellDirty
        // can treat such rows as clean.
        if (row.IsPendingDelete) return "cmn-bank-cell-dirty"; // 削除予定行は全セルを変更済み表示
        return !BankCellDirty(row, f) ? "" : "cmn-bank-cell-dirty";
    }

    /// <summary>
    /// The comparison matches rows to the baseline by Seq, so an edited existing row is compared
    /// with its own loaded values.
    /// </summary>
    private bool BankCellDirty(JimuUnionBankLine row, Func<JimuUnionBankAccountDto, string?> field) => !row.IsPendingDelete && (_snapshot?.BankCellDirty((int)row.Seq, row.Account, field) ?? false);

    private async Task<bool> MarkBankAccountErrorsForSave()
    {
        // Only active rows are checked for overlong fields, while duplicates come from the bank
        // model's own search.
        var active = _work.Bank.ActiveRows().ToList();
        _bankDupCodes = _work.Bank.FindDuplicateAccountCodes();
        // Marks from the previous attempt are cleared before rebuilding, so fixed rows lose their
        // red colour.
        _bankOverlongByRowId.Clear();
        foreach (var l in active)
        {
            var over = JimuUnionValidation.FindOverlongBankFields(
                l.Account.全銀銀行コード, l.Account.全銀支店コード, l.Account.銀行名称, l.Account.支店名称, l.Account.口座番号, l.Account.口座名義);
            if (over.Count > 0) _bankOverlongByRowId[l.RowId] = over;
        }
        // 件数超過・重複・桁あふれがあれば口座情報セクションへ移動する
        if (_work.Bank.ExceedsMaxAccounts || _bankDupCodes.Count > 0 || _bankOverlongByRowId.Count > 0)
        {
            // The view jumps to the bank section and the save stops before the confirmation
            // prompt.
            await GoToSection(Section.Bank);
            return false;
        }
        return true;
    }

    /// <summary>
    /// The duplicate set is rebuilt with ordinal comparison, matching how codes are looked up in
    /// BankRowHasError.
    /// </summary>
    private void ClearBankErrorMarks() { _bankDupCodes = new HashSet<string>(StringComparer.Ordinal); _bankOverlongByRowId.Clear(); }

    // ─── 保存・削除 ───────────────────────────────

    private async Task OnSave()
    {
        // Blocks re-entry while a save or delete is in progress.
        if (_busy) return;
        // HasSavableChanges compares the resolved houjin number, not the combined input, so edits
        // confined to fields that will not be saved do not enable saving.
        if (!HasSavableChanges) return;          // 変更ゼロは画面保存ボタンを無効化する運用の防御

        // Resolved once, so validation and the request use the same value.
        var houjinNumber = ResolvedHoujinNumber;
        if (!Validate(houjinNumber))
        {
            // Queues focus on the first error, expanding its section when needed.
            _errorFocus.Request(ExpandSectionOfFirstError());
            UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Failed);
            return;
        }
        // The three checks run in order (fields, extended common numbers, bank rows), and any
        // failure logs Failed before _busy is set.
        if (!await ValidateExtendedAsync()) { UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Failed); return; }
        if (!await MarkBankAccountErrorsForSave()) { UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Failed); return; }

        // _busy is set only after validation, so the early returns above need no reset; the
        // finally clears it on every later path, including a cancelled prompt.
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
                // A create sends every master value together with the full roho and bank lists.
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
                // The overlay is shown only after the prompt is confirmed, and rendered explicitly
                // so it is visible during the await.
                _processing = true; _processingMessage = "保存中..."; StateHasChanged();
                await Service.CreateAsync(createRequest);
            }
            else
            {
                // The changed fields are worked out against the baseline, using the resolved
                // houjin number.
                var changed = _snapshot!.MasterChangedFields(_work.Master, _work.Houjin.Registered, houjinNumber);
                var rohoDirty = _snapshot!.IsRohoDirty(_work.Roho.AllRows(), _work.Roho.Ex2Combined(), _work.Roho.Ex3Combined());
                var bankDirty = _snapshot!.IsBankDirty(_work.Bank.Rows);
                // When nothing differs, no update is sent, but the save is still logged as Success
                // and the window closes.
                if (changed.Count > 0 || rohoDirty || bankDirty)
                {
                    // Master values are always sent together with the changed-field list. The roho
                    // and bank lists are added through with-expressions only when dirty.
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
            // Published only after a successful create or update, or when there was nothing to
            // send.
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
            // The current errors are copied with the Code entry replaced, so other field errors
            // stay. The window stays open.
            _fieldErrors.Replace(fieldErrors);
            Snackbar.Warning(ex.Message);
            _errorFocus.Request(ExpandSectionOfFirstError());
            UsageLog.PageAction(UsageMenuId, PageActionKind.Save, ActionOutcome.Invalid);
        }
        catch (Exception ex)
        {
            // Any other failure leaves the window open with the edits intact.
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
        // _busy is set before the prompt, so cancelling it also passes through the finally block.
        if (_busy) return;
        _busy = true;
        try
        {
            if (!await MsgBoxPresets.ConfirmDelete(MsgBox, "事務組合")) return;

            _processing = true; _processingMessage = "削除中..."; StateHasChanged();
            await Service.DeleteAsync(TargetCode);
            EventBus.Publish(new CmnMasterChangedEvent("JimuUnion", CmnMasterChangeKind.Deleted));

            // The window closes only after the delete succeeds and the event has been published.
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
        // A new controller is created for each click.
        var import = new DetailImportController(FileOpen, Snackbar, MsgBox, ImportMapper);
        var opened = await import.OpenFileAsync();
        // A null result means no file was chosen.
        if (opened is null) return;

        try
        {
            // The key selector normalizes each row's code with FromInput, and the new flag and
            // current code are passed alongside it.
            var result = await import.LoadAsync<JimuUnionImportRowDto>(
                opened, JimuUnionImport.Fields,
                row => JimuUnionCode.FromInput(row.事務組合コード).Value, "事務組合コード", "事務組合コード",
                isNew: _isNew, currentCode: TargetCode.Value);
            if (result is null) return;

            // 入力変換 (郵便番号のハイフン除去・都道府県コードの正規化)。
            var imported = result.Row;
            // Null stays null, so the field-by-field copy below skips it.
            imported.郵便番号 = imported.郵便番号?.Replace("-", "");
            imported.都道府県コード = CmnFormat.NormalizePrefecture(imported.都道府県コード);

            // 法人番号の登録有無・値を非表示補正する。
            JimuUnionVisibilityNormalizer.ApplyImportDetail(imported);

            // Each field is overwritten only when the import supplies a value; a null leaves the
            // current input unchanged.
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
            // Hyphens are removed so the stored houjin number has only digits and no separators.
            if (imported.法人番号 is not null) { _work.Master.法人番号 = imported.法人番号!.Replace("-", ""); }
            // The stored registration number is kept without its T prefix.
            if (imported.登録番号 is not null) { _work.Master.登録番号 = InvoiceRegistrationNumberRules.StripTPrefix(imported.登録番号!); }
            if (imported.予備欄01 is not null) { _work.Master.予備欄01 = imported.予備欄01!; }
            if (imported.予備欄02 is not null) { _work.Master.予備欄02 = imported.予備欄02!; }
            if (imported.予備欄03 is not null) { _work.Master.予備欄03 = imported.予備欄03!; }
            // The houjin split inputs are rebuilt from the master only when either houjin field
            // was imported.
            if (imported.法人番号 is not null || imported.法人番号登録有無 is not null)
            {
                _work.Houjin.SplitFrom(_work.Master.法人番号登録有無, _work.Master.法人番号);
            }

            import.NotifyApplied(result.Match);
        }
        catch (Exception ex)
        {
            // Read failures are reported without closing the window and without touching the rest
            // of the form.
            Logger.LogError(ex, "事務組合詳細のファイルインポートに失敗 事務組合コード={Code}", Code);
            Snackbar.Error("ファイルの読み込みに失敗しました。");
        }
    }

    // ─── 入力検証 ───────────────────────────────

    private bool Validate(string houjinNumber)
    {
        // Reports the errors and returns false when any remain, so OnSave can stop.
        return ReportFieldErrors(JimuUnionValidation.ValidateAllDetailed(_work.Master, _work.Houjin.Registered, houjinNumber, EnforcesCodeRange));
    }

    /// <summary>拡張②③の共通NOを検証し、問題があれば警告して保存を中止する。</summary>
    private async Task<bool> ValidateExtendedAsync()
    {
        // Both sets are checked. When both fail, the Ex2 message is shown and Ex2 is selected.
        var ex2Warning = JimuUnionValidation.ValidateExtendedCommonNo(_work.Roho.Ex2Combined(), "②");
        var ex3Warning = JimuUnionValidation.ValidateExtendedCommonNo(_work.Roho.Ex3Combined(), "③");
        var confirmMessage = ex2Warning ?? ex3Warning;
        if (confirmMessage is not null)
        {
            // The offending view is selected and its section expanded before the warning, and
            // focus moves to its common number after the user closes the warning.
            _rohoView = ex2Warning is not null ? RohoView.Ex2 : RohoView.Ex3;   // 対象の拡張タブを表示する
            _expRoho = true;   // 対象を含む大見出しを開く (警告の前)
            await MsgBox.Warning(confirmMessage);
            _focusRohoCommonPending = true;   // OK 後、該当項目の共通NOへ
            return false;
        }
        // Only on success is the code rewritten in normalized form in _work. This happens before
        // the confirmation, so it remains even if the user then cancels.
        _work.Master.事務組合コード = JimuUnionCode.FromInput(_work.Master.事務組合コード.Value); // 正規化
        return true;
    }

    // ─── 表示折りたたみ ───────────────────────────

    /// <summary>最初のエラー項目を含むセクションを展開する (展開した場合 true)。</summary>
    protected override bool ExpandSectionOfFirstError()
    {
        // Returns false when there are no errors.
        var first = JimuUnionValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current);
        if (first is null)
        {
            return false;
        }

        // Only the Basic and Yobi sections are expanded here. A section that is already open, or
        // any other section, returns false.
        switch (JimuUnionValidation.SectionOf(first.Value))
        {
            case JimuUnionSection.Basic:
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
        // Every master value is filled in; ChangedFields lists the ones that differ from the
        // baseline, and the code is sent in normalized form.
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
        // The bank baseline uses ActiveExistingForBaseline, while later comparisons pass all
        // current Rows and compare them by Seq.
        _snapshot = JimuUnionEditSnapshot.Take(_work.Master, _work.Houjin.Registered,
            _work.Roho.AllRows(), _work.Roho.Ex2Combined(), _work.Roho.Ex3Combined(),
            _work.Bank.ActiveExistingForBaseline());
    }

    /// <summary>エクスポート対象の選択ダイアログを開く。</summary>
    protected override async Task ExportProcess()
    {
        // The export dialog receives the live _work as its Work parameter, so it sees unsaved
        // edits.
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
