/*
 * One step of an import wizard, in which each distinct value of one bound column in the imported
 * file is mapped to a kubun code for Field. OnParametersSetAsync rebuilds a working copy of
 * Choices. It reloads the kubun options only when the Field instance changes, then pre-fills
 * unmapped values by reverse lookup against the options' codes and names. The table shows one
 * dropdown per value; selections edit only the working copy through SetChoice. HandleNext
 * optionally blocks when values are unset, then sends the working choices and a value-to-label map
 * through OnNext. Back and Cancel are forwarded straight to the parent's callbacks.
 */
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.CodeMaster;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Lanletro.Shared.Components.Import;

public class ImportWizardScreen : ComponentBase
{
    /// <summary>インポートデータのパース結果。</summary>
    [Parameter] public ImportFileData FileData { get; set; } = new();

    /// <summary>このステップの区分フィールド定義。</summary>
    [Parameter] public ImportMasterField? Field { get; set; }

    /// <summary>列割り当て。</summary>
    [Parameter] public Dictionary<string, string> Bind { get; set; } = new();

    /// <summary>未設定値のコード選択済み値（値→区分コード）。</summary>
    [Parameter] public Dictionary<string, string> Choices { get; set; } = new();

    /// <summary>
    /// 「次へ」で未設定値がある場合に警告を出すか。
    /// </summary>
    [Parameter] public bool ChoiceRequired { get; set; }

    /// <summary>
    /// Current is treated as 1-based: the dots loop runs from 1 to Total, and IsLast holds once
    /// Current reaches Total. For example, with Current 3 and Total 3, the button reads 完了.
    /// </summary>
    [Parameter] public int Current { get; set; }
    [Parameter] public int Total { get; set; }

    /// <summary>
    /// OnNext receives the working choices and, for each chosen value, the label of its code.
    /// </summary>
    [Parameter] public EventCallback<ImportWizardResult> OnNext { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>区分一覧の読み込み。</summary>
    [Inject] private IKubunLoader KubunLoader { get; set; } = null!;

    /// <summary>
    /// The message box is used for the load error and for the warning about unset values.
    /// </summary>
    [Inject] private IMessageBoxService MessageBox { get; set; } = null!;

    /// <summary>読み込み中表示のカスケード。</summary>
    [CascadingParameter] private IModalLoadingController? ModalLoadingCascade { get; set; }

    /// <summary>再描画で Choices（親の辞書）が参照ごと変わるため作業用にコピーして保持する。</summary>
    private Dictionary<string, string> _choices = new();

    /// <summary>このステップの区分一覧。</summary>
    private IReadOnlyList<CodeMasterOptionDto> _kubunOptions = Array.Empty<CodeMasterOptionDto>();

    /// <summary>
    /// This records the Field instance the options were loaded for; the comparison is by reference,
    /// so a new but equal instance triggers a reload.
    /// </summary>
    private ImportMasterField? _loadedField;
    /// <summary>
    /// This remembers the Field whose load failed, so the next attempt for the same instance runs
    /// as a retry with no loading overlay and no second error box.
    /// </summary>
    private ImportMasterField? _failedField;
    /// <summary>
    /// Set when Next is blocked by unset values, it highlights the unset rows until every value has
    /// a choice.
    /// </summary>
    private bool _showRequiredError;

    protected override async Task OnParametersSetAsync()
    {
        // The working copy is rebuilt from the parent's Choices every time parameters are set, so
        // the parent's dictionary is never edited here.
        _choices = new(Choices);
        // Options are loaded only when the Field reference differs from the one last loaded.
        if (!ReferenceEquals(_loadedField, Field))
        {
            // Trace: the first load fails, so _failedField becomes Field and _loadedField becomes
            // null. On the next parameter set with the same Field, the references differ again and
            // the load reruns as a retry. If that also fails, _loadedField is reset again, so each
            // later parameter set tries once more.
            var isRetry = ReferenceEquals(_failedField, Field);
            _loadedField = Field;
            string? failureMessage = null;
            // The overlay is shown only on the first attempt, and the finally block hides it
            // whether the load succeeds or throws.
            if (!isRetry) ModalLoadingCascade?.Show("読み込み中...");
            try
            {
                _kubunOptions = await KubunLoader.LoadAsync(Field);
                _failedField = null;
            }
            catch (Exception ex)
            {
                _kubunOptions = Array.Empty<CodeMasterOptionDto>();
                // Only ApiUserFacingException messages are shown as they are; any other exception
                // gets a generic message.
                failureMessage = ex is ApiUserFacingException
                    ? ex.Message
                    : "予期しないエラーです。繰り返し発生する場合はお問い合わせください。";
            }
            finally
            {
                if (!isRetry) ModalLoadingCascade?.Hide();
            }
            if (failureMessage != null)
            {
                if (!isRetry)
                {
                    _failedField = Field;
                    await MessageBox.Error(failureMessage, "エラー");
                }
                // Clearing _loadedField after a failure makes the next OnParametersSetAsync
                // attempt the load again.
                _loadedField = null;
            }
        }

        // 未設定の値を区分のコード／名称から事前解決する。
        var options = _kubunOptions.Select(o => (o.Code, o.Name)).ToList();
        // Values already in the working copy keep their choice. The others get the code that
        // FindCode returns against the (code, name) pairs, or stay unset when it returns null.
        // After a failed load the option list is empty.
        foreach (var value in GetImportValues())
        {
            if (_choices.ContainsKey(value)) continue;
            var code = CodeNameReverse.FindCode(value, options);
            if (code != null) _choices[value] = code;
        }
    }

    /// <summary>取込ファイル上でのこの区分項目の値一覧（空欄含む）。</summary>
    private List<string> GetImportValues() =>
        ImportColumnValues.DistinctWithEmpty(FileData, Bind, Field!.Id);

    /// <summary>
    /// This is true for any value present in the working copy, whether it came from the parent, the
    /// reverse lookup or the user.
    /// </summary>
    private bool IsAutoMatched(string importValue) => _choices.ContainsKey(importValue);

    private string? GetChoiceFor(string importValue) =>
        _choices.GetValueOrDefault(importValue);

    // このステップ・項目の未設定値のコード選択を変更する。
    private void SetChoice(string importValue, string? code)
    {
        // A null code, as sent when the dropdown is cleared, removes the mapping and makes the
        // value unset again.
        if (code == null)
            _choices.Remove(importValue);
        else
            _choices[importValue] = code;
        // The error highlight is cleared as soon as no value is left unset; it is only ever set
        // again by HandleNext.
        if (_showRequiredError && !HasUnset) _showRequiredError = false;
    }

    /// <summary>
    /// A code missing from the loaded options, for example after a failed load, is shown as the raw
    /// code.
    /// </summary>
    private string KubunLabel(string code)
    {
        var choice = _kubunOptions.FirstOrDefault(o => o.Code == code);
        return choice != null
            ? ImportKubunCellEdit.OptionLabel(Field!, choice)
            : code;
    }

    /// <summary>
    /// A new list is built on each access, including once per table row during rendering.
    /// </summary>
    private IReadOnlyList<string> KubunCodes => _kubunOptions.Select(o => o.Code).ToList();

    private bool IsLast => Current >= Total;
    /// <summary>
    /// GetImportValues is recomputed on every call, so this reflects the current file data and
    /// bindings.
    /// </summary>
    private bool HasUnset => GetImportValues().Any(v => !_choices.ContainsKey(v));

    private async Task HandleNext()
    {
        // When ChoiceRequired is false, unset values pass through and are simply absent from the
        // result dictionaries.
        if (ChoiceRequired && HasUnset)
        {
            _showRequiredError = true;
            await MessageBox.Warning("未設定の区分値があります。", "警告");
            return;
        }

        // 値ごとの区分ラベル
        var kubunLabels = _choices.ToDictionary(kv => kv.Key, kv => KubunLabel(kv.Value));
        // The labels map each mapped import value to its code's label, and the working dictionary
        // itself is passed on with them.
        await OnNext.InvokeAsync(new ImportWizardResult(_choices, kubunLabels));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "import-wizard-root");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "import-wizard-body");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "import-wizard-top");
        builder.OpenElement(6, "div");
        builder.AddMarkupContent(7, "<div class=\"import-wizard-subtitle\">区分の値を設定してください</div>");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "import-wizard-field-name");
        // Rendering dereferences Field, so Field must be set before this step is shown.
        builder.AddContent(10, Field!.Label);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "import-wizard-progress");
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "import-wizard-progress-text");
        builder.AddContent(15, Current);
        builder.AddContent(16, " / ");
        builder.AddContent(17, Total);
        builder.CloseElement();
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "import-wizard-dots");
        // One dot is drawn per step, and the dot whose step equals Current gets the active
        // modifier.
        for (var step = 1; step <= Total; step++)
        {
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "import-wizard-dot " + (step == Current ? "import-wizard-dot--active" : ""));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "import-wizard-table-wrapper");
        builder.OpenElement(24, "table");
        builder.AddAttribute(25, "class", "import-wizard-table");
        builder.AddMarkupContent(26, "<thead><tr><th class=\"import-wiz-th-num\"></th><th class=\"import-wiz-th\">取込データの値</th><th class=\"import-wiz-th\">システムの区分値</th></tr></thead>");
        builder.OpenElement(27, "tbody");
        // The row number shown is index + 1, so rows are numbered from 1.
        var values = GetImportValues();
        for (var index = 0; index < values.Count; index++)
        {
            var value = values[index];
            var autoMatched = IsAutoMatched(value);
            var choice = GetChoiceFor(value);
            builder.OpenElement(28, "tr");
            builder.OpenElement(29, "td");
            builder.AddAttribute(30, "class", "import-wiz-td-num");
            builder.AddContent(31, index + 1);
            builder.CloseElement();
            builder.OpenElement(32, "td");
            builder.AddAttribute(33, "class", "import-wiz-td");
            // An empty import value is displayed as (空) in place of blank text.
            builder.AddContent(34, string.IsNullOrEmpty(value) ? "(空)" : value);
            builder.CloseElement();
            builder.OpenElement(35, "td");
            builder.OpenElement(36, "div");
            // The error class applies only to rows still unset while _showRequiredError is set.
            builder.AddAttribute(37, "class", _showRequiredError && !_choices.ContainsKey(value) ? "import-wizard-dropdown-error" : "");
            builder.OpenComponent<NsDropDown<string>>(38);
            builder.AddComponentParameter(39, "Value", choice);
            // The value variable is declared inside the loop body, so each dropdown's callback
            // updates its own row.
            builder.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetChoice(value, v)));
            builder.AddComponentParameter(41, "Items", KubunCodes);
            // The dropdown items are codes, and KubunLabel turns each code into its display label.
            builder.AddComponentParameter(42, "ToLabel", (Func<string, string>)KubunLabel);
            builder.AddComponentParameter(43, "Clearable", true);
            builder.AddComponentParameter(44, "FullWidth", true);
            builder.AddComponentParameter(45, "Height", "1.875rem");
            // The placeholder reads 自動 for a value that already has a choice; otherwise it depends
            // on ChoiceRequired.
            builder.AddComponentParameter(46, "Placeholder", autoMatched ? "自動" : ChoiceRequired ? "要設定" : "未設定");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "import-footer");
        builder.OpenComponent<NsButton>(49);
        builder.AddComponentParameter(50, "Text", "キャンセル");
        builder.AddComponentParameter(51, "Variant", Variant.Outlined);
        builder.AddComponentParameter(52, "Color", Color.Default);
        // Cancel and Back invoke the parent's callbacks directly, without touching the working
        // choices.
        builder.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.CloseComponent();
        builder.AddMarkupContent(54, "<div style=\"flex:1;\"></div>");
        builder.OpenComponent<NsButton>(55);
        builder.AddComponentParameter(56, "Text", "戻る");
        builder.AddComponentParameter(57, "Variant", Variant.Outlined);
        builder.AddComponentParameter(58, "Color", Color.Default);
        builder.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddComponentParameter(60, "Width", "5rem");
        builder.CloseComponent();
        builder.OpenComponent<NsButton>(61);
        // The primary button reads 完了 on the last step and 次へ otherwise, and it always goes
        // through HandleNext.
        builder.AddComponentParameter(62, "Text", IsLast ? "完了" : "次へ");
        builder.AddComponentParameter(63, "Variant", Variant.Filled);
        builder.AddComponentParameter(64, "Color", Color.Primary);
        builder.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleNext));
        builder.AddComponentParameter(66, "Width", "5rem");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
