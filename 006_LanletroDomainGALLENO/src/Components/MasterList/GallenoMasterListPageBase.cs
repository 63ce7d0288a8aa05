/*
 * Shared base for master-table list pages. It loads the rows for the effective office through
 * FetchRowsAsync into a local list and shows a filtered, sorted view of them. Inline edits,
 * deletes and CSV export go through SendSaveAsync and ExportSelectedAsync, which derived pages
 * supply. Each save or delete sets _saving, sends the change, publishes a master-change notice
 * that this page ignores for itself, and then reloads the whole list. A mode field switches
 * between row editing and export, while import opens a modal and drops back to normal mode. Event
 * subscriptions and window-key registration made at startup are undone in DisposeCoreAsync.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Context;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;

namespace Lanletro.Domain.GALLENO.Components.MasterList;

/// <summary>
/// サーバテーブル一覧系ページの共通実装。
///
/// 画面モードはツールバー中央の 3 ボタン（編集 / 出力 / CSV入力）に対応する:
/// <list type="bullet">
/// <item><description><see cref="GallenoMasterListMode.None"/> — 行編集（一覧直下の編集行）＋削除。</description></item>
/// <item><description><see cref="GallenoMasterListMode.Export"/> — 選択実行モード（フッタに「選択結果を出力」）。</description></item>
/// <item><description><see cref="GallenoMasterListMode.Import"/> — インポート（ボタン押下で <see cref="OpenImportModalAsync"/>）。</description></item>
/// </list>
/// </summary>
public abstract class GallenoMasterListPageBase<TRow, TSeq>
    : NsListPageBase<TRow>
    where TRow : class
    where TSeq : struct, ISeqValue<TSeq>
{
    /// <summary>
    /// Parameterless; state comes from field initializers and OnListInitializedAsync.
    /// </summary>
    protected GallenoMasterListPageBase() : base() { }

    #region 派生で定義する契約 (必須)

    /// <summary>
    /// Passed to usage logging for save and delete actions, and to the warning shown when no office
    /// is selected.
    /// </summary>
    protected abstract string MenuId { get; }
    protected abstract string HelpPage { get; }
    /// <summary>最外 div の id (親要素の id を持つ)。</summary>
    protected abstract string DomId { get; }
    /// <summary>グリッド基底クラス。選択モード以外では <c>galleno-hide-select</c> を連結して選択チェック列を隠す。</summary>
    protected abstract string GridBaseClass { get; }

    /// <summary>
    /// Row key. Its Value, as a string, is the cursor row key, and RowBySeq and FindByKey compare
    /// against it.
    /// </summary>
    protected abstract TSeq SeqOf(TRow row);
    /// <summary>
    /// Called only on a new-row buffer: it is set to the temporary -1 before the cross-row check
    /// and reset to default whenever the commit does not succeed.
    /// </summary>
    protected abstract void SetSeq(TRow row, TSeq seq);
    /// <summary>
    /// Default sort key, compared ordinally by SortRows.
    /// </summary>
    protected abstract string CodeOf(TRow row);
    /// <summary>
    /// Column that receives the duplicate-code cell error when the save throws
    /// GallenoMasterSaveDuplicateCodesException.
    /// </summary>
    protected abstract string CodeColumnItemId { get; }
    /// <summary>
    /// Snapshot used to undo in-place changes. CopyEditableFields restores from it, so it must
    /// carry at least the editable fields.
    /// </summary>
    protected abstract TRow CloneRow(TRow row);
    /// <summary>局部コード正規化。</summary>
    protected abstract void Canonicalize(TRow row);
    /// <summary>編集可能フィールドを <paramref name="from"/> から <paramref name="to"/> へ複写する (巻き戻し用)。</summary>
    protected abstract void CopyEditableFields(TRow from, TRow to);
    /// <summary>キーワード検索対象のテキスト列。</summary>
    protected abstract IEnumerable<string> FilterTargets(TRow row);

    /// <summary>
    /// Called by LoadAsync only when an office is resolved; the result replaces the loaded rows
    /// wholesale.
    /// </summary>
    protected abstract Task<IReadOnlyList<TRow>> FetchRowsAsync(GallenoSeq officeSeq);
    /// <summary>
    /// Single entry point for creates, updates and deletes. Any exception counts as failure, and
    /// duplicate-code exceptions get their own handling in CommitRowAsync.
    /// </summary>
    protected abstract Task<GallenoMasterSaveResult> SendSaveAsync(
        GallenoSeq officeSeq, IReadOnlyList<TRow> creates, IReadOnlyList<TRow> updates, IReadOnlyList<TSeq> deletes);

    /// <summary>インポートモードのツールバーボタン押下時に開く。</summary>
    protected abstract Task OpenImportModalAsync();
    /// <summary><paramref name="rows"/> を CSV 化しダウンロードする (<c>false</c> = 出力対象 0 件)。</summary>
    protected abstract Task<bool> ExportSelectedAsync(IReadOnlyList<TRow> rows);

    /// <summary>
    /// Shown as an info snackbar when export is pressed with nothing selected.
    /// </summary>
    protected abstract string EmptyExportMessage { get; }
    /// <summary>
    /// Inserted into both the delete confirmation text and the delete-failure message.
    /// </summary>
    protected abstract string DeleteConfirmTarget { get; }
    #endregion

    #region 派生で任意に上書き (任意)

    /// <summary>一覧保存前の横断チェックフック（重複検出）。保存後一覧を受け取り、
    /// 横断エラーを返す（<see cref="NsListPageBase{TRow}.ValidateRow"/> の一覧版）。既定: エラーなし。</summary>
    protected virtual IReadOnlyList<NsInlineEditError> ValidateListBeforeSave(IReadOnlyList<TRow> prospectiveRows)
        => Array.Empty<NsInlineEditError>();

    /// <summary>一覧保存中に発生した <paramref name="ex"/> が、行の個別セル宛エラー一覧に解釈されるならそのエラー一覧を返す。
    /// 解釈されない場合は <c>null</c>。既定: 解釈しない。</summary>
    protected virtual IReadOnlyList<NsInlineEditError>? InterpretSaveRejection(Exception ex) => null;

    /// <summary>削除対象 <paramref name="deleting"/> を参照する同一テーブルの他行を返す
    /// （削除時に参照を落として <c>updates</c> でサーバへ送る）。既定: なし。</summary>
    protected virtual IEnumerable<TRow> RowsReferencing(TRow deleting) => Array.Empty<TRow>();

    /// <summary><see cref="RowsReferencing"/> が返した行 <paramref name="referrer"/> から
    /// <paramref name="deleting"/> の参照を落とす（既定: 何もしない＝参照を持たないテーブル）。</summary>
    protected virtual void ClearReferenceTo(TRow deleting, TRow referrer)
    {
    }

    /// <summary>表示・出力の並び順。既定はコード順。</summary>
    protected virtual IEnumerable<TRow> SortRows(IEnumerable<TRow> rows) => rows.OrderBy(CodeOf, StringComparer.Ordinal);

    /// <summary>保存完了を GALLENO 系横断の「マスター更新通知」（<see cref="IGallenoMasterChangeNotifier"/>）へ publish するか。既定: 通知する。</summary>
    protected virtual bool NotifiesMasterChangeOnSave => true;

    /// <summary>ツールバーのモードボタン定義。既定は <see cref="GallenoMasterListModes.Default"/>。</summary>
    protected virtual IReadOnlyList<NsModeDefinition<GallenoMasterListMode>> ModeDefinitions => GallenoMasterListModes.Default;

    #endregion

    #region パラメータ・依存

    [Inject] protected ISnackbarService Snackbar { get; set; } = default!;
    [Inject] protected IMessageBoxService MsgBox { get; set; } = default!;
    [Inject] protected IUsageLog UsageLog { get; set; } = default!;
    /// <summary>
    /// Office source used only when there is no window context; a change of its selected Seq
    /// triggers a reload.
    /// </summary>
    [Inject] private ISelectedGallenoSeqService SelectedGalleno { get; set; } = default!;
    [Inject] private INextGenOfficeSelectRequest NextGenOfficeSelectRequest { get; set; } = default!;
    /// <summary>
    /// Used both to publish after this page saves and to receive other screens' changes in
    /// OnMasterChanged.
    /// </summary>
    [Inject] private IGallenoMasterChangeNotifier ChangeNotifier { get; set; } = default!;

    #endregion

    #region パラメータ・状態

    /// <summary>
    /// Its RootElement is the element registered for window key handling once it has a non-empty
    /// id.
    /// </summary>
    protected GallenoMasterListShell Shell = default!;
    /// <summary>
    /// May be null on import-only pages, so every use here is null-checked.
    /// </summary>
    protected NsInlineEditGrid<TRow> Grid = default!;

    /// <summary>ロード済み行（未ロード時は空）。</summary>
    private readonly List<TRow> _rows = new();
    /// <summary>
    /// Blocks re-entry into OnExportAsync and disables the execute button while an export runs.
    /// </summary>
    private bool _exporting;
    /// <summary>
    /// Blocks overlapping commits and deletes; both return failure at once while it is set.
    /// </summary>
    private bool _saving;
    private GallenoMasterListMode _mode = GallenoMasterListMode.None;
    /// <summary>自前保存の通知で自身のリロードが走るのを避ける抑止フラグ。</summary>
    private bool _suppressChangeNotification;
    /// <summary>
    /// Kept so disposal unregisters the same element that was registered.
    /// </summary>
    private ElementReference _winKeysRoot;
    private bool _winKeysInited;
    /// <summary>
    /// Counts render retries. With the limits below, at most 30 retries are made, each after a 50
    /// ms delay.
    /// </summary>
    private int _winKeysAttempts;
    private const int WinKeysMaxAttempts = 30;
    private const int WinKeysRetryDelayMs = 50;
    /// <summary>
    /// Negative so it cannot clash with a loaded row's Seq or with the unset value.
    /// </summary>
    private const int NewRowTempSeq = -1;
    #endregion

    /// <summary>有効な事業所 Seq（ウィンドウ文脈を優先し、無ければ選択中の事業所）。未選択なら <c>null</c>。</summary>
    protected GallenoSeq? EffectiveSeq => Ctx is { } c
        ? c.OfficeSeq
        : SelectedGalleno.SelectedGallenoSeq is { } raw ? GallenoSeq.FromRaw(raw) : null;

    /// <summary>有効な事業所名。</summary>
    protected string EffectiveName => Ctx?.OfficeName ?? SelectedGalleno.SelectedGallenoName;

    #region DOM id (親要素 id + -xxx)

    /// <summary>
    /// For example, a DomId of "x" gives "x-list-root", "x-grid-host" and "x-exec-host".
    /// </summary>
    protected string ListRootId => DomId + "-list-root";
    protected string GridHostId => DomId + "-grid-host";
    protected string ExecHostId => DomId + "-exec-host";
    /// <summary>
    /// The base class locates the list, grid and execute button through these selectors.
    /// </summary>
    protected override string ListRootSelector => "#" + ListRootId;
    protected override string GridRootSelector => "#" + GridHostId;
    protected override string ExecButtonSelector => "#" + ExecHostId + " button";

    #endregion

    #region 派生からの参照（DOM 由来の状態）

    protected bool Loading => _loading;
    protected bool Saving => _saving;
    /// <summary>
    /// False until the grid has rendered.
    /// </summary>
    protected bool RowEditing => Grid?.IsEditing ?? false;
    /// <summary>現在の画面モード（3 状態）。</summary>
    protected GallenoMasterListMode Mode => _mode;
    /// <summary>
    /// Only export mode shows the selection checkboxes.
    /// </summary>
    protected override bool IsSelectMode => _mode == GallenoMasterListMode.Export;
    /// <summary>行編集可能か（通常モードのみ）。</summary>
    protected bool EditEnabled => _mode == GallenoMasterListMode.None;
    /// <summary>グリッドのクラス。選択モード以外では選択チェック列を隠すクラスを連結する。</summary>
    protected string GridClass => IsSelectMode ? GridBaseClass : GridBaseClass + " galleno-hide-select";
    /// <summary>
    /// Disabled with an empty selection or while an export is running.
    /// </summary>
    protected bool ExecuteDisabled => _selectedItems.Count == 0 || _exporting;

    /// <summary>現在のキーワード検索文字列。</summary>
    protected string SearchText => _searchText;

    /// <summary>検索モード（NS-1-D15）。</summary>
    protected Lanletro.Shared.Filtering.NsKeywordMode SearchMode => _searchMode;

    /// <summary>ロード済み全件。</summary>
    protected IReadOnlyList<TRow> Rows => _rows;

    /// <summary>ロード済み全件。</summary>
    protected IEnumerable<TRow> ActiveRows => _rows;

    /// <summary>ロード済み行をキーワードで絞り込み（<see cref="NsFilter"/>）、表示順に並べたビュー。</summary>
    protected IReadOnlyList<TRow> DisplayRows =>
        SortRows(_rows.Where(MatchesFilter)).ToList();

    /// <summary>保持済み Seq で行を引く（未設定の Seq なら <c>null</c>）。</summary>
    protected TRow? RowBySeq(TSeq seq)
        => seq.IsUnset() ? null : _rows.FirstOrDefault(r => SeqOf(r).Value == seq.Value);

    #endregion

    #region ナビゲーションカーソル（キーボード操作付表示）

    /// <summary>
    /// Keyboard navigation follows the current filter and sort, not the raw loaded order.
    /// </summary>
    protected override IEnumerable<TRow> CursorRows => DisplayRows;

    /// <summary>
    /// Must match the parsing in FindByKey, which reads this string back as an int.
    /// </summary>
    protected override string RowKeyOf(TRow row) => SeqOf(row).Value.ToString();

    /// <summary>
    /// FilterTargets is materialized for every row each time DisplayRows is evaluated.
    /// </summary>
    private bool MatchesFilter(TRow row) =>
        NsFilter.Keyword(_searchText, _searchMode, FilterTargets(row).ToArray());

    #endregion

    #region 初期化

    /// <summary>
    /// The two subscriptions made here are removed in DisposeCoreAsync.
    /// </summary>
    protected override async Task OnListInitializedAsync()
    {
        SelectedGalleno.PropertyChanged += OnSelectedGallenoChanged;
        ChangeNotifier.Changed += OnMasterChanged;
        await LoadAsync();
    }

    /// <summary>描画後にウィンドウのキー操作を Shell のルート要素へ登録する。</summary>
    protected override async Task OnListAfterRenderAsync(bool firstRender)
    {
        // Once registered, later renders do nothing here.
        if (_winKeysInited) return;
        // Registration waits until the Shell has rendered its root with an id.
        if (Shell is { } shell && !string.IsNullOrEmpty(shell.RootElement.Id))
        {
            try
            {
                // Any failure leaves _winKeysInited false, so the retry below runs.
                await JS.InvokeVoidAsync("nsForm.initWindowKeys", shell.RootElement);
                _winKeysRoot = shell.RootElement;
                _winKeysInited = true;
            }
            catch
            {
                // Shell 未描画・JS 未準備等は次の描画で再試行
            }
        }
        // 登録できなければ上限回数まで少し待って再描画し、登録を再試行する。
        if (!_winKeysInited && _winKeysAttempts++ < WinKeysMaxAttempts)
        {
            // After the delay, StateHasChanged forces another render, which re-enters this method
            // and tries again.
            await Task.Delay(WinKeysRetryDelayMs);
            StateHasChanged();
        }
    }

    /// <summary>
    /// Cursor keys are turned off while a row is being edited, so they reach the editor instead.
    /// </summary>
    protected override bool CursorEnabled => !RowEditing;

    /// <summary>
    /// Unsubscribes first so no reload can be queued while disposal continues.
    /// </summary>
    protected override async ValueTask DisposeCoreAsync()
    {
        SelectedGalleno.PropertyChanged -= OnSelectedGallenoChanged;
        ChangeNotifier.Changed -= OnMasterChanged;
        // Unregisters only if registration succeeded, using the stored element.
        if (_winKeysInited)
        {
            try
            {
                await JS.InvokeVoidAsync("nsForm.disposeWindowKeys", _winKeysRoot);
            }
            catch
            {
                // 破棄時の JS 切断等は無視する
            }
        }
    }

    private void OnSelectedGallenoChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // With a window context, the office is fixed by Ctx, so global selection changes are
        // ignored.
        if (Ctx is not null) return;
        // Other property changes, such as the name, do not reload.
        if (e.PropertyName != nameof(ISelectedGallenoSeqService.SelectedGallenoSeq)) return;

        // 再ロードは InvokeAsync で描画コンテキストへ移して実行し、画面モードは通常へ戻す。
        _ = InvokeAsync(async () =>
        {
            // Leaves export mode and drops the selection, since the old rows are about to be
            // replaced.
            CancelMode();
            await LoadAsync();
            StateHasChanged();
        });
    }

    /// <summary>他画面からのマスター更新通知で再取得する（編集中の扱いは
    /// <see cref="NsListPageBase{TRow}.ReloadFromExternalChangeAsync"/> に従う）。自前保存の通知では走らない。</summary>
    private void OnMasterChanged(string? message)
    {
        // The flag is raised only during the NotifyChanged call in NotifyMasterChanged, so only a
        // notice delivered within that call is skipped.
        if (_suppressChangeNotification) return;
        _ = InvokeAsync(async () =>
        {
            // LoadAsync is handed over as the reload step; the base decides how an open edit is
            // treated.
            await ReloadFromExternalChangeAsync(LoadAsync);
            // LoadAsync creates new row instances, so an open editor still points at the old one
            // until it is rebound.
            RebindOpenEditAfterReload();
            StateHasChanged();
        });
    }

    /// <summary>再ロード後に、編集中の既存行を新取得行へ再バインドする
    /// （<see cref="NsInlineEditGrid{TRow}.RebindEditingRow"/>）。</summary>
    private void RebindOpenEditAfterReload()
    {
        // Only edits of existing rows are rebound; a new-row edit has no loaded counterpart.
        if (Grid?.EditingExistingRow is not { } editTarget) return;
        // If the row vanished in the reload or is the same instance, the editor is left as it is.
        if (RowBySeq(SeqOf(editTarget)) is { } reloaded && !ReferenceEquals(reloaded, editTarget))
            Grid.RebindEditingRow(reloaded);
    }

    /// <summary>他画面へマスター更新を通知する。<see cref="NotifiesMasterChangeOnSave"/> が
    /// <c>false</c> の画面では送出しない。</summary>
    private void NotifyMasterChanged()
    {
        // Pages that opt out neither publish nor raise the suppression flag.
        if (!NotifiesMasterChangeOnSave) return;
        _suppressChangeNotification = true;
        try { ChangeNotifier.NotifyChanged(); }
        finally { _suppressChangeNotification = false; }
    }

    /// <summary>
    /// Reloads from the server for the current office and resets the selection through SeedRows.
    /// </summary>
    protected async Task LoadAsync()
    {
        // Resolved on each call, so a change of office context is picked up on the next load.
        var seq = EffectiveSeq;
        if (seq is null)
        {
            // With no office, the list is emptied and a warning is shown; _loading is never set.
            SeedRows(Array.Empty<TRow>());
            Snackbar.WarnNextGenOfficeNotSelected(NextGenOfficeSelectRequest, UsageLog, MenuId);
            return;
        }
        // The finally clears the flag even when the fetch throws, and the exception still reaches
        // the caller.
        _loading = true;
        try
        {
            SeedRows(await FetchRowsAsync(seq.Value));
            _cursor?.RequestInitialCursor();   // 続いて可視行を計測し、先頭行へカーソルを置く
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Selection is reset on every load because the old row instances no longer belong to _rows.
    /// </summary>
    private void SeedRows(IReadOnlyList<TRow> source)
    {
        _rows.Clear();
        _selectedItems = new HashSet<TRow>();
        _rows.AddRange(source);
    }

    #endregion

    #region モード操作 (出力=Export / インポート=Import)

    /// <summary>ツールバー中央の 3 ボタンで呼ぶ。行編集中なら編集を先に閉じる（閉じられなければ何もしない）。
    /// 同じモードの再押下で通常モードへ戻す。</summary>
    protected async Task ToggleModeAsync(GallenoMasterListMode mode)
    {
        // グリッド無しのインポート専用画面では Grid が null（Grid は通常モードのマークアップ内にある）。
        if (Grid is { IsEditing: true } && !await Grid.TryLeaveEditRequestAsync()) return;

        // Import is not a lasting mode: it only opens the modal.
        if (mode == GallenoMasterListMode.Import)
        {
            await OpenImportModalAsync();   // インポートは押下時に CSV 選択モーダルを開く
            _mode = GallenoMasterListMode.None; // ツールバーは通常に戻す
            return;
        }
        // Pressing the active mode again toggles it off. For example, Export pressed in Export
        // gives None, and Export pressed in None gives Export.
        _mode = _mode == mode ? GallenoMasterListMode.None : mode;
        // Changing mode always clears the selection.
        _selectedItems = new HashSet<TRow>();
    }

    /// <summary>実行系モードを取り消して通常モードへ戻す。</summary>
    protected void CancelMode()
    {
        // Called after a successful export and when the office changes.
        _mode = GallenoMasterListMode.None;
        _selectedItems = new HashSet<TRow>();
    }

    /// <summary>キーワード検索フィールドの入力更新。</summary>
    protected void OnSearchChanged(string? value) => _searchText = value ?? string.Empty;

    /// <summary>
    /// Takes effect the next time DisplayRows is evaluated.
    /// </summary>
    protected void OnSearchModeChanged(Lanletro.Shared.Filtering.NsKeywordMode mode) => _searchMode = mode;

    #endregion

    #region 行キーを介す通知フックの実装（キー操作付表示）

    /// <summary>グリッドで新規行の編集を開始する（グリッド未描画なら何もしない）。</summary>
    protected Task BeginNewEditAsync() => Grid?.BeginNewEditAsync() ?? Task.CompletedTask;

    /// <summary>ツールバー／キー操作の受け取り（<c>new</c>、通常モードのみ）。</summary>
    protected override Task OnListHotkey(string action)
        => action == "new" && _mode == GallenoMasterListMode.None ? BeginNewEditAsync() : Task.CompletedTask;

    /// <summary>表示行からキーで行を引く（<see cref="RowKeyOf"/> は <c>SeqOf(row).Value</c> の文字列）。</summary>
    protected override TRow? FindByKey(string key)
        => int.TryParse(key, out var raw) && raw != 0 ? DisplayRows.FirstOrDefault(r => SeqOf(r).Value == raw) : null;

    /// <summary>
    /// Activation opens the row editor, but only in normal mode and only for a row in the current
    /// filtered view.
    /// </summary>
    protected override async Task OnRecordActivateAsync(string key)
    {
        if (_mode != GallenoMasterListMode.None) return;   // 実行系（出力）モード中は行起動を行わない
        if (FindByKey(key) is { } row && Grid is not null)
        {
            await Grid.BeginEditRowAsync(row);
        }
    }

    #endregion

    #region 保存 / 削除 / CSV 出力

    /// <summary>適用済みの行 <paramref name="applied"/> を、退避した <paramref name="undo"/> の編集可能フィールドへ戻す。</summary>
    private void RevertApplied(TRow? applied, TRow? undo)
    {
        // New rows have no applied row, so there is nothing to undo for them.
        if (applied is null || undo is null) return;
        CopyEditableFields(undo, applied);
    }

    /// <summary>
    /// 行編集の確定（<see cref="NsInlineEditGrid{TRow}.CommitAsync"/>）。正規化 → 一覧横断チェック →
    /// 既存行へ適用して 1 行だけを一括保存 API へ送る。失敗時は適用を戻し、コード重複・
    /// <see cref="InterpretSaveRejection"/> が解釈した拒否はセルのエラーとして返す。
    /// </summary>
    protected async Task<NsInlineEditCommitResult> CommitRowAsync(NsInlineEditCommit<TRow> commit)
    {
        // Re-entry while saving fails with no cell errors.
        if (_saving) return new NsInlineEditCommitResult(false, []);
        if (EffectiveSeq is not { } seq) { Snackbar.Warning("事業所が選択されていません。"); return new NsInlineEditCommitResult(false, []); }

        var buffer = commit.Buffer;
        // Normalizing before the cross-row check lets duplicate detection see canonical codes.
        Canonicalize(buffer);
        // A new row gets a temporary negative Seq, so the cross-row check can tell it apart from
        // the "no reference" (Unset) value other rows hold.
        if (commit.IsNew) SetSeq(buffer, TSeq.FromRaw(NewRowTempSeq));
        // For example, editing the 3rd of 5 rows gives 5 rows with the buffer in the 3rd position;
        // a new row gives 6 rows with the buffer last.
        var prospective = _rows.Select(r => !commit.IsNew && ReferenceEquals(r, commit.Original) ? buffer : r).ToList();
        if (commit.IsNew) prospective.Add(buffer);
        // Runs on the prospective list, so duplicates between the buffer and other rows are caught
        // before anything is sent.
        var listErrors = ValidateListBeforeSave(prospective);
        if (listErrors.Count > 0)
        {
            // Clears the temporary -1 so the buffer does not keep it if editing goes on.
            if (commit.IsNew) SetSeq(buffer, default);
            Snackbar.ErrorInputInvalid();
            return new NsInlineEditCommitResult(false, listErrors);
        }

        // An existing row is changed in place before sending; undo keeps its old values.
        var applied = commit.IsNew ? null : commit.Original;
        // Snapshot taken before the in-place copy, so undo holds the old values.
        var undo = applied is null ? null : CloneRow(applied);
        // The loaded row changes in place, so the list shows the new values while the save is
        // running.
        if (applied is not null) CopyEditableFields(buffer, applied);

        _saving = true;
        // Renders the busy state before awaiting the server.
        await InvokeAsync(StateHasChanged);
        try
        {
            // Each commit sends exactly one row, as either a create or an update, and never
            // deletes.
            var result = commit.IsNew
                ? await SendSaveAsync(seq, [buffer], Array.Empty<TRow>(), Array.Empty<TSeq>())
                : await SendSaveAsync(seq, Array.Empty<TRow>(), [applied!], Array.Empty<TSeq>());
            UsageLog.PageAction(MenuId, PageActionKind.Save);
            Snackbar.Saved();
            // Each restored entry is shown as its label and count plus 件, one per line.
            if (result.Restored is { Count: > 0 } restored)
                Snackbar.Info(string.Join("\n", restored.Select(r => $"{r.Label}: {r.Count}件")));
            // Published before the reload; this page's own handler skips it through the
            // suppression flag.
            NotifyMasterChanged();
            // The reload replaces every row instance, so neither the buffer nor the applied row
            // stays in the list.
            await LoadAsync();
            return NsInlineEditCommitResult.Committed;
        }
        catch (Exception ex)
        {
            // Restores the edited row's fields from the snapshot on any failure.
            RevertApplied(applied, undo);
            // Clears the temporary Seq of a new row on any failure.
            if (commit.IsNew) SetSeq(buffer, default);
            if (ex is GallenoMasterSaveDuplicateCodesException)
            {
                Snackbar.ErrorCodeDuplicated();
                // Duplicate codes are reported on the code column.
                return new NsInlineEditCommitResult(false, [new NsInlineEditError(MsgText.CodeDuplicated, CodeColumnItemId)]);
            }
            // Derived pages may map other rejections to cell errors; an empty or null result falls
            // through to the generic failure.
            if (InterpretSaveRejection(ex) is { Count: > 0 } errors)
            {
                Snackbar.ErrorInputInvalid();
                return new NsInlineEditCommitResult(false, errors);
            }
            // Anything else returns failure with no cell errors.
            Snackbar.ErrorSaveFailed();
            return new NsInlineEditCommitResult(false, []);
        }
        finally
        {
            // Cleared on every outcome, so the grid unlocks.
            _saving = false;
            StateHasChanged();
        }
    }

    /// <summary>行を確認の上で削除する。対象行を参照する他行は参照を落として同時に更新し、
    /// 失敗時は退避した値へ戻す。削除完了で true、キャンセル・失敗で false。</summary>
    protected async Task<bool> DeleteRowAsync(TRow row)
    {
        // Same re-entry guard as CommitRowAsync.
        if (_saving) return false;
        // With no office resolved, the delete fails before any confirmation is shown.
        if (EffectiveSeq is not { } seq) { Snackbar.Warning("事業所が選択されていません。"); return false; }
        // Focus starts on the cancel button.
        var confirm = await MsgBox.ShowCustom(new Lanletro.Shared.Models.MessageBoxOptions
        {
            Type = Lanletro.Shared.Enums.MessageBoxType.Confirm,
            Title = "削除確認",
            Message = new MarkupString(MsgText.ConfirmDelete(DeleteConfirmTarget)),
            YesButtonText = "削除",
            NoButtonText = "キャンセル",
            DefaultFocusButton = Lanletro.Shared.Enums.MessageBoxResult.No,
        });
        // Any result other than Yes, including closing the dialog, cancels with no changes made.
        if (confirm != Lanletro.Shared.Enums.MessageBoxResult.Yes) return false;

        var referencing = RowsReferencing(row).ToList();          // 削除で参照を落とす他行（無ければ空リスト）
        var snapshots = referencing.Select(CloneRow).ToList();    // 送信前の値を退避（次で参照が落とされるため）
        foreach (var r in referencing) ClearReferenceTo(row, r);  // 自テーブル他行の参照を落とす

        // Set only after confirmation, so a cancelled delete never locks the grid.
        _saving = true;
        await InvokeAsync(StateHasChanged);   // 確認ダイアログ後にグリッドをビジー状態へ（保存中は入力ロック）
        try
        {
            // 更新＝参照を落とした他行、削除＝対象行
            await SendSaveAsync(seq, Array.Empty<TRow>(), referencing, [SeqOf(row)]);
            // Logged only after the send has succeeded.
            UsageLog.PageAction(MenuId, PageActionKind.Delete);
            Snackbar.Deleted();
            NotifyMasterChanged();    // 他マスター参照画面を更新するため publish
            await LoadAsync();        // 取得し直して一覧を更新する
            // Success is reported only after the reload has finished.
            return true;
        }
        catch (Exception)
        {
            // 失敗: 他行を退避値へ戻し、削除失敗を表示する
            for (var i = 0; i < referencing.Count; i++)
            {
                // Snapshots and referencing share the same order, so index i restores the row it
                // was cloned from.
                CopyEditableFields(snapshots[i], referencing[i]);
            }
            // The failure message names the same target as the confirmation.
            Snackbar.ErrorDeleteFailedFor(DeleteConfirmTarget);
            return false;
        }
        finally
        {
            // Cleared on every outcome, including failures.
            _saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Exports the current selection in display sort order, whatever order the rows were ticked in.
    /// </summary>
    protected async Task OnExportAsync()
    {
        // Ignores clicks while an export is already running.
        if (_exporting) return;
        var rows = SortRows(_selectedItems).ToList();
        // An empty selection shows the page's message and does not set the busy flag.
        if (rows.Count == 0) { Snackbar.Info(EmptyExportMessage); return; }
        _exporting = true;
        StateHasChanged();
        try
        {
            // Only a true result leaves export mode. A false result keeps the mode and the
            // selection so the user can adjust them.
            if (await ExportSelectedAsync(rows)) { Snackbar.ExportCompleted(); CancelMode(); }
        }
        catch (Exception)
        {
            // Failures keep the mode and selection for a retry.
            Snackbar.Error("エクスポートに失敗しました。");
        }
        finally
        {
            // Re-enables the execute button on every outcome.
            _exporting = false;
            StateHasChanged();
        }
    }

    #endregion
}
