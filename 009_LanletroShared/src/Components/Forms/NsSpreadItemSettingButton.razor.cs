/*
 * Renders a split control for one program and list: the left button opens the item-setting modal,
 * and the right menu shows and switches the applied preset. When SpreadItemPersistence reports
 * persistence enabled, presets are loaded from ISpreadItemSettingService. In that mode a menu
 * click updates the local applied state and the parent's item order at once, then saves in the
 * background. The modal's confirm and cancel guards decide whether the dialog may close. When
 * persistence is off, the label and menu come from SelectedPresetName and PresetNames, and a menu
 * click is reported only through OnPresetSelected. The applied seq, name and details fields are
 * written by the load, click and post-dialog paths, and each path updates all three together.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Services.SpreadItem;

namespace Lanletro.Shared.Components.Forms
{
    /// <summary>
    /// 表示項目設定ボタン。左側は表示項目設定ダイアログを起動し、右側（MudMenu）は現在適用中のプリセット名
    /// （SpreadPresetDto.Name）を表示する。ユーザーが右側のメニュー項目をクリックすると即適用（サーバ通信）される。
    /// </summary>
    public class NsSpreadItemSettingButton : ComponentBase
    {
        /// <summary>プログラム識別子</summary>
        [Parameter] public string? ProgramId { get; set; }
        /// <summary>リスト識別子</summary>
        [Parameter] public string? ListId { get; set; }

        /// <summary>選択中のプリセット名（非永続モード時の表示値）</summary>
        [Parameter] public string? SelectedPresetName { get; set; }
        /// <summary>
        /// Menu entries used when persistence is off; in persistent mode the menu is built from the
        /// loaded presets instead.
        /// </summary>
        [Parameter] public IReadOnlyList<string>? PresetNames { get; set; }
        /// <summary>メニュー項目が選択されたときのコールバック</summary>
        [Parameter] public EventCallback<string> OnPresetSelected { get; set; }

        /// <summary>適用状態の表示項目順が変わったとき（永続モード時のみ）の通知。親の表示項目配列置き換え用途</summary>
        [Parameter] public EventCallback<IReadOnlyList<string>> OnAppliedOrderChanged { get; set; }

        /// <summary>表示項目設定ダイアログに渡すオプション</summary>
        [Parameter] public SpreadItemSettingOptions? Options { get; set; }

        /// <summary>表示項目設定ダイアログと表示項目順の算出に使うカタログ</summary>
        [Parameter] public IReadOnlyList<SpreadCatalogItemDto>? Catalog { get; set; }

        [Inject] private IServiceProvider Services { get; set; } = default!;
        [Inject] private INsModalService NsModal { get; set; } = default!;
        /// <summary>
        /// Resolved optionally in OnInitializedAsync, so it is null when no
        /// ISpreadItemSettingService is registered; it is one of the inputs to
        /// SpreadItemPersistence.IsEnabled.
        /// </summary>
        private ISpreadItemSettingService? _service;
        /// <summary>
        /// Result of the last GetAsync call, kept to seed the dialog; it stays null until GetAsync
        /// first returns.
        /// </summary>
        private SpreadItemSettingData? _lastData;
        /// <summary>
        /// Seq of the applied preset; 0 stands for the 初期設定 entry, which matches no loaded preset.
        /// </summary>
        private int _appliedSeq;
        private IReadOnlyList<SpreadPresetDetailDto>? _appliedDetails;
        /// <summary>
        /// Set by the confirm guard when the dialog is confirmed without changes in persistent
        /// mode, then read once after the modal returns and cleared.
        /// </summary>
        private int? _confirmedNotDirtySeq;
        /// <summary>
        /// Catalog last seen, compared by reference, so changing the same list in place does not
        /// trigger a re-emit.
        /// </summary>
        private IReadOnlyList<SpreadCatalogItemDto>? _lastCatalog;
        /// <summary>
        /// Current apply notice, dismissed before a new one is shown so repeated applies do not
        /// stack notices.
        /// </summary>
        private ISnackbarHandle? _appliedSnackbar;
        /// <summary>
        /// Loaded presets with default entries removed; the menu adds its own 初期設定 item in front.
        /// </summary>
        private List<SpreadPresetDto> _presets = [];
        private string _appliedName = "初期設定";

        /// <summary>
        /// Evaluated on every access, so the mode follows the current service and parameters; the
        /// rule itself lives in SpreadItemPersistence.
        /// </summary>
        private bool PersistenceEnabled => SpreadItemPersistence.IsEnabled(_service, ProgramId, ListId);

        /// <summary>トリガー表示用のプリセット名</summary>
        private string DisplayName => PersistenceEnabled ? _appliedName : (!string.IsNullOrWhiteSpace(SelectedPresetName) ? SelectedPresetName! : "（未選択）");
        /// <summary>
        /// Builds a new list on each access. In persistent mode it always holds at least 初期設定, so
        /// the disabled placeholder item can only appear when persistence is off and PresetNames is
        /// null or empty.
        /// </summary>
        private IReadOnlyList<string>? EffectivePresetNames => PersistenceEnabled ? new[] { "初期設定" }.Concat(_presets.Select(p => p.Name)).ToList() : PresetNames;

        /// <summary>
        /// Looked up on each call; it returns null when no message box service is registered, and
        /// the confirm helpers then skip their prompts.
        /// </summary>
        private IMessageBoxService? ResolveMessageBox() => Services.GetService(typeof(IMessageBoxService)) as IMessageBoxService;
        private ISnackbarService? ResolveSnackbar() => Services.GetService(typeof(ISnackbarService)) as ISnackbarService;

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literal constants so the renderer can diff the tree between
            // renders; keep them fixed in source rather than computed.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ns-spread-item-setting");

            // 左側：表示項目設定ダイアログを開くボタン
            builder.OpenComponent<NsButton>(2);
            builder.AddComponentParameter(3, "Variant", Variant.Text);
            builder.AddComponentParameter(4, "Color", Color.Default);
            builder.AddComponentParameter(5, "ButtonType", ButtonType.Button);
            builder.AddComponentParameter(6, "DropShadow", false);
            builder.AddComponentParameter(7, "Class", "ns-spread-item-label");
            // The callback is created with this component as receiver, so the component rerenders
            // after OpenDialog finishes.
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDialog));
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(labelBuilder =>
            {
                labelBuilder.OpenElement(10, "span");
                labelBuilder.AddAttribute(11, "class", "ns-spread-label-content");
                labelBuilder.OpenComponent<NsIcon>(12);
                labelBuilder.AddComponentParameter(13, "IconKey", IconKey.ITEMSETTING);
                labelBuilder.AddComponentParameter(14, "Color", "#416DBF");
                labelBuilder.AddComponentParameter(15, "Size", "1.125rem");
                labelBuilder.CloseComponent();
                labelBuilder.AddMarkupContent(16, " ");
                labelBuilder.AddMarkupContent(17, "<span class=\"ns-btn-label\">表示項目設定</span>");
                labelBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(18, " ");

            // 右側：適用中のプリセット名表示と選択メニュー
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "ns-spread-split");
            builder.OpenComponent<MudMenu>(21);
            builder.AddComponentParameter(22, "AnchorOrigin", Origin.BottomRight);
            builder.AddComponentParameter(23, "TransformOrigin", Origin.TopRight);
            builder.AddComponentParameter(24, "Dense", true);
            builder.AddComponentParameter(25, "ActivatorContent", (RenderFragment)(activatorBuilder =>
            {
                activatorBuilder.OpenComponent<NsButton>(26);
                activatorBuilder.AddComponentParameter(27, "Variant", Variant.Text);
                activatorBuilder.AddComponentParameter(28, "Color", Color.Default);
                activatorBuilder.AddComponentParameter(29, "ButtonType", ButtonType.Button);
                activatorBuilder.AddComponentParameter(30, "DropShadow", false);
                activatorBuilder.AddComponentParameter(31, "Width", "8rem");
                activatorBuilder.AddComponentParameter(32, "Class", "ns-spread-main");
                activatorBuilder.AddComponentParameter(33, "ChildContent", (RenderFragment)(tooltipBuilder =>
                {
                    tooltipBuilder.OpenComponent<MudTooltip>(34);
                    // Same value as the visible label, so the full preset name is also available
                    // on hover.
                    tooltipBuilder.AddComponentParameter(35, "Text", DisplayName);
                    tooltipBuilder.AddComponentParameter(36, "RootClass", "ns-spread-name-tip");
                    tooltipBuilder.AddComponentParameter(37, "Placement", Placement.Start);
                    tooltipBuilder.AddComponentParameter(38, "Arrow", true);
                    tooltipBuilder.AddComponentParameter(39, "Inline", false);
                    tooltipBuilder.AddComponentParameter(40, "ShowOnFocus", false);
                    tooltipBuilder.AddComponentParameter(41, "ChildContent", (RenderFragment)(selectBuilder =>
                    {
                        selectBuilder.OpenElement(42, "span");
                        selectBuilder.AddAttribute(43, "class", "ns-spread-select");
                        selectBuilder.OpenElement(44, "span");
                        selectBuilder.AddAttribute(45, "class", "ns-spread-name");
                        selectBuilder.AddContent(46, DisplayName);
                        selectBuilder.CloseElement();
                        selectBuilder.AddMarkupContent(47, " ");
                        selectBuilder.OpenComponent<NsIcon>(48);
                        selectBuilder.AddComponentParameter(49, "IconKey", IconKey.ARROWBOTTOM);
                        selectBuilder.AddComponentParameter(50, "Color", "#416DBF");
                        selectBuilder.AddComponentParameter(51, "Size", "1rem");
                        selectBuilder.CloseComponent();
                        selectBuilder.CloseElement();
                    }));
                    tooltipBuilder.CloseComponent();
                }));
                activatorBuilder.CloseComponent();
            }));
            builder.AddComponentParameter(52, "ChildContent", (RenderFragment)(menuBuilder =>
            {
                // Read once per render; in persistent mode this is a fresh list with 初期設定 first.
                var names = EffectivePresetNames;
                if (names is { Count: > 0 })
                {
                    foreach (var name in names)
                    {
                        menuBuilder.OpenComponent<MudMenuItem>(53);
                        // Each item's lambda captures its own loop variable, so a click passes
                        // that item's name and not the last name in the list.
                        menuBuilder.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPresetItemClickedAsync(name)));
                        menuBuilder.AddComponentParameter(55, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(56, name)));
                        menuBuilder.CloseComponent();
                    }
                }
                else
                {
                    // Shown disabled, so an empty menu still opens and shows that there is nothing
                    // to pick.
                    menuBuilder.OpenComponent<MudMenuItem>(57);
                    menuBuilder.AddComponentParameter(58, "Disabled", true);
                    menuBuilder.AddComponentParameter(59, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddMarkupContent(60, "（設定なし）")));
                    menuBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <inheritdoc />
        protected override async Task OnInitializedAsync()
        {
            // Must run before PersistenceEnabled is first read, because the mode depends on the
            // resolved service.
            _service = Services.GetService(typeof(ISpreadItemSettingService)) as ISpreadItemSettingService;
            // Seeded here so the first OnParametersSetAsync sees no catalog change and does not
            // emit again right after the initial load.
            _lastCatalog = Catalog;
            if (PersistenceEnabled) await LoadAppliedAsync();
        }

        /// <inheritdoc />
        protected override async Task OnParametersSetAsync()
        {
            // カタログが置き換わった → 新カタログで表示項目順を再計算して通知
            if (!ReferenceEquals(_lastCatalog, Catalog))
            {
                _lastCatalog = Catalog;
                // Reuses the cached applied details, so the new catalog is reordered without
                // another server call.
                if (PersistenceEnabled) await EmitAppliedOrderAsync(_appliedDetails);
            }
        }

        /// <summary>表示項目設定を読み込み、ボタンのプリセット名を更新する</summary>
        private async Task LoadAppliedAsync()
        {
            // データ取得失敗は空データ扱い
            try
            {
                // ProgramId and ListId are dereferenced with ! because this method is called only
                // when PersistenceEnabled is true.
                var data = await _service!.GetAsync(ProgramId!, ListId!);
                _lastData = data;
                // If no non-default preset is marked applied, the state falls back to 初期設定 with
                // seq 0 and null details.
                _presets = data.Presets.Where(p => !p.IsDefault).ToList();
                var applied = _presets.FirstOrDefault(p => p.IsApplied);
                _appliedName = applied?.Name ?? "初期設定";
                _appliedSeq = applied?.Seq ?? 0;
                _appliedDetails = applied?.Details;
                // An exception thrown by the parent's order callback is also caught by the catch
                // below.
                await EmitAppliedOrderAsync(_appliedDetails);
            }
            catch
            {
                // On failure the menu shrinks to the 初期設定 entry and the label resets, while the
                // seq and details fields keep their earlier values.
                _presets = [];
                _appliedName = "初期設定";
            }
        }

        /// <summary>適用中のプリセット Details とカタログから表示項目順を算出し OnAppliedOrderChanged を配布する（未登録の場合は何もしない）</summary>
        private async Task EmitAppliedOrderAsync(IReadOnlyList<SpreadPresetDetailDto>? appliedDetails)
        {
            // With no subscriber, no order is computed at all.
            if (!OnAppliedOrderChanged.HasDelegate) return;
            // A null catalog is treated as empty; SpreadItemOrderResolver decides how the details
            // map to the order.
            var order = SpreadItemOrderResolver.ResolveVisibleItemOrder(Catalog ?? [], appliedDetails);
            await OnAppliedOrderChanged.InvokeAsync(order);
        }

        /// <summary>プリセット項目クリック処理（永続モード時は即時サーバ送信）</summary>
        private async Task OnPresetItemClickedAsync(string name)
        {
            if (PersistenceEnabled)
            {
                // The 初期設定 item matches no preset, so hit is null and hitSeq is 0; when names are
                // duplicated, the first match wins.
                var hit = _presets.FirstOrDefault(p => p.Name == name);
                var hitSeq = hit?.Seq ?? 0;
                // 既に適用中のプリセットなら何もしない（無駄な通信を避ける）
                if (hitSeq == _appliedSeq) return;
                _appliedName = name;
                _appliedSeq = hitSeq;
                _appliedDetails = hit?.Details;
                // The fields are updated before the emit, so a rerender triggered by the parent
                // already shows the new name.
                await EmitAppliedOrderAsync(hit?.Details);
                // 楽観的更新で即時に通知を出し、サーバ送信はバックグラウンドで行う（ラグ防止）
                _ = SaveAppliedInBackgroundAsync(hitSeq);
            }
            // Reached in both modes; in persistent mode the local state has already been switched
            // by this point.
            if (OnPresetSelected.HasDelegate)
            {
                await OnPresetSelected.InvokeAsync(name);
            }
        }

        /// <summary>適用状態の変更をサーバへ送る。送信前にスナックバーで通知し、失敗時はエラーを通知する</summary>
        private async Task SaveAppliedInBackgroundAsync(int seq)
        {
            // The success notice appears before the request finishes; a later failure adds an
            // error notice and does not remove the success one.
            var snackbar = ResolveSnackbar();
            _appliedSnackbar?.Dismiss();
            _appliedSnackbar = snackbar?.ShowDismissible("適用しました。", Severity.Success);
            try
            {
                // Callers discard this task, so a failure is reported only through the error
                // snackbar.
                await _service!.SetAppliedAsync(ProgramId!, ListId!, seq);
            }
            catch
            {
                // If no snackbar service is registered, the failure is not shown.
                snackbar?.Error(MsgText.SaveFailedFor("適用"));
            }
        }

        /// <summary>
        /// [×][キャンセル] 時の確認。
        /// 未保存時は「破棄しますか？」を出し、[はい]は名前未設定のプリセット確認→あれば onUnnamedPreset 発火（false返却）／なければ保存して続行（true）。 [いいえ] は続行（true）、[キャンセル] は閉じない（false）。
        /// </summary>
        public static async Task<bool> ConfirmDiscardOnCancelAsync(
            Func<bool>? isDirty,
            Func<Task>? saveAsync,
            IMessageBoxService? messageBox,
            Func<bool>? hasUnnamedPreset = null,
            Action? onUnnamedPreset = null)
        {
            // Returning true lets the modal close; a null isDirty counts as no changes.
            if (isDirty?.Invoke() != true) return true;
            // Without a message box service, the modal closes without asking and without saving.
            if (messageBox is null) return true;
            var result = await SpreadItemPresetPrompts.ShowUnsavedChangesPromptAsync(messageBox);
            // Yes saves and closes, unless an unnamed preset exists; in that case the callback
            // runs and the modal stays open.
            if (result == MessageBoxResult.Yes)
            {
                if (hasUnnamedPreset?.Invoke() == true)
                {
                    onUnnamedPreset?.Invoke();
                    return false;
                }
                if (saveAsync is not null) await saveAsync();
                return true;
            }
            // No discards the changes and closes; any other result, such as Cancel, keeps the
            // modal open.
            if (result == MessageBoxResult.No) return true;
            return false;
        }

        /// <summary>
        /// [確定] ボタンの判定。名前未設定のプリセットがあれば中断し、未保存の変更がある時のみ「保存します。よろしいですか？」を確認して保存する。
        /// </summary>
        public static async Task<bool> ConfirmSaveOnConfirmAsync(
            Func<bool>? isDirty,
            Func<Task>? saveAsync,
            IMessageBoxService? messageBox,
            Func<bool>? hasUnnamedPreset = null,
            Action? onUnnamedPreset = null)
        {
            // Checked before dirtiness, so an unnamed preset blocks confirm even when nothing has
            // changed.
            if (hasUnnamedPreset?.Invoke() == true)
            {
                onUnnamedPreset?.Invoke();
                return false;
            }
            // Prompts only when there are changes and a message box exists; otherwise it goes
            // straight to saving without asking.
            if (isDirty?.Invoke() == true && messageBox is not null)
            {
                var result = await messageBox.ShowCustom(new Lanletro.Shared.Models.MessageBoxOptions
                {
                    Type = MessageBoxType.Confirm,
                    Title = "確認",
                    Message = MsgMarkup.FromText("保存します。よろしいですか？"),
                    YesButtonText = "はい",
                    CancelButtonText = "キャンセル",
                    DefaultFocusButton = MessageBoxResult.Yes
                });
                if (result != MessageBoxResult.Yes) return false;
            }
            // Save runs even when there are no changes, so a confirm with no edits still calls
            // saveAsync.
            if (saveAsync is not null) await saveAsync();
            return true;
        }

        /// <summary>[確定] ガード本体（非永続モードの分岐込み）</summary>
        private async Task<bool> HandleConfirmGuardAsync(SpreadItemSaveContext ctx)
        {
            // 未保存の変更があるか非永続モードなら保存確認を行う
            if (ctx.IsDirty?.Invoke() == true || !PersistenceEnabled)
            {
                // When persistence is off and nothing has changed, this still saves and closes
                // without a prompt, because ConfirmSaveOnConfirmAsync prompts only when dirty.
                return await ConfirmSaveOnConfirmAsync(ctx.IsDirty, ctx.OnConfirmAsync, ResolveMessageBox(), ctx.HasUnnamedPreset, ctx.OnUnnamedPresetBlocked);
            }
            // A confirm with no changes in persistent mode skips saving and records the selected
            // seq (0 when none), which OpenDialog applies after the modal returns.
            _confirmedNotDirtySeq = ctx.GetSelectedSeq?.Invoke() ?? 0;
            return true;
        }

        /// <summary>ダイアログへ渡す初期データ（プリセット一覧は IsApplied を現在の適用物に明示反映する。これはチェック表示を正確に行うための補強）</summary>
        private SpreadItemSettingData? BuildInitialDataForDialog()
        {
            // Null when persistence is off or before the first load returns; the dialog then gets
            // no initial data.
            if (_lastData is null) return null;
            // Copies every preset, defaults included, with IsApplied taken from local state, so a
            // click that is not yet saved is reflected. For example, _appliedSeq 3 marks only the
            // non-default preset with Seq 3, and _appliedSeq 0 marks none.
            IReadOnlyList<SpreadPresetDto> presets = _lastData.Presets
                .Select(p => new SpreadPresetDto
                {
                    Seq = p.Seq,
                    Name = p.Name,
                    IsApplied = !p.IsDefault && _appliedSeq > 0 && p.Seq == _appliedSeq,
                    IsDefault = p.IsDefault,
                    Details = p.Details
                })
                .ToList();
            return new SpreadItemSettingData { Presets = presets };
        }

        /// <summary>表示項目設定ダイアログを開く</summary>
        private async Task OpenDialog()
        {
            // The guard lambdas read saveContext members when they run, so values set later on
            // this object, including by the dialog that receives it, are seen.
            var saveContext = new SpreadItemSaveContext
            {
                ReloadAppliedAsync = () => InvokeAsync(async () =>
                {
                    // Wrapped in InvokeAsync so a reload started from the dialog runs on this
                    // component's dispatcher before StateHasChanged.
                    if (PersistenceEnabled) await LoadAppliedAsync();
                    StateHasChanged();
                })
            };
            var options = new NsModalOptions
            {
                Title = "表示項目設定",
                Icon = IconKey.ITEMSETTING,
                Buttons = Lanletro.Shared.Enums.NsModal.NsModalButtons.OkCancel,
                ConfirmText = "設定",
                CancelText = "キャンセル",
                ConfirmButtonWidth = "5rem",
                CancelButtonWidth = "5rem",
                ShowCloseButton = true,
                BackdropClick = true,
                Width = "58rem",
                Height = "90vh",
                OnConfirmGuard = () => HandleConfirmGuardAsync(saveContext),
                OnCancel = () => ConfirmDiscardOnCancelAsync(saveContext.IsDirty, saveContext.OnConfirmAsync, ResolveMessageBox(), saveContext.HasUnnamedPreset, saveContext.OnUnnamedPresetBlocked)
            };
            // The code after this runs once ShowAsync completes; by then the confirm guard may
            // have set _confirmedNotDirtySeq.
            await NsModal.ShowAsync<Display.SpreadItemSettingDialog>(options, new()
            {
                [nameof(Display.SpreadItemSettingDialog.SaveContext)] = saveContext,
                [nameof(Display.SpreadItemSettingDialog.ProgramId)] = ProgramId,
                [nameof(Display.SpreadItemSettingDialog.ListId)] = ListId,
                [nameof(Display.SpreadItemSettingDialog.Options)] = Options,
                [nameof(Display.SpreadItemSettingDialog.Catalog)] = Catalog,
                [nameof(Display.SpreadItemSettingDialog.InitialData)] = BuildInitialDataForDialog()
            });
            // ダイアログ[確定]で未変更だった場合 → 選択されたプリセットを適用し直す
            if (_confirmedNotDirtySeq is { } seq)
            {
                // Cleared first so a later dialog does not reuse it. For example, a confirm with
                // no changes and seq 5 selected takes the name and details from preset 5, emits
                // the order and saves 5; seq 0 resolves to 初期設定.
                _confirmedNotDirtySeq = null;
                var applied = _presets.FirstOrDefault(p => p.Seq == seq);
                _appliedName = applied?.Name ?? "初期設定";
                _appliedSeq = seq;
                _appliedDetails = applied?.Details;
                await EmitAppliedOrderAsync(applied?.Details);
                // Unlike a menu click, this saves even when seq equals the seq already applied.
                _ = SaveAppliedInBackgroundAsync(seq);
            }
            else if (PersistenceEnabled)
            {
                // 非永続モードは親へ戻す設計のため再取得不要
                await LoadAppliedAsync();
            }
        }
    }
}
