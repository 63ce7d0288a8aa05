/*
 * Lets the user choose which spread columns are visible and in what order, grouped into named
 * presets, and hands saving to a parent form. Initialization always builds a read-only standard
 * preset (Seq 0) from Catalog. Saved user presets come from InitialData, from the setting service
 * during initialization, or from the service after the first render behind a loading dialog.
 * Checkbox cascades, Sortable drag reorders reported through OnTreeChanged, and adding or
 * duplicating presets all change the shared _presets, _selectedPreset and _treeItems and set
 * _isDirty. The parent saves through the SaveContext delegates wired during initialization, while
 * renames and deletes of saved presets reach the server at once. The Sortable instance is
 * destroyed whenever the shown tree changes and is attached again after the next render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Services.SpreadItem;

namespace Lanletro.Shared.Components.Display;

/// <summary>
/// スプレッド表示項目設定画面
/// </summary>
public partial class SpreadItemSettingDialog : ComponentBase, IAsyncDisposable
{
    // ------------------------------------------------------------
    // 注入
    // ------------------------------------------------------------
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ILogger<SpreadItemSettingDialog> Logger { get; set; } = null!;
    /// <summary>
    /// Optional services (setting service, snackbar, message box) are fetched with GetService, so
    /// every call site copes with a missing registration by skipping that step.
    /// </summary>
    [Inject] private IServiceProvider ServiceProvider { get; set; } = null!;

    // ------------------------------------------------------------
    // 保存連携 (親フォームの確定ボタン等から保存・状態取得を呼び出す)
    // ------------------------------------------------------------
    [Parameter] public SpreadItemSaveContext? SaveContext { get; set; }

    // プログラムID (表示設定は program 単位で共有)
    [Parameter] public string? ProgramId { get; set; }

    // 一覧ID
    [Parameter] public string? ListId { get; set; }

    // ------------------------------------------------------------
    // 呼出し元から渡る設定モーダルのモード表現 (任意)
    // 未設定時はチェック編集を許可する
    // ------------------------------------------------------------
    [Parameter] public SpreadItemSettingOptions? Options { get; set; }

    // ------------------------------------------------------------
    // 呼出し側で構成した表示項目の定義 (標準セット・各プリセットのツリー構築に使う)
    // ------------------------------------------------------------
    [Parameter] public IReadOnlyList<SpreadCatalogItemDto>? Catalog { get; set; }

    // ------------------------------------------------------------
    // 表示項目設定データ
    // ------------------------------------------------------------
    // 呼出側がプリセット一覧を取得済みの場合に渡す。
    // 渡された場合は初期化時・初回描画後のサービス取得を省略し、
    // モーダルオープン直後からプリセット一覧を表示できる。
    // ------------------------------------------------------------
    [Parameter] public SpreadItemSettingData? InitialData { get; set; }

    // ------------------------------------------------------------
    // 表示項目バックエンド接続 (プリセット一覧)
    // ------------------------------------------------------------
    /// <summary>全処理中ローディング (プログレスダイアログ)。引数なしの Show/Hide のみのため親フォーム共有インスタンスをカスケードで受ける</summary>
    [CascadingParameter] private IModalLoadingController? ModalLoadingCascade { get; set; }

    /// <summary>
    /// A null controller makes every Show/Hide a no-op through the null-conditional calls, and the
    /// IsLoading guards then never block an operation.
    /// </summary>
    private IModalLoadingController? ResolveLoading() => ModalLoadingCascade;

    /// <summary>
    /// Resolved once in OnInitializedAsync and passed with ProgramId and ListId to
    /// SpreadItemPersistence.IsEnabled. Every member that dereferences it with ! runs only behind
    /// an IsPersistenceEnabled check.
    /// </summary>
    private ISpreadItemSettingService? _settingService;

    // 保存先が確定しているか (API ロードが有効か)
    private bool IsPersistenceEnabled =>
        SpreadItemPersistence.IsEnabled(_settingService, ProgramId, ListId);

    /// <summary>
    /// Holds every preset, standard included, in insertion order. That order matters for duplicate
    /// insertion and for choosing the next selection in RemovePreset; on-screen order comes from
    /// PresetDisplayOrderKey.
    /// </summary>
    private readonly List<PresetItem> _presets = [];
    /// <summary>
    /// Copied into each save request and cleared whenever changes are discarded.
    /// </summary>
    private readonly List<int> _deletedSeqs = [];
    /// <summary>
    /// Normally the same list instance as _selectedPreset.Tree, so checkbox edits change the
    /// selected preset directly; OnTreeChanged writes a rebuilt list back to the preset to keep
    /// them in step.
    /// </summary>
    private List<DisplayItemNode> _treeItems = [];

    public IReadOnlyList<PresetItem> Presets => _presets;

    /// <summary>
    /// Set by every local edit. Cleared by a successful save, by a discard, and by removal of an
    /// unsaved new preset. The parent reads it through SaveContext.IsDirty, and ResolveLeaveAsync
    /// and SaveEditsAsync use it to tell whether a save actually went through.
    /// </summary>
    private bool _isDirty;
    private PresetItem? _selectedPreset;

    // Catalog から標準セットを即時表示済みか (保存済みプリセットは初回描画後に後受けする)
    private bool _instantCatalogShown;

    // 呼出側が InitialData で一括供給済みの場合はプリセット再取得を行わない
    private bool _seededFromInitialData;

    // 初期設定 (標準セット) は編集不可
    private bool IsCurrentPresetReadOnly => _selectedPreset?.IsStandard == true;

    // 呼出側がチェック編集を無効にしているか
    private bool IsVisibilityToggleDisabledByCaller => Options?.AllowVisibilityToggle == false;

    /// <summary>
    /// Shared guard for OnCheckChanged and OnToggleAll: a click on the standard preset, or on any
    /// preset when the caller disabled toggling, leaves the tree and _isDirty unchanged.
    /// </summary>
    private bool IsCheckEditingDisabled => IsCurrentPresetReadOnly || IsVisibilityToggleDisabledByCaller;

    // ツリー行の折り畳み操作
    private void ToggleExpand(DisplayItemNode node) => node.IsExpanded = !node.IsExpanded;

    // 編集不可 (初期設定・呼出側でチェック編集無効) の場合は checkbox を操作しても変化させない
    internal void OnCheckChanged(DisplayItemNode node)
    {
        if (IsCheckEditingDisabled) return;
        // A mixed (null) state counts as unchecked, so clicking a partly checked folder checks
        // everything beneath it. Static nodes keep their own value but their children still
        // follow.
        node.SetCheckedCascade(!(node.GetCheckState() ?? false));
        _isDirty = true;
    }

    // 全選択チェックの状態 (全て ON = true / 全て OFF = false / 混在 = null)
    private bool? GetAllCheckState()
    {
        // An empty tree reports unchecked, so the header checkbox shows as off rather than mixed.
        if (_treeItems.Count == 0)
            return false;

        var allChecked = true;
        var allUnchecked = true;
        foreach (var node in _treeItems)
        {
            // Example: root states true, null, false clear both flags, so the result is null
            // (mixed). Roots true, true keep allChecked and give true.
            var state = node.GetCheckState();
            if (state != true)
                allChecked = false;
            if (state != false)
                allUnchecked = false;
        }

        if (allChecked)
            return true;
        if (allUnchecked)
            return false;
        return null;
    }

    internal void OnToggleAll()
    {
        if (IsCheckEditingDisabled) return;
        // Mixed or all-off turns everything on; only an all-on tree turns everything off.
        var value = !(GetAllCheckState() ?? false);
        foreach (var node in _treeItems)
            node.SetCheckedCascade(value);
        _isDirty = true;
    }

    // ------------------------------------------------------------
    // 初期化
    // ------------------------------------------------------------
    protected override async Task OnInitializedAsync()
    {
        _settingService = ServiceProvider.GetService<ISpreadItemSettingService>();
        // InitialData is used only when persistence is enabled. Otherwise it is ignored, and the
        // dialog shows just the catalog-based standard tree.
        _seededFromInitialData = InitialData is not null && IsPersistenceEnabled;

        if (_seededFromInitialData)
        {
            // The standard preset must go in first, because AppendUserPresets only moves the
            // selection away from a standard preset.
            var catalog = Catalog ?? [];
            SetStandardPresetAsSelection(SpreadItemTreeBuilder.BuildStandardTree(catalog));
            AppendUserPresets(catalog, InitialData!.Presets);
            // Marking the catalog as shown, together with _seededFromInitialData, stops
            // OnAfterRenderAsync from fetching presets again.
            _instantCatalogShown = true;
        }
        else
        {
            // With an empty or missing catalog, the standard preset starts with an empty tree and
            // nothing counts as shown yet.
            _instantCatalogShown = Catalog is { Count: > 0 };
            List<DisplayItemNode> tree = _instantCatalogShown
                ? SpreadItemTreeBuilder.BuildStandardTree(Catalog!)
                : [];
            SetStandardPresetAsSelection(tree);
        }

        if (SaveContext is not null)
        {
            // After this wiring the parent's confirm button can save, ask for the dirty state,
            // read the selected Seq (0 for the standard or an unsaved preset), and check for or
            // warn about an unnamed preset.
            SaveContext.OnConfirmAsync = HandleSaveAsync;
            SaveContext.IsDirty = () => _isDirty;
            SaveContext.GetSelectedSeq = () => _selectedPreset?.Seq ?? 0;
            SaveContext.HasUnnamedPreset = HasUnnamedPreset;
            SaveContext.OnUnnamedPresetBlocked = NotifyUnnamedPresetBlocked;
        }

        // Only an empty catalog loads during initialization. When the catalog was shown at once,
        // OnAfterRenderAsync runs the load after the first render under a loading dialog.
        if (IsPersistenceEnabled && !_instantCatalogShown)
            await LoadFromServiceAsync();
    }

    // 標準セットの Seq は常に 0
    private static PresetItem CreateStandardPreset(List<DisplayItemNode> tree) => new()
    {
        Name = "初期設定",
        IsStandard = true,
        Seq = 0,
        Tree = tree
    };

    /// <summary>
    /// Adds a new standard preset and selects it. Callers that rebuild the list clear _presets
    /// beforehand so only one standard preset exists.
    /// </summary>
    private PresetItem SetStandardPresetAsSelection(List<DisplayItemNode> tree)
    {
        var preset = CreateStandardPreset(tree);
        _presets.Add(preset);
        _selectedPreset = preset;
        _treeItems = preset.Tree;
        return preset;
    }

    // ------------------------------------------------------------
    // バックエンドロード
    //   1. 標準セットを構築 (初回表示済みなら維持)
    //   2. 保存済みのユーザーセットを追加し、適用中のセットを選択する
    // ------------------------------------------------------------
    private async Task LoadFromServiceAsync()
    {
        try
        {
            // The call runs before any state changes, so a failure here leaves the current presets
            // untouched.
            var loaded = await _settingService!.GetAsync(ProgramId!, ListId!);
            var catalog = Catalog ?? [];

            if (!_instantCatalogShown)
            {
                // Nothing was shown earlier, so the list is rebuilt from scratch with a fresh
                // standard preset.
                _presets.Clear();
                SetStandardPresetAsSelection(SpreadItemTreeBuilder.BuildStandardTree(catalog));
            }
            else
            {
                // 初回表示済み: 標準セットは維持し、ユーザーセットのみ取り直す
                _presets.RemoveAll(p => !p.IsStandard);
                // Selection goes back to the existing standard preset. AppendUserPresets can then
                // move it to the preset the server marks as applied, so an earlier user selection
                // does not survive a reload.
                _selectedPreset = _presets.First(p => p.IsStandard);
                _treeItems = _selectedPreset.Tree;
            }

            AppendUserPresets(catalog, loaded.Presets);
        }
        catch (Exception ex)
        {
            // Errors are only logged; the caller continues with whatever presets are present.
            Logger.LogError(ex, "表示項目設定のロードに失敗しました (ProgramId={ProgramId} ListId={ListId})", ProgramId, ListId);
        }
    }

    // ------------------------------------------------------------
    // 初回表示は Catalog のみで行い、保存済みプリセットは初回描画後にバックエンドから後受けする
    // 取得中は全処理中ローディング (プログレスダイアログ) を表示する
    // ------------------------------------------------------------
    private async Task LoadUserPresetsAsync()
    {
        var loading = ResolveLoading();
        // Hide runs in finally, so the dialog closes even when the load throws.
        loading?.Show("読み込み中...");
        try
        {
            await LoadFromServiceAsync();
        }
        finally
        {
            loading?.Hide();
        }

        // Called from OnAfterRenderAsync, which does not render again on its own, so the refreshed
        // list is pushed through InvokeAsync(StateHasChanged).
        await InvokeAsync(StateHasChanged);
    }

    private void AppendUserPresets(
        IReadOnlyList<SpreadCatalogItemDto> catalog,
        IReadOnlyList<SpreadPresetDto> presets)
    {
        // 既定 (IsDefault) のセットは標準セットとして表示済みのため追加しない
        foreach (var dto in presets)
        {
            // The default preset is already on screen as the standard preset, so adding it again
            // would show it twice.
            if (dto.IsDefault)
                continue;

            var preset = new PresetItem
            {
                Seq = dto.Seq,
                Name = dto.Name,
                IsStandard = false,
                Tree = SpreadItemTreeBuilder.BuildPresetTree(catalog, dto.Details)
            };
            _presets.Add(preset);

            // Only the first applied preset takes the selection. Once _selectedPreset is a user
            // preset, later applied entries no longer match the IsStandard test.
            if (_selectedPreset?.IsStandard == true && dto.IsApplied)
            {
                _selectedPreset = preset;
                _treeItems = preset.Tree;
            }
        }
    }

    // ------------------------------------------------------------
    // 保存・電文組立は SpreadItemSaveModel へ集約する。
    // 保存先が未確定 (プレビュー) の場合は保存状態のクリアのみ行う。
    // ------------------------------------------------------------
    private async Task HandleSaveAsync()
    {
        // 保存前に入力中の名称を確定する
        await FlushInlineRenameForSaveAsync();
        // The pending rename is flushed first, so a new preset whose draft was empty or duplicate
        // still counts as unnamed and blocks the save.
        if (HasUnnamedPreset())
        {
            NotifyUnnamedPresetBlocked();
            return;
        }

        // Without persistence (preview) nothing is sent, and only the dirty flag is cleared.
        if (IsPersistenceEnabled)
        {
            var loading = ResolveLoading();
            loading?.Show("保存中...");
            try
            {
                await SaveToServiceAsync();
            }
            catch (Exception ex)
            {
                // On failure the method returns with _isDirty still true. SaveEditsAsync and
                // ResolveLeaveAsync read that as "not saved".
                loading?.Hide();
                Logger.LogError(ex, "表示項目設定の保存に失敗しました (ProgramId={ProgramId} ListId={ListId})", ProgramId, ListId);
                var snackbar = ServiceProvider.GetService<ISnackbarService>();
                snackbar?.Error(MsgText.SaveFailedFor("表示項目設定"));
                return;
            }
            loading?.Hide();
            // _isDirty is cleared only after SaveToServiceAsync completed without throwing.
            _isDirty = false;
            ServiceProvider.GetService<ISnackbarService>()?.Success(MsgText.SavedFor("表示項目設定"));
        }
        else
        {
            // プレビュー
            _isDirty = false;
        }
    }

    /// <summary>
    /// 編集内容を保存する。保存後は一覧を取り直して再描画し、親フォームへ適用中設定の再取得を通知する。
    /// バックエンド未設定 (プレビュー) 時は保存状態のクリアのみ。
    /// </summary>
    private async Task SaveEditsAsync()
    {
        // HandleSaveAsync leaves _isDirty set when the save was blocked by an unnamed preset or
        // failed, and then nothing is reloaded.
        await HandleSaveAsync();
        if (_isDirty)
            return;

        if (IsPersistenceEnabled)
        {
            await LoadFromServiceAsync();
            // Reloading replaces the preset objects, so the Sortable bound to the old tree is
            // destroyed and attaches again after the next render.
            await ReinitSortableAsync();
        }

        if (SaveContext?.ReloadAppliedAsync is not null)
            await SaveContext.ReloadAppliedAsync();
    }

    private async Task SaveToServiceAsync()
    {
        // The deleted Seq list is passed as a copy taken at this moment.
        var request = SpreadItemSaveModel.BuildSaveRequest(_presets, _selectedPreset, _deletedSeqs.ToList());
        await _settingService!.SaveAsync(ProgramId!, ListId!, request);
    }

    /// <summary>
    /// 確認ダイアログを挟まない即時操作のサーバ失敗をログ + スナックバーで通知する。
    /// ローディングは呼出口で開始済みの状態で閉じる。
    /// </summary>
    private void NotifyImmediateFailure(IModalLoadingController? loading, Exception ex, string logTemplate, object[] logArgs, string userMessage)
    {
        // The loading dialog is closed before logging and notifying, so the error snackbar is not
        // hidden behind it.
        loading?.Hide();
        Logger.LogError(ex, logTemplate, logArgs);
        ServiceProvider.GetService<ISnackbarService>()?.Error(userMessage);
    }

    // ------------------------------------------------------------
    // プリセット一覧
    //   - 名称で絞り込み、PresetDisplayOrderKey の順に並べる
    // ------------------------------------------------------------
    private string _presetSearchText = string.Empty;

    private IEnumerable<PresetItem> FilteredPresets
    {
        get
        {
            IEnumerable<PresetItem> source = _presets;
            // A blank or whitespace search shows every preset. Otherwise names are matched
            // case-insensitively against the trimmed text.
            if (!string.IsNullOrWhiteSpace(_presetSearchText))
            {
                var needle = _presetSearchText.Trim();
                // The preset being renamed always passes the filter, so its row and input field
                // stay listed even when the draft no longer matches the search.
                source = _presets.Where(p =>
                    ReferenceEquals(p, _renamingPreset) ||
                    p.Name.Contains(needle, StringComparison.OrdinalIgnoreCase));
            }

            return source.OrderBy(PresetDisplayOrderKey);
        }
    }

    /// <summary>
    /// 表示順のキー。標準セットは常に先頭、ユーザーセットは作成順 (Seq 昇順) とする。
    /// Seq 未採番 (0 = 未保存) は末尾へ送る。
    /// </summary>
    private static int PresetDisplayOrderKey(PresetItem preset)
    {
        // Example: standard gives int.MinValue, a saved preset with Seq 3 gives 3, an unsaved copy
        // (Seq 0) gives int.MaxValue. OrderBy is stable, so several unsaved presets keep their
        // list order at the end.
        if (preset.IsStandard)
            return int.MinValue;
        return preset.Seq > 0 ? preset.Seq : int.MaxValue;
    }

    private void OnPresetSearchChanged(string? value) => _presetSearchText = value ?? string.Empty;

    private async Task AddPresetAsync()
    {
        // Adding is ignored while a loading dialog is up.
        if (ResolveLoading()?.IsLoading == true)
            return;

        // Unsaved edits must be saved or discarded first; Cancel, or a save that did not complete,
        // stops the add.
        if (await ResolveLeaveAsync() == SpreadItemPresetPrompts.LeaveEditDecision.Cancel)
            return;

        // Clearing the search lets the whole list show again with the new row.
        _presetSearchText = string.Empty;

        // 標準セットを元に新規作成セットを追加
        var sourceTree = _presets.FirstOrDefault(p => p.IsStandard)?.Tree
                         ?? _selectedPreset?.Tree
                         ?? _treeItems;

        // Seq stays 0 and the name stays empty until CommitRename and a later save fill them.
        var preset = new PresetItem
        {
            Name = string.Empty,
            IsStandard = false,
            Tree = SpreadItemTreeBuilder.CloneTree(sourceTree)
        };
        _presets.Add(preset);
        _isDirty = true;

        // The preset is selected before the rename starts. BeginRename with isNew makes a blur
        // leave the name open instead of committing it.
        await SelectPresetAsync(preset);
        BeginRename(preset, isNew: true);
    }

    private async Task SelectPresetAsync(PresetItem preset)
    {
        // Reselecting the current preset would only tear down Sortable for nothing.
        if (ReferenceEquals(_selectedPreset, preset))
            return;

        _selectedPreset = preset;
        _treeItems = preset.Tree;
        // The shown tree changed, so the Sortable bound to the old DOM is destroyed and rebuilt
        // after the next render.
        await ReinitSortableAsync();
    }

    /// <summary>編集内容がある場合の 保存/破棄/キャンセル を解決する。続行可否を返す。</summary>
    private async Task<SpreadItemPresetPrompts.LeaveEditDecision> ResolveLeaveAsync()
    {
        var decision = await SpreadItemPresetPrompts.ConfirmLeaveDirtyAsync(_isDirty, ServiceProvider.GetService<IMessageBoxService>());
        if (decision == SpreadItemPresetPrompts.LeaveEditDecision.Save)
        {
            // A blocked or failed save is reported as Cancel, so callers do not move on and lose
            // the edits.
            await HandleSaveAsync();
            if (_isDirty)
                return SpreadItemPresetPrompts.LeaveEditDecision.Cancel; // 検証で保存に入らず
        }
        else if (decision == SpreadItemPresetPrompts.LeaveEditDecision.Discard)
        {
            // After a discard the preset objects may have been replaced; ResolveLeaveTargetAsync
            // therefore looks the target up again.
            await DiscardChangesAsync();
        }

        return decision;
    }

    /// <summary>編集中の変更を破棄してサーバー保存済みの状態へ戻す。</summary>
    private async Task DiscardChangesAsync()
    {
        if (IsPersistenceEnabled)
        {
            // サーバー保存済みの状態へ戻す
            _deletedSeqs.Clear();
            // The reload rebuilds the user presets from the server, dropping local additions,
            // renames of unsaved presets and tree edits.
            await LoadFromServiceAsync();
        }
        else
        {
            // プレビュー (永続化なし): 空の標準セットへ戻す
            _presets.Clear();
            // Preview mode has no stored state to return to, so the list becomes a single standard
            // preset with an empty tree.
            SetStandardPresetAsSelection([]);
            _deletedSeqs.Clear();
        }

        _isDirty = false;
        await ReinitSortableAsync();
    }

    /// <summary>破棄再ロード後に引数のプリセットを再取得する。標準は標準、保存済みは Seq で照合。</summary>
    private PresetItem? ResolvePresetAfterReload(PresetItem original)
    {
        // Standard presets are matched by flag and saved ones by Seq. An unsaved preset (Seq 0)
        // does not exist after a reload, so null is returned and the caller drops the operation.
        if (original.IsStandard)
            return _presets.FirstOrDefault(p => p.IsStandard);

        if (original.Seq > 0)
            return _presets.FirstOrDefault(p => p.Seq == original.Seq);

        return null;
    }

    /// <summary>離脱確認 (保存/破棄/キャンセル) を経て続行する場合の対象プリセットを解決する。null は離脱中止。</summary>
    private async Task<PresetItem?> ResolveLeaveTargetAsync(PresetItem original)
    {
        var decision = await ResolveLeaveAsync();
        if (decision == SpreadItemPresetPrompts.LeaveEditDecision.Cancel)
            return null;
        // Only Discard reloads and needs the lookup; on Save or continue the original object is
        // still in the list.
        return decision == SpreadItemPresetPrompts.LeaveEditDecision.Discard
            ? ResolvePresetAfterReload(original)
            : original;
    }

    /// <summary>
    /// Clicking another row abandons an in-progress rename of an existing preset but leaves a new
    /// preset's name entry open, because clearing it would leave an unnamed preset behind.
    /// </summary>
    private async Task OnPresetClickedAsync(PresetItem preset)
    {
        // 名称変更中に別セットを選んだら名称変更を取り消す
        if (_renamingPreset is not null && !_renameIsNew && !ReferenceEquals(_renamingPreset, preset))
            _rename.Clear();

        if (ReferenceEquals(_selectedPreset, preset))
            return;

        // A null result means the user cancelled, or the clicked preset disappeared in a discard
        // reload.
        var target = await ResolveLeaveTargetAsync(preset);
        if (target is null)
            return;

        await SelectPresetAsync(target);
    }

    // ------------------------------------------------------------
    // プリセットの行内メニュー (名称変更・複製・削除)
    // ------------------------------------------------------------
    public async Task DuplicatePresetAsync(PresetItem preset)
    {
        // Duplicating is ignored while a loading dialog is up.
        if (ResolveLoading()?.IsLoading == true)
            return;

        // Another unnamed new preset has to be resolved before the menu action continues;
        // duplicating the unnamed preset itself is allowed.
        if (!await ConfirmDiscardUnsavedNewBeforeMenuAsync(preset))
            return;

        var target = await ResolveLeaveTargetAsync(preset);
        if (target is null)
            return;

        // The copy's name is built from all current names, and its cloned tree keeps node Ids but
        // is separate from the source.
        var copy = new PresetItem
        {
            Name = SpreadItemPresetName.BuildDuplicateName(target.Name, _presets.Select(p => p.Name)),
            IsStandard = false,
            Tree = SpreadItemTreeBuilder.CloneTree(target.Tree)
        };

        // The copy goes right after its source in the list. Its Seq of 0 still places it at the
        // end of the displayed order.
        var index = _presets.IndexOf(target);
        _presets.Insert(index + 1, copy);
        _isDirty = true;

        await SelectPresetAsync(copy);
    }

    public async Task DeletePresetAsync(PresetItem preset)
    {
        // The standard preset can't be deleted, and the last remaining preset is never removed.
        if (preset.IsStandard)
            return;

        if (_presets.Count <= 1)
            return;

        if (!await ConfirmDiscardUnsavedNewBeforeMenuAsync(preset))
            return;

        // Without a message box service the delete goes ahead without confirmation.
        var messageBox = ServiceProvider.GetService<IMessageBoxService>();
        if (messageBox is not null)
        {
            var confirm = await messageBox.ShowCustom(new MessageBoxOptions
            {
                Type = MessageBoxType.Warning,
                Title = "削除の確認",
                Message = MsgMarkup.FromText(SpreadItemPresetPrompts.BuildDeleteConfirmMessage(preset.Name, _isDirty)),
                YesButtonText = "はい",
                NoButtonText = "キャンセル"
            });
            if (confirm != MessageBoxResult.Yes)
                return;
        }

        var loading = ResolveLoading();
        loading?.Show("削除中...");
        try
        {
            // Only a saved preset (Seq > 0) with persistence enabled is deleted on the server;
            // other presets are just removed from the list.
            if (IsPersistenceEnabled && preset.Seq > 0)
            {
                try
                {
                    await _settingService!.DeletePresetAsync(ProgramId!, ListId!, preset.Seq);
                }
                catch (Exception ex)
                {
                    // The return inside try still runs the finally block, and the preset stays in
                    // the list.
                    NotifyImmediateFailure(loading, ex, "プリセット削除に失敗しました (ProgramId={ProgramId} ListId={ListId} Seq={Seq})", [ProgramId!, ListId!, preset.Seq], MsgText.DeleteFailedFor(SpreadItemPresetName.AsSubject(preset.Name)));
                    return;
                }
            }

            // Whether the removed preset was selected decides if a fallback selection and an
            // applied-flag reset are needed.
            var wasSelected = ReferenceEquals(_selectedPreset, preset);
            _presets.Remove(preset);

            if (wasSelected)
            {
                // The fallback is the standard preset, or the first remaining preset if no
                // standard one exists.
                var fallback = _presets.FirstOrDefault(p => p.IsStandard) ?? _presets[0];
                // _selectedPreset is cleared so SelectPresetAsync's same-reference check cannot
                // skip the tree switch and Sortable teardown.
                _selectedPreset = null;
                await SelectPresetAsync(fallback);
                // 切替で立った dirty を持ち越さない
                _isDirty = false;

                // 選択中のセットを削除した場合は適用フラグを標準 (Seq 0) へ戻す。失敗は成功表示を妨げない。
                if (IsPersistenceEnabled)
                {
                    try
                    {
                        // Seq 0 marks the standard preset as applied on the server. Its failure is
                        // only logged, so the success snackbar still shows.
                        await _settingService!.SetAppliedAsync(ProgramId!, ListId!, 0);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "削除後の適用フラグ標準化に失敗しました (ProgramId={ProgramId} ListId={ListId})", ProgramId, ListId);
                    }
                }
            }
        }
        finally
        {
            loading?.Hide();
        }

        // The preset object keeps its Name after removal, so the message can still name it.
        ServiceProvider.GetService<ISnackbarService>()?.Success(MsgText.DeletedFor(SpreadItemPresetName.AsSubject(preset.Name)));

        // 削除後の一覧状態を明示的に反映する
        StateHasChanged();

        // 適用中設定を一覧本体へ再反映する
        if (SaveContext?.ReloadAppliedAsync is not null)
            await SaveContext.ReloadAppliedAsync();
    }

    private void RemovePreset(PresetItem preset)
    {
        // A preset that is no longer in the list is ignored.
        var index = _presets.IndexOf(preset);
        if (index < 0)
            return;

        var wasSelected = ReferenceEquals(_selectedPreset, preset);
        _presets.Remove(preset);

        if (wasSelected && _presets.Count > 0)
        {
            // The row now at the removed index is selected, or the last one if the removed row was
            // at the end. Example: [standard, A, B] with B selected at index 2 gives Min(2, 1) =
            // 1, which is A.
            var next = _presets[Math.Min(index, _presets.Count - 1)];
            _selectedPreset = next;
            _treeItems = next.Tree;
            // The teardown runs without being awaited, so the method stays synchronous for its
            // callers.
            _ = ReinitSortableAsync();
        }
    }

    // ------------------------------------------------------------
    // プリセット名の編集ロジック (新規/改名とも同一の行内フィールド)
    // ------------------------------------------------------------
    private readonly RenameEditState _rename = new();
    private ElementReference _renameInput;
    private ElementReference _renameInputWrap;
    /// <summary>
    /// Id of the preset whose input already has the filter attached, so later renders don't attach
    /// it again.
    /// </summary>
    private string? _renameFilterAttachedTo;

    /// <summary>
    /// These aliases read and write _rename, which holds all rename state in one place.
    /// </summary>
    private PresetItem? _renamingPreset => _rename.Preset;
    private string _renameDraft { get => _rename.Draft; set => _rename.Draft = value; }
    private bool _renameIsNew => _rename.IsNew;
    private bool _focusRenamePending { get => _rename.FocusPending; set => _rename.FocusPending = value; }

    private Task FlushInlineRenameForSaveAsync()
    {
        // Saving has to use the text being typed, so the open rename is committed with the Flush
        // trigger and its quieter duplicate handling.
        if (_renamingPreset is not null)
            return CommitRename(RenameCommitTrigger.Flush);
        return Task.CompletedTask;
    }

    /// <summary>名称入力欄への入力制限の付与と、要求されたフォーカス・全選択を描画後に行う。</summary>
    private async Task ApplyRenameInputEffectsAsync()
    {
        // The input filter is attached once per renamed preset. On failure the Id is not recorded,
        // so the next render tries again.
        if (_renamingPreset is not null && _renameFilterAttachedTo != _renamingPreset.Id)
        {
            try
            {
                await JS.InvokeVoidAsync("NsTextBoxInterop.attach", _renameInputWrap, 20, false, null, null, false);
                _renameFilterAttachedTo = _renamingPreset.Id;
            }
            catch (JSDisconnectedException) { }
            catch (Exception) { }
        }
        else if (_renamingPreset is null)
        {
            // Once no rename is open the marker is reset, so renaming the same preset later
            // attaches the filter again.
            _renameFilterAttachedTo = null;
        }

        if (_focusRenamePending && _renamingPreset is not null)
        {
            // Both flags are cleared before the JS calls, so focus and select run at most once per
            // request even if they throw.
            var selectRequested = _rename.SelectPending;
            _focusRenamePending = false;
            _rename.SelectPending = false;
            try
            {
                await _renameInput.FocusAsync();
                if (selectRequested)
                    await JS.InvokeVoidAsync("HTMLInputElement.prototype.select.call", _renameInput);
            }
            catch (JSDisconnectedException) { }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// A new preset starts with an empty draft, a rename with the current name.
    /// </summary>
    private void BeginRename(PresetItem preset, bool isNew)
        => _rename.Begin(preset, isNew, isNew ? string.Empty : preset.Name);

    /// <summary>名称確定 (Enter/フォーカス離脱/保存前)。<paramref name="trigger"/> は必ず指定する。</summary>
    private async Task CommitRename(RenameCommitTrigger trigger)
    {
        // Nothing is open, so there is nothing to commit.
        if (_renamingPreset is null)
            return;

        var target = _renamingPreset;

        // 新規作成中はフォーカス離脱では確定しない (確定は Enter / 保存時のみ)
        if (_renameIsNew && trigger == RenameCommitTrigger.Blur)
            return;

        // Blur on a new preset has already returned above, so only Enter and Flush get here for
        // new presets.
        var name = SpreadItemPresetName.Normalize(_renameDraft);

        // Empty name: for a new preset, Enter shows an error and keeps the field open, while Flush
        // stays silent and leaves the preset unnamed so the save is blocked. For an existing
        // preset the rename is dropped and the old name kept.
        if (name.Length == 0)
        {
            if (_renameIsNew)
            {
                if (trigger == RenameCommitTrigger.Enter)
                {
                    ServiceProvider.GetService<ISnackbarService>()?.Error(SpreadItemPresetName.EmptyNameError);
                    StateHasChanged();
                    return;
                }
                // 明示確定以外での空確定は登録しない

                return;
            }

            _rename.Clear();
            return;
        }

        // An unchanged name needs no apply. A rename closes, while a new preset's field stays
        // open.
        if (SpreadItemPresetName.AreSameName(name, target.Name))
        {
            if (!_renameIsNew)
                _rename.Clear();
            return;
        }

        // Duplicates are refused. A rename closes with the old name kept, a new preset keeps its
        // field open for another try, and a Flush skips the toast because the save-time warning is
        // the one shown.
        if (SpreadItemPresetName.IsDuplicate(_presets, name, target))
        {
            // 保存前の自動確定ではトースト通知しない (保存時の警告が正本)
            if (trigger != RenameCommitTrigger.Flush)
                ServiceProvider.GetService<ISnackbarService>()?.Error(SpreadItemPresetName.DuplicateNameError);

            // 重複は拒否して再描画する
            if (!_renameIsNew)
                _rename.Clear();
            StateHasChanged();
            return;
        }

        // State is cleared before applying, so the input closes even while ApplyRenameAsync waits
        // on the server.
        _rename.Clear();
        await ApplyRenameAsync(target, name);
    }

    /// <summary>名称編集をキャンセルする (リネームは黙って元に戻す。新規作成は破棄確認を挟む)</summary>
    private async Task CancelRenameAsync()
    {
        if (_renamingPreset is null)
            return;

        // Escape on an existing preset just drops the edit and keeps the old name.
        if (!_renameIsNew)
        {
            _rename.Clear();
            return;
        }

        var target = _renamingPreset;
        // Target and draft are saved before Clear, so the edit can be restored if the user keeps
        // the preset.
        var draft = _renameDraft;
        _rename.Clear();

        // Only an explicit false keeps the new preset; true or null removes it.
        if (await SpreadItemPresetPrompts.ConfirmDiscardNewPresetAsync(ServiceProvider.GetService<IMessageBoxService>()) == false)
        {
            // The rename reopens with the saved draft, and RequestFocusOnly refocuses it without
            // selecting the text.
            BeginRename(target, isNew: true);
            _renameDraft = draft;
            _rename.RequestFocusOnly(); // 再入力はフィールド全選択なしで続行する
            StateHasChanged();
            return;
        }

        // The unsaved new preset is dropped and the dirty flag cleared, whichever preset
        // RemovePreset selects next.
        RemovePreset(target);
        _isDirty = false;
        StateHasChanged();
    }

    private async Task OnRenameKeyDown(KeyboardEventArgs e)
    {
        // Enter commits and Escape cancels; every other key is ignored.
        if (e.Key == "Enter")
        {
            await CommitRename(RenameCommitTrigger.Enter);
        }
        else if (e.Key == "Escape")
        {
            await CancelRenameAsync();
        }
    }

    /// <summary>名称確定処理 (新規・改名の共通後処理)。</summary>
    public async Task ApplyRenameAsync(PresetItem preset, string newName)
    {
        // The name is checked again here because this method is public and can be called without
        // CommitRename.
        var normalized = SpreadItemPresetName.Normalize(newName);
        if (normalized.Length == 0)
            return;

        if (SpreadItemPresetName.IsDuplicate(_presets, normalized, preset))
            return;

        var oldName = preset.Name;
        // The new name is set before the server call so the list shows it at once; it is put back
        // if the call fails.
        preset.Name = normalized;

        // 保存済みセットはサーバーへ即反映する
        if (IsPersistenceEnabled && preset.Seq > 0 && !preset.IsStandard)
        {
            var loading = ResolveLoading();
            loading?.Show("変更中...");
            try
            {
                try
                {
                    await _settingService!.RenamePresetAsync(ProgramId!, ListId!, preset.Seq, normalized);
                }
                catch (Exception ex)
                {
                    // 失敗時は通知して表示名を戻す
                    NotifyImmediateFailure(loading, ex, "プリセット改名に失敗しました (ProgramId={ProgramId} ListId={ListId} Seq={Seq})", [ProgramId!, ListId!, preset.Seq], MsgText.ChangeFailedFor("名称"));
                    // The old name is restored after notifying, and the parent reload is skipped.
                    preset.Name = oldName;
                    return;
                }

                // 親フォームへ再取得を通知して名称を即時に反映する
                if (SaveContext?.ReloadAppliedAsync is not null)
                    await SaveContext.ReloadAppliedAsync();
            }
            finally
            {
                loading?.Hide();
            }
        }
    }

    /// <summary>
    /// The test is delegated to SpreadItemPresetName.IsUnnamed for every preset.
    /// </summary>
    private bool HasUnnamedPreset() => _presets.Any(SpreadItemPresetName.IsUnnamed);

    /// <summary>名称未確定のセットがあるため保存できない旨を通知し、名称入力へ誘導する。</summary>
    private void NotifyUnnamedPresetBlocked()
    {
        // Besides warning, the user is sent to the first unnamed preset: a fresh rename starts
        // there, or the one already open there is refocused without losing its draft.
        var unnamed = _presets.FirstOrDefault(SpreadItemPresetName.IsUnnamed);
        ServiceProvider.GetService<ISnackbarService>()?.Error(ResolveUnnamedBlockMessage(unnamed));
        if (unnamed is not null)
        {
            if (!ReferenceEquals(_renamingPreset, unnamed))
                BeginRename(unnamed, isNew: true);
            else
                _rename.RequestFocusOnly();
        }
        StateHasChanged();
    }

    /// <summary>名称未確定時の警告文言。名称は入力済みだが重複のため確定できないケースを区別する。</summary>
    private string ResolveUnnamedBlockMessage(PresetItem? target)
    {
        // The duplicate message is only chosen when the unnamed preset is the one being renamed
        // and its non-empty draft matches another name; otherwise the empty-name message is used.
        if (target is null || !ReferenceEquals(_renamingPreset, target))
            return SpreadItemPresetName.EmptyNameError;

        var normalized = SpreadItemPresetName.Normalize(_renameDraft);
        if (normalized.Length > 0 && SpreadItemPresetName.IsDuplicate(_presets, normalized, target))
            return SpreadItemPresetName.DuplicateNameError;

        return SpreadItemPresetName.EmptyNameError;
    }

    /// <summary>メニュー系操作の前に名称未確定の新規セットの破棄を確認する。戻り値 false は利用者が中止を選んだ (操作を行わない)。</summary>
    public async Task<bool> ConfirmDiscardUnsavedNewBeforeMenuAsync(PresetItem target)
    {
        // With no unnamed preset, or when the action targets that preset itself, the menu action
        // goes ahead without a prompt.
        var unnamed = _presets.FirstOrDefault(SpreadItemPresetName.IsUnnamed);
        if (unnamed is null || ReferenceEquals(unnamed, target))
            return true;

        var discard = await SpreadItemPresetPrompts.ConfirmDiscardNewPresetAsync(ServiceProvider.GetService<IMessageBoxService>());
        // A null answer lets the action continue and keeps the unnamed preset; only false stops
        // it.
        if (discard is null)
            return true;
        if (discard == false)
            return false;

        // Any open rename on the discarded preset is closed before the preset is removed.
        if (ReferenceEquals(_renamingPreset, unnamed))
            _rename.Clear();
        RemovePreset(unnamed);
        _isDirty = false;
        StateHasChanged();
        return true;
    }

    /// <summary>名称変更開始 (専用確認ダイアログなし。プリセット名欄で直接編集)。</summary>
    public async Task StartRenameFromMenu(PresetItem preset)
    {
        // The standard preset can't be renamed.
        if (preset.IsStandard)
            return;

        if (!await ConfirmDiscardUnsavedNewBeforeMenuAsync(preset))
            return;

        BeginRename(preset, isNew: false);
        StateHasChanged();
    }

    // ------------------------------------------------------------
    // JS 側の Sortable を破棄し、DotNetObjectReference を解放する
    // ------------------------------------------------------------
    public async ValueTask DisposeAsync()
    {
        // The Sortable instance is destroyed only if one was attached. A disconnected circuit or
        // any JS failure is ignored so disposal can finish.
        if (_sortableAttached)
        {
            try
            {
                await JS.InvokeVoidAsync("spreadItemTreeSortable.destroy", SortableKey);
            }
            catch (JSDisconnectedException) { }
            catch (Exception) { }
            _sortableAttached = false;
        }

        // The .NET reference that JS held for OnTreeChanged callbacks is released.
        _dotNetRef?.Dispose();
    }

    // ------------------------------------------------------------
    // Sortable.js ネストツリー
    // ------------------------------------------------------------
    private ElementReference _treeRoot;
    /// <summary>
    /// Created once, on the first Sortable attach, and reused for every later attach.
    /// </summary>
    private DotNetObjectReference<SpreadItemSettingDialog>? _dotNetRef;
    private bool _sortableAttached;
    /// <summary>
    /// Key passed to init and destroy to identify this dialog's Sortable instance.
    /// </summary>
    private const string SortableKey = "spread-item-tree";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The deferred load runs only on the first render, and only when the catalog was shown at
        // once, persistence is enabled and InitialData did not already supply the presets.
        if (firstRender && _instantCatalogShown && IsPersistenceEnabled && !_seededFromInitialData)
            await LoadUserPresetsAsync();

        // 編集可能なセットの表示中はドラッグ並べ替えを有効にする
        if (!_sortableAttached && !IsCurrentPresetReadOnly)
        {
            // The read-only standard preset gets no Sortable. A failed init leaves
            // _sortableAttached false, so every later render tries again.
            _dotNetRef ??= DotNetObjectReference.Create(this);
            try
            {
                await JS.InvokeVoidAsync("spreadItemTreeSortable.init", _dotNetRef, _treeRoot, SortableKey);
                _sortableAttached = true;
            }
            catch (JSDisconnectedException) { }
            catch (Exception) { }
        }

        // Runs after every render, because the rename input only exists once its row has rendered.
        await ApplyRenameInputEffectsAsync();
    }

    /// <summary>JS 側のドラッグ並べ替え結果を受け取り、ツリーを組み直す。</summary>
    [JSInvokable]
    public void OnTreeChanged(NodeOrder[] order)
    {
        // A reorder reported for the read-only standard preset is ignored.
        if (IsCurrentPresetReadOnly)
            return;

        // An order matching the current tree means nothing moved, so the preset is not marked
        // dirty.
        if (SpreadItemTreeReorder.OrderMatchesTree(_treeItems, order))
            return;

        // The rebuilt tree is a new list, so it is written back to the selected preset to keep
        // both in step.
        _treeItems = SpreadItemTreeReorder.RebuildTree(_treeItems, order);
        if (_selectedPreset is not null)
            _selectedPreset.Tree = _treeItems;
        _isDirty = true;
        // JS calls this outside the render context, so the re-render goes through InvokeAsync.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>Sortable を破棄する (次回描画後に OnAfterRenderAsync で再初期化される)。</summary>
    private async Task ReinitSortableAsync()
    {
        // Only the teardown happens here; OnAfterRenderAsync sees _sortableAttached false and
        // attaches again against the newly rendered tree.
        if (_sortableAttached)
        {
            try
            {
                await JS.InvokeVoidAsync("spreadItemTreeSortable.destroy", SortableKey);
            }
            catch (JSDisconnectedException) { }
            catch (Exception) { }
            _sortableAttached = false;
        }
    }

    // ------------------------------------------------------------
    // アイコン (SVG)
    // ------------------------------------------------------------
    private const string SearchIconSvg =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

    /// <summary>
    /// These constants hold the inner SVG markup for the dialog's icons and have no logic.
    /// </summary>
    private const string MoreIconSvg =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 10c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm12 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm-6 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>";

    private const string LockIconSvg =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>";

    private const string FolderIconSvg =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 4H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2h-8l-2-2z\"/>";

    private const string ItemIconSvg =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 3L5 6.99h3V14h2V6.99h3L9 3zm7 14.01V10h-2v7.01h-3L15 21l4-3.99h-3z\"/>";

    // ------------------------------------------------------------
    // 型
    // ------------------------------------------------------------
    public sealed class PresetItem
    {
        public bool IsStandard { get; init; }
        /// <summary>
        /// 0 for the standard preset and for presets not yet saved; the server assigns the value,
        /// which comes in through a reload.
        /// </summary>
        public int Seq { get; set; }
        /// <summary>
        /// A per-instance Id used to track which preset's rename input already has its filter
        /// attached.
        /// </summary>
        public string Id { get; init; } = Guid.NewGuid().ToString("N");
        public string Name { get; internal set; } = string.Empty;
        /// <summary>
        /// Set for the selected preset by OnTreeChanged after a reorder.
        /// </summary>
        public List<DisplayItemNode> Tree { get; set; } = [];
    }

    public sealed class DisplayItemNode
    {
        /// <summary>
        /// Clone copies the Id, so cloned trees share node Ids with their source, and drag reorders
        /// refer to nodes by these Ids.
        /// </summary>
        public string Id { get; init; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = string.Empty;
        public bool IsFolder { get; set; }
        public bool IsChecked { get; set; }
        public bool IsExpanded { get; set; } = true;
        public bool IsMoveAllowed { get; set; } = true;
        public bool IsSameParentOnly { get; set; } = true;
        public bool AllowChildrenMove { get; set; } = true;

        // 固定列 (チェック・移動とも変更不可)
        public bool IsStatic { get; set; }

        public List<DisplayItemNode> Children { get; set; } = [];

        /// <summary>
        /// A deep copy: every child is cloned recursively, so editing the copy never touches the
        /// source tree.
        /// </summary>
        public DisplayItemNode Clone() => new()
        {
            Id = Id,
            Name = Name,
            IsFolder = IsFolder,
            IsChecked = IsChecked,
            IsExpanded = IsExpanded,
            IsMoveAllowed = IsMoveAllowed,
            IsSameParentOnly = IsSameParentOnly,
            AllowChildrenMove = AllowChildrenMove,
            IsStatic = IsStatic,
            Children = Children.Select(c => c.Clone()).ToList()
        };

        // 固定列以外のチェックを配下ごと切り替える
        public void SetCheckedCascade(bool value)
        {
            // Static nodes keep their value, but the cascade still reaches their children.
            if (!IsStatic)
                IsChecked = value;
            foreach (var child in Children)
                child.SetCheckedCascade(value);
        }

        // フォルダは配下の状態から算出する (全て ON = true / 全て OFF = false / 混在 = null)
        public bool? GetCheckState()
        {
            // Leaves and empty folders report their own flag; only folders with children report a
            // state derived from them.
            if (!IsFolder || Children.Count == 0)
                return IsChecked;

            var allChecked = true;
            var allUnchecked = true;
            foreach (var child in Children)
            {
                // Example: children true and false give null; children true and a mixed subfolder
                // (null) also give null.
                var state = child.GetCheckState();
                if (state != true)
                    allChecked = false;
                if (state != false)
                    allUnchecked = false;
            }

            if (allChecked)
                return true;
            if (allUnchecked)
                return false;
            return null;
        }
    }

    public sealed class NodeOrder
    {
        /// <summary>
        /// Parent and node Ids of one tree entry, as reported by the JS reorder callback.
        /// </summary>
        public string? ParentId { get; set; }
        public string Id { get; set; } = string.Empty;
    }

    private sealed class RenameEditState
    {
        public PresetItem? Preset { get; private set; }
        public bool IsNew { get; private set; }
        public string Draft { get; set; } = string.Empty;
        public bool FocusPending { get; set; }
        public bool SelectPending { get; set; }

        /// <summary>
        /// Starting a rename requests both focus and select-all for the first render of the input.
        /// </summary>
        public void Begin(PresetItem preset, bool isNew, string draft)
        {
            Preset = preset;
            IsNew = isNew;
            Draft = draft;
            FocusPending = true;          // 行レンダー後に一度だけ input へフォーカス
            SelectPending = true;         // 初回フォーカス時のみ全選択 (継続中は全選択しない)
        }

        /// <summary>入力継続: 入力値を残したままフォーカスのみ要求する。</summary>
        public void RequestFocusOnly()
        {
            FocusPending = true;
            SelectPending = false;
        }

        /// <summary>
        /// Only the preset and IsNew are reset; the draft and pending flags stay until the next
        /// Begin or until ApplyRenameInputEffectsAsync consumes them.
        /// </summary>
        public void Clear()
        {
            Preset = null;
            IsNew = false;
        }
    }

    /// <summary>
    /// Tells CommitRename what ended the edit: Blur never commits a new preset, and Flush skips the
    /// duplicate-name toast.
    /// </summary>
    private enum RenameCommitTrigger
    {
        Enter = 0,
        Blur = 1,
        Flush = 2,
    }
}
