/*
 * Renders and drives a detail sub-window for one local government organization entry under the
 * selected office. An empty Code parameter opens a create form; otherwise the entry is loaded and
 * only its collection agent number can be edited. The render methods build the header, form and
 * button bar by hand, and the field values live in private strings that validation, save, import
 * and export all read. Initialization registers the page with the dirty registry and the
 * sub-window close handler, and Dispose removes both, so the two must stay paired. Saving
 * validates locally, checks that the code exists and is not already listed, asks for confirmation,
 * calls the service, then notifies listeners and closes the window.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.Geography;
using Lanletro.Domain.GALLENO.Services.LocalGovOrg;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Context;
using Lanletro.Shared.Dirty;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Export;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Import;
using Lanletro.Shared.SubWindows;
using Lanletro.Shared.ValueObjects;
using MudBlazor;

namespace Lanletro.Domain.GALLENO.Pages.SubContents
{
    [SubWindowMinSize(640, 360)]
    public class GallenoNsj007DetailPage : ComponentBase, IDirtyAware, ISubWindowCloseHandler, IDisposable
    {
        /// <summary>
        /// Help page key passed together with the help key on the collection agent number row.
        /// </summary>
        private const string HelpPage = "NSJ007";

        /// <summary>
        /// Fixed once in OnInitializedAsync from whether Code was empty. It switches the header
        /// text, the required markers, the code field's disabled state, the delete button, and
        /// whether save creates or updates.
        /// </summary>
        private bool _isNew;
        /// <summary>
        /// Prefecture name of the selected office's address. It is filled only in create mode and
        /// becomes the search window's initial keyword.
        /// </summary>
        private string _officePrefName;

        [Parameter] public string Code { get; set; } = "";
        /// <summary>
        /// When set, this replaces the globally selected office sequence for every load, save and
        /// delete.
        /// </summary>
        [Parameter] public int? OfficeSeqOverride { get; set; }
        /// <summary>詳細ウィンドウのタイトル（事業所セグメント）。null なら <c>SelectedGallenoName</c> / <c>SelectedGallenoCode</c> から組み立て。</summary>
        [Parameter] public string OfficeTitleSegment { get; set; }
        /// <summary>
        /// Identifies this sub-window for dirty registration, close handling, title updates, the
        /// search window's owner and its single-instance key.
        /// </summary>
        [CascadingParameter] private Guid WindowId { get; set; }

        /// <summary>
        /// The override wins over the selected office. For example, with OfficeSeqOverride null and
        /// SelectedGallenoSeq 12, this yields GallenoSeq.FromRaw(12). When both are null it is
        /// null: saving then warns, deleting does nothing, and loading skips the collection agent
        /// number.
        /// </summary>
        private GallenoSeq? EffectiveSeq =>
            (OfficeSeqOverride ?? SelectedGalleno.SelectedGallenoSeq) is { } rawSeq ? GallenoSeq.FromRaw(rawSeq) : null;

        private bool LoadingVisible => _loading || _processing;

        /// <summary>
        /// Loading takes priority. If both _loading and _processing are true, the reading text is
        /// shown rather than _processingMessage.
        /// </summary>
        private string LoadingMessage
        {
            get
            {
                if (_loading) return "読み込み中...";
                if (_processing) return _processingMessage;
                return "";
            }
        }

        /// <summary>
        /// Starts true so the overlay shows and initial focus stays off until the finally block in
        /// OnInitializedAsync clears it.
        /// </summary>
        private bool _loading = true;
        private string _code = "";
        private string _orgName = "";
        private string _collAgentNo = "";
        /// <summary>
        /// _busy guards save and delete against re-entry for the whole operation, including while a
        /// confirmation dialog is open. _processing only drives the overlay and input blocking, and
        /// it is switched off during the save confirmation.
        /// </summary>
        private bool _busy;
        private bool _processing;
        private string _processingMessage = "保存中...";
        /// <summary>
        /// Baselines are captured at load and reset after save, delete or cancel. HasUnsavedChanges
        /// compares only the collection agent number against its baseline.
        /// </summary>
        private string _baseCode = "";
        private string _baseCollAgentNo = "";
        private ElementReference _formRoot;
        private ElementReference _pageRoot;
        /// <summary>
        /// Set only after the JavaScript key registration succeeds, so later renders retry it and
        /// Dispose unregisters only what was registered.
        /// </summary>
        private bool _winKeysInited;
        /// <summary>
        /// Created in OnInitializedAsync. OnSave queues a focus request and OnAfterRenderAsync
        /// carries it out once the errors have rendered.
        /// </summary>
        private FirstErrorFocusController _errorFocus;
        /// <summary>
        /// Per-field error lists keyed by LocalGovOrgErrorField. Blur validation and save write
        /// them, and they are cleared whenever that field's value changes.
        /// </summary>
        private readonly FieldErrorState<LocalGovOrgErrorField> _fieldErrors = new();

        /// <summary>
        /// Static, so every instance shares one column layout for export: code, name, then
        /// collection agent number.
        /// </summary>
        private static readonly ExportDefinition<LocalGovOrgDto> _exportDefinition =
            new ExportDefinition<LocalGovOrgDto>()
                .AddColumn(LocalGovOrgFields.Code.Display, x => x.団体コード)
                .AddColumn(LocalGovOrgFields.Name.Display, x => x.団体名)
                .AddColumn(LocalGovOrgFields.CollAgentNo.Display, x => x.徴収義務者番号);

        #region Layout

        /// <summary>
        /// Sequence numbers restart at zero in each builder method because each method renders its
        /// own RenderFragment. NsLoading wraps all content and receives only _processing as
        /// BlockInput, so that flag is false during the initial load.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; flex-direction:column; height:100vh; overflow:hidden; position:relative;");
            builder.AddElementReferenceCapture(2, r => _pageRoot = r);
            builder.OpenComponent<NsLoading>(3);
            builder.AddComponentParameter(4, "Visible", LoadingVisible);
            builder.AddComponentParameter(5, "Message", LoadingMessage);
            builder.AddComponentParameter(6, "BlockInput", _processing);
            builder.AddComponentParameter(7, "ContentStyle", "flex:1 1 auto; display:flex; flex-direction:column; min-height:0;");
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)BuildContent);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The header shows the new-record label in create mode; otherwise it shows the code
        /// followed by the organization name. Loading, OnOrgNameResolved and OnOrgPickedAsync keep
        /// that name current.
        /// </summary>
        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "flex:0 0 auto; display:flex; align-items:center; gap:0.75rem; padding:0.75rem 1rem; border-bottom:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", "flex:0 0 auto; width:2.5rem; height:2.5rem; border-radius:50%; display:flex; align-items:center; justify-content:center; background-color:#E1E6F2;");
            builder.OpenComponent<NsIcon>(4);
            builder.AddComponentParameter(5, "IconKey", IconKey.City);
            builder.AddComponentParameter(6, "Color", "#416DBF");
            builder.AddComponentParameter(7, "Size", "1.5rem");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "style", "flex:1; font-weight:bold; font-size:1.125rem; white-space:nowrap; overflow:hidden; text-overflow:ellipsis;");
            builder.AddContent(10, _isNew ? "新規作成" : _code + " " + _orgName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<NsEnterNavScope>(11);
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(scope =>
            {
                scope.OpenComponent<NsInitialFocus>(13);
                // Initial focus is switched on only after loading ends, when the loaded values are
                // already in the form.
                scope.AddComponentParameter(14, "Active", !_loading);
                scope.AddComponentParameter(15, "ChildContent", (RenderFragment)BuildBody);
                scope.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Fields sit inside NsBlurValidateScope, which reports blurred field names to OnFieldBlur.
        /// The footer holds delete for existing records only, a flexible spacer that pushes cancel
        /// and save to the right, and the save button enabled by CanSaveNow.
        /// </summary>
        private void BuildBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "flex:1 1 auto; min-height:0; overflow:auto; display:flex; flex-direction:column; align-items:flex-start; gap:0.75rem; padding:1.25rem;");
            builder.AddElementReferenceCapture(2, r => _formRoot = r);
            builder.OpenComponent<NsBlurValidateScope>(3);
            builder.AddComponentParameter(4, "OnFieldBlur", EventCallback.Factory.Create<string>(this, OnFieldBlur));
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildFields);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "flex:0 0 auto; display:flex; gap:0.5rem; align-items:center; padding:0.75rem 1.25rem; border-top:1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));");
            if (!_isNew)
            {
                builder.OpenComponent<NsButton>(8);
                builder.AddComponentParameter(9, "Text", "削除");
                builder.AddComponentParameter(10, "Width", "5rem");
                builder.AddComponentParameter(11, "Variant", MudBlazor.Variant.Outlined);
                builder.AddComponentParameter(12, "Color", MudBlazor.Color.Error);
                builder.AddComponentParameter(13, "Class", "ns-enter-nav-skip");
                builder.AddComponentParameter(14, "ButtonType", MudBlazor.ButtonType.Button);
                builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDelete));
                builder.CloseComponent();
            }
            builder.AddMarkupContent(16, "<div style=\"flex:1 1 auto;\"></div>");
            builder.OpenComponent<NsButton>(17);
            builder.AddComponentParameter(18, "Text", "キャンセル");
            builder.AddComponentParameter(19, "Variant", MudBlazor.Variant.Outlined);
            builder.AddComponentParameter(20, "Color", MudBlazor.Color.Default);
            builder.AddComponentParameter(21, "Class", "ns-enter-nav-skip ns-enter-nav-cancel");
            builder.AddComponentParameter(22, "ButtonType", MudBlazor.ButtonType.Button);
            builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            builder.CloseComponent();
            builder.OpenComponent<NsSaveButton>(24);
            builder.AddComponentParameter(25, "CanSave", CanSaveNow);
            builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildFields(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NsFormRow>(0);
            builder.AddComponentParameter(1, "Label", LocalGovOrgFields.Code.Display);
            builder.AddComponentParameter(2, "Required", _isNew);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildCodeField);
            builder.CloseComponent();

            builder.OpenComponent<NsFormRow>(4);
            builder.AddComponentParameter(5, "Label", LocalGovOrgFields.CollAgentNo.Display);
            builder.AddComponentParameter(6, "HelpKey", "事業所市区町村_徴収義務者番号");
            builder.AddComponentParameter(7, "HelpPage", HelpPage);
            builder.AddComponentParameter(8, "HelpPlacement", NsHelpPlacement.Right);
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)BuildCollAgentNoField);
            builder.CloseComponent();
        }

        /// <summary>
        /// The display:contents span carries the data-ns-field key used by focus selectors without
        /// adding a layout box. Its keydown handler catches Alt+F bubbling from the picker and
        /// opens the search. The code is limited to 5 digits and can be typed only in create mode.
        /// The picker resolves the name through Geography.GetNameAsync and reports it to
        /// OnOrgNameResolved.
        /// </summary>
        private void BuildCodeField(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "data-ns-field", LocalGovOrgFields.Code.FocusKey);
            builder.AddAttribute(2, "style", "display:contents");
            builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnCodeKeyDown));
            builder.OpenComponent<NsCodeNamePickerBox>(4);
            builder.AddComponentParameter(5, "Value", _code);
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, OnCodeChanged));
            builder.AddComponentParameter(7, "NameOfAsync", new Func<string, Task<string>>(Geography.GetNameAsync));
            builder.AddComponentParameter(8, "ResolvedNameChanged", EventCallback.Factory.Create<string>(this, OnOrgNameResolved));
            builder.AddComponentParameter(9, "CodeMaxLength", 5);
            builder.AddComponentParameter(10, "NameWidth", "10rem");
            builder.AddComponentParameter(11, "DigitsOnly", true);
            builder.AddComponentParameter(12, "Disabled", !_isNew);
            builder.AddComponentParameter(13, "Required", _isNew);
            builder.AddComponentParameter(14, "Tooltip", UiText.DigitsTip(5));
            builder.AddComponentParameter(15, "OnSearch", EventCallback.Factory.Create(this, OpenSearch));
            builder.AddComponentParameter(16, "CustomErrorTexts", FieldErrors(LocalGovOrgErrorField.Code));
            builder.AddComponentParameter(17, "CollapseErrors", true);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Allows up to 15 units counted in bytes, half-width alphanumerics only, with the IME off.
        /// Every change clears this field's error, so an old message does not stay until the next
        /// blur or save.
        /// </summary>
        private void BuildCollAgentNoField(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "data-ns-field", LocalGovOrgFields.CollAgentNo.FocusKey);
            builder.AddAttribute(2, "style", "display:contents");
            builder.OpenComponent<NsTextBox>(3);
            builder.AddComponentParameter(4, "MaxLength", 15);
            builder.AddComponentParameter(5, "LengthMode", NsTextLengthMode.Bytes);
            builder.AddComponentParameter(6, "ImeMode", ImeMode.Off);
            builder.AddComponentParameter(7, "InputFilter", NsInputFilter.HankakuAlnum);
            builder.AddComponentParameter(8, "CustomErrorTexts", FieldErrors(LocalGovOrgErrorField.CollAgentNo));
            builder.AddComponentParameter(9, "CollapseErrors", true);
            builder.AddComponentParameter(10, "Value", _collAgentNo);
            builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
            {
                _collAgentNo = value;
                ClearFieldError(LocalGovOrgErrorField.CollAgentNo);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        #endregion

        private IEnumerable<string> FieldErrors(LocalGovOrgErrorField f) => _fieldErrors.Errors(f);

        private void ClearFieldError(LocalGovOrgErrorField f) => _fieldErrors.Clear(f);

        /// <summary>
        /// Names that do not parse to LocalGovOrgErrorField are ignored, and other enum values
        /// validate to null. A pass stores an empty list, which clears the field's error; a failure
        /// stores the single message from the validator.
        /// </summary>
        private void OnFieldBlur(string fieldName)
        {
            if (!Enum.TryParse(fieldName, out LocalGovOrgErrorField f))
                return;

            var err = f switch
            {
                LocalGovOrgErrorField.Code => LocalGovOrgValidation.ValidateCode(_code),
                LocalGovOrgErrorField.CollAgentNo => LocalGovOrgValidation.ValidateCollAgentNo(_collAgentNo),
                _ => null
            };

            _fieldErrors.Set(f, err is null ? Array.Empty<string>() : new[] { err });
            StateHasChanged();
        }

        /// <summary>徴収義務者番号のみの更新のため変更判定はそこだけ見る。新規は何か入力されているかで判定。</summary>
        public bool HasUnsavedChanges => !_isNew
            ? _collAgentNo != _baseCollAgentNo
            : !string.IsNullOrEmpty(_code)
              || !string.IsNullOrEmpty(_collAgentNo);

        /// <summary>
        /// Drives the save button. It is false while loading and when nothing differs, so a new
        /// form with both fields empty cannot be saved.
        /// </summary>
        private bool CanSaveNow => !_loading && HasUnsavedChanges;

        /// <summary>
        /// Registration happens before the try, so it takes place even if loading throws, which
        /// matches the unregistration in Dispose. The office listener is attached only when no
        /// fixed title segment was given, because only then does WindowTitle read the selected
        /// office.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _errorFocus = new FirstErrorFocusController(JS, sectionExpandDelayMs: 250);
            DirtyRegistry.Register(this, WindowId);
            SubWindow.RegisterCloseHandler(WindowId, this);
            if (OfficeTitleSegment == null)
                SelectedGalleno.PropertyChanged += OnSelectedOfficeDisplayChanged;
            try
            {
                _isNew = string.IsNullOrEmpty(Code);

                if (_isNew)
                {
                    // 新規は選択事業所の都道府県名を検索の初期キーワードにする。
                    if (EffectiveSeq is { } newSeq)
                    {
                        // If no office is selected, or the office has no prefecture code,
                        // _officePrefName stays null and the search opens without a keyword.
                        var prefCode = await OfficeService.GetAddressPrefCodeAsync(newSeq);
                        if (!string.IsNullOrEmpty(prefCode))
                            _officePrefName = MasterCache.PrefName(prefCode);
                    }

                    // Returning inside the try still runs finally, so _loading is cleared in
                    // create mode as well.
                    return; // 新規は編集可能（徴収義務者番号も入力）
                }

                // Both the current code and its baseline take the Code parameter. A null name
                // lookup leaves the name empty.
                _baseCode = _code = Code;
                _orgName = await Geography.GetNameAsync(Code) ?? "";

                // 徴収義務者番号は共通市区町村一覧から取る（このウィンドウで一覧を持っていない）
                if (EffectiveSeq is { } seq)
                {
                    // Uses the first row whose code equals Code exactly. With no office or no
                    // matching row, the number and its baseline stay empty, so HasUnsavedChanges
                    // starts false.
                    var row = (await LocalGovOrg.GetListAsync(seq)).FirstOrDefault(x => x.団体コード == Code);
                    if (row is not null)
                        _baseCollAgentNo = _collAgentNo = row.徴収義務者番号;
                }

            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>ウィンドウのキー操作を捕捉する要素（ページルート）を描画後に 1 回登録し、要求があれば最初のエラー項目へフォーカスする。</summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs on every render until registration succeeds. A failed call leaves the flag
            // false, so the next render tries again.
            if (!_winKeysInited)
            {
                try
                {
                    await JS.InvokeVoidAsync("nsForm.initWindowKeys", _pageRoot);
                    _winKeysInited = true;
                }
                catch
                {
                    /* 初回解析時は未バインド */
                }
            }

            // Called after every render but acts only when OnSave queued a request. It targets the
            // first field with errors in display order, or passes null when none remain.
            await _errorFocus.FocusIfRequestedAsync(
                _formRoot,
                LocalGovOrgValidation.FirstErrorFieldInDisplayOrder(_fieldErrors.Current)?.ToString());
        }

        /// <summary>
        /// The key handler is unregistered fire-and-forget because Dispose is synchronous, and any
        /// exception thrown by starting the call is swallowed. The office listener is removed here
        /// even when OfficeTitleSegment was set and it was never attached.
        /// </summary>
        public void Dispose()
        {
            if (_winKeysInited)
            {
                try
                {
                    _ = JS.InvokeVoidAsync("nsForm.disposeWindowKeys", _pageRoot);
                }
                catch
                {
                    /* 切断後 */
                }
            }

            DirtyRegistry.Unregister(this, WindowId);
            SubWindow.UnregisterCloseHandler(WindowId);
            SelectedGalleno.PropertyChanged -= OnSelectedOfficeDisplayChanged;
        }

        /// <summary>
        /// Only changes to the selected office's name or code matter, since those are what
        /// WindowTitle reads. The update goes through InvokeAsync so it runs on the component's
        /// dispatcher whichever thread raises the event.
        /// </summary>
        private void OnSelectedOfficeDisplayChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName is not (nameof(ISelectedGallenoSeqService.SelectedGallenoName)
                or nameof(ISelectedGallenoSeqService.SelectedGallenoCode)))
                return;

            _ = InvokeAsync(() => SubWindow.UpdateWindowTitle(WindowId, WindowTitle));
        }

        /// <summary>
        /// When the loading guard says to skip confirmation, the window closes at once. Otherwise
        /// unsaved changes prompt a discard confirmation, and declining keeps the window open.
        /// </summary>
        public async Task<bool> CanCloseAsync()
        {
            if (NsCloseGuard.SkipConfirmWhileLoading(_loading)) return true;
            if (HasUnsavedChanges && !await MsgBoxPresets.ConfirmDiscardChanges(MsgBox))
                return false;
            return true;
        }

        /// <summary>
        /// Trims and maps null to empty, so the dirty check, validation and duplicate lookup see
        /// the same value. The code error is cleared on any change.
        /// </summary>
        private void OnCodeChanged(string code)
        {
            ClearFieldError(LocalGovOrgErrorField.Code);
            _code = code?.Trim() ?? "";
        }

        private void OnOrgNameResolved(string name) => _orgName = name ?? "";

        private void OnCodeKeyDown(KeyboardEventArgs e)
        {
            if (IsAltF(e)) OpenSearch();
        }

        /// <summary>
        /// Matches Alt+F without Ctrl or Meta. It checks both the physical key code and the
        /// produced character, so upper and lower case both work.
        /// </summary>
        private static bool IsAltF(KeyboardEventArgs e)
            => e.AltKey && !e.CtrlKey && !e.MetaKey
               && (e.Code == "KeyF" || e.Key is "f" or "F");

        /// <summary>
        /// Joins a fixed page label, the office segment and, for existing records only, the
        /// organization code and name. The office segment is OfficeTitleSegment when given,
        /// otherwise it is built from the selected office's code and name.
        /// </summary>
        private string WindowTitle => SubWindowTitle.Detail(
            "事業所市区町村詳細",
            OfficeTitleSegment ?? SubWindowTitle.Entity(SelectedGalleno.SelectedGallenoCode, SelectedGalleno.SelectedGallenoName),
            _isNew ? null : SubWindowTitle.Entity(_code, _orgName));

        private string GeoSubWindowTitle(params string[] segments) =>
            SubWindowTitle.Search(WindowTitle, segments);

        /// <summary>市区町村検索（オーバーレイ）を親に重ねて開く。確定で親へコードを返す。</summary>
        private void OpenSearch()
        {
            // The single-instance key includes WindowId, so each detail window owns at most one
            // search window. Opening it again reactivates the existing one and shows an
            // already-open notice. The keyword is added only when a prefecture name was found at
            // load.
            var args = new Dictionary<string, object>
            {
                // この詳細ウィンドウの上に重ねて開く。
                // 選んだ団体はこの画面の団体コードへ反映する。
                ["OwnerWindowId"] = WindowId,
                ["OnSelected"] = (Func<GeographyOptionDto, Task>)OnOrgPickedAsync,
                ["OnClosedWithoutSelection"] = (Func<Task>)OnSearchCancelledAsync
            };

            if (!string.IsNullOrWhiteSpace(_officePrefName))
                args["InitialKeyword"] = _officePrefName;

            var result = SubWindow.OpenWindow(
                typeof(GallenoNsj007SearchPage),
                null,
                args,
                GeoSubWindowTitle("市区町村コード検索"),
                singleInstanceKey: $"galleno-nsj007-search-{WindowId}",
                width: 640,
                height: 540,
                ownerWindowId: WindowId);

            if (result == SubWindowOpenOutcome.Reactivated)
                SnackbarPresets.AlreadyOpen(Snackbar);
        }

        /// <summary>
        /// Runs through InvokeAsync because the search window calls it. It overwrites the code and
        /// name, clears the code error, and renders so the change reaches the form. Focus then
        /// moves to the collection agent number field. JavaScript failures are ignored because the
        /// selection has already been applied.
        /// </summary>
        private Task OnOrgPickedAsync(GeographyOptionDto org)
        {
            return InvokeAsync(async () =>
            {
                _code = org.団体コード;
                _orgName = org.団体名 ?? "";
                ClearFieldError(LocalGovOrgErrorField.Code);
                StateHasChanged();

                try
                {
                    await JS.InvokeVoidAsync(
                        "nsForm.focusFirst",
                        _formRoot,
                        FirstErrorFocus.Selector(LocalGovOrgFields.CollAgentNo.FocusKey));
                }
                catch
                {
                    /* ignore */
                }
            });
        }

        /// <summary>
        /// After a cancelled search, focus returns to the code field.
        /// </summary>
        private Task OnSearchCancelledAsync()
        {
            return InvokeAsync(async () =>
            {
                try
                {
                    await JS.InvokeVoidAsync(
                        "nsForm.focusFirst",
                        _formRoot,
                        FirstErrorFocus.Selector(LocalGovOrgFields.Code.FocusKey));
                }
                catch
                {
                    /* ignore */
                }
            });
        }

        /// <summary>
        /// Local validation runs first. The existence lookup runs only in create mode, for a
        /// non-empty code that passed validation, so an invalid code never reaches Geography.
        /// Replace then installs the full error map of this attempt.
        /// </summary>
        private async Task OnSave()
        {
            if (_busy || _loading) return;
            if (!HasUnsavedChanges)
            {
                SnackbarPresets.NoInputChanges(Snackbar);
                return;
            }

            var errors = new Dictionary<LocalGovOrgErrorField, IReadOnlyList<string>>(
                LocalGovOrgValidation.ValidateAllDetailed(_code, _collAgentNo));

            // バリデーション NG を先に返し、全通過時のみ DB 照合を行う
            if (_isNew
                && !errors.ContainsKey(LocalGovOrgErrorField.Code)
                && !string.IsNullOrEmpty(_code)
                && string.IsNullOrEmpty(await Geography.GetNameAsync(_code)))
            {
                // For example, a well-formed five-digit code for which Geography returns no name
                // gets a not-exists message under the code field.
                errors[LocalGovOrgErrorField.Code] = new List<string>
                {
                    MsgText.NotExists(LocalGovOrgFields.Code.Display),
                };
            }

            _fieldErrors.Replace(errors);

            if (_fieldErrors.HasErrors)
            {
                SnackbarPresets.ErrorInputInvalid(Snackbar);
                // The focus move is queued rather than done here, so OnAfterRenderAsync runs it
                // after the error texts render.
                _errorFocus.Request(false);
                return;
            }

            // Without an office sequence nothing can be stored, so the warning comes before any
            // busy state is set.
            if (EffectiveSeq is not { } seq)
            {
                Snackbar.Warning("事業所が選択されていません。");
                return;
            }
            // Returns inside the try still reach finally, which clears both flags, so the
            // duplicate and declined-confirmation paths leave the page usable.
            _busy = true;
            try
            {
                _processing = true;
                _processingMessage = "確認中...";
                StateHasChanged();

                if (await IsCodeDuplicateAsync(seq))
                {
                    Snackbar.Warning(LocalGovOrgValidation.CodeDuplicateMessage);
                    return;
                }

                // The overlay is switched off while the confirmation dialog is open, and _busy
                // still blocks a second save.
                _processing = false;
                StateHasChanged();

                if (!await MsgBox.Confirm("保存します。よろしいですか？"))
                    return;

                _processing = true;
                _processingMessage = "保存中...";
                StateHasChanged();

                if (_isNew)
                    await LocalGovOrg.CreateAsync(seq, CreateLocalGovOrgRequest.FromInput(_code, _collAgentNo));
                else
                    await LocalGovOrg.UpdateAsync(seq, _code,
                        UpdateLocalGovOrgRequest.ForCollectionAgentNo(_collAgentNo));

                // Baselines take the saved values, so an existing record no longer reports unsaved
                // changes as the window closes.
                _baseCode = _code;
                _baseCollAgentNo = _collAgentNo;
                ChangeNotifier.NotifyChanged(_isNew ? "登録しました。" : "更新しました。");
                CloseSelf();
            }
            catch (LocalGovOrgCodeDuplicateException ex)
            {
                Snackbar.Warning(ex.Message);
            }
            catch (Exception)
            {
                SnackbarPresets.ErrorSaveFailed(Snackbar);
            }
            finally
            {
                _processing = false;
                _busy = false;
            }
        }

        /// <summary>
        /// Only create mode checks, since an edit keeps its existing code. For example, entering
        /// 13101 when the office list already contains 13101 returns true, and OnSave stops with
        /// the duplicate warning.
        /// </summary>
        private async Task<bool> IsCodeDuplicateAsync(GallenoSeq seq)
        {
            if (!_isNew)
                return false;

            var code = _code.Trim();
            if (string.IsNullOrEmpty(code))
                return false;

            var rows = await LocalGovOrg.GetListAsync(seq);
            return rows.Any(r => r.団体コード == code);
        }

        /// <summary>
        /// The button is rendered only for existing records, and without an office sequence this
        /// returns silently. The dialog's default focus is No, and any result other than Yes
        /// aborts, with finally clearing _busy.
        /// </summary>
        private async Task OnDelete()
        {
            if (_busy) return;
            if (EffectiveSeq is not { } seq) return;

            _busy = true;
            try
            {
                var mbResult = await MsgBox.ShowCustom(new Lanletro.Shared.Models.MessageBoxOptions
                {
                    Type = MessageBoxType.Confirm,
                    Title = "削除確認",
                    Message = (MarkupString)MsgText.ConfirmDelete("市区町村"),
                    YesButtonText = "削除",
                    NoButtonText = "キャンセル",
                    DefaultFocusButton = MessageBoxResult.No
                });

                if (mbResult != MessageBoxResult.Yes) return;

                _processing = true;
                _processingMessage = "削除中...";
                StateHasChanged();

                await LocalGovOrg.DeleteAsync(seq, _code);

                // Aligns the baseline so HasUnsavedChanges is false once the record is gone and
                // the window closes.
                _baseCollAgentNo = _collAgentNo;
                ChangeNotifier.NotifyChanged("削除しました。");
                CloseSelf();
            }
            catch (Exception)
            {
                SnackbarPresets.ErrorDeleteFailedFor(Snackbar, "市区町村");
            }
            finally
            {
                _processing = false;
                _busy = false;
            }
        }

        /// <summary>
        /// Prompts only when there are unsaved changes. After confirmation the baselines take the
        /// current values, then the window closes.
        /// </summary>
        private async Task OnCancel()
        {
            if (HasUnsavedChanges && !await MsgBoxPresets.ConfirmDiscardChanges(MsgBox))
                return;
            _baseCode = _code;
            _baseCollAgentNo = _collAgentNo;
            CloseSelf();
        }

        private void CloseSelf() => SubWindow.CloseWindow(WindowId);

        /// <summary>
        /// Injected services. JS, MsgBox, SubWindow and LocalGovOrg are used throughout the
        /// lifecycle above, not only in the import and export regions.
        /// </summary>
        [Inject] private IExportService ExportService { get; set; }
        [Inject] private IImportBindingMapper ImportMapper { get; set; }
        [Inject] private IFileOpenService FileOpen { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private ISnackbarService Snackbar { get; set; }
        [Inject] private IMessageBoxService MsgBox { get; set; }
        [Inject] private IDirtyTrackerRegistry DirtyRegistry { get; set; }
        [Inject] private ISubWindowService SubWindow { get; set; }
        [Inject] private IStaticMasterCache MasterCache { get; set; }
        [Inject] private IOfficeService OfficeService { get; set; }
        [Inject] private IGallenoMasterChangeNotifier ChangeNotifier { get; set; }
        [Inject] private ISelectedGallenoSeqService SelectedGalleno { get; set; }
        [Inject] private IGeographyService Geography { get; set; }
        [Inject] private ILocalGovOrgService LocalGovOrg { get; set; }

        #region Import

        /// <summary>
        /// Accepts one CSV or Excel file with exactly one data row. Zero rows warns, more than one
        /// is refused with the row count, and a parse format error is shown and stops the import.
        /// </summary>
        private async Task HandleImportClick()
        {
            var file = await FileOpen.OpenAsync();
            if (file is null) return;

            if (!ImportFileParser.IsSupportedFileName(file.FileName))
            {
                Snackbar.Error("CSV または Excel ファイル (.csv, .xlsx, .xls) を選択してください。");
                return;
            }

            ImportFileData rawData;
            try
            {
                using var stream = file.OpenStream();
                rawData = ImportFileParser.Parse(stream, file.FileName);
            }
            catch (ImportFileFormatException ex)
            {
                Snackbar.Error(ex.Message);
                return;
            }

            if (rawData.Rows.Count == 0)
            {
                Snackbar.Warning("ファイルにデータ行がありません。");
                return;
            }
            if (rawData.Rows.Count > 1)
            {
                Snackbar.Error(
                    $"ファイルに複数行({rawData.Rows.Count}件)のデータが含まれています。詳細インポートは1件のみ対応しています。");
                return;
            }

            // Takes the first mapped row; the file has exactly one data row at this point.
            var row = ImportMapper.MapFromFile<LocalGovOrgImportRowDto>(rawData, LocalGovOrgImport.Fields)[0];

            // Codes are compared after both pass through LocalGovOrgCode.FromInput. For an
            // existing record, a different code in the file aborts before any field changes, while
            // a null or empty code in the file leaves the current code as it is.
            var importCode = row.団体コード is null ? null : LocalGovOrgCode.FromInput(row.団体コード).Value;
            var curCode = LocalGovOrgCode.FromInput(_code).Value;
            if (!_isNew && !string.IsNullOrEmpty(importCode) && importCode != curCode)
            {
                Snackbar.Warning($"ファイルの{LocalGovOrgFields.Code.Display}({importCode})が、"
                               + $"この画面の{LocalGovOrgFields.Code.Display}({curCode})と一致しません。");
                return;
            }

            // In create mode a file code replaces the current one. A null collection agent number
            // leaves that field untouched, while a present one overwrites it and clears its error.
            if (_isNew && !string.IsNullOrEmpty(importCode))
            {
                _code = importCode;
                ClearFieldError(LocalGovOrgErrorField.Code);
            }

            if (row.徴収義務者番号 is not null)
            {
                _collAgentNo = row.徴収義務者番号;
                ClearFieldError(LocalGovOrgErrorField.CollAgentNo);
            }

            Snackbar.Success("ファイルの内容を反映しました。");
        }

        #endregion

        #region Export

        private Task OnExport() => ExportProcess();

        /// <summary>
        /// Exports the values currently in the form, including unsaved edits, as a single row. The
        /// completion notice appears only when the service reports true.
        /// </summary>
        private async Task ExportProcess()
        {
            var dto = new LocalGovOrgDto
            {
                団体コード = _code,
                団体名 = _orgName,
                徴収義務者番号 = _collAgentNo,
            };

            if (await ExportService.ExportWithFormatChoiceAsync(new[] { dto }, _exportDefinition, "事業所市区町村詳細"))
                SnackbarPresets.ExportCompleted(Snackbar);
        }

        #endregion
    }
}
