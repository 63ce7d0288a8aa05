/*
 * Renders the first step of a file import: a drop zone that takes a CSV or Excel file by click or
 * by drag and drop, settings for the start row and for how the first row is treated, and a footer
 * with Cancel and Next buttons. A click goes through the injected file-open service. A drop is
 * read by a JavaScript module, loaded after the first render, which calls back into OnFileDropped
 * with the file name and Base64 content. Both paths reject an invalid start row, ask for
 * confirmation when a file is already loaded, parse the bytes with the chosen settings and hand
 * the result to the parent through OnFileLoaded. The parent owns the loaded file name and passes
 * it back through CurrentFileName, which locks the settings and shows the Next button.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Services.MessageBox;

namespace Lanletro.Shared.Components.Import;

/// <summary>
/// 取込スタート画面（ドロップゾーン + 詳細設定 + フッター）。
/// </summary>
public class ImportStartScreen : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Path of the JavaScript module imported on first render. It must export an init function
    /// taking the drop zone element and the .NET reference, and a dispose function taking the
    /// element.
    /// </summary>
    private const string DropModulePath = "./_content/Lanletro.Shared/js/import-file-drop.js";
    /// <summary>
    /// CSS isolation scope attribute added to every element rendered here and repeated inside the
    /// markup strings, so the component's scoped styles apply. It must stay equal to the value
    /// written in those strings.
    /// </summary>
    private const string ScopeAttribute = "b-dm8740pz6n";

    /// <summary>
    /// Set by dependency injection before any lifecycle method runs, hence the null-forgiving
    /// initializers.
    /// </summary>
    [Inject] private IFileOpenService FileOpen { get; set; } = null!;
    [Inject] private IMessageBoxService MessageBox { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>読込済みファイル名（指定時はドロップゾーンに表示名を表示）。</summary>
    [Parameter] public string? CurrentFileName { get; set; }

    /// <summary>現在の先頭行の扱い（既に取り込み済みのファイルの場合はこの値を表示する）</summary>
    [Parameter] public ImportHeadMode CurrentHeadMode { get; set; }

    /// <summary>現在の読込開始行（既に取り込み済みのファイルの場合はこの値を表示する）</summary>
    [Parameter] public int CurrentStartRow { get; set; } = 1;

    /// <summary>
    /// 取込内容確認で手修正が行われていたか（再取込の確認メッセージ分岐に渡す）。
    /// </summary>
    [Parameter] public bool HasCellEdits { get; set; }

    /// <summary>ファイル選択（クリック or ドラッグ＆ドロップ）後に設定値込みで呼ばれる。</summary>
    [Parameter] public EventCallback<(string FileName, ImportFileData FileData, ImportHeadMode HeadMode, int StartRow)> OnFileLoaded { get; set; }

    /// <summary>
    /// Raised only by the Next button, which is rendered only once CurrentFileName is set.
    /// </summary>
    [Parameter] public EventCallback OnNext { get; set; }
    /// <summary>
    /// Bound directly to the Cancel button, with no confirmation step.
    /// </summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Working copy of the head mode, seeded from CurrentHeadMode in OnInitialized and passed both
    /// to the parser and to OnFileLoaded.
    /// </summary>
    private ImportHeadMode _headMode;
    private int _startRow;
    /// <summary>
    /// True while the start-row box holds something other than an integer of at least 1. Both
    /// file-loading paths return early while it is set.
    /// </summary>
    private bool _startRowError;
    /// <summary>
    /// Drives the highlight class on the drop zone and is toggled only by the Blazor drag events.
    /// </summary>
    private bool _isDragOver;
    private string? _errorMessage;
    /// <summary>
    /// True while a file is being read. It hides the empty-state prompt and shows the loading
    /// overlay.
    /// </summary>
    private bool _loading;

    /// <summary>
    /// Captured during rendering and passed to the JS module, so it is only usable after the first
    /// render.
    /// </summary>
    private ElementReference _dropzoneRef;
    /// <summary>
    /// Both references stay null if the first-render JS setup never completed, which DisposeAsync
    /// checks for.
    /// </summary>
    private IJSObjectReference? _dropModule;
    private DotNetObjectReference<ImportStartScreen>? _dotNetRef;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Setup runs once, after the drop zone's element reference has been captured by the first
        // render.
        if (!firstRender) return;

        // Lets the JS module call OnFileDropped on this instance. It is released in DisposeAsync.
        _dotNetRef = DotNetObjectReference.Create(this);
        _dropModule = await JS.InvokeAsync<IJSObjectReference>("import", DropModulePath);
        await _dropModule.InvokeVoidAsync("init", _dropzoneRef, _dotNetRef);
    }

    public async ValueTask DisposeAsync()
    {
        // Null when disposal happens before the module finished loading. In that case only the
        // .NET reference is released.
        if (_dropModule is not null)
        {
            try
            {
                // Asks the module to detach from the element first. Each step has its own try, so
                // a failure here still lets the module reference be released.
                await _dropModule.InvokeVoidAsync("dispose", _dropzoneRef);
            }
            catch
            {
                // 画面遷移中の切断などで失敗しても握りつぶす
            }
            try
            {
                await _dropModule.DisposeAsync();
            }
            catch
            {
                // モジュール参照の破棄失敗は無視する
            }
        }
        // Released after the JS side has been asked to detach.
        _dotNetRef?.Dispose();
    }

    /// <summary>
    /// 読込済みファイルがある状態で、それを置き換える操作（読込開始行を含む）が行われる場合、
    /// 取込内容確認で修正済みの内容も含めて破棄されることを通知し確認を取る。
    /// 未読込なら確認不要 true を返す。
    /// </summary>
    private async Task<bool> ConfirmDiscardIfNeededAsync()
    {
        // With no file loaded there is nothing to discard, so no dialog is shown.
        if (CurrentFileName is null) return true;

        // The warning mentions hand edits only when the parent reports them through HasCellEdits.
        string message = HasCellEdits
            ? "取込内容確認で修正した内容と、現在の結び付け設定は破棄されます。よろしいですか？"
            : "現在の結び付け内容は破棄されます。よろしいですか？";
        return await MessageBox.ConfirmWarning(message);
    }

    /// <summary>
    /// JS 側からドラッグ＆ドロップされたファイルを受け取る。
    /// </summary>
    [JSInvokable]
    public async Task OnFileDropped(string fileName, string base64Content)
    {
        // Drops are ignored silently while the start-row input is invalid, matching the click
        // path.
        if (_startRowError) return;

        // Declining the confirmation leaves the current file and mapping untouched.
        if (!await ConfirmDiscardIfNeededAsync()) return;

        _errorMessage = null;
        _loading = true;
        try
        {
            // A malformed Base64 string throws FormatException here, which is reported through the
            // general catch.
            byte[] bytes = System.Convert.FromBase64String(base64Content);
            await LoadFromResult(new FileOpenResult(fileName, bytes));
        }
        catch (ImportFileFormatException ex)
        {
            // Format errors carry a message that is shown to the user as is.
            _errorMessage = ex.Message;
        }
        catch (System.Exception ex)
        {
            _errorMessage = MsgText.ImportFileReadFailedWith(ex.Message);
        }
        finally
        {
            _loading = false;
        }
        // Needed because this method is called from JavaScript rather than from a Blazor event, so
        // no re-render happens automatically. It shows the cleared loading state and any error.
        StateHasChanged();
    }

    protected override void OnInitialized()
    {
        // Runs once per component instance, so later changes the parent makes to CurrentHeadMode
        // or CurrentStartRow do not reach these fields.
        _headMode = CurrentHeadMode;
        _startRow = CurrentStartRow;
    }

    /// <summary>
    /// ファイル読込済みのとき、読込開始行/先頭行の扱いは編集不可にする。
    /// </summary>
    private bool SettingsLocked => CurrentFileName is not null;

    /// <summary>
    /// Example: entering 3 sets the start row to 3 and clears the error. Entering 0, -2, 1.5 or
    /// nothing sets the error and keeps the previous row, which the parser would still receive.
    /// </summary>
    private void HandleStartRowChange(ChangeEventArgs e)
    {
        // 入力値が不正な場合は最後の確定値を維持して、エラーメッセージだけ表示する。
        if (int.TryParse(e.Value?.ToString(), out int value) && value >= 1)
        {
            _startRow = value;
            _startRowError = false;
        }
        else
        {
            _startRowError = true;
        }
    }

    private async Task HandleSelectClick()
    {
        // Same guard as the drop path: no picker opens while the start row is invalid.
        if (_startRowError) return;

        if (!await ConfirmDiscardIfNeededAsync()) return;

        _errorMessage = null;
        _loading = true;
        try
        {
            // Null means the picker was closed without a file. The finally block still clears the
            // loading flag.
            FileOpenResult? result = await FileOpen.OpenAsync();
            if (result is null) return;
            await LoadFromResult(result);
        }
        catch (ImportFileFormatException ex)
        {
            _errorMessage = ex.Message;
        }
        catch (System.IO.IOException)
        {
            // 選択したファイルを Excel など他のアプリで開いたままだと共有割当エラーになる
            _errorMessage = "ファイルを読み込めませんでした。他のアプリケーションでファイルが開かれている場合は閉じてから再度お試しください。";
        }
        catch (System.Exception ex)
        {
            _errorMessage = MsgText.ImportFileReadFailedWith(ex.Message);
        }
        finally
        {
            // No StateHasChanged is needed here because this method runs as an EventCallback,
            // which re-renders once the task completes.
            _loading = false;
        }
    }

    private async Task HandleNext()
    {
        await OnNext.InvokeAsync();
    }

    // 保守性を考慮して、ドロップゾーンのドラッグ状態は Blazor イベントで管理する。
    // ファイルの読み取りは JS 相互運用（init）で行う。
    private void HandleDragOver() => _isDragOver = true;
    private void HandleDragLeave() => _isDragOver = false;
    /// <summary>
    /// A drop only ends the highlight. The file contents are read by the JS module set up in
    /// OnAfterRenderAsync.
    /// </summary>
    private void HandleDrop() => _isDragOver = false;

    private async Task LoadFromResult(FileOpenResult result)
    {
        // Checked by file name before any parsing. An unsupported extension sets the message and
        // returns without throwing and without calling OnFileLoaded.
        if (!ImportFileParser.IsSupportedFileName(result.FileName))
        {
            _errorMessage = "CSV または Excel ファイル (.csv, .xlsx, .xls) を選択してください。";
            return;
        }

        using MemoryStream ms = result.OpenStream();
        // Parse errors propagate to the callers' catch blocks. Because of the using declaration,
        // the stream stays open until this method returns.
        ImportFileData fileData = ImportFileParser.Parse(ms, result.FileName, _headMode, _startRow);
        // The settings used for parsing are sent with the data, so the parent receives exactly the
        // values the data was parsed with.
        await OnFileLoaded.InvokeAsync((result.FileName, fileData, _headMode, _startRow));
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match elements between renders. Any
    /// new element needs new numbers that are unique within this method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "import-start-root");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "import-start-body");
        builder.AddAttribute(5, ScopeAttribute);
        builder.AddMarkupContent(6, "<p class=\"import-start-instruction\" b-dm8740pz6n>\r\n            取り込むファイルを選択してください。<br b-dm8740pz6n>\r\n            対応形式：CSV (.csv)、Excel (.xlsx / .xls)\r\n        </p>\r\n\r\n        ");

        // ドロップゾーン
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "import-dropzone " + (_isDragOver ? "import-dropzone--over" : ""));
        // Default handling is cancelled on dragover and drop. The browser only allows a drop when
        // dragover is cancelled, and an uncancelled drop would make it open the file itself.
        builder.AddEventPreventDefaultAttribute(9, "ondragover", true);
        builder.AddAttribute(10, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragOver));
        builder.AddAttribute(11, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragLeave));
        builder.AddEventPreventDefaultAttribute(12, "ondrop", true);
        builder.AddAttribute(13, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, HandleDrop));
        // The whole drop zone is clickable and opens the file picker through HandleSelectClick.
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSelectClick));
        builder.AddAttribute(15, ScopeAttribute);
        builder.AddElementReferenceCapture(16, value => _dropzoneRef = value);

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "import-dropzone-content");
        builder.AddAttribute(19, ScopeAttribute);
        // Three states: a loaded file shows its name, even while loading. With no file and not
        // loading, the prompt is shown. While loading with no file, the content stays empty and
        // only the overlay is seen.
        if (CurrentFileName != null)
        {
            builder.OpenComponent<MudIcon>(20);
            builder.AddComponentParameter(21, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 2c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6H6zm7 7V3.5L18.5 9H13z\"/>");
            builder.AddComponentParameter(22, "Style", "font-size:3rem; color:#2563eb;");
            builder.CloseComponent();
            builder.AddMarkupContent(23, "\r\n                    ");
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "import-dropzone-text");
            builder.AddAttribute(26, ScopeAttribute);
            builder.AddContent(27, CurrentFileName);
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n                    ");
            builder.AddMarkupContent(29, "<span class=\"import-dropzone-sub\" b-dm8740pz6n>別のファイルをドラッグ＆ドロップ、またはクリックして選択</span>");
        }
        else if (!_loading)
        {
            builder.OpenComponent<MudIcon>(30);
            builder.AddComponentParameter(31, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm4 18H6V4h7v5h5v11zM8 15.01l1.41 1.41L11 14.84V19h2v-4.16l1.59 1.59L16 15.01 12.01 11z\"/>");
            builder.AddComponentParameter(32, "Style", "font-size:3rem; color:#b3b3b3;");
            builder.CloseComponent();
            builder.AddMarkupContent(33, "\r\n                    ");
            builder.AddMarkupContent(34, "<span class=\"import-dropzone-text\" b-dm8740pz6n>ファイルをドラッグ＆ドロップ、またはクリックして選択</span>\r\n                    ");
            builder.AddMarkupContent(35, "<span class=\"import-dropzone-sub\" b-dm8740pz6n>CSV / Excel ファイル（最大 10MB）</span>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(36, "\r\n            ");

        // Overlay inside the drop zone, visible only while _loading is true. Zero scrim opacity
        // means the zone underneath is not dimmed.
        builder.OpenComponent<NsLoading>(37);
        builder.AddComponentParameter(38, "Visible", _loading);
        builder.AddComponentParameter(39, "Message", "読み込み中...");
        builder.AddComponentParameter(40, "Size", (Size?)Size.Medium);
        builder.AddComponentParameter(41, "MessageStyle", "font-size:0.875rem;color:#6b7280;");
        builder.AddComponentParameter(42, "ScrimOpacity", (double?)0d);
        builder.CloseComponent();
        builder.CloseElement();

        // Shows the last load error until the next load attempt clears it.
        if (_errorMessage != null)
        {
            builder.OpenComponent<MudAlert>(43);
            builder.AddComponentParameter(44, "Severity", Severity.Error);
            builder.AddComponentParameter(45, "Class", "import-start-error");
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(content => content.AddContent(47, _errorMessage)));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(48, "\r\n\r\n    ");

        // 詳細設定
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "import-settings");
        builder.AddAttribute(51, ScopeAttribute);
        // While a file is loaded, the note explains why the settings below are disabled.
        if (SettingsLocked)
        {
            builder.AddMarkupContent(52, "<div class=\"import-settings-locked-note\" b-dm8740pz6n>読込開始行・先頭行の扱いを変更するには、ファイルを選び直してください。</div>");
        }

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "import-settings-row");
        builder.AddAttribute(55, ScopeAttribute);
        builder.AddMarkupContent(56, "<span class=\"import-settings-label\" b-dm8740pz6n>読込開始行</span>\r\n            ");
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "import-settings-control");
        builder.AddAttribute(59, ScopeAttribute);
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "import-start-row-wrap");
        builder.AddAttribute(62, ScopeAttribute);
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "import-start-row-field");
        builder.AddAttribute(65, ScopeAttribute);
        builder.OpenElement(66, "input");
        builder.AddAttribute(67, "type", "number");
        // The error class and message reflect _startRowError. The input is disabled while a file
        // is loaded.
        builder.AddAttribute(68, "class", "import-start-row-input " + (_startRowError ? "import-start-row-input--error" : ""));
        builder.AddAttribute(69, "min", "1");
        builder.AddAttribute(70, "value", _startRow);
        builder.AddAttribute(71, "disabled", SettingsLocked);
        // Only onchange is handled, so the value is read when the entry is committed, not on every
        // keystroke.
        builder.AddAttribute(72, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleStartRowChange));
        builder.AddAttribute(73, ScopeAttribute);
        builder.CloseElement();
        builder.AddMarkupContent(74, "\r\n                        ");
        builder.AddMarkupContent(75, "<span class=\"import-start-row-unit\" b-dm8740pz6n>行目から読み込む</span>");
        builder.CloseElement();
        if (_startRowError)
        {
            builder.AddMarkupContent(76, "<span class=\"import-start-row-error\" b-dm8740pz6n>1以上の整数を入力してください</span>");
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(77, "\r\n        <div class=\"import-settings-divider\" b-dm8740pz6n></div>\r\n        ");

        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "import-settings-row");
        builder.AddAttribute(80, ScopeAttribute);
        builder.AddMarkupContent(81, "<span class=\"import-settings-label\" b-dm8740pz6n>先頭行の扱い</span>\r\n            ");
        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "import-settings-control");
        builder.AddAttribute(84, ScopeAttribute);

        builder.OpenElement(85, "label");
        builder.AddAttribute(86, "class", "import-radio-label");
        builder.AddAttribute(87, ScopeAttribute);
        builder.OpenElement(88, "input");
        builder.AddAttribute(89, "type", "radio");
        // All three radios share one name, so the browser treats them as a group. Each onchange
        // sets its own mode, and checked is recomputed from _headMode on every render.
        builder.AddAttribute(90, "name", "headMode");
        builder.AddAttribute(91, "disabled", SettingsLocked);
        builder.AddAttribute(92, "checked", _headMode == ImportHeadMode.AsName);
        builder.AddAttribute(93, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => _headMode = ImportHeadMode.AsName));
        builder.AddAttribute(94, ScopeAttribute);
        builder.CloseElement();
        builder.AddMarkupContent(95, "\r\n                    項目名称として使用\r\n                ");
        builder.CloseElement();
        builder.AddMarkupContent(96, "\r\n                ");

        builder.OpenElement(97, "label");
        builder.AddAttribute(98, "class", "import-radio-label");
        builder.AddAttribute(99, ScopeAttribute);
        builder.OpenElement(100, "input");
        builder.AddAttribute(101, "type", "radio");
        builder.AddAttribute(102, "name", "headMode");
        builder.AddAttribute(103, "disabled", SettingsLocked);
        builder.AddAttribute(104, "checked", _headMode == ImportHeadMode.AsData);
        builder.AddAttribute(105, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => _headMode = ImportHeadMode.AsData));
        builder.AddAttribute(106, ScopeAttribute);
        builder.CloseElement();
        builder.AddMarkupContent(107, "\r\n                    1件目のデータとして取り込む\r\n                ");
        builder.CloseElement();
        builder.AddMarkupContent(108, "\r\n                ");

        builder.OpenElement(109, "label");
        builder.AddAttribute(110, "class", "import-radio-label");
        builder.AddAttribute(111, ScopeAttribute);
        builder.OpenElement(112, "input");
        builder.AddAttribute(113, "type", "radio");
        builder.AddAttribute(114, "name", "headMode");
        builder.AddAttribute(115, "disabled", SettingsLocked);
        builder.AddAttribute(116, "checked", _headMode == ImportHeadMode.Ignore);
        builder.AddAttribute(117, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => _headMode = ImportHeadMode.Ignore));
        builder.AddAttribute(118, ScopeAttribute);
        builder.CloseElement();
        builder.AddMarkupContent(119, "\r\n                    無視する\r\n                ");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(120, "\r\n\r\n    ");

        // フッター
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "import-footer");
        builder.AddAttribute(123, ScopeAttribute);
        builder.OpenComponent<NsButton>(124);
        builder.AddComponentParameter(125, "Text", "キャンセル");
        builder.AddComponentParameter(126, "Variant", Variant.Outlined);
        builder.AddComponentParameter(127, "Color", Color.Default);
        // OnCancel from the parent is passed straight through.
        builder.AddComponentParameter(128, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.CloseComponent();
        // Next appears only after a file has been loaded. The empty flex box before it pushes it
        // to the far end of the footer.
        if (CurrentFileName != null)
        {
            builder.AddMarkupContent(129, "<div style=\"flex:1;\" b-dm8740pz6n></div>\r\n            ");
            builder.OpenComponent<NsButton>(130);
            builder.AddComponentParameter(131, "Text", "次へ");
            builder.AddComponentParameter(132, "Variant", Variant.Filled);
            builder.AddComponentParameter(133, "Color", Color.Primary);
            builder.AddComponentParameter(134, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleNext));
            builder.AddComponentParameter(135, "Width", "5rem");
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
