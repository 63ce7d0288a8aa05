/*
 * Drives a sub-window page for editing one workplace record: loading it, tracking unsaved changes,
 * validating, saving or deleting it, filling the address from the postal code, and importing or
 * exporting a single row. OnInitializedAsync fills the edit buffer _work and takes the baseline
 * _snapshot. Every later check of unsaved changes compares _work against that snapshot, so each
 * successful save, delete or cancel takes a new snapshot before closing. Save and delete go
 * through EffectiveSeq and the location service, and a notification is sent when they finish. The
 * form is built by hand in BuildRenderTree, and every input writes straight into _work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Lanletro.Domain.GALLENO.Messages;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.Geography;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.SubWindows;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>労働保険事業場の詳細編集（保存 / 削除 / 名称カナ連動 / 郵便番号住所検索 / インポート・エクスポート）。</summary>
[SubWindowMinSize(640, 360)]
public class GallenoNsm002DetailPage : ComponentBase, Shared.Dirty.IDirtyAware, Shared.Navigation.ISubWindowCloseHandler, IDisposable
{
    /// <summary>
    /// Prefecture codes in the order JapanPrefectures.All gives them. They are built once per type
    /// and used as the dropdown items, while the dropdown shows names through PrefLabel.
    /// </summary>
    private static readonly List<string> _prefCodes =
        JapanPrefectures.All.Select(p => p.Code).ToList();

    /// <summary>
    /// Maps prefecture code to prefecture name. The import path uses it to turn a prefecture name
    /// found in a file back into a code.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> _prefMap =
        JapanPrefectures.All.ToDictionary(p => p.Code, p => p.Name);

    /// <summary>
    /// Column layout for export. The prefecture column writes the label from PrefLabel rather than
    /// the raw code. This is why the import path renames a "都道府県" header and maps names back to
    /// codes.
    /// </summary>
    private static readonly Shared.Export.ExportDefinition<LocationDto> _exportDefinition =
        new Shared.Export.ExportDefinition<LocationDto>()
            .AddColumn("事業場コード", x => x.事業場コード)
            .AddColumn("事業場名称", x => x.事業場名称)
            .AddColumn("事業場カナ名", x => x.事業場カナ名)
            .AddColumn("郵便番号", x => x.郵便番号)
            .AddColumn("都道府県", x => PrefLabel(x.都道府県コード))
            .AddColumn("住所1", x => x.住所1)
            .AddColumn("住所2", x => x.住所2)
            .AddColumn("住所カナ1", x => x.住所カナ1)
            .AddColumn("住所カナ2", x => x.住所カナ2)
            .AddColumn("電話番号", x => x.電話番号)
            .AddColumn("FAX番号", x => x.FAX番号)
            .AddColumn("代表者氏名", x => x.代表者氏名)
            .AddColumn("代表者カナ氏名", x => x.代表者カナ氏名)
            .AddColumn("代表者職名", x => x.代表者職名);

    /// <summary>
    /// Supplies the list, create, update and delete calls. Loading, the duplicate check, save and
    /// delete all go through it.
    /// </summary>
    [Inject] private Services.Location.ILocationService Location { get; set; } = default!;
    [Inject] private Shared.Context.ISelectedGallenoSeqService SelectedGalleno { get; set; } = default!;
    /// <summary>
    /// Receives a message after a successful create, update or delete, just before the window
    /// closes.
    /// </summary>
    [Inject] private IGallenoMasterChangeNotifier ChangeNotifier { get; set; } = default!;
    [Inject] private Shared.Navigation.ISubWindowService SubWindow { get; set; } = default!;
    /// <summary>
    /// Registered in OnInitializedAsync and unregistered in Dispose under the same WindowId. The
    /// two calls must stay paired.
    /// </summary>
    [Inject] private Shared.Dirty.IDirtyTrackerRegistry DirtyRegistry { get; set; } = default!;
    [Inject] private Shared.Services.MessageBox.IMessageBoxService MsgBox { get; set; } = default!;
    [Inject] private Shared.Services.Snackbar.ISnackbarService Snackbar { get; set; } = default!;
    [Inject] private Shared.Services.AddressSearch.IAddressSearchService AddressSearch { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private Shared.Export.IExportService ExportService { get; set; } = default!;
    [Inject] private Shared.Services.Import.IFileOpenService FileOpen { get; set; } = default!;
    [Inject] private Shared.Import.IImportBindingMapper ImportMapper { get; set; } = default!;

    /// <summary>編集対象の事業場SEQ（0＝新規）。</summary>
    [Parameter] public int Seq { get; set; }
    /// <summary>
    /// Typed form of the Seq parameter. It is used only to pick the matching row out of the loaded
    /// list.
    /// </summary>
    private Shared.ValueObjects.LocationSeq TargetSeq => Shared.ValueObjects.LocationSeq.FromRaw(Seq);

    /// <summary>初期コード（新規作成時に親一覧が引き継ぐ）。</summary>
    [Parameter] public string? InitialCode { get; set; }
    /// <summary>保有事業所SEQ上書き（未指定時は <c>ISelectedGallenoSeqService</c> の現在値）。</summary>
    [Parameter] public int? OfficeSeqOverride { get; set; }
    /// <summary>窓表題の事業所部（未指定時は選択中の事業所から組み立てる）。</summary>
    [Parameter] public string? OfficeTitleSegment { get; set; }
    /// <summary>
    /// When true, saving hands the edited DTO to OnProvisional and closes the window without
    /// calling the location service. The delete button is hidden, and the code-migration check is
    /// skipped.
    /// </summary>
    [Parameter] public bool ProvisionalMode { get; set; }
    [Parameter] public EventCallback<LocationDto> OnProvisional { get; set; }
    /// <summary>
    /// In provisional mode, a null value starts an empty new record. Otherwise the record is seeded
    /// from this DTO and treated as existing.
    /// </summary>
    [Parameter] public LocationDto? ProvisionalInitial { get; set; }

    /// <summary>
    /// Key for the dirty registry, the close handler, title updates and CloseWindow. Every one of
    /// them must use this same id.
    /// </summary>
    [CascadingParameter] private Guid WindowId { get; set; }

    /// <summary>
    /// OfficeSeqOverride wins when set; otherwise the current selection is used. When neither is
    /// available the result is null: loading skips the fetch, save shows a warning, and delete
    /// returns without a message.
    /// </summary>
    private Shared.ValueObjects.GallenoSeq? EffectiveSeq
        => OfficeSeqOverride is int o ? Shared.ValueObjects.GallenoSeq.FromRaw(o)
            : SelectedGalleno.SelectedGallenoSeq is int g ? Shared.ValueObjects.GallenoSeq.FromRaw(g) : null;

    /// <summary>
    /// One overlay covers both the initial load and save/delete processing. The loading message
    /// takes priority over the processing message.
    /// </summary>
    private bool LoadingVisible => _loading || _processing;
    private string LoadingMessage => _loading ? "読み込み中..." : _processing ? _processingMessage : "";

    /// <summary>
    /// Header text. For an existing record it is the code followed by the name from the edit
    /// buffer, so it follows the user's typing.
    /// </summary>
    private string Title => _isNew ? "新規作成" : $"{_work.事業場コード} {_work.事業場名称}";

    private bool _isNew;
    /// <summary>
    /// Stays at its default for new records. It is the row id for update and delete, and it is
    /// excluded when looking for duplicate codes.
    /// </summary>
    private Shared.ValueObjects.LocationSeq _seq;
    /// <summary>
    /// Guard against a second save or delete starting while one is still awaiting. It is cleared in
    /// finally blocks.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Starts true so the close guard skips its confirmation and OnSave does nothing until
    /// initialization finishes.
    /// </summary>
    private bool _loading = true;
    private bool _processing;
    private string _processingMessage = "保存中...";
    private string _originalCode = "";     // 編集開始時のコード（コード移行・重複判定用）
    /// <summary>
    /// Live edit buffer that every input binds to. It is compared against _snapshot to decide
    /// whether there are unsaved changes.
    /// </summary>
    private LocationEditWork _work = new();
    /// <summary>
    /// Baseline for change detection. It is retaken after load, save, delete and cancel so that
    /// closing the window afterwards does not prompt.
    /// </summary>
    private LocationEditSnapshot _snapshot = LocationEditSnapshot.Take(new LocationEditWork());
    /// <summary>
    /// Per-field error messages. Save replaces the whole set, blur sets one field, and typing
    /// clears one field.
    /// </summary>
    private readonly FieldErrorState<LocationField> _fieldErrors = new();

    /// <summary>
    /// Captured by BuildRenderTree and passed to the window key init and dispose JS calls.
    /// </summary>
    private ElementReference _pageRoot;
    /// <summary>
    /// Captured on the form body. It is the root that error focus and post-search focus look for
    /// fields under.
    /// </summary>
    private ElementReference _formRoot;
    private FirstErrorFocusController _errorFocus = null!;
    private Shared.Services.AddressSearch.PostalAutoSearchController _postalSearch = null!;
    /// <summary>
    /// Set only after nsForm.initWindowKeys succeeds. Dispose reads it to decide whether to call
    /// the matching dispose.
    /// </summary>
    private bool _winKeysInited;

    /// <summary>
    /// Creates the helpers, registers the window hooks, then fills _work and _snapshot according to
    /// the mode. Loading an existing record reads the office's whole list and picks the row whose
    /// sequence matches. If no row matches, the buffer stays empty while _isNew is false.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Both controllers are created before the first await. Blazor can render once
        // OnInitializedAsync yields, and BuildPageContent reads _postalSearch.IsSearching.
        _errorFocus = new FirstErrorFocusController(JS, 250);
        _postalSearch = new Shared.Services.AddressSearch.PostalAutoSearchController(
            AddressSearch, MsgBox, SubWindow, Snackbar, new PostalHost(this), () => InvokeAsync(StateHasChanged));
        // Registered up front so the dirty registry and the close guard see this page even while
        // loading is still running.
        DirtyRegistry.Register(this, WindowId);
        SubWindow.RegisterCloseHandler(WindowId, this);
        // OfficeTitleSegment 未指定なら、詳細窓自身が選択事業所の変更を購読して
        // 窓タイトルの事業所部を追従させる。
        if (OfficeTitleSegment == null)
            SelectedGalleno.PropertyChanged += OnSelectedOfficeDisplayChanged;
        // The finally block clears _loading even if the fetch throws. Without it, the overlay
        // would stay and save would stay blocked.
        try
        {
            if (ProvisionalMode)
            {
                // In provisional mode only a missing initial DTO counts as new, whatever Seq is.
                _isNew = ProvisionalInitial == null;
                _work = ProvisionalInitial == null
                    ? new LocationEditWork()
                    : LocationEditWork.FromDto(ProvisionalInitial);
                _snapshot = LocationEditSnapshot.Take(_work);
            }
            else if (Seq == 0)
            {
                _isNew = true;
                // A new record starts with the code handed over by the parent list, or an empty
                // code if none was given. The snapshot is taken right after, so this seeded code
                // does not count as a change.
                _work = new LocationEditWork { 事業場コード = Shared.ValueObjects.LocationCode.FromRaw(InitialCode ?? "") };
                _snapshot = LocationEditSnapshot.Take(_work);
            }
            else
            {
                _isNew = false;
                // Reads the whole list for the effective office and matches by TargetSeq, because
                // only GetListAsync is used for reads here.
                var s = EffectiveSeq;
                if (s is not null)
                {
                    var items = await Location.GetListAsync(s.Value);
                    var found = items.FirstOrDefault(x => x.事業場SEQ == TargetSeq);
                    if (found is not null)
                    {
                        _seq = found.事業場SEQ;
                        // Keeps the stored code untouched, before trimming or normalizing.
                        // NeedsCodeMigrationNow and IsCodeDuplicateAsync compare against it.
                        _originalCode = found.事業場コード ?? "";
                        _work = LocationEditWork.FromDto(found);
                        // Trimming and normalizing happen before the snapshot. As a result, a
                        // stored code that normalization would alter does not show as unsaved. It
                        // still enables save through NeedsCodeMigrationNow.
                        _work.Trim();
                        _work.事業場コード =
                            Shared.ValueObjects.LocationCode.FromInput(_work.事業場コード);
                        _snapshot = LocationEditSnapshot.Take(_work);
                    }
                }
            }
        }
        finally { _loading = false; }
    }

    /// <summary>
    /// Runs after every render. Window keys are set up once _pageRoot exists, and the setup is
    /// tried again on later renders until it succeeds. The controller is then given the first error
    /// field in display order, as an enum name.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_winKeysInited)
        {
            // _winKeysInited is set only after the call returns. A failed attempt is therefore
            // retried on the next render.
            try { await JS.InvokeVoidAsync("nsForm.initWindowKeys", _pageRoot); _winKeysInited = true; }
            catch { /* 初期化失敗は致命的でないため無視 */ }
        }
        // The field name passed here is the same string as the data-ns-field markers in the field
        // builders, for example "Code" or "Tel".
        await _errorFocus.FocusIfRequestedAsync(
            _formRoot,
            LocationValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current)?.ToString());
    }

    /// <summary>
    /// Undoes everything OnInitializedAsync and OnAfterRenderAsync registered for this WindowId.
    /// </summary>
    public void Dispose()
    {
        // The JS call is skipped when the keys were never set up, so the disposal only mirrors a
        // setup that succeeded.
        if (_winKeysInited)
            try { JS.InvokeVoidAsync("nsForm.disposeWindowKeys", _pageRoot); }
            catch { /* JS 切断中などは無視 */ }
        DirtyRegistry.Unregister(this, WindowId);
        SubWindow.UnregisterCloseHandler(WindowId);
        // Removed even when it was never subscribed. Removing a handler that is not attached has
        // no effect in C#.
        SelectedGalleno.PropertyChanged -= OnSelectedOfficeDisplayChanged;
    }

    /// <summary>
    /// Subscribed only when no OfficeTitleSegment was given. It rebuilds the window title when the
    /// selected office's name or code changes.
    /// </summary>
    private void OnSelectedOfficeDisplayChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Other property changes on the selection service are ignored.
        if (e.PropertyName is not ("SelectedGallenoName" or "SelectedGallenoCode"))
            return;
        // InvokeAsync moves the title update onto the renderer's sync context, since the event can
        // be raised outside it.
        _ = InvokeAsync(() => SubWindow.UpdateWindowTitle(WindowId, WindowTitle));
    }

    #region 保存メニュー用（MainLayout）
    /// <summary>
    /// True when any field in _work differs from the last snapshot.
    /// </summary>
    public bool HasUnsavedChanges => _snapshot.HasChanges(_work);
    /// <summary>
    /// Close-handler entry point. It returns false only when there are unsaved changes and the user
    /// declines to discard them.
    /// </summary>
    public async Task<bool> CanCloseAsync()
    {
        // While loading, the close is allowed without asking, when NsCloseGuard returns true.
        if (Shared.Navigation.NsCloseGuard.SkipConfirmWhileLoading(_loading)) return true;
        if (HasUnsavedChanges && !await Shared.Messages.MsgBoxPresets.ConfirmDiscardChanges(MsgBox))
            return false;
        return true;
    }
    #endregion

    #region 保存処理（Delphi DBOKBtnClick 相当＝COMMIT 重複チェック付き）

    /// <summary>コード正規化移行が必要か（pattern-C）— <c>LocationValidation.NeedsCodeMigration</c> に集約。</summary>
    private bool NeedsCodeMigrationNow => !_isNew && !ProvisionalMode
        && LocationValidation.NeedsCodeMigration(_originalCode, _work.事業場コード.Value ?? "");

    /// <summary>
    /// Drives the save button. In provisional mode it is enabled as soon as loading ends, even with
    /// no edits.
    /// </summary>
    private bool CanSaveNow => !_loading && (ProvisionalMode || HasUnsavedChanges || NeedsCodeMigrationNow);

    /// <summary>
    /// Normalizes and validates, then branches. In provisional mode it hands the DTO to
    /// OnProvisional; otherwise it checks for a duplicate code, asks for confirmation, and creates
    /// or updates the record. Errors leave the window open with the buffer as it is.
    /// </summary>
    private async Task OnSave()
    {
        if (_busy) return;
        if (_loading) return;
        // Trimming and code normalization happen before validation and the dirty check. Stray
        // spaces alone therefore only matter if they change the trimmed value.
        _work.Trim();
        _work.事業場コード = Shared.ValueObjects.LocationCode.FromInput(_work.事業場コード);
        // 入力時検証（＝終了要求時チェックと同一ルール）
        _fieldErrors.Replace(LocationValidation.ValidateAllDetailed(
            _work.事業場コード, _work.事業場名称, _work.郵便番号, _work.電話番号, _work.FAX番号));
        // Any field error stops the save and asks the focus controller to move focus to the first
        // error after the next render.
        if (_fieldErrors.HasErrors)
        {
            Shared.Messages.SnackbarPresets.ErrorInputInvalid(Snackbar);
            _errorFocus.Request(false);
            return;
        }

        if (ProvisionalMode)
        {
            await OnProvisional.InvokeAsync(_work.ToDto());
            // The snapshot is retaken before closing so the close handler does not ask about
            // discarding.
            _snapshot = LocationEditSnapshot.Take(_work);
            SubWindow.CloseWindow(WindowId);
            return;
        }

        // Read once and reused below, because HasUnsavedChanges and the update field list both
        // depend on it.
        bool needMigration = NeedsCodeMigrationNow;
        // With nothing changed and no code migration needed, nothing is sent.
        if (!HasUnsavedChanges && !needMigration)
        {
            Shared.Messages.SnackbarPresets.NoInputChanges(Snackbar);
            return;
        }

        var seq = EffectiveSeq;
        if (seq is null)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }

        // From here on every exit path goes through finally, which clears _busy and _processing.
        _busy = true;
        try
        {
            _processing = true; _processingMessage = "確認中..."; StateHasChanged();
            // The client-side duplicate check runs before confirmation. The user is therefore not
            // asked to confirm a save that would clash with an existing code.
            if (await IsCodeDuplicateAsync(seq.Value))
            {
                ShowCodeDuplicateError();
                return;
            }
            // The overlay is lowered so the confirm dialog is usable. Declining returns through
            // finally with nothing saved.
            _processing = false; StateHasChanged();
            if (!await MsgBox.Confirm("保存します。よろしいですか？", "確認")) return;

            _processing = true; _processingMessage = "保存中..."; StateHasChanged();
            if (_isNew)
            {
                await Location.CreateAsync(seq.Value, CreateLocationRequest.FromInput(_work));
            }
            else
            {
                // Only the changed field names are sent. Example: if only the name was edited but
                // the stored code " 1" normalizes differently, the list is {事業場名称} plus 事業場コード, so
                // the normalized code is written too.
                var changed = _snapshot.ChangedFields(_work);
                if (needMigration && !changed.Contains("事業場コード")) changed.Add("事業場コード");
                await Location.UpdateAsync(seq.Value, _seq, UpdateLocationRequest.FromInput(_work, changed));
            }
            // The snapshot and _originalCode are updated before the notification and close, so the
            // page is clean if the close is refused.
            _snapshot = LocationEditSnapshot.Take(_work);
            _originalCode = _work.事業場コード.Value ?? "";
            ChangeNotifier.NotifyChanged(_isNew ? "登録しました。" : "更新しました。");
            CloseSelf();
        }
        catch (Services.Location.LocationCodeDuplicateException)
        {
            ShowCodeDuplicateError();
        }
        catch (Exception)
        {
            // Any other failure keeps the window open with the user's input. Only a generic
            // snackbar is shown.
            Shared.Messages.SnackbarPresets.ErrorSaveFailed(Snackbar);
        }
        finally { _processing = false; _busy = false; }
    }

    /// <summary>
    /// Returns true when another row in the office already has the same canonical code. An empty
    /// code returns false, because required-field validation handles it. An existing record whose
    /// normalized code equals its canonicalized original also returns false without fetching.
    /// Example: original "5" and current "05" match after canonicalization if CanonicalizeCode maps
    /// them the same way. Otherwise the list is fetched and the record's own row is excluded by
    /// _seq.
    /// </summary>
    private async Task<bool> IsCodeDuplicateAsync(Shared.ValueObjects.GallenoSeq seq)
    {
        var code = _work.事業場コード.Value ?? "";
        if (code.Length == 0) return false;
        if (!_isNew && code == LocationValidation.CanonicalizeCode(_originalCode))
            return false;
        var items = await Location.GetListAsync(seq);
        return items.Any(r =>
            LocationValidation.CanonicalizeCode(r.事業場コード) == code && r.事業場SEQ != _seq);
    }

    /// <summary>
    /// Replaces every field error with only the duplicate-code message. It drops the overlay, asks
    /// for focus on the code box, and re-renders.
    /// </summary>
    private void ShowCodeDuplicateError()
    {
        _processing = false;
        _fieldErrors.Replace(new Dictionary<LocationField, IReadOnlyList<string>>
        {
            [LocationField.Code] = new List<string> { LocationValidation.CodeDuplicateMessage },
        });
        _errorFocus.Request(false);
        Shared.Messages.SnackbarPresets.ErrorInputInvalid(Snackbar);
        StateHasChanged();
    }

    /// <summary>
    /// Asks for confirmation with focus on the No button, then deletes by EffectiveSeq and _seq. A
    /// missing office returns silently, and a failure shows a snackbar and keeps the window open.
    /// </summary>
    private async Task OnDelete()
    {
        if (_busy) return;
        var seq = EffectiveSeq;
        if (seq is null) return;
        _busy = true;
        try
        {
            var confirmed = await MsgBox.ShowCustom(
                new Shared.Models.MessageBoxOptions
                {
                    Type = Shared.Enums.MessageBoxType.Confirm,
                    Title = "削除確認",
                    Message = new MarkupString(Lanletro.Shared.Messages.MsgText.ConfirmDelete("事業場")),
                    YesButtonText = "削除",
                    NoButtonText = "キャンセル",
                    DefaultFocusButton = Shared.Enums.MessageBoxResult.No,
                }) == Shared.Enums.MessageBoxResult.Yes;
            if (!confirmed) return;
            _processing = true; _processingMessage = "削除中..."; StateHasChanged();
            await Location.DeleteAsync(seq.Value, _seq);
            // The snapshot is retaken so the close handler does not prompt about the now-deleted
            // edits.
            _snapshot = LocationEditSnapshot.Take(_work);
            ChangeNotifier.NotifyChanged("削除しました。");
            CloseSelf();
        }
        catch (Exception) { Shared.Messages.SnackbarPresets.ErrorDeleteFailedFor(Snackbar, "事業場"); }
        finally { _processing = false; _busy = false; }
    }

    /// <summary>
    /// Closes the window, first asking only if there are unsaved edits. Declining keeps the window
    /// open with edits intact.
    /// </summary>
    private async Task OnCancel()
    {
        if (HasUnsavedChanges && !await Shared.Messages.MsgBoxPresets.ConfirmDiscardChanges(MsgBox))
            return;
        // The snapshot is taken from the current buffer, so the close guard sees no changes and
        // does not ask a second time.
        _snapshot = LocationEditSnapshot.Take(_work);
        CloseSelf();
    }

    private void CloseSelf() => SubWindow.CloseWindow(WindowId);
    #endregion

    #region 郵便番号検索（TmpData00148SearchDialog 相当。共通フロー＝PostalAutoSearchController）

    /// <summary>
    /// After an address is applied, the caret goes to the end of the second address line. Otherwise
    /// focus returns to the postal code field. JS failures are swallowed.
    /// </summary>
    private async Task FocusAfterPostalSearchAsync(bool addressApplied)
    {
        try
        {
            if (addressApplied)
                await JS.InvokeVoidAsync("nsForm.focusEnd", _formRoot,
                    Shared.Components.Forms.FirstErrorFocus.FocusTargetSelector("Address2"));
            else
                await JS.InvokeVoidAsync("nsForm.focusFirst", _formRoot,
                    Shared.Components.Forms.FirstErrorFocus.Selector(nameof(LocationField.PostalCode)));
        }
        catch { }
    }

    /// <summary>子窓表題（Delphi <c>…検索</c>＝共通プレフィックス付与）。</summary>
    private string LocationSubWindowTitle(params string[] tail)
        => Shared.Navigation.SubWindowTitle.Search(WindowTitle, tail);

    /// <summary>郵便番号からの住所補完（<c>PostalAutoSearchController</c>）のホスト。
    /// <see cref="IPostalAutoSearchHost.PrefectureCode"/> は事業場の都道府県コードに対応する。</summary>
    private sealed class PostalHost : Shared.Services.AddressSearch.IPostalAutoSearchHost
    {
        /// <summary>
        /// Adapter that lets PostalAutoSearchController read and write this page's buffer and error
        /// state without depending on the page type.
        /// </summary>
        private readonly GallenoNsm002DetailPage _p;
        public PostalHost(GallenoNsm002DetailPage p) => _p = p;

        /// <summary>
        /// Setters turn null into an empty string, so the buffer fields never hold null when
        /// written through this host.
        /// </summary>
        public string PostalCode { get => _p._work.郵便番号; set => _p._work.郵便番号 = value ?? ""; }
        public string? PrefectureCode { get => _p._work.都道府県コード; set => _p._work.都道府県コード = value ?? ""; }
        public string Address1 { get => _p._work.住所1; set => _p._work.住所1 = value ?? ""; }
        public string Address2 { get => _p._work.住所2; set => _p._work.住所2 = value ?? ""; }
        /// <summary>州コード→表示名（<see cref="PrefLabel"/> に委譲）。</summary>
        public string? PrefectureName(string code) => code != null ? PrefLabel(code) : null;
        /// <summary>
        /// The controller uses the page's window id and title for the child windows it opens.
        /// </summary>
        public Guid WindowId => _p.WindowId;
        public string BuildSubWindowTitle(params string[] tail) => _p.LocationSubWindowTitle(tail);

        /// <summary>
        /// A stale postal-code error is cleared as soon as an automatic search begins.
        /// </summary>
        public void OnAutoSearchStarting() => _p.ClearFieldError(LocationField.PostalCode);

        public void OnAddressNotFound()
        {
            // The result is shown as an error on the postal code field and focus returns there.
            // The focus task is started without awaiting it.
            _p._fieldErrors.Set(LocationField.PostalCode, new[] { Shared.Messages.MsgText.NoMatch("住所") });
            _p.FocusAfterPostalSearchAsync(false);
        }

        /// <summary>
        /// Besides the fields written through the setters above, the kana lines are overwritten
        /// from the result. A null kana value becomes an empty string rather than keeping the old
        /// text.
        /// </summary>
        public void OnAddressApplied(Shared.Services.AddressSearch.AddressDto a)
        {
            _p._work.住所カナ1 = a.住所カナ1 ?? "";
            _p._work.住所カナ2 = a.住所カナ2 ?? "";
            _p.ClearFieldError(LocationField.PostalCode);
        }

        public void OnPostalCodeApplied() => _p.ClearFieldError(LocationField.PostalCode);
        /// <summary>
        /// The focus target depends on whether an address was applied.
        /// </summary>
        public void OnSearchReturned(bool addressApplied) => _p.FocusAfterPostalSearchAsync(addressApplied);
    }

    /// <summary>
    /// Linear lookup of the prefecture name. An unknown code returns the code itself. Example: a
    /// listed code returns its name, while "ZZ" returns "ZZ".
    /// </summary>
    private static string PrefLabel(string? code)
        => JapanPrefectures.All.Where(p => p.Code == code).Select(p => p.Name).FirstOrDefault() ?? code!;
    #endregion

    #region エラー / ラベル

    /// <summary>
    /// Returns the error list for one field, which the field builders pass to their inputs.
    /// </summary>
    private IEnumerable<string>? FieldErrors(LocationField f) => _fieldErrors.Errors(f);

    /// <summary>
    /// Called from the ValueChanged handlers so an error disappears as soon as the user edits the
    /// field.
    /// </summary>
    private void ClearFieldError(LocationField f) => _fieldErrors.Clear(f);

    /// <summary>
    /// Handles blur events from NsBlurValidateScope. A field name that does not parse as a
    /// LocationField, or a field that is not checked on blur, is ignored. Otherwise that field's
    /// errors are replaced with a fresh result.
    /// </summary>
    private void OnFieldBlur(string fieldName)
    {
        // The name has to match an enum member exactly, which is why the field builders use
        // markers such as "Code", "Tel" and "PostalCode".
        if (!Enum.TryParse(fieldName, out LocationField f))
            return;
        if (!LocationValidation.ValidatesOnBlur(f))
            return;
        _fieldErrors.Set(
            f,
            LocationValidation.ValidateField(
                f,
                _work.事業場コード,
                _work.事業場名称,
                _work.郵便番号,
                _work.電話番号,
                _work.FAX番号).ToArray());
        StateHasChanged();
    }

    #endregion

    #region 外部ファイルインポート/エクスポート

    /// <summary>窓表題（画面名＋事業所部＋事業場部）。</summary>
    private string WindowTitle =>
        Shared.Navigation.SubWindowTitle.Detail("労働保険事業場詳細",
            OfficeTitleSegment ?? Shared.Navigation.SubWindowTitle.Entity(SelectedGalleno.SelectedGallenoCode, SelectedGalleno.SelectedGallenoName),
            _isNew ? null : Shared.Navigation.SubWindowTitle.Entity(_work.事業場コード, _work.事業場名称));

    /// <summary>
    /// Exports the current buffer as a one-row file. This includes edits that have not been saved.
    /// </summary>
    private Task OnExport() => ExportProcess();

    private async Task ExportProcess()
    {
        var once = await ExportService.ExportWithFormatChoiceAsync(
            new[] { _work.ToDto() }, _exportDefinition, "労働保険事業場詳細");
        // The completion snackbar is shown only when the export service reports that a file was
        // produced.
        if (once) Shared.Messages.SnackbarPresets.ExportCompleted(Snackbar);
    }

    /// <summary>CSV / Excel ファイルの1件を読み込み、入力欄へ反映する。</summary>
    private async Task HandleImportClick()
    {
        // A null result means the user cancelled the picker, and nothing changes.
        var fileData = await FileOpen.OpenAsync();
        if (fileData == null) return;

        // Only the file name is checked here. Content errors are reported by the parser below.
        if (!Lanletro.Shared.Services.Import.ImportFileParser.IsSupportedFileName(fileData.FileName))
        {
            Snackbar.Error("CSV または Excel ファイル (.csv, .xlsx, .xls) を選択してください。");
            return;
        }

        Shared.Models.Import.ImportFileData raw;
        try
        {
            using var stream = fileData.OpenStream();
            // The header row is read as column names, so the mapper can match columns by header
            // text.
            raw = Lanletro.Shared.Services.Import.ImportFileParser.Parse(
                stream, fileData.FileName, Lanletro.Shared.Models.Import.ImportHeadMode.AsName, 1);
        }
        catch (Lanletro.Shared.Services.Import.ImportFileFormatException ex)
        {
            // Format errors show the parser's own message. Other exceptions are not caught here.
            Snackbar.Error(ex.Message);
            return;
        }

        if (raw.Rows.Count == 0)
        { Snackbar.Warning("ファイルにデータ行がありません。"); return; }

        // The detail page accepts exactly one data row. Zero rows give a warning and more than one
        // gives an error, and in both cases _work is left unchanged.
        if (raw.Rows.Count > 1)
        {
            Snackbar.Error($"ファイルに複数行({raw.Rows.Count}件)のデータが含まれています。" +
                           "詳細インポートは1件のみ対応しています。");
            return;
        }

        // Headers are adjusted before mapping so that a file using the export's "都道府県" label still
        // fills the prefecture property.
        var mapped = ImportMapper.MapFromFile<Services.Location.LocationImportRowDto>(WithPrefectureHeaderAsKey(raw));
        var row = mapped[0];

        // A null property means the file had no value for that column, so the existing value is
        // kept. Only supplied columns overwrite the buffer.
        if (row.事業場コード != null) _work.事業場コード = Shared.ValueObjects.LocationCode.FromInput(row.事業場コード);
        if (row.事業場名称 != null) _work.事業場名称 = row.事業場名称;
        if (row.事業場カナ名 != null) _work.事業場カナ名 = row.事業場カナ名;
        if (row.郵便番号 != null) _work.郵便番号 = row.郵便番号;
        // The prefecture cell holds a name, which is turned back into a code through _prefMap. An
        // unmatched name clears the prefecture.
        if (row.都道府県コード != null)
            _work.都道府県コード = Lanletro.Shared.Import.CodeNameReverse.ToCode(row.都道府県コード, _prefMap) ?? "";
        if (row.住所1 != null) _work.住所1 = row.住所1;
        if (row.住所2 != null) _work.住所2 = row.住所2;
        if (row.住所カナ1 != null) _work.住所カナ1 = row.住所カナ1;
        if (row.住所カナ2 != null) _work.住所カナ2 = row.住所カナ2;
        if (row.電話番号 != null) _work.電話番号 = row.電話番号;
        if (row.FAX番号 != null) _work.FAX番号 = row.FAX番号;
        if (row.代表者氏名 != null) _work.代表者氏名 = row.代表者氏名;
        if (row.代表者カナ氏名 != null) _work.代表者カナ氏名 = row.代表者カナ氏名;
        if (row.代表者職名 != null) _work.代表者職名 = row.代表者職名;

        // The snapshot is not retaken, so imported values count as unsaved changes and enable the
        // save button.
        Snackbar.Success("ファイルの内容を反映しました。");
    }

    private const string PrefectureKey = "都道府県コード";
    /// <summary>
    /// Returns the data unchanged if a "都道府県コード" column already exists or no "都道府県" column exists.
    /// Otherwise it returns a copy whose "都道府県" header is renamed. Example: headers [事業場コード, 都道府県]
    /// become [事業場コード, 都道府県コード], and the rows and row numbers are shared, not copied.
    /// </summary>
    private static Shared.Models.Import.ImportFileData WithPrefectureHeaderAsKey(Shared.Models.Import.ImportFileData data)
    {
        if (data.Columns.Any(c => c.Header.Trim() == PrefectureKey)) return data;
        var display = "都道府県";
        if (!data.Columns.Any(c => c.Header.Trim() == display)) return data;
        return new Shared.Models.Import.ImportFileData
        {
            Columns = data.Columns.Select(c =>
                c.Header.Trim() == display
                    ? new Shared.Models.Import.ImportColumn { Id = c.Id, Header = PrefectureKey }
                    : c).ToList(),
            Rows = data.Rows,
            FirstDataRowNumber = data.FirstDataRowNumber,
            RowNumbers = data.RowNumbers
        };
    }

    /// <summary>ラベル＋入力欄の1行を描画する（Delphi `Panel*` 相当）。</summary>
    private RenderFragment FormRow(string label, bool required, RenderFragment field) => builder =>
    {
        // Renders the label column and the field column. The label text may be empty, as it is for
        // the second address lines.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "nsm002-form-row");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "nsm002-form-label");
        builder.OpenComponent<NsLabel>(4);
        builder.AddComponentParameter(5, nameof(NsLabel.Text), label);
        builder.AddComponentParameter(6, nameof(NsLabel.Typo), global::MudBlazor.Typo.body2);
        builder.CloseComponent();
        // Required rows get a red asterisk after the label.
        if (required)
        {
            builder.OpenComponent<MudBlazor.MudText>(8);
            builder.AddComponentParameter(9, nameof(MudBlazor.MudText.Typo), global::MudBlazor.Typo.body2);
            builder.AddComponentParameter(10, nameof(MudBlazor.MudText.Color), global::MudBlazor.Color.Error);
            builder.AddAttribute(11, nameof(MudBlazor.MudText.ChildContent), (RenderFragment)(_ => _.AddContent(12, "*")));
            builder.CloseComponent();
        }
        builder.CloseElement(); // .form-label
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "nsm002-form-field");
        builder.AddContent(15, field);
        builder.CloseElement(); // .field
        builder.CloseElement(); // .form-row
    };

    /// <summary>セクション間の区切り線。</summary>
    private readonly RenderFragment _sectionDivider = builder =>
    {
        // Static markup, added as a single frame.
        builder.AddMarkupContent(0, "<div class=\"nsm002-divider\"></div>");
    };
    #endregion

    #region 画面描画

    /// <summary>
    /// The outer overlay covers the whole page during loading and save/delete processing. It blocks
    /// input only while processing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "nsm002-root");
        // Capture of the root element used for the window key JS calls.
        builder.AddElementReferenceCapture(2, r => _pageRoot = r);
        builder.OpenComponent<NsLoading>(3);
        builder.AddComponentParameter(4, nameof(NsLoading.Visible), LoadingVisible);
        builder.AddComponentParameter(5, nameof(NsLoading.Message), LoadingMessage);
        builder.AddComponentParameter(6, nameof(NsLoading.BlockInput), _processing);
        builder.AddComponentParameter(7, nameof(NsLoading.ContentStyle), "flex:1 1 auto; display:flex; flex-direction:column; min-height:0;");
        builder.AddAttribute(8, nameof(NsLoading.ChildContent), (RenderFragment)BuildPageContent);
        builder.CloseComponent();
        builder.CloseElement(); // .root
    }

    /// <summary>
    /// A second overlay is drawn above the form only while a postal address search runs. It is
    /// placed ahead of the header and form.
    /// </summary>
    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsLoading>(0);
        builder.AddComponentParameter(1, nameof(NsLoading.Visible), _postalSearch.IsSearching);
        builder.AddComponentParameter(2, nameof(NsLoading.Message), "住所検索中...");
        builder.AddComponentParameter(3, nameof(NsLoading.MessageColor), global::MudBlazor.Color.Secondary);
        builder.AddComponentParameter(4, nameof(NsLoading.ZIndex), (int?)10);
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "nsm002-header");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "nsm002-header-icon");
        builder.AddAttribute(9, "style", "background-color:#E1E6F2;");
        builder.OpenComponent<NsIcon>(10);
        builder.AddComponentParameter(11, nameof(NsIcon.IconKey), Shared.Enums.IconKey.Workplace);
        builder.AddComponentParameter(12, nameof(NsIcon.Color), "#416DBF");
        builder.AddComponentParameter(13, nameof(NsIcon.Size), "1.5rem");
        builder.CloseComponent();
        builder.CloseElement(); // .header-icon
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "nsm002-title");
        builder.AddContent(16, Title);
        builder.CloseElement(); // .title
        builder.CloseElement(); // .header

        // Nesting order: enter-key navigation wraps initial focus, which is active only after
        // loading. That wraps the blur-validation scope around the form. The footer sits outside
        // the blur scope, so OnFieldBlur is wired only to the form fields.
        builder.OpenComponent<NsEnterNavScope>(17);
        builder.AddAttribute(18, nameof(NsEnterNavScope.ChildContent), (RenderFragment)(navBuilder =>
        {
            navBuilder.OpenComponent<NsInitialFocus>(0);
            navBuilder.AddComponentParameter(1, nameof(NsInitialFocus.Active), !_loading);
            navBuilder.AddAttribute(2, nameof(NsInitialFocus.ChildContent), (RenderFragment)(focusBuilder =>
            {
                focusBuilder.OpenComponent<NsBlurValidateScope>(0);
                focusBuilder.AddComponentParameter(1, nameof(NsBlurValidateScope.OnFieldBlur),
                    EventCallback.Factory.Create<string>(this, OnFieldBlur));
                focusBuilder.AddAttribute(2, nameof(NsBlurValidateScope.ChildContent), (RenderFragment)BuildForm);
                focusBuilder.CloseComponent();
                focusBuilder.AddContent(3, BuildFooter);
            }));
            navBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the rows in display order, split into sections by dividers. The code and name rows
    /// are marked required.
    /// </summary>
    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "nsm002-body");
        // This capture supplies _formRoot for error focus and post-search focus.
        builder.AddElementReferenceCapture(2, r => _formRoot = r);
        builder.AddContent(3, FormRow("コード", true, CodeField));
        builder.AddContent(4, FormRow("事業場名称", true, NameField));
        builder.AddContent(5, FormRow("事業場カナ", false, NameKanaField));
        builder.AddContent(6, _sectionDivider);
        builder.AddContent(7, FormRow("郵便番号", false, PostalCodeField));
        builder.AddContent(8, FormRow("都道府県", false, PrefectureField));
        builder.AddContent(9, FormRow("市区町村 以降", false, Address1Field));
        builder.AddContent(10, FormRow("", false, Address2Field));
        builder.AddContent(11, FormRow("市区町村 以降カナ", false, AddressKana1Field));
        builder.AddContent(12, FormRow("", false, AddressKana2Field));
        builder.AddContent(13, _sectionDivider);
        builder.AddContent(14, FormRow("電話番号", false, TelField));
        builder.AddContent(15, FormRow("FAX番号", false, FaxField));
        builder.AddContent(16, _sectionDivider);
        builder.AddContent(17, FormRow("代表者氏名", false, RepresentativeNameField));
        builder.AddContent(18, FormRow("代表者カナ名", false, RepresentativeKanaField));
        builder.AddContent(19, FormRow("代表者職名", false, RepresentativeTitleField));
        builder.CloseElement(); // .body
    }

    /// <summary>
    /// The span marker "Code" matches LocationField.Code, and display:contents keeps the span out
    /// of the layout. The box accepts at most two digits, and typing clears the code error.
    /// </summary>
    private void CodeField(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "data-ns-field", "Code");
        builder.AddAttribute(2, "style", "display:contents");
        builder.OpenComponent<NsCodeBox<Shared.ValueObjects.LocationCode>>(3);
        builder.AddComponentParameter(4, nameof(NsCodeBox<Shared.ValueObjects.LocationCode>.OnInput),
            EventCallback.Factory.Create(this, () => ClearFieldError(LocationField.Code)));
        builder.AddComponentParameter(5, nameof(NsCodeBox<Shared.ValueObjects.LocationCode>.MaxLength), 2);
        builder.AddComponentParameter(6, nameof(NsCodeBox<Shared.ValueObjects.LocationCode>.ImeMode), Shared.Enums.ImeMode.Off);
        builder.AddComponentParameter(7, nameof(NsCodeBox<Shared.ValueObjects.LocationCode>.DigitsOnly), true);
        builder.AddComponentParameter(8, nameof(NsCodeBox<Shared.ValueObjects.LocationCode>.Required), true);
        builder.AddComponentParameter(9, nameof(NsCodeBox<Shared.ValueObjects.LocationCode>.CollapseErrors), true);
        builder.AddComponentParameter(10, nameof(NsCodeBox<Shared.ValueObjects.LocationCode>.Tooltip),
            Shared.Messages.UiText.DigitsRangeZeroPaddedTip(2, 0, 99));
        builder.AddComponentParameter(11, nameof(NsCodeBox<Shared.ValueObjects.LocationCode>.CustomErrorText),
            FieldErrors(LocationField.Code)?.FirstOrDefault());
        builder.AddComponentParameter(12, nameof(NsCodeBox<Shared.ValueObjects.LocationCode>.Value), _work.事業場コード);
        builder.AddComponentParameter(13, nameof(NsCodeBox<Shared.ValueObjects.LocationCode>.ValueChanged),
            EventCallback.Factory.Create<Shared.ValueObjects.LocationCode>(this, v => _work.事業場コード = v));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// As the name is composed, kana segments are appended to the name-kana field with
    /// KanaAutoFill. The kana is capped at the same 50 used as the name's MaxLength.
    /// </summary>
    private void NameField(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "data-ns-field", "Name");
        builder.AddAttribute(2, "style", "display:contents");
        builder.OpenComponent<NsTextBox>(3);
        builder.AddComponentParameter(4, nameof(NsTextBox.MaxLength), 50);
        builder.AddComponentParameter(5, nameof(NsTextBox.LengthMode), Shared.Enums.NsTextLengthMode.Bytes);
        builder.AddComponentParameter(6, nameof(NsTextBox.Width), "100%");
        builder.AddComponentParameter(7, nameof(NsTextBox.Required), true);
        builder.AddComponentParameter(8, nameof(NsTextBox.ImeMode), Shared.Enums.ImeMode.Hiragana);
        builder.AddComponentParameter(9, nameof(NsTextBox.OnKanaSegmentComposed),
            EventCallback.Factory.Create<string>(this, seg => _work.事業場カナ名 = Shared.Inputs.KanaAutoFill.Append(_work.事業場カナ名, seg, 50)));
        builder.AddComponentParameter(10, nameof(NsTextBox.CustomErrorTexts), FieldErrors(LocationField.Name));
        builder.AddComponentParameter(11, nameof(NsTextBox.CollapseErrors), true);
        builder.AddComponentParameter(12, nameof(NsTextBox.Value), _work.事業場名称);
        builder.AddComponentParameter(13, nameof(NsTextBox.ValueChanged),
            EventCallback.Factory.Create<string>(this, v =>
            {
                _work.事業場名称 = v;
                ClearFieldError(LocationField.Name);
            }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Half-width kana only. This field is also filled in automatically from NameField.
    /// </summary>
    private void NameKanaField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsTextBox>(0);
        builder.AddComponentParameter(1, nameof(NsTextBox.MaxLength), 50);
        builder.AddComponentParameter(2, nameof(NsTextBox.LengthMode), Shared.Enums.NsTextLengthMode.Bytes);
        builder.AddComponentParameter(3, nameof(NsTextBox.Width), "100%");
        builder.AddComponentParameter(4, nameof(NsTextBox.ImeMode), Shared.Enums.ImeMode.KatakanaHalf);
        builder.AddComponentParameter(5, nameof(NsTextBox.HankakuOnly), true);
        builder.AddComponentParameter(6, nameof(NsTextBox.Value), _work.事業場カナ名);
        builder.AddComponentParameter(7, nameof(NsTextBox.ValueChanged),
            EventCallback.Factory.Create<string>(this, v => _work.事業場カナ名 = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// FieldName "PostalCode" equals nameof(LocationField.PostalCode), so blur validation and the
    /// post-search focus selector both find this box. Focus, completion and search-button events
    /// are all routed to _postalSearch.
    /// </summary>
    private void PostalCodeField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsPostNo>(0);
        builder.AddComponentParameter(1, nameof(NsPostNo.FieldName), "PostalCode");
        builder.AddComponentParameter(2, nameof(NsPostNo.OnSearch),
            EventCallback.Factory.Create(this, _postalSearch.OpenAddressSearchAsync));
        builder.AddComponentParameter(3, nameof(NsPostNo.OnGroupFocusIn),
            EventCallback.Factory.Create<FocusEventArgs>(this, _postalSearch.OnFocusIn));
        builder.AddComponentParameter(4, nameof(NsPostNo.OnGroupFocusOut),
            EventCallback.Factory.Create<FocusEventArgs>(this, _postalSearch.OnFocusOut));
        builder.AddComponentParameter(5, nameof(NsPostNo.OnInputCompleted),
            EventCallback.Factory.Create(this, _postalSearch.OnInputCompleted));
        builder.AddComponentParameter(6, nameof(NsPostNo.CustomErrorTexts), FieldErrors(LocationField.PostalCode));
        builder.AddComponentParameter(7, nameof(NsPostNo.CollapseErrors), true);
        builder.AddComponentParameter(8, nameof(NsPostNo.Value), _work.郵便番号);
        builder.AddComponentParameter(9, nameof(NsPostNo.ValueChanged),
            EventCallback.Factory.Create<string>(this, v =>
            {
                _work.郵便番号 = v;
                ClearFieldError(LocationField.PostalCode);
            }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The dropdown's values are codes and its labels come from PrefLabel. Clearable lets the user
    /// remove the prefecture.
    /// </summary>
    private void PrefectureField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsDropDown<string>>(0);
        builder.AddComponentParameter(1, nameof(NsDropDown<string>.Items), _prefCodes);
        builder.AddComponentParameter(2, nameof(NsDropDown<string>.ToLabel), (Func<string, string>)PrefLabel);
        builder.AddComponentParameter(3, nameof(NsDropDown<string>.Width), "100%");
        builder.AddComponentParameter(4, nameof(NsDropDown<string>.Clearable), true);
        builder.AddComponentParameter(5, nameof(NsDropDown<string>.Value), _work.都道府県コード);
        builder.AddComponentParameter(6, nameof(NsDropDown<string>.ValueChanged),
            EventCallback.Factory.Create<string>(this, v => _work.都道府県コード = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// Kana composed here is appended to the first address-kana line, capped at 50.
    /// </summary>
    private void Address1Field(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsTextBox>(0);
        builder.AddComponentParameter(1, nameof(NsTextBox.MaxLength), 50);
        builder.AddComponentParameter(2, nameof(NsTextBox.LengthMode), Shared.Enums.NsTextLengthMode.Bytes);
        builder.AddComponentParameter(3, nameof(NsTextBox.Width), "100%");
        builder.AddComponentParameter(4, nameof(NsTextBox.ImeMode), Shared.Enums.ImeMode.Hiragana);
        builder.AddComponentParameter(5, nameof(NsTextBox.OnKanaSegmentComposed),
            EventCallback.Factory.Create<string>(this, seg => _work.住所カナ1 = Shared.Inputs.KanaAutoFill.Append(_work.住所カナ1, seg, 50)));
        builder.AddComponentParameter(6, nameof(NsTextBox.Value), _work.住所1);
        builder.AddComponentParameter(7, nameof(NsTextBox.ValueChanged),
            EventCallback.Factory.Create<string>(this, v => _work.住所1 = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// The "Address2" focus-target marker is what FocusAfterPostalSearchAsync looks for after an
    /// address is applied.
    /// </summary>
    private void Address2Field(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "data-ns-focus-target", "Address2");
        builder.AddAttribute(2, "style", "display:contents");
        builder.OpenComponent<NsTextBox>(3);
        builder.AddComponentParameter(4, nameof(NsTextBox.MaxLength), 50);
        builder.AddComponentParameter(5, nameof(NsTextBox.LengthMode), Shared.Enums.NsTextLengthMode.Bytes);
        builder.AddComponentParameter(6, nameof(NsTextBox.Width), "100%");
        builder.AddComponentParameter(7, nameof(NsTextBox.ImeMode), Shared.Enums.ImeMode.Hiragana);
        builder.AddComponentParameter(8, nameof(NsTextBox.OnKanaSegmentComposed),
            EventCallback.Factory.Create<string>(this, seg => _work.住所カナ2 = Shared.Inputs.KanaAutoFill.Append(_work.住所カナ2, seg, 50)));
        builder.AddComponentParameter(9, nameof(NsTextBox.Value), _work.住所2);
        builder.AddComponentParameter(10, nameof(NsTextBox.ValueChanged),
            EventCallback.Factory.Create<string>(this, v => _work.住所2 = v));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Half-width kana line fed by Address1Field and overwritten by a postal search result.
    /// </summary>
    private void AddressKana1Field(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsTextBox>(0);
        builder.AddComponentParameter(1, nameof(NsTextBox.MaxLength), 50);
        builder.AddComponentParameter(2, nameof(NsTextBox.LengthMode), Shared.Enums.NsTextLengthMode.Bytes);
        builder.AddComponentParameter(3, nameof(NsTextBox.Width), "100%");
        builder.AddComponentParameter(4, nameof(NsTextBox.ImeMode), Shared.Enums.ImeMode.KatakanaHalf);
        builder.AddComponentParameter(5, nameof(NsTextBox.HankakuOnly), true);
        builder.AddComponentParameter(6, nameof(NsTextBox.Value), _work.住所カナ1);
        builder.AddComponentParameter(7, nameof(NsTextBox.ValueChanged),
            EventCallback.Factory.Create<string>(this, v => _work.住所カナ1 = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// Half-width kana line fed by Address2Field and overwritten by a postal search result.
    /// </summary>
    private void AddressKana2Field(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsTextBox>(0);
        builder.AddComponentParameter(1, nameof(NsTextBox.MaxLength), 50);
        builder.AddComponentParameter(2, nameof(NsTextBox.LengthMode), Shared.Enums.NsTextLengthMode.Bytes);
        builder.AddComponentParameter(3, nameof(NsTextBox.Width), "100%");
        builder.AddComponentParameter(4, nameof(NsTextBox.ImeMode), Shared.Enums.ImeMode.KatakanaHalf);
        builder.AddComponentParameter(5, nameof(NsTextBox.HankakuOnly), true);
        builder.AddComponentParameter(6, nameof(NsTextBox.Value), _work.住所カナ2);
        builder.AddComponentParameter(7, nameof(NsTextBox.ValueChanged),
            EventCallback.Factory.Create<string>(this, v => _work.住所カナ2 = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// The "Tel" marker matches LocationField.Tel, so blur validation and error focus can reach
    /// this box.
    /// </summary>
    private void TelField(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "data-ns-field", "Tel");
        builder.AddAttribute(2, "style", "display:contents");
        builder.OpenComponent<NsTelBox>(3);
        builder.AddComponentParameter(4, nameof(NsTelBox.Width), "100%");
        builder.AddComponentParameter(5, nameof(NsTelBox.FieldName), "電話番号");
        builder.AddComponentParameter(6, nameof(NsTelBox.Tooltip), GallenoMsgText.TipPhoneFormat);
        builder.AddComponentParameter(7, nameof(NsTelBox.CustomErrorTexts), FieldErrors(LocationField.Tel));
        builder.AddComponentParameter(8, nameof(NsTelBox.CollapseErrors), true);
        builder.AddComponentParameter(9, nameof(NsTelBox.Value), _work.電話番号);
        builder.AddComponentParameter(10, nameof(NsTelBox.ValueChanged),
            EventCallback.Factory.Create<string>(this, v =>
            {
                _work.電話番号 = v;
                ClearFieldError(LocationField.Tel);
            }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Same control as the phone field, with the "Fax" marker that matches LocationField.Fax.
    /// </summary>
    private void FaxField(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "data-ns-field", "Fax");
        builder.AddAttribute(2, "style", "display:contents");
        builder.OpenComponent<NsTelBox>(3);
        builder.AddComponentParameter(4, nameof(NsTelBox.Width), "100%");
        builder.AddComponentParameter(5, nameof(NsTelBox.FieldName), "FAX番号");
        builder.AddComponentParameter(6, nameof(NsTelBox.Tooltip), GallenoMsgText.TipPhoneFormat);
        builder.AddComponentParameter(7, nameof(NsTelBox.CustomErrorTexts), FieldErrors(LocationField.Fax));
        builder.AddComponentParameter(8, nameof(NsTelBox.CollapseErrors), true);
        builder.AddComponentParameter(9, nameof(NsTelBox.Value), _work.FAX番号);
        builder.AddComponentParameter(10, nameof(NsTelBox.ValueChanged),
            EventCallback.Factory.Create<string>(this, v =>
            {
                _work.FAX番号 = v;
                ClearFieldError(LocationField.Fax);
            }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Limited to 20 units. Composed kana is appended to the representative-kana field with the
    /// same limit.
    /// </summary>
    private void RepresentativeNameField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsTextBox>(0);
        builder.AddComponentParameter(1, nameof(NsTextBox.MaxLength), 20);
        builder.AddComponentParameter(2, nameof(NsTextBox.LengthMode), Shared.Enums.NsTextLengthMode.Bytes);
        builder.AddComponentParameter(3, nameof(NsTextBox.Width), "100%");
        builder.AddComponentParameter(4, nameof(NsTextBox.ImeMode), Shared.Enums.ImeMode.Hiragana);
        builder.AddComponentParameter(5, nameof(NsTextBox.OnKanaSegmentComposed),
            EventCallback.Factory.Create<string>(this, seg => _work.代表者カナ氏名 = Shared.Inputs.KanaAutoFill.Append(_work.代表者カナ氏名, seg, 20)));
        builder.AddComponentParameter(6, nameof(NsTextBox.Value), _work.代表者氏名);
        builder.AddComponentParameter(7, nameof(NsTextBox.ValueChanged),
            EventCallback.Factory.Create<string>(this, v => _work.代表者氏名 = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// Half-width kana field fed by RepresentativeNameField.
    /// </summary>
    private void RepresentativeKanaField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsTextBox>(0);
        builder.AddComponentParameter(1, nameof(NsTextBox.MaxLength), 20);
        builder.AddComponentParameter(2, nameof(NsTextBox.LengthMode), Shared.Enums.NsTextLengthMode.Bytes);
        builder.AddComponentParameter(3, nameof(NsTextBox.Width), "100%");
        builder.AddComponentParameter(4, nameof(NsTextBox.ImeMode), Shared.Enums.ImeMode.KatakanaHalf);
        builder.AddComponentParameter(5, nameof(NsTextBox.HankakuOnly), true);
        builder.AddComponentParameter(6, nameof(NsTextBox.Value), _work.代表者カナ氏名);
        builder.AddComponentParameter(7, nameof(NsTextBox.ValueChanged),
            EventCallback.Factory.Create<string>(this, v => _work.代表者カナ氏名 = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// Unlike the other hiragana fields, this one has no kana auto-fill.
    /// </summary>
    private void RepresentativeTitleField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsTextBox>(0);
        builder.AddComponentParameter(1, nameof(NsTextBox.MaxLength), 20);
        builder.AddComponentParameter(2, nameof(NsTextBox.LengthMode), Shared.Enums.NsTextLengthMode.Bytes);
        builder.AddComponentParameter(3, nameof(NsTextBox.Width), "100%");
        builder.AddComponentParameter(4, nameof(NsTextBox.ImeMode), Shared.Enums.ImeMode.Hiragana);
        builder.AddComponentParameter(5, nameof(NsTextBox.Value), _work.代表者職名);
        builder.AddComponentParameter(6, nameof(NsTextBox.ValueChanged),
            EventCallback.Factory.Create<string>(this, v => _work.代表者職名 = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// The delete button appears only for an existing record outside provisional mode. The save
    /// button's label switches to "仮登録" in provisional mode, and CanSaveNow enables it.
    /// </summary>
    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "nsm002-footer");
        if (!_isNew && !ProvisionalMode)
        {
            builder.OpenComponent<NsButton>(2);
            builder.AddComponentParameter(3, nameof(NsButton.Text), "削除");
            builder.AddComponentParameter(4, nameof(NsButton.Width), "5rem");
            builder.AddComponentParameter(5, nameof(NsButton.Variant), global::MudBlazor.Variant.Outlined);
            builder.AddComponentParameter(6, nameof(NsButton.Color), global::MudBlazor.Color.Error);
            builder.AddComponentParameter(7, nameof(NsButton.Class), "ns-enter-nav-skip");
            builder.AddComponentParameter(8, nameof(NsButton.ButtonType), global::MudBlazor.ButtonType.Button);
            builder.AddComponentParameter(9, nameof(NsButton.OnClick),
                EventCallback.Factory.Create<MouseEventArgs>(this, OnDelete));
            builder.CloseComponent();
        }
        builder.AddMarkupContent(10, "<div class=\"nsm002-spacer\"></div>");
        builder.OpenComponent<NsButton>(11);
        builder.AddComponentParameter(12, nameof(NsButton.Text), "キャンセル");
        builder.AddComponentParameter(13, nameof(NsButton.Variant), global::MudBlazor.Variant.Outlined);
        builder.AddComponentParameter(14, nameof(NsButton.Color), global::MudBlazor.Color.Default);
        builder.AddComponentParameter(15, nameof(NsButton.Class), "ns-enter-nav-skip ns-enter-nav-cancel");
        builder.AddComponentParameter(16, nameof(NsButton.ButtonType), global::MudBlazor.ButtonType.Button);
        builder.AddComponentParameter(17, nameof(NsButton.OnClick),
            EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.CloseComponent();
        builder.OpenComponent<NsSaveButton>(18);
        builder.AddComponentParameter(19, nameof(NsSaveButton.Text), ProvisionalMode ? "仮登録" : "保存");
        builder.AddComponentParameter(20, nameof(NsSaveButton.CanSave), CanSaveNow);
        builder.AddComponentParameter(21, nameof(NsSaveButton.OnClick),
            EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
        builder.CloseComponent();
        builder.CloseElement(); // .footer
    }
    #endregion
}
