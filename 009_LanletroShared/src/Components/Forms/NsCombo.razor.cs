/*
 * A generic Blazor combo box built on MudAutocomplete, optionally wrapped in a MudTooltip, that
 * adds required-field validation, alias lookup, width- and dash-tolerant search, Delete-to-clear
 * and per-item font sizing. BuildRenderTree decides whether to wrap ComboBody in a tooltip, and
 * ComboBody routes the autocomplete's search, value changes, blur and item template back into this
 * class, with an NsErrorText placed below it. Validate sets _isError, which drives both the
 * Required message and the container's background variable. The component reference captured
 * during render is needed by OnAfterRenderAsync and OnRootKeyDown, and a Delete-triggered refocus
 * only runs on the following render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using MudBlazor;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Helpers;

namespace Lanletro.Shared.Components.Forms;

public class NsCombo<TypeParam> : ComponentBase
{
    [Parameter]
    public IEnumerable<TypeParam> Items { get; set; } = [];

    [Parameter]
    public string? Tooltip { get; set; }

    /// <summary>異体字・表記ゆれの別名を正規名に引く辞書。</summary>
    [Parameter]
    public IReadOnlyDictionary<string, TypeParam>? SearchAliases { get; set; }

    [Parameter]
    public string Label { get; set; } = "";

    [Parameter]
    public IEnumerable<string>? CustomErrorTexts { get; set; }

    [Parameter]
    public bool CollapseErrors { get; set; } = false;

    [Parameter]
    public bool HideErrorText { get; set; } = false;

    /// <summary>
    /// Also overwritten locally in OnValueChanged, so the shown selection and validation use the
    /// new value before the parent passes it back.
    /// </summary>
    [Parameter]
    public TypeParam? Value { get; set; }

    /// <summary>コンボボックス項目の接頭辞記号（"+" など）。null のときは表示しない。</summary>
    [Parameter]
    public Func<TypeParam, string>? ToPrefix { get; set; }

    /// <summary>
    /// コンボボックス項目の相対 font-size 倍率。1.0 が通常、1.2 が 20% 拡大、null はサイズ指定なし。
    /// ドロップダウンリストのみに影響し、選択値表示は通常サイズのまま。
    /// </summary>
    [Parameter]
    public Func<TypeParam, double>? ToFontSize { get; set; }

    /// <summary>
    /// Labels serve display, every search comparison, the echo check in SearchAsync, the Delete
    /// check and AutoWidth; the default yields an empty string for null.
    /// </summary>
    [Parameter]
    public Func<TypeParam, string> ToLabel { get; set; } = x => x?.ToString() ?? "";

    [Parameter]
    public EventCallback<TypeParam> ValueChanged { get; set; }

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public bool Dense { get; set; } = true;

    [Parameter]
    public Margin Margin { get; set; } = Margin.Dense;

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Width { get; set; }

    [Parameter]
    public bool AutoWidth { get; set; }

    [Parameter]
    public string? Height { get; set; }

    [Parameter]
    public bool Required { get; set; } = false;

    [Parameter]
    public bool Clearable { get; set; } = false;

    [Parameter]
    public bool Disabled { get; set; } = false;

    [Parameter]
    public bool ReadOnly { get; set; } = false;

    [Parameter]
    public bool FullWidth { get; set; } = false;

    [Parameter]
    public int? MaxItems { get; set; }

    /// <summary>
    /// true のとき、表示後の描画で一度だけドロップダウンを開く。
    /// </summary>
    [Parameter]
    public bool AutoOpen { get; set; } = false;

    /// <summary>
    /// 項目テンプレートで使うフォント px の基準値。
    /// 実効 px = BaseFontSizePx × (ToFontSize?.Invoke(item) ?? 1d)。
    /// </summary>
    [Parameter]
    public double BaseFontSizePx { get; set; } = 16;

    /// <summary>
    /// Filled by the reference capture in ComboBody, so it is null until the first render; every
    /// user checks for null.
    /// </summary>
    private MudAutocomplete<TypeParam>? _autocomplete;
    /// <summary>
    /// Keeps AutoOpen to a single open per instance, even though OnAfterRenderAsync runs after
    /// every render.
    /// </summary>
    private bool _autoOpened = false;
    /// <summary>
    /// Written only by Validate; true means Required is set and the value counts as empty.
    /// </summary>
    private bool _isError = false;
    /// <summary>
    /// Set by the Delete handler and consumed by the next OnAfterRenderAsync.
    /// </summary>
    private bool _refocusQueued = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The tooltip branch uses sequence numbers 0–9 and the plain branch uses 10, so the diff
        // can tell the two shapes apart when Tooltip changes between renders.
        if (!string.IsNullOrEmpty(Tooltip))
        {
            builder.OpenComponent<MudTooltip>(0);
            builder.AddAttribute(1, "Placement", Placement.Right);
            builder.AddAttribute(2, "Arrow", true);
            builder.AddAttribute(3, "Inline", false);
            builder.AddAttribute(4, "ShowOnFocus", false);
            builder.AddAttribute(5, "TooltipContent", (RenderFragment)(content =>
            {
                content.OpenElement(6, "div");
                content.AddAttribute(7, "style", "white-space:pre-line; text-align:left;");
                content.AddContent(8, Tooltip);
                content.CloseElement();
            }));
            // ComboBody is passed as ChildContent, so the tooltip wraps the whole container, error
            // text included.
            builder.AddAttribute(9, "ChildContent", ComboBody);
            builder.CloseComponent();
            return;
        }
        builder.AddContent(10, ComboBody);
    }

    private RenderFragment ComboBody => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-dropdown-root " + Class);
        builder.AddAttribute(2, "style", ContainerStyle);
        // The handler sits on the root div, so Delete presses that bubble up from the inner input
        // reach it.
        builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnRootKeyDown));

        builder.OpenComponent<MudAutocomplete<TypeParam>>(4);
        builder.AddAttribute(5, "Value", Value);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<TypeParam>(this, OnValueChanged));
        builder.AddAttribute(7, "SearchFunc", SearchAsync);
        builder.AddAttribute(8, "Variant", Variant.Outlined);
        builder.AddAttribute(9, "Label", Label);
        builder.AddAttribute(10, "Margin", Margin);
        builder.AddAttribute(11, "Dense", Dense);
        builder.AddAttribute(12, "Clearable", Clearable);
        builder.AddAttribute(13, "Placeholder", Placeholder);
        builder.AddAttribute(14, "Disabled", Disabled);
        builder.AddAttribute(15, "ReadOnly", ReadOnly);
        builder.AddAttribute(16, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, OnComboBlur));
        builder.AddAttribute(17, "FullWidth", FullWidth);
        // The null guard means a custom ToLabel never receives null from the autocomplete.
        builder.AddAttribute(18, "ToStringFunc", (Func<TypeParam, string>)(item => item is null ? string.Empty : ToLabel(item)));
        builder.AddAttribute(19, "CoerceText", true);
        builder.AddAttribute(20, "CoerceValue", false);
        // Emptying the text does not clear the value; clearing goes through the clear button or
        // OnRootKeyDown.
        builder.AddAttribute(21, "ResetValueOnEmptyText", false);
        // Focus alone does not open the menu; AutoOpen is the only automatic open.
        builder.AddAttribute(22, "OpenOnFocus", false);
        builder.AddAttribute(23, "MaxItems", MaxItems);
        builder.AddAttribute(24, "PopoverClass", "ns-dropdown-popover ns-enter-nav-hold");
        builder.AddAttribute(25, "ShrinkLabel", true);
        builder.AddAttribute(26, "ItemTemplate", (RenderFragment<TypeParam>)(item => itemBuilder =>
        {
            // Both branches emit the same prefix and label, but only this one wraps them in a span
            // carrying GetItemStyle's font size.
            if (ToFontSize is not null)
            {
                itemBuilder.OpenElement(0, "span");
                itemBuilder.AddAttribute(1, "style", GetItemStyle(item));
                if (ToPrefix is not null)
                {
                    itemBuilder.OpenElement(2, "span");
                    itemBuilder.AddAttribute(3, "class", "ns-dropdown-prefix");
                    itemBuilder.AddContent(4, ToPrefix(item));
                    itemBuilder.CloseElement();
                }
                itemBuilder.AddContent(5, ToLabel(item));
                itemBuilder.CloseElement();
                return;
            }
            if (ToPrefix is not null)
            {
                itemBuilder.OpenElement(6, "span");
                itemBuilder.AddAttribute(7, "class", "ns-dropdown-prefix");
                itemBuilder.AddContent(8, ToPrefix(item));
                itemBuilder.CloseElement();
            }
            itemBuilder.AddContent(9, ToLabel(item));
        }));
        builder.AddComponentReferenceCapture(27, value => _autocomplete = (MudAutocomplete<TypeParam>)value);
        builder.CloseComponent();

        // Hiding the text does not hide the error state: BackgroundColor still turns red.
        if (!HideErrorText)
        {
            builder.OpenComponent<NsErrorText>(28);
            builder.AddAttribute(29, "Messages", GetErrorMessages());
            builder.AddAttribute(30, "Collapse", CollapseErrors);
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Order: alias exact match, then the full list for empty or echoed text, then raw substring
    /// match, then aliases of narrowed variants, then a narrowed substring match.
    /// </summary>
    private Task<IEnumerable<TypeParam>> SearchAsync(string? text, CancellationToken token)
    {
        var valueLabel = Value is null ? null : ToLabel(Value);
        // Echo example: Value label "Tokyo" and text "Tokyo" return all Items, so reopening the
        // menu lists every option instead of only the current one.
        var isValueEcho = !string.IsNullOrEmpty(text) && text == valueLabel;

        // 別名完全一致は正規項目 1 件だけを返す。
        if (!isValueEcho && text is not null && TryResolveAlias(text, out var aliased))
        {
            return Task.FromResult<IEnumerable<TypeParam>>([aliased]);
        }

        if (string.IsNullOrWhiteSpace(text) || isValueEcho)
        {
            return Task.FromResult<IEnumerable<TypeParam>>(Items);
        }

        // 生テキストで部分一致し、0 件のときだけ半角化した種別へ段階縮退する。
        // 全角と半角、ハイフン類の揺れを、ヒットするときだけ吸収する。
        var hits = Items.Where(item => ToLabel(item).Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
        if (hits.Count > 0)
        {
            return Task.FromResult<IEnumerable<TypeParam>>(hits);
        }

        // The first variant that is an alias wins, and the ToHalfWidth form is tried before the
        // dash-folded one.
        foreach (var variant in NarrowedVariants(text))
        {
            if (TryResolveAlias(variant, out var variantAliased))
            {
                return Task.FromResult<IEnumerable<TypeParam>>([variantAliased]);
            }
        }

        // The dash-folded variant is used only for alias lookup; this last pass compares
        // ToHalfWidth forms of both sides and may return an empty list.
        var narrowed = text.ToHalfWidth();
        hits = Items.Where(item => ToLabel(item).ToHalfWidth().Contains(narrowed, StringComparison.OrdinalIgnoreCase)).ToList();
        return Task.FromResult<IEnumerable<TypeParam>>(hits);
    }

    /// <summary>半角化、次いでダッシュ類折り畳みの順に段階縮退する。原文と同じ候補は除く。</summary>
    private static IEnumerable<string> NarrowedVariants(string text)
    {
        // Yields zero, one or two strings; folding is applied to the narrowed text, and text
        // unchanged by both steps yields nothing.
        var narrowed = text.ToHalfWidth();
        if (narrowed != text)
        {
            yield return narrowed;
        }
        var folded = FoldDashes(narrowed);
        if (folded != narrowed)
        {
            yield return folded;
        }
    }

    /// <summary>
    /// Returns the same string when no dash-like character is present; otherwise each one is
    /// replaced by '-' one for one, keeping the length.
    /// </summary>
    private static string FoldDashes(string text) =>
        text.Any(IsDashLike) ? new string(text.Select(c => IsDashLike(c) ? '-' : c).ToArray()) : text;

    /// <summary>
    /// The set includes the katakana prolonged sound mark, so folding also turns it into '-'.
    /// </summary>
    private static bool IsDashLike(char c) => c is '‐' or '‑' or '‒' or '–' or '—' or '―' or '−' or 'ー';

    /// <summary>完全一致の別名から、現 Items に実在する正規項目を解決する。</summary>
    private bool TryResolveAlias(string text, out TypeParam aliased)
    {
        aliased = default!;
        // The key must match exactly under the dictionary's own comparer.
        if (SearchAliases is null || !SearchAliases.TryGetValue(text, out var candidate))
        {
            return false;
        }
        // An alias whose target is absent from the current Items fails, and the search falls
        // through to the later steps.
        if (!Items.Contains(candidate))
        {
            return false;
        }
        aliased = candidate;
        return true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // If the component starts disabled, the flag stays unset, so the one-time open happens
        // once it becomes enabled and a render follows.
        if (AutoOpen && !_autoOpened && !Disabled && !ReadOnly && _autocomplete is not null)
        {
            _autoOpened = true;
            await _autocomplete.OpenMenuAsync();
        }

        // Delete によるクリア後、入力へフォーカスを戻す。
        if (_refocusQueued && _autocomplete is not null)
        {
            // The flag is cleared before awaiting, so a render caused by the focus does not
            // refocus again.
            _refocusQueued = false;
            await _autocomplete.FocusAsync();
        }
    }

    private async Task OnValueChanged(TypeParam? newValue)
    {
        Value = newValue;
        await ValueChanged.InvokeAsync(newValue!);
        // Validating after the callback clears a Required error as soon as a value is picked.
        Validate();
    }

    private void OnComboBlur(FocusEventArgs e)
    {
        // Outside explicit Validate calls, a Required error first appears on blur or a value
        // change.
        Validate();
    }

    protected override void OnParametersSet()
    {
        // Revalidates only while an error is shown, so a fresh empty required combo shows no error
        // but one fixed by the parent clears.
        if (_isError)
        {
            Validate();
        }
    }

    /// <summary>
    /// Lazy sequence: the Required message first, then custom texts as given, empty ones included.
    /// </summary>
    private IEnumerable<string> GetErrorMessages()
    {
        if (_isError)
        {
            yield return Definitions.NsValidationMessages.Required;
        }

        if (CustomErrorTexts is not null)
        {
            foreach (var msg in CustomErrorTexts)
            {
                yield return msg;
            }
        }
    }

    private bool HasAnyCustomError =>
        CustomErrorTexts is not null && CustomErrorTexts.Any(t => !string.IsNullOrEmpty(t));

    /// <summary>
    /// For a value type, the default counts as empty, e.g. an int of 0 can never satisfy Required.
    /// </summary>
    private bool IsValueEmpty()
    {
        if (Value is null)
        {
            return true;
        }
        if (Value is string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }
        return System.Collections.Generic.EqualityComparer<TypeParam>.Default.Equals(Value, default!);
    }

    /// <summary>
    /// Public entry for form checks; returns true when valid, and when Required is false it always
    /// returns true and clears _isError.
    /// </summary>
    public bool Validate()
    {
        var hasError = Required && IsValueEmpty();
        _isError = hasError;
        StateHasChanged();
        return !hasError;
    }

    /// <summary>
    /// The error colour takes precedence over the required tint, and the result feeds
    /// --ns-dropdown-bg in ContainerStyle.
    /// </summary>
    private string? BackgroundColor =>
        (_isError || HasAnyCustomError) ? "#DA696B" :
        Required ? "#E1E6F2" :
        null;

    private async Task OnRootKeyDown(KeyboardEventArgs e)
    {
        // Only a bare Delete counts; any modifier key lets the key through untouched.
        if (e.Key != "Delete" || e.CtrlKey || e.AltKey || e.MetaKey || e.ShiftKey)
        {
            return;
        }
        if (!Clearable || Disabled || ReadOnly || _autocomplete is null || Value is null)
        {
            return;
        }

        // 入力テキストが空 または 選択値表示と同一のときだけ値をクリアする。
        // 生テキスト編集中の Delete は入力を保持してクリアしない。
        var currentText = _autocomplete.Text ?? "";
        var valueLabel = ToLabel(Value);
        // With Value label "Osaka", text "Osaka" or "" clears the value, while "Osa" returns and
        // keeps the typed text.
        if (currentText.Length > 0 && currentText != valueLabel)
        {
            return;
        }

        // Set before ClearAsync so that the render following the clear refocuses the input.
        _refocusQueued = true;
        await _autocomplete.ClearAsync();
    }

    private string GetItemStyle(TypeParam item)
    {
        if (ToFontSize is null)
        {
            return "";
        }
        var scale = ToFontSize(item);
        // A non-positive scale falls back to 1; with a base of 16 and a scale of 1.2 the result is
        // "font-size: 19.20px".
        if (scale <= 0)
        {
            scale = 1;
        }
        var px = BaseFontSizePx * scale;
        // The invariant culture keeps the decimal separator a dot whatever the current culture is.
        return "font-size: " + px.ToString("F2", CultureInfo.InvariantCulture) + "px";
    }

    /// <summary>
    /// 公開コンテナ（.ns-dropdown-root）に注入するインラインスタイル。
    /// ドロップダウンの CSS 変数もここで設定する。
    /// </summary>
    private string ContainerStyle
    {
        get
        {
            var styles = new System.Collections.Generic.List<string>();
            // An explicit Width wins and AutoWidth is ignored.
            if (!string.IsNullOrEmpty(Width))
            {
                styles.Add("width: " + NsRem.PxToRem(Width!));
            }
            else if (AutoWidth)
            {
                styles.Add("width: " + ComputeAutoWidth());
            }
            if (!string.IsNullOrEmpty(Height))
            {
                styles.Add("--ns-dropdown-height: " + NsRem.PxToRem(Height!));
            }
            if (!string.IsNullOrEmpty(Style))
            {
                // Trailing semicolons are trimmed because the entries are joined with "; ".
                styles.Add(NsRem.PxToRem(Style!).TrimEnd(';'));
            }
            if (BackgroundColor is not null)
            {
                styles.Add("--ns-dropdown-bg: " + BackgroundColor);
            }
            return string.Join("; ", styles);
        }
    }

    /// <summary>Items 中の最長ラベルの半角換算幅から em 幅を求める。Items が空のときは 10em。</summary>
    private string ComputeAutoWidth()
    {
        if (!Items.Any())
        {
            return "10em";
        }
        // Characters above '~' count as 2 units and the rest as 1, e.g. a longest label of 10
        // units gives 10/2 + 4 + 2 = 11.0em, and labels that are all empty give 6.0em.
        var maxHalfWidth = Items
            .Select(item => ToLabel(item).Sum(c => c > '~' ? 2 : 1))
            .Max();
        var widthEm = maxHalfWidth / 2d
            + 4d
            + 2d;
        return widthEm.ToString("F1", CultureInfo.InvariantCulture) + "em";
    }
}
