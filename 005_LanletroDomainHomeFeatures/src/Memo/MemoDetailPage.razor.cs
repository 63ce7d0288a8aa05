/*
 * Renders and runs a memo edit form inside a sub-window. It loads an existing memo, or builds a
 * blank one for a new entry, and keeps it in private edit fields that the form handlers change. It
 * compares those fields against a snapshot to warn about unsaved changes. Saving and deleting go
 * through the memo service or, for repeating memos, through the scope executor after the user
 * picks which occurrences to affect in a radio modal. After any successful save or delete it
 * notifies change listeners, publishes a snackbar event and closes the host window.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Lanletro.Domain.Home.Features.Memo.Components;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Dirty;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Services.Loading;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.SubWindows;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// メモ詳細（モーダル）。
/// 初期データはコンポーネント自身が非同期に取得する。
/// </summary>
[SubWindowMinSize(480, 360)]
[Route("/memo/edit/{MemoId:int}")]
public class MemoDetailPage : ComponentBase, IDisposable, ISubWindowCloseHandler, IDirtyAware
{
    /// <summary>
    /// The framework assigns injected services before OnInitializedAsync runs. The null!
    /// initialisers only quiet nullable warnings.
    /// </summary>
    [Inject]
    private IMemoService MemoService { get; set; } = null!;

    [Inject]
    private IMemoScopeExecutor ScopeExecutor { get; set; } = null!;

    [Inject]
    private IMemoChangeNotifier MemoChangeNotifier { get; set; } = null!;

    [Inject]
    private IGallenoListProvider GallenoListProvider { get; set; } = null!;

    [Inject]
    private ILogger<MemoDetailPage> Logger { get; set; } = null!;

    [Inject]
    private IUsageLog UsageLog { get; set; } = null!;

    /// <summary>
    /// Used to register this component as the window's close handler and to close the window after
    /// save, delete or cancel.
    /// </summary>
    [Inject]
    private ISubWindowService SubWindowService { get; set; } = null!;

    [Inject]
    private ILoadingService LoadingService { get; set; } = null!;

    [Inject]
    private IAppEventBus AppEventBus { get; set; } = null!;

    [Inject]
    private IMessageBoxService MsgBox { get; set; } = null!;

    [Inject]
    private INsModalService NsModal { get; set; } = null!;

    /// <summary>
    /// Registration is keyed on this instance plus WindowId, and Dispose undoes it with the same
    /// pair.
    /// </summary>
    [Inject]
    private IDirtyTrackerRegistry DirtyRegistry { get; set; } = null!;

    /// <summary>
    /// Used only when WindowId is Guid.Empty, to leave the directly addressed route.
    /// </summary>
    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Inject]
    private ISnackbarService Snackbar { get; set; } = null!;

    /// <summary>編集対象メモID（新規: 0 / 編集: 正値）。</summary>
    [Parameter]
    public int MemoId { get; set; }

    /// <summary>
    /// 親境界で生値を MemoId へ変換した値。
    /// 新規判定と保存判定をこのプロパティへ集約する（targetMemoId ID正規化）。
    /// </summary>
    private MemoId TargetMemoId => Lanletro.Shared.ValueObjects.MemoId.FromRaw(MemoId);

    /// <summary>開始日の初期値（月カレンダーの日付セルから新規登録する場合に使用）。</summary>
    [Parameter]
    public DateTime? StartDate { get; set; }

    /// <summary>
    /// Keys every sub-window and dirty-registry call. CloseHostWindow treats Guid.Empty as the page
    /// having been opened straight from its route.
    /// </summary>
    [CascadingParameter]
    private Guid WindowId { get; set; }

    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it is null until the first render.
    /// HandleSave skips the incomplete-date check while it is null.
    /// </summary>
    private NsDateValidationScope? _dateScope;
    /// <summary>
    /// Stays null until InitializeModelAsync finishes. BuildRenderTree shows the loading indicator
    /// instead of the form while it is null.
    /// </summary>
    private MemoEditModel? _model;
    /// <summary>
    /// Its first entry is always the personal-memo item. ResolveGallenoSelection may append one
    /// placeholder entry for a category code that is not in the list.
    /// </summary>
    private List<GallenoDto> _gallenoItems = new();
    /// <summary>
    /// Holds the factory options for the current base date. A "custom_result" entry may be inserted
    /// just before the "custom" entry, or at the end if there is no "custom" entry.
    /// </summary>
    private List<RepeatOption> _repeatOptions = new();
    /// <summary>
    /// These edit values are bound to the two date pickers and kept apart from _model's stored
    /// dates. HandleSave and the snapshot read these, not _model.StartDate or _model.EndDate.
    /// </summary>
    private DateTime? _startDate;
    private DateTime? _endDate;

    /// <summary>ページタイトル用の主軸日時。</summary>
    private DateTime? _headerDate;
    /// <summary>
    /// Holds the category that was saved; its Code.ToNumber() becomes the GallenoSeq sent to the
    /// service.
    /// </summary>
    private GallenoDto? _selectedGalleno;
    /// <summary>プレースホルダーとして追加した事業所のコード。</summary>
    private int? _selfAddedGallenoCode;
    /// <summary>
    /// Follows the dropdown as the user moves through it, even before a choice is committed. Save
    /// and change detection read this value.
    /// </summary>
    private RepeatOption? _selectedRepeat;
    /// <summary>
    /// Stays null for a new memo or a non-repeating memo until the custom dialog is confirmed.
    /// </summary>
    private MemoCustomRepeatSetting? _customRepeatSetting;
    /// <summary>
    /// Holds the plain day difference between end and start, so a same-day memo gives 0. Example:
    /// start on the 10th and end on the 12th gives 2, so moving the start to the 20th puts the end
    /// on the 22nd.
    /// </summary>
    private int? _editingDuration;
    /// <summary>
    /// Recorded once at the end of initialisation; HasChanges and the Is...Changed checks compare
    /// against it.
    /// </summary>
    private MemoEditSnapshot? _snapshot;
    /// <summary>
    /// Holds the last confirmed repeat choice, which is restored to _selectedRepeat when the custom
    /// dialog is cancelled.
    /// </summary>
    private RepeatOption? _committedRepeat;
    /// <summary>
    /// Re-entry guard, so a second commit of "custom" while the dialog is up does not open another
    /// one.
    /// </summary>
    private bool _customRepeatModalOpen;

    /// <summary>
    /// Reads the raw parameter. InitializeModelAsync instead loads only when TargetMemoId is
    /// greater than 0.
    /// </summary>
    private bool IsNewMemo => MemoId == 0;

    /// <summary>
    /// Gives false before a snapshot exists. The repeat choice is compared by its label, with a
    /// missing selection counting as an empty label.
    /// </summary>
    private bool IsRepeatPatternChanged() =>
        _snapshot?.IsRepeatPatternChanged(_selectedRepeat?.Label ?? "") ?? false;

    private bool IsDateChanged() =>
        _snapshot != null && _snapshot.IsDateChanged(_startDate, _endDate);

    private bool IsCategoryChanged() =>
        _snapshot != null && _snapshot.IsCategoryChanged(_selectedGalleno?.Code.ToNumber());

    /// <summary>
    /// _headerDate is set only in InitializeDisplayDates, so the title keeps the start date shown
    /// at load even after the user edits it.
    /// </summary>
    private string PageTitle
    {
        get
        {
            if (MemoId != 0)
            {
                return _headerDate.HasValue
                    ? $"メモ詳細（{_headerDate.Value:MM月dd日}）"
                    : "メモ詳細";
            }
            return "メモ詳細（新規登録）";
        }
    }

    /// <summary>非同期に初期化する。</summary>
    protected override async Task OnInitializedAsync() { await InitializeGallenoItemsAsync(); await InitializeModelAsync(TargetMemoId); InitializeDisplayDates(); InitializeRepeatOptions(); Logger.LogDebug("MemoDetail loaded: MemoId={MemoId}", MemoId); TakeSnapshot(); DirtyRegistry.Register(this, WindowId);
        // The steps on the line above run in a fixed order. The category list must exist before
        // the model resolves its category. The display dates and repeat options must be set before
        // TakeSnapshot records them. Registration comes last, so any close request compares
        // against the loaded state.
        SubWindowService.RegisterCloseHandler(WindowId, this);
    }

    /// <summary>
    /// Implements the sub-window close check. It returns true when nothing changed, otherwise the
    /// user's answer to the discard prompt. InvokeAsync runs both the check and the dialog on the
    /// component's dispatcher, whichever thread calls this method.
    /// </summary>
    public async Task<bool> CanCloseAsync()
    {
        var canClose = true;
        await InvokeAsync(async () =>
        {
            if (!HasChanges()) { canClose = true; return; }
            canClose = await MsgBoxPresets.ConfirmDiscardChanges(MsgBox);
        });
        return canClose;
    }

    /// <summary>
    /// Undoes both registrations made at the end of OnInitializedAsync.
    /// </summary>
    public void Dispose()
    {
        SubWindowService.UnregisterCloseHandler(WindowId);
        DirtyRegistry.Unregister(this, WindowId);
    }

    // =========================================================================
    // 初期化
    // =========================================================================

    /// <summary>
    /// 事業所プルダウンの選択肢を初期化する（先頭は個人メモ）。
    /// </summary>
    private async Task InitializeGallenoItemsAsync()
    {
        // The provider's entries follow the personal-memo item in their original order.
        var gallenoList = await GallenoListProvider.GetGallenoListAsync();
        // Personal memo is always the first item, and a null category selects it in
        // ResolveGallenoSelection.
        _gallenoItems = new List<GallenoDto>(1 + gallenoList.Count)
        {
            new(GallenoSeq.Unset, GallenoCode.Empty, "個人メモ")
        };
        _gallenoItems.AddRange(gallenoList);
    }

    /// <summary>メモ詳細データを取得してフォームモデルに変換する。</summary>
    private async Task InitializeModelAsync(MemoId memoId)
    {
        // A positive ID loads from the service. Zero (and any non-positive value) builds a blank
        // model dated StartDate or today.
        if ((int)memoId > 0)
        {
            // The property pattern below tolerates a null result, so a missing memo simply skips
            // restoring the custom setting.
            _model = await MemoService.GetMemoDetailAsync(memoId);
            // 既存メモ編集時の繰り返し設定をカスタム入力欄へ復元する（6.7.17 要件2）。
            if (_model is { IsRepeat: true })
            {
                // The dialog can then open with the stored rule for editing instead of a blank
                // setting.
                _customRepeatSetting = MemoCustomRepeatSettingBuilder.Build(_model);
            }
        }
        else
        {
            // A new memo is one day long: end equals start.
            var startDate = StartDate ?? DateTime.Today;
            _model = new MemoEditModel
            {
                MemoId = Lanletro.Shared.ValueObjects.MemoId.Unset,
                Category = "個人メモ",
                Title = "",
                Body = "",
                StartDate = startDate,
                EndDate = startDate,
                IsRepeat = false,
                RepeatDescription = "",
            };
        }
        // This must run after InitializeGallenoItemsAsync, because it searches _gallenoItems and may
        // append a placeholder to it.
        _selectedGalleno = ResolveGallenoSelection(_model?.GallenoSeq);
    }

    /// <summary>モデルから表示用の日付フィールドを初期化する。</summary>
    private void InitializeDisplayDates()
    {
        // By default the form shows the stored series dates unchanged.
        _startDate = _model?.StartDate;
        _endDate = _model?.EndDate;
        // When a repeating memo is opened from a given date, the form shows that occurrence and
        // keeps the stored length. Example: if MemoDuration.Calculate gives 3 for a memo stored on
        // the 1st–3rd, opening it from the 15th shows the 15th–17th.
        if (_model?.IsRepeat == true && StartDate.HasValue)
        {
            int duration = MemoDuration.Calculate(_model.StartDate, _model.EndDate);
            _startDate = StartDate.Value;
            _endDate = StartDate.Value.AddDays(duration - 1);
        }
        // Example: 15th–17th gives an _editingDuration of 2, which is the offset
        // OnStartDateChanged adds to a new start.
        if (_startDate.HasValue && _endDate.HasValue)
        {
            _editingDuration = (_endDate.Value - _startDate.Value).Days;
        }
        // Fixed here and not updated by later edits; PageTitle reads it.
        _headerDate = _startDate;
    }

    /// <summary>開始日から繰り返し選択肢を初期化する。</summary>
    private void InitializeRepeatOptions()
    {
        // Options are built from the stored series start, not from the occurrence shown in the
        // pickers.
        var baseDate = _model?.StartDate ?? DateTime.Today;
        _repeatOptions = RepeatOptionFactory.Create(baseDate).ToList();
        // A saved repeat description that matches a factory label selects that option. Otherwise a
        // "custom_result" entry carrying the saved text is inserted before "custom" (or at the
        // end) and selected.
        if (_model?.IsRepeat == true && !string.IsNullOrEmpty(_model.RepeatDescription))
        {
            var match = _repeatOptions.FirstOrDefault(o =>
                o.Label == _model.RepeatDescription);
            if (match != null)
            {
                _selectedRepeat = match;
            }
            else
            {
                var customResult = new RepeatOption("custom_result", _model.RepeatDescription);
                int customIndex = _repeatOptions.FindIndex(o => o.Key == "custom");
                _repeatOptions.Insert(customIndex >= 0 ? customIndex : _repeatOptions.Count, customResult);
                _selectedRepeat = customResult;
            }
        }
        else
        {
            // Non-repeating memos start on the first option, and the snapshot records that label
            // as unchanged.
            _selectedRepeat = _repeatOptions.FirstOrDefault();
        }
        // Start with committed equal to selected, so a cancelled custom dialog has a value to fall
        // back to.
        _committedRepeat = _selectedRepeat;
    }

    /// <summary>変更検出用スナップショットを記録する。</summary>
    private void TakeSnapshot()
    {
        // Records the same six values, with the same null defaults, that HasChanges later
        // compares.
        _snapshot = MemoEditSnapshot.Take(
            _model?.Title ?? "",
            _model?.Body ?? "",
            _startDate,
            _endDate,
            _selectedGalleno?.Code.ToNumber(),
            _selectedRepeat?.Label ?? ""
        );
    }

    // =========================================================================
    // 保存・削除・キャンセル
    // =========================================================================

    private async Task HandleSave()
    {
        // Nothing can be saved while the model is still loading.
        if (_model == null)
        {
            return;
        }

        // A picker holding partly typed text blocks saving with a snackbar, before any other
        // check.
        var scopeInspector = _dateScope;
        if (scopeInspector != null && await scopeInspector.HasIncompleteAsync())
        {
            SnackbarPresets.ErrorInputInvalid(Snackbar);
            return;
        }

        // Dates are reduced to midnight with Unspecified kind. A missing end falls back to the
        // start, and a missing start falls back to today.
        var startDate = DateTime.SpecifyKind((_startDate ?? DateTime.Today).Date, DateTimeKind.Unspecified);
        var endDate = DateTime.SpecifyKind((_endDate ?? startDate).Date, DateTimeKind.Unspecified);

        // A validation failure has already shown a warning box, so this only stops here.
        if (!await ValidateInputAsync(startDate, endDate))
        {
            return;
        }

        // The service receives a start and a length, not an end date.
        var duration = MemoDuration.Calculate(startDate, endDate);

        // MemoDTB.GallenoSeqの型がintのため、GallenoDto.Codeのnull化も対応
        var gallenoSeq = _selectedGalleno?.Code.ToNumber();

        // A scope is asked for only when editing a repeating memo. Cancelling that dialog ends the
        // save with nothing written; otherwise null sends the code to the create or plain-update
        // branch.
        MemoUpdateScopeType? updateScope = null;
        if (!IsNewMemo && _model.IsRepeat)
        {
            updateScope = await ResolveUpdateScopeAsync();
            if (updateScope == null)
            {
                return;
            }
        }

        // The save confirmation comes after the scope choice, so cancelling either one writes
        // nothing.
        if (!await MsgBoxPresets.ConfirmSave(MsgBox))
        {
            return;
        }

        // The catch hides the loader before returning. A successful path hides it below, so the
        // indicator is cleared either way.
        LoadingService.Show("保存中...");
        try
        {
            if (IsNewMemo)
            {
                // A blank or whitespace-only body is sent as null. The repeat rule is built from
                // the current selection, the custom setting and the saved start.
                await MemoService.CreateMemoAsync(new CreateMemoRequest
                {
                    GallenoSeq = gallenoSeq,
                    StartDate = startDate,
                    Duration = duration,
                    Title = _model.Title,
                    Body = string.IsNullOrWhiteSpace(_model.Body) ? null : _model.Body,
                    RepeatRule = RepeatRuleBuilder.Build(_selectedRepeat, _customRepeatSetting, startDate),
                });
            }
            else if (updateScope != null)
            {
                // The occurrence being edited is the date the page was opened for, or the series
                // start when no date was given.
                var rawNewDate = StartDate ?? _model.StartDate;
                var newOccurrenceDate = DateTime.SpecifyKind(rawNewDate.Date, DateTimeKind.Unspecified);
                // The series anchor is moved by the same number of days the user moved this
                // occurrence; see CalculateNewSeriesAnchor.
                var originalOccurrenceDate = CalculateNewSeriesAnchor(
                    _model.StartDate,
                    newOccurrenceDate,
                    startDate);

                // All edited values go to the executor together with the chosen scope, and it
                // decides which records to change.
                await ScopeExecutor.ExecuteUpdateAsync(
                    updateScope.Value,
                    _model.MemoId,
                    _model.IsRepeat,
                    newOccurrenceDate,
                    originalOccurrenceDate,
                    startDate,
                    duration,
                    gallenoSeq,
                    _model.Title,
                    _model.Body,
                    _selectedRepeat,
                    _customRepeatSetting);
            }
            else
            {
                // Reached for existing non-repeating memos. Fields are updated first, then the
                // repeat rule is sent only when the builder returns one, which lets a single memo
                // become repeating.
                await MemoService.UpdateMemoAsync(_model.MemoId, new UpdateMemoRequest
                {
                    GallenoSeq = gallenoSeq,
                    StartDate = startDate,
                    Duration = duration,
                    Title = _model.Title,
                    Body = string.IsNullOrWhiteSpace(_model.Body) ? null : _model.Body,
                });
                var updatedRule = RepeatRuleBuilder.Build(_selectedRepeat, _customRepeatSetting, startDate);
                if (updatedRule != null)
                {
                    await MemoService.UpdateRepeatRuleAsync(_model.MemoId, updatedRule);
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are logged with the ID and shown in an error box, and the window stays open
            // so the edits are not lost.
            LoadingService.Hide();
            Logger.LogError(ex, "メモ保存エラー MemoId={MemoId}", _model?.MemoId);
            await MsgBox.Error(MsgText.SaveFailedFor("メモ"), "エラー");
            return;
        }
        LoadingService.Hide();

        // The usage entry records the scope name, with All used for updates that had no scope
        // dialog.
        if (IsNewMemo)
        {
            UsageLog.MemoAction(MemoActionKind.Save, HomeFeatureSource.Memo, MemoSaveKind.New);
        }
        else
        {
            UsageLog.MemoAction(
                MemoActionKind.Save,
                HomeFeatureSource.Memo,
                MemoSaveKind.Update,
                (updateScope ?? MemoUpdateScopeType.All).ToString());
        }
        // Listeners are told of the change before the window closes, and the success message goes
        // out as an app event.
        MemoChangeNotifier.NotifyChanged();
        var message = IsNewMemo ? "メモを作成しました" : "メモを更新しました";
        AppEventBus.Publish(new ShowSnackBarEvent(message));
        CloseHostWindow();
    }

    /// <summary>
    /// 以降の予定用の新系列の基準日を計算する.
    /// </summary>
    private static DateTime CalculateNewSeriesAnchor(
        DateTime originalAnchor,
        DateTime occurrenceDate,
        DateTime newStartDate)
    {
        // If the new start falls before the stored anchor, the new start itself becomes the
        // anchor. Example: anchor Jan 1 and new start Dec 28 returns Dec 28.
        if (IsNewStartBeforeOriginalAnchor(newStartDate, originalAnchor))
        {
            return DateTime.SpecifyKind(newStartDate.Date, DateTimeKind.Unspecified);
        }

        // Otherwise the anchor moves by the same offset as the occurrence. Example: anchor the
        // 1st, occurrence the 10th, new start the 12th gives an offset of 2 and an anchor on the
        // 3rd. A move to an earlier day gives a negative offset.
        var offsetDays = (newStartDate - occurrenceDate).Days;
        return DateTime.SpecifyKind(originalAnchor.Date.AddDays(offsetDays), DateTimeKind.Unspecified);
    }

    /// <summary>
    /// 新しい開始日が元の基準日より前かを判定する.
    /// </summary>
    private static bool IsNewStartBeforeOriginalAnchor(DateTime? newStartDate, DateTime originalAnchor) =>
        newStartDate.HasValue && newStartDate.Value.Date < originalAnchor.Date;

    /// <summary>更新対象スコープを解決する。キャンセル時は null。</summary>
    private async Task<MemoUpdateScopeType?> ResolveUpdateScopeAsync()
    {
        // A non-repeating memo needs no dialog and affects everything.
        if (!_model!.IsRepeat)
        {
            return MemoUpdateScopeType.All;
        }

        // Which occurrence counts as first depends on the opened date (StartDate), not on the
        // edited start date.
        var isTargetOccurrenceFirst = _model!.IsFirstOccurrence(StartDate);
        // Compares the edited start with the stored series start to decide whether the resolver
        // should mention the anchor moving earlier.
        var shouldShowAnchorShiftMessage = IsNewStartBeforeOriginalAnchor(
            _startDate,
            _model.StartDate);
        // The resolver picks the description text, which scopes may be offered and which one is
        // preselected, from these five flags.
        var scopePresentation = MemoUpdateScopeResolver.Resolve(
            IsRepeatPatternChanged(),
            IsDateChanged(),
            IsCategoryChanged(),
            isTargetOccurrenceFirst,
            shouldShowAnchorShiftMessage);

        // Only the scopes the resolver allows become radio items.
        var result = await NsModal.ShowRadioAsync(
            new NsModalOptions
            {
                Title = "更新する予定の選択",
                Icon = IconKey.DateRange,
                Width = "78vw",
                Buttons = NsModalButtons.OkCancel,
                ConfirmText = "保存",
                ConfirmButtonWidth = "5rem",
            },
            scopePresentation.Description,
            scopePresentation.AllowedScopes.Select(ToUpdateScopeItem),
            scopePresentation.DefaultScope);

        // Ok returns the chosen scope. Any other result counts as cancel and returns null.
        return result.Result == NsModalResult.Ok ? result.SelectedValue : null;
    }

    /// <summary>
    /// Maps each scope to its radio label. Any value outside the three known scopes throws.
    /// </summary>
    private static NsModalRadioItem<MemoUpdateScopeType> ToUpdateScopeItem(MemoUpdateScopeType scope) => scope switch
    {
        MemoUpdateScopeType.Single => new NsModalRadioItem<MemoUpdateScopeType>(scope, "この予定のみ"),
        MemoUpdateScopeType.Future => new NsModalRadioItem<MemoUpdateScopeType>(scope, "以降の予定（この日以降をすべて更新）"),
        MemoUpdateScopeType.All => new NsModalRadioItem<MemoUpdateScopeType>(scope, "すべての予定"),
        _ => throw new ArgumentOutOfRangeException(nameof(scope), scope, null),
    };

    private async Task HandleDelete()
    {
        // A memo that was never saved has no ID to delete. The delete button is likewise rendered
        // only for positive IDs.
        if (_model == null || _model.MemoId.IsUnset())
        {
            return;
        }

        try
        {
            // The dialogs are inside the try as well, so a failure in them also reaches the error
            // box.
            var deleteScope = await ResolveDeleteScopeAsync();
            if (deleteScope == null)
            {
                return;
            }

            if (!await MsgBox.Confirm(MsgText.ConfirmDelete("メモ"), "削除確認", new MessageBoxOptions { MaxWidth = MudBlazor.MaxWidth.Medium }))
            {
                return;
            }

            LoadingService.Show("削除中...");
            // The occurrence date sent is the opened date, or the series start, as a midnight
            // Unspecified value.
            await ScopeExecutor.ExecuteDeleteAsync(
                deleteScope.Value,
                _model.MemoId,
                DateTime.SpecifyKind((StartDate ?? _model.StartDate).Date, DateTimeKind.Unspecified));
            UsageLog.MemoAction(MemoActionKind.Delete, HomeFeatureSource.Memo, scope: deleteScope.Value.ToString());
        }
        catch (Exception ex)
        {
            LoadingService.Hide();
            Logger.LogError(ex, "メモ削除エラー MemoId={MemoId}", _model?.MemoId);
            await MsgBox.Error(MsgText.DeleteFailedFor("メモ"), "エラー");
            return;
        }
        // Reached only on success; the catch hides the loader itself.
        LoadingService.Hide();

        MemoChangeNotifier.NotifyChanged();
        AppEventBus.Publish(new ShowSnackBarEvent("メモを削除しました"));
        CloseHostWindow();
    }

    /// <summary>削除範囲を解決する。キャンセル時は null。</summary>
    private async Task<MemoDeleteScopeType?> ResolveDeleteScopeAsync()
    {
        // A non-repeating memo deletes everything without asking for a scope.
        if (_model != null && !_model.IsRepeat)
        {
            return MemoDeleteScopeType.All;
        }

        // The first occurrence is offered no "Future" choice, since that choice would cover the
        // whole series.
        var items = GetDeleteScopeItems(_model!.IsFirstOccurrence(StartDate));

        var result = await NsModal.ShowRadioAsync(
            new NsModalOptions
            {
                Title = "削除する予定の選択",
                Icon = IconKey.DateRange,
                Width = "78vw",
                Buttons = NsModalButtons.OkCancel,
                ConfirmText = "削除",
                ConfirmButtonWidth = "5rem",
            },
            "繰り返しメモです。どの予定を削除しますか？",
            items,
            MemoDeleteScopeType.Single);

        return result.Result == NsModalResult.Ok ? result.SelectedValue : null;
    }

    private static NsModalRadioItem<MemoDeleteScopeType>[] GetDeleteScopeItems(bool firstOccurrence)
    {
        // Two choices are offered for the first occurrence.
        if (firstOccurrence)
        {
            return
            [
                new NsModalRadioItem<MemoDeleteScopeType>(MemoDeleteScopeType.Single, "この予定のみ"),
                new NsModalRadioItem<MemoDeleteScopeType>(MemoDeleteScopeType.All, "すべての予定"),
            ];
        }

        // Three choices are offered for any other occurrence.
        return
        [
            new NsModalRadioItem<MemoDeleteScopeType>(MemoDeleteScopeType.Single, "この予定のみ"),
            new NsModalRadioItem<MemoDeleteScopeType>(MemoDeleteScopeType.Future, "以降の予定（この日以降をすべて削除）"),
            new NsModalRadioItem<MemoDeleteScopeType>(MemoDeleteScopeType.All, "すべての予定"),
        ];
    }

    private async Task HandleCancel()
    {
        // Closes at once when nothing changed. Otherwise the window stays open unless the user
        // confirms discarding.
        if (HasChanges())
        {
            if (!await MsgBoxPresets.ConfirmDiscardChanges(MsgBox))
            {
                return;
            }
        }
        CloseHostWindow();
    }

    /// <summary>
    /// サブウインドウを閉じる（WindowId = Empty は /memo/edit/{MemoId:int} 直アドレス起動）.
    /// </summary>
    private void CloseHostWindow()
    {
        // CloseWindow is always called first. A directly addressed page is then sent to /home as
        // well.
        SubWindowService.CloseWindow(WindowId);
        if (WindowId == Guid.Empty)
        {
            // Navigates without a forced reload and without replacing the history entry.
            NavigationManager.NavigateTo("/home", false, false);
        }
    }

    // =========================================================================
    // 繰り返し設定変更
    // =========================================================================

    /// <summary>モーダルを開かずに値だけ反映する（キャンセル保持のため）。</summary>
    private void OnRepeatChanged(RepeatOption selected)
    {
        // モーダルを開かずプルダウンの表示だけ切り替え、処理を抜ける。
        _selectedRepeat = selected;
    }

    /// <summary>選択確定時。カスタムならモーダルを開いて _committedRepeat を更新する。</summary>
    private async Task OnRepeatCommitted(RepeatOption committed)
    {
        // Any commit other than "custom" is accepted at once, including null, which clears the
        // committed value.
        if (committed?.Key != "custom")
        {
            _committedRepeat = committed;
            return;
        }

        // Committing "custom" leaves _committedRepeat unchanged until the dialog returns Ok.
        await ShowModalForCustomRepeatSetting();
    }

    /// <summary>カスタム設定モーダルを開く（多重起動を防ぐ）。</summary>
    private async Task ShowModalForCustomRepeatSetting()
    {
        // Returns at once while a dialog from an earlier commit is still open.
        if (_customRepeatModalOpen)
        {
            return;
        }

        _customRepeatModalOpen = true;
        try
        {
            await ShowModalForCustomRepeatSettingCore();
        }
        finally
        {
            // The flag is reset even when the dialog throws, so the next commit of "custom" can
            // open it again.
            _customRepeatModalOpen = false;
        }
    }

    /// <summary>カスタム設定モーダルを表示する。
    /// キャンセル時は _selectedRepeat のみ戻し _committedRepeat は保持する。</summary>
    private async Task ShowModalForCustomRepeatSettingCore()
    {
        // Captured before the await, so a cancel restores the value that was confirmed when the
        // dialog opened.
        var committedRepeat = _committedRepeat;

        // The same guard object is handed to the dialog as "Guard" and checked by OnConfirmGuard
        // below.
        var dateGuard = new MemoCustomRepeatSettingDialog.DateGuard();

        var options = new NsModalOptions
        {
            Title = "カスタム設定",
            Icon = IconKey.Edit,
            Width = "75vw",
            Buttons = NsModalButtons.OkCancel,
            ConfirmText = "設定",
            ConfirmButtonWidth = "5rem",
            OnConfirmGuard = async () =>
            {
                // Incomplete dates in the dialog show a snackbar and answer false, refusing the
                // confirm.
                if (await dateGuard.HasIncompleteAsync())
                {
                    SnackbarPresets.ErrorInputInvalid(Snackbar);
                    return false;
                }
                return true;
            },
        };

        // The dialog edits a copy, so cancelling leaves _customRepeatSetting untouched.
        var editingSetting = CloneCustomRepeatSetting();

        // Parameters are passed by name; BaseDate falls back from the edited start to the stored
        // start to today.
        var result = await NsModal.ShowAsync<MemoCustomRepeatSettingDialog>(
            options,
            new Dictionary<string, object?>
            {
                ["Setting"] = editingSetting,
                ["BaseDate"] = _startDate ?? _model?.StartDate ?? DateTime.Today,
                ["Guard"] = dateGuard,
            });

        // On Ok the copy becomes the live setting and the dropdown is rebuilt around it.
        if (result == NsModalResult.Ok)
        {
            _customRepeatSetting = editingSetting;
            var baseDate = _startDate ?? _model?.StartDate ?? DateTime.Today;
            // A setting that equals one of the standard templates selects that template instead of
            // a custom entry.
            var existing = RepeatOptionFactory.FindMatchingTemplate(
                _repeatOptions, _customRepeatSetting, baseDate);

            // Any earlier custom entry is removed first, so the list does not keep stale custom
            // labels.
            int customResultIndex = _repeatOptions.FindIndex(o => o.Key == "custom_result");
            if (customResultIndex >= 0)
            {
                _repeatOptions.RemoveAt(customResultIndex);
            }

            if (existing != null)
            {
                _selectedRepeat = existing;
            }
            else
            {
                // An empty description falls back to a generic "custom setting" label.
                string description = _customRepeatSetting.GetDescription();
                string label = string.IsNullOrEmpty(description) ? "カスタム設定" : description!;
                var newOption = new RepeatOption("custom_result", label);
                // The new entry goes just before "custom", matching InitializeRepeatOptions.
                int customIndex = _repeatOptions.FindIndex(o => o.Key == "custom");
                _repeatOptions.Insert(customIndex >= 0 ? customIndex : _repeatOptions.Count, newOption);
                _selectedRepeat = newOption;
            }

            // The confirmed choice becomes the new fallback for later cancels.
            _committedRepeat = _selectedRepeat;
        }
        else
        {
            // キャンセル確定時はプルダウン表示のみ戻し、_committedRepeat は保持する。
            _selectedRepeat = committedRepeat;
        }
    }

    /// <summary>
    /// A null value selects the first item, the personal memo. Otherwise the item whose
    /// Code.ToNumber() equals the value is chosen.
    /// </summary>
    private GallenoDto? ResolveGallenoSelection(int? gallenoSeq)
    {
        if (!gallenoSeq.HasValue)
        {
            return _gallenoItems.FirstOrDefault();
        }

        var match = _gallenoItems.FirstOrDefault(j => j.Code.ToNumber() == gallenoSeq);
        if (match != null)
        {
            return match;
        }

        // galleno_mstに存在しない（削除等）ためプレースホルダーとして追加する
        var placeholder = new GallenoDto(GallenoSeq.Unset, GallenoCode.FromRaw(gallenoSeq.Value.ToString()), "不明な事業所");
        // An unknown code gets a placeholder, so the stored category still shows and is saved
        // unchanged unless the user picks another.
        _gallenoItems.Add(placeholder);
        // This is remembered so that OnGallenoChanged can remove the placeholder once something else
        // is chosen.
        _selfAddedGallenoCode = gallenoSeq;

        // The placeholder's code converts back to the same number, so save and snapshot see the
        // original value.
        return placeholder;
    }

    // =========================================================================
    // イベントハンドラ（フォーム連動）
    // =========================================================================

    /// <summary>開始日変更時。期間を保って終了日を連動させる。</summary>
    private void OnStartDateChanged(DateTime? value)
    {
        // The end date follows the start only when a length is known; a cleared start leaves the
        // end as it was.
        _startDate = value;
        if (value.HasValue && _editingDuration.HasValue)
        {
            // Example: an _editingDuration of 2 and a new start on the 20th gives an end on the
            // 22nd.
            _endDate = value.Value.AddDays(_editingDuration.Value);
        }
        // 新規登録時もカスタム繰り返し設定モーダルの初期日付は「日付ボタン入力欄の開始日」を
        // 参照するため（6.7.10 S4・6.7.16.4）、新基準日で繰り返し選択肢ラベルを再構築する。
        // 編集モードはリロード時の UI 動的構築規則（InitializeRepeatOptions / 6.7.12 4章）が
        // 保存値基準のため除外する。
        if (IsNewMemo)
        {
            // Only new memos rebuild their labels from the edited start; edited memos keep the
            // options built from their stored start.
            RebuildRepeatOptionsForDate(_startDate ?? _model?.StartDate ?? DateTime.Today);
        }
    }

    /// <summary>基準日に応じて繰り返し選択肢ラベルを再構築する。</summary>
    private void RebuildRepeatOptionsForDate(DateTime baseDate)
    {
        // The factory creates new option instances, so the old choices are held here and matched
        // again by Key.
        var previousSelected = _selectedRepeat;
        var previousCommitted = _committedRepeat;

        // The list is rebuilt from the new date so that the labels match it.
        var rebuilt = RepeatOptionFactory.Create(baseDate).ToList();

        // カスタム設定確定後の動的項目（custom_result）が存在する場合は再構築後も維持する
        // （InitializeRepeatOptions の custom_result 挿入規則と同方針）。
        var customResultItem = _repeatOptions.FirstOrDefault(o => o.Key == "custom_result");
        // An existing custom entry is carried over in the same slot before "custom", since the
        // factory does not produce it.
        if (customResultItem != null)
        {
            int customIndex = rebuilt.FindIndex(o => o.Key == "custom");
            rebuilt.Insert(customIndex >= 0 ? customIndex : rebuilt.Count, customResultItem);
        }

        // The new list replaces the old one before the choices are matched against it.
        _repeatOptions = rebuilt;

        if (previousSelected != null)
        {
            // A key that is gone falls back to the first option.
            _selectedRepeat = _repeatOptions.FirstOrDefault(o => o.Key == previousSelected.Key)
                ?? _repeatOptions.FirstOrDefault();
        }
        if (previousCommitted != null)
        {
            // The committed choice is matched the same way, so a later cancel restores an option
            // that is still in the list.
            _committedRepeat = _repeatOptions.FirstOrDefault(o => o.Key == previousCommitted.Key)
                ?? _repeatOptions.FirstOrDefault();
        }
    }

    /// <summary>終了日変更時。期間を再計算する。</summary>
    private void OnEndDateChanged(DateTime? value)
    {
        _endDate = value;
        if (_startDate.HasValue && value.HasValue)
        {
            // The length is updated only when both dates are set, so clearing either keeps the
            // last known length.
            _editingDuration = (value.Value - _startDate.Value).Days;
        }
    }

    /// <summary>事業所プルダウンの変更時（placeholder解除含む）。</summary>
    private void OnGallenoChanged(GallenoDto newValue)
    {
        _selectedGalleno = newValue;
        // Picking anything other than the placeholder removes it from the list. After that the
        // unknown code can no longer be chosen again.
        if (_selfAddedGallenoCode.HasValue && newValue?.Code.ToNumber() != _selfAddedGallenoCode.Value)
        {
            _gallenoItems.RemoveAll(j => j.Code.ToNumber() == _selfAddedGallenoCode.Value);
            _selfAddedGallenoCode = null;
        }
    }

    /// <summary>
    /// Runs when the body textarea gains focus.
    /// </summary>
    private Task OnBodyFocus() => CellFocusHelper.ApplyAsync(JS, ImeMode.Off);

    /// <summary>
    /// Items with a code show "code name"; items without one show only the name.
    /// </summary>
    private static string GetGallenoLabel(GallenoDto x) =>
            x.Code.HasValue() ? $"{x.Code} {x.Name}" : x.Name;

    // =========================================================================
    // 検証
    // =========================================================================

    /// <summary>カスタム設定のクローンを作成する（5-16 編集キャンセル緩和用）。</summary>
    private MemoCustomRepeatSetting CloneCustomRepeatSetting()
    {
        // With no setting yet, the dialog starts from a default instance.
        if (_customRepeatSetting == null)
        {
            return new MemoCustomRepeatSetting();
        }

        // SelectedDays is an array, so it is cloned so that dialog edits do not change the live
        // setting; the other fields are copied by assignment.
        return new MemoCustomRepeatSetting
        {
            Frequency = _customRepeatSetting.Frequency,
            Interval = _customRepeatSetting.Interval,
            SelectedDays = (bool[])_customRepeatSetting.SelectedDays.Clone(),
            MonthlyOptionKey = _customRepeatSetting.MonthlyOptionKey,
            MonthlyOptionLabel = _customRepeatSetting.MonthlyOptionLabel,
            EndType = _customRepeatSetting.EndType,
            EndDate = _customRepeatSetting.EndDate,
        };
    }

    /// <summary>入力検証を行い、エラー時は警告メッセージを表示する。</summary>
    private async Task<bool> ValidateInputAsync(DateTime startDate, DateTime endDate)
    {
        // The caller has already checked that _model is set. Errors are shown as a warning box,
        // and the result tells the caller whether to go on.
        var result = MemoInputValidator.Validate(_model!.Title, _model.Body, startDate, endDate);
        if (!result.IsValid)
        {
            await MsgBox.Warning(result.ErrorMessage, "入力エラー");
        }
        return result.IsValid;
    }

    // =========================================================================
    // ヘルパー
    // =========================================================================

    /// <summary>変更検出用スナップショットと比較する。タイトル・本文・日付・事業所・繰り返し設定が対象。</summary>
    public bool HasUnsavedChanges => HasChanges();

    private bool HasChanges()
    {
        // Before initialisation finishes there is nothing to compare, so closing during load is
        // never blocked.
        if (_snapshot == null)
        {
            return false;
        }

        // Compares the same six values, with the same null defaults, that TakeSnapshot recorded.
        return _snapshot.HasChanges(
            _model?.Title ?? "",
            _model?.Body ?? "",
            _startDate,
            _endDate,
            _selectedGalleno?.Code.ToNumber(),
            _selectedRepeat?.Label ?? ""
        );
    }

    // =========================================================================
    // 画面構成
    // =========================================================================

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The render tree is built by hand. Sequence numbers are fixed literals that must stay
        // unique and unchanged for diffing. The whole page sits inside the date validation scope
        // that HandleSave checks.
        builder.OpenComponent<NsDateValidationScope>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "memo-detail-page");

            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "memo-sticky-header");
            content.OpenComponent<NsPageHeader>(6);
            content.AddComponentParameter(7, "Title", PageTitle);
            content.AddComponentParameter(8, "Icon", IconKey.DateRange);
            content.CloseComponent();
            content.CloseElement();

            content.OpenElement(9, "div");
            content.AddAttribute(10, "class", "memo-detail");
            // While the model is loading, a loading indicator replaces the form and its buttons.
            if (_model != null)
            {
                content.OpenElement(11, "div");
                content.AddAttribute(12, "class", "detail-panel");

                // カテゴリー
                content.OpenElement(13, "div");
                content.AddAttribute(14, "class", "field-group");
                // Category dropdown: changes go through OnGallenoChanged so the placeholder can be
                // removed.
                content.OpenComponent<NsDropDown<GallenoDto>>(15);
                content.AddComponentParameter(16, "Value", _selectedGalleno);
                content.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<GallenoDto>(this, OnGallenoChanged));
                content.AddComponentParameter(18, "Items", (IEnumerable<GallenoDto>)_gallenoItems);
                content.AddComponentParameter(19, "ToLabel", (Func<GallenoDto, string>)GetGallenoLabel);
                content.AddComponentParameter(20, "Label", "カテゴリーを選択");
                content.AddComponentParameter(21, "AutoWidth", true);
                content.CloseComponent();
                content.CloseElement();

                // タイトル
                content.OpenElement(22, "div");
                content.AddAttribute(23, "class", "field-group");
                content.OpenComponent<NsTextBox>(24);
                content.AddComponentParameter(25, "Label", "タイトル");
                // Titles are capped at 50 characters at input time.
                content.AddComponentParameter(26, "MaxLength", 50);
                content.AddComponentParameter(27, "Highlight", true);
                content.AddComponentParameter(28, "Width", "100%");
                content.AddComponentParameter(29, "ImeMode", ImeMode.Off);
                content.AddComponentParameter(30, "TestId", "memo-title");
                content.AddComponentParameter(31, "Value", _model.Title);
                // Title edits are written straight into the model; the snapshot still holds the
                // loaded value for comparison.
                content.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _model!.Title = value; }));
                content.CloseComponent();
                content.CloseElement();

                // 日程
                content.OpenElement(33, "div");
                content.AddAttribute(34, "class", "field-group tight-top");
                content.OpenElement(35, "label");
                content.AddAttribute(36, "class", "field-label");
                content.AddContent(37, "日程");
                content.CloseElement();
                content.OpenElement(38, "div");
                content.AddAttribute(39, "class", "date-range");
                content.OpenComponent<NsDate>(40);
                content.AddComponentParameter(41, "Value", _startDate);
                // Start changes go through OnStartDateChanged so the end date and, for new memos,
                // the repeat labels follow.
                content.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, OnStartDateChanged));
                content.AddComponentParameter(43, "Label", "開始日");
                content.AddComponentParameter(44, "ShowJapaneseToggle", false);
                content.CloseComponent();
                content.OpenElement(45, "span");
                content.AddAttribute(46, "class", "date-separator");
                content.AddContent(47, "～");
                content.CloseElement();
                content.OpenComponent<NsDate>(48);
                content.AddComponentParameter(49, "Value", _endDate);
                content.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, OnEndDateChanged));
                content.AddComponentParameter(51, "Label", "終了日");
                content.AddComponentParameter(52, "ShowJapaneseToggle", false);
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();

                // 繰返し設定
                content.OpenElement(53, "div");
                content.AddAttribute(54, "class", "field-group repeat-field-group");
                content.OpenComponent<NsDropDown<RepeatOption>>(55);
                content.AddComponentParameter(56, "Value", _selectedRepeat);
                // Browsing the list only changes the selection; OnCommitted is where "custom"
                // opens the dialog.
                content.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<RepeatOption>(this, OnRepeatChanged));
                content.AddComponentParameter(58, "OnCommitted", EventCallback.Factory.Create<RepeatOption>(this, OnRepeatCommitted));
                content.AddComponentParameter(59, "Items", (IEnumerable<RepeatOption>)_repeatOptions);
                content.AddComponentParameter(60, "ToLabel", (Func<RepeatOption, string>)(x => x.Label));
                content.AddComponentParameter(61, "Label", "繰返し設定");
                content.AddComponentParameter(62, "Width", "auto");
                // The minimum width is converted from 300 px to rem.
                content.AddComponentParameter(63, "Style", "min-width: " + NsRem.FromPx(300));
                content.CloseComponent();
                content.CloseElement();

                // 本文
                content.OpenElement(64, "div");
                content.AddAttribute(65, "class", "field-group body-group tight-top");
                content.OpenElement(66, "label");
                content.AddAttribute(67, "class", "field-label");
                content.AddContent(68, "本文");
                content.CloseElement();
                content.OpenElement(69, "textarea");
                content.AddAttribute(70, "class", "field-textarea");
                content.AddAttribute(71, "rows", "8");
                content.AddAttribute(72, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnBodyFocus));
                // A hand-written two-way binding: the value attribute is formatted from Body,
                // onchange writes it back, and SetUpdatesAttributeName marks "value" as updated by
                // the element.
                content.AddAttribute(73, "value", BindConverter.FormatValue(_model.Body));
                content.AddAttribute(74, "onchange", EventCallback.Factory.CreateBinder(this, (Action<string?>)(value => _model!.Body = value), _model.Body));
                content.SetUpdatesAttributeName("value");
                content.CloseElement();
                content.CloseElement();

                content.CloseElement();

                // フッター
                content.OpenElement(75, "div");
                content.AddAttribute(76, "class", "memo-footer");
                content.OpenElement(77, "div");
                // Only saved memos get a delete button.
                if ((int)_model.MemoId > 0)
                {
                    content.OpenComponent<NsButton>(78);
                    content.AddComponentParameter(79, "Text", "削除");
                    content.AddComponentParameter(80, "Width", "5rem");
                    content.AddComponentParameter(81, "Variant", MudBlazor.Variant.Outlined);
                    content.AddComponentParameter(82, "Color", MudBlazor.Color.Default);
                    content.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDelete));
                    content.AddComponentParameter(84, "TestId", "memo-delete");
                    content.CloseComponent();
                }
                content.CloseElement();
                content.OpenElement(85, "div");
                content.AddAttribute(86, "class", "footer-right");
                content.OpenComponent<NsButton>(87);
                content.AddComponentParameter(88, "Variant", MudBlazor.Variant.Outlined);
                content.AddComponentParameter(89, "Color", MudBlazor.Color.Default);
                content.AddComponentParameter(90, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
                content.AddComponentParameter(91, "TestId", "memo-cancel");
                // The cancel label is passed as child content rather than through Text.
                content.AddComponentParameter(92, "ChildContent", (RenderFragment)(label => label.AddContent(93, "キャンセル")));
                content.CloseComponent();
                content.OpenComponent<NsButton>(94);
                content.AddComponentParameter(95, "Text", "保存");
                content.AddComponentParameter(96, "Width", "5rem");
                content.AddComponentParameter(97, "Variant", MudBlazor.Variant.Filled);
                content.AddComponentParameter(98, "Color", MudBlazor.Color.Primary);
                content.AddComponentParameter(99, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSave));
                content.AddComponentParameter(100, "TestId", "memo-save");
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            }
            else
            {
                // Shown until InitializeModelAsync sets _model.
                content.OpenComponent<NsLoading>(101);
                content.AddComponentParameter(102, "Visible", true);
                content.AddComponentParameter(103, "Message", "読み込み中...");
                content.CloseComponent();
            }
            content.CloseElement();
            content.CloseElement();
        }));
        // The reference capture has to follow the component's attributes and come before
        // CloseComponent; it fills _dateScope after rendering.
        builder.AddComponentReferenceCapture(104, value => _dateScope = (NsDateValidationScope)value);
        builder.CloseComponent();
    }
}
