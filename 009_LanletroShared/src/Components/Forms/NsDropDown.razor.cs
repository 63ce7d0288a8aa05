using System;
using System.Linq;
using System.Collections.Generic;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using System.Globalization;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Helpers;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// Dropdown (Select) com label embutida, altura/cores padronizadas, toques na raiz para CSS
/// e AutoOpen. No AutoOpen, o componente abre o popover sozinho após a renderização.
/// </summary>
public partial class NsDropDown<TypeParam> : ComponentBase
{
    private MudBlazor.MudSelect<TypeParam>? _select;
    private bool _autoOpened;
    private bool _refocusQueued;
    private bool _commitQueued;
    private bool _isError;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // With a tooltip, the body is wrapped in a MudTooltip that appears on hover only, not on
        // focus; without one, the body is rendered directly.
        if (!string.IsNullOrEmpty(Tooltip))
        {
            __builder.OpenComponent<MudBlazor.MudTooltip>(0);
            __builder.AddComponentParameter(1, "Placement", Placement.Top);
            __builder.AddComponentParameter(2, "Arrow", true);
            __builder.AddComponentParameter(3, "Inline", false);
            __builder.AddComponentParameter(4, "ShowOnFocus", false);
            __builder.AddAttribute(5, "TooltipContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(6, "div");
                // pre-line keeps line breaks that are part of the Tooltip text.
                __builder2.AddAttribute(7, "style", "white-space:pre-line; text-align:left;");
                __builder2.AddContent(9, Tooltip);
                __builder2.CloseElement();
            }));
            __builder.AddAttribute(10, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(11, DropDownBody);
            }));
            __builder.CloseComponent();
            return;
        }

        __builder.AddContent(12, DropDownBody);
    }

    private RenderFragment DropDownBody => (__builder2) =>
    {
        __builder2.OpenElement(13, "div");
        __builder2.AddAttribute(14, "class", "ns-dropdown-root " + Class);
        __builder2.AddAttribute(15, "style", ContainerStyle);
        __builder2.AddAttribute(16, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnRootKeyDown));

        __builder2.OpenComponent<MudBlazor.MudSelect<TypeParam>>(18);
        __builder2.AddComponentParameter(19, "Value", Value);
        __builder2.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<TypeParam>(this, OnValueChanged));
        __builder2.AddComponentParameter(21, "Variant", Variant.Outlined);
        __builder2.AddComponentParameter(22, "Label", Label);
        __builder2.AddComponentParameter(23, "Margin", Margin);
        __builder2.AddComponentParameter(24, "Dense", Dense);
        __builder2.AddComponentParameter(25, "Clearable", Clearable);
        __builder2.AddComponentParameter(26, "Placeholder", Placeholder);
        __builder2.AddComponentParameter(27, "Disabled", Disabled);
        __builder2.AddComponentParameter(28, "ReadOnly", ReadOnly);
        __builder2.AddComponentParameter(29, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, OnSelectBlur));
        __builder2.AddComponentParameter(30, "OnClose", EventCallback.Factory.Create(this, OnSelectClose));
        __builder2.AddComponentParameter(31, "FullWidth", FullWidth);

        __builder2.AddComponentParameter(32, "ToStringFunc", (Func<TypeParam?, string?>?)((TypeParam? item) =>
        {
            return ToDisplayText(item);
        }));

        // The ns-enter-nav-hold class on the popover is a CSS and DOM hook for form-level Enter
        // navigation while the list is open.
        __builder2.AddComponentParameter(33, "PopoverClass", "ns-dropdown-popover ns-enter-nav-hold");
        __builder2.AddComponentParameter(34, "ShrinkLabel", true);

        __builder2.AddAttribute(35, "ChildContent", (RenderFragment)((__builder3) =>
        {
            foreach (var item in Items)
            {
                __builder3.OpenComponent<MudBlazor.MudSelectItem<TypeParam>>(36);
                __builder3.AddComponentParameter(37, "Value", item);
                __builder3.AddAttribute(38, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    // When ToFontSize is set, each item gets a wrapping span carrying its inline
                    // font size; otherwise the prefix and label are written directly.
                    if (ToFontSize != null)
                    {
                        __builder4.OpenElement(39, "span");
                        __builder4.AddAttribute(40, "style", GetItemStyle(item));
                        if (ToPrefix != null)
                        {
                            __builder4.OpenElement(42, "span");
                            __builder4.AddAttribute(43, "class", "ns-dropdown-prefix");
                            __builder4.AddContent(45, ToPrefix(item));
                            __builder4.CloseElement();
                        }
                        __builder4.AddContent(46, ToLabel(item));
                        __builder4.CloseElement();
                        return;
                    }

                    if (ToPrefix != null)
                    {
                        __builder4.OpenElement(47, "span");
                        __builder4.AddAttribute(48, "class", "ns-dropdown-prefix");
                        __builder4.AddContent(50, ToPrefix(item));
                        __builder4.CloseElement();
                    }
                    __builder4.AddContent(51, ToLabel(item));
                }));
                __builder3.CloseComponent();
            }
        }));

        __builder2.AddComponentReferenceCapture(52, (__value) => { _select = (MudBlazor.MudSelect<TypeParam>?)__value; });
        __builder2.CloseComponent();

        if (!HideErrorText)
        {
            __builder2.OpenComponent<Lanletro.Shared.Components.Display.NsErrorText>(53);
            __builder2.AddComponentParameter(54, "Messages", GetErrorMessages());
            __builder2.AddComponentParameter(55, "Collapse", CollapseErrors);
            __builder2.CloseComponent();
        }

        __builder2.CloseElement();
    };

    [Parameter] public IEnumerable<TypeParam> Items { get; set; } = Enumerable.Empty<TypeParam>();
    [Parameter] public string Label { get; set; } = "";
    [Parameter] public string? Tooltip { get; set; }

    /// <summary>Mapa de teclas de atalho: key pressionada ("1".."Q", "Tab"...) → valor. Tecla sem atalho segue o comportamento nativo.</summary>
    [Parameter] public IReadOnlyDictionary<string, TypeParam>? KeyShortcuts { get; set; }

    [Parameter] public Func<TypeParam, string> ToLabel { get; set; } = x => x?.ToString() ?? "";

    [Parameter] public TypeParam? Value { get; set; }
    [Parameter] public Func<TypeParam, string>? ToPrefix { get; set; }

    /// <summary>
    /// Função opcional que retorna o multiplicador do font-size de cada item.
    /// Ex.: x => x == selectedItem ? 1.5 : 1
    /// Se null, os itens usam o font-size padrão do CSS.
    /// </summary>
    [Parameter] public Func<TypeParam, double>? ToFontSize { get; set; }

    [Parameter] public EventCallback<TypeParam?> ValueChanged { get; set; }

    /// <summary>Disparado quando o valor é confirmado (fechar o dropdown). Serve para salvar automaticamente ao trocar o valor.</summary>
    [Parameter] public EventCallback<TypeParam?> OnCommitted { get; set; }

    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Style adicional do container (extra). O width/height/background padrão
    /// ainda são aplicados separadamente.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Largura do campo em px (convertido para rem). Ex.: "12rem", "18em", "120px".
    /// Se null, o width segue o CSS externo normalmente.
    /// </summary>
    [Parameter] public string? Width { get; set; } = null;

    /// <summary>
    /// Quando true (e sem Width), calcula a largura pelo item mais longo,
    /// ideal em toolbars.
    /// </summary>
    [Parameter] public bool AutoWidth { get; set; }

    /// <summary>
    /// Altura do componente em px (convertido rem).
    /// Ex.: "3.6rem", "4em", "48px".
    /// </summary>
    [Parameter] public string? Height { get; set; } = null;

    /// <summary>Quando true, o campo é obrigatório: mostra "Required" quando vazio e pinta o fundo (vazio azul claro, inválido vermelho).</summary>
    [Parameter] public bool Required { get; set; } 

    [Parameter] public bool Clearable { get; set; }
    [Parameter] public Margin Margin { get; set; } = Margin.Dense;
    [Parameter] public bool Dense { get; set; } = true;
    [Parameter] public double BaseFontSizePx { get; set; } = 16;
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool FullWidth { get; set; }

    /// <summary>
    /// Quando true, abre o popover sozinho após a renderização, para o usuário
    /// já escolher o valor sem precisar clicar.
    /// </summary>
    [Parameter] public bool AutoOpen { get; set; }

    /// <summary>
    /// Foca o componente. Falhas ao focar são ignoradas.
    /// </summary>
    public async ValueTask FocusAsync()
    {
        if (_select == null)
            return;

        // The select reference can be stale after a re-render, so a failure to focus is swallowed.
        try 
        { 
            await _select.FocusAsync(); 
        } 
        catch
        {
            // _select pode ter perdido a ligação com o DOM após um re-render; o foco é ignorado.
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // _autoOpened limits AutoOpen to one opening per component instance; later renders never
        // reopen the menu after the user closes it.
        if (AutoOpen && !_autoOpened && !Disabled && !ReadOnly && _select != null)
        {
            _autoOpened = true;
            await _select.OpenMenu();
        }

        // Focus is restored after the render, because while the menu is open or just closing the
        // select may not take focus.
        if (_refocusQueued)
        {
            _refocusQueued = false;
            await FocusAsync();
        }

        // OnCommitted runs after the render that follows the close, so the owner receives Value
        // after ValueChanged has already updated it.
        if (_commitQueued)
        {
            _commitQueued = false;
            // Value is the local copy set in OnValueChanged, so it holds the chosen item even
            // before the owner's new parameter arrives.
            await OnCommitted.InvokeAsync(Value);
        }
    }

    /// <summary>
    /// Propaga o novo valor para o owner e revalida o campo.
    /// </summary>
    private async Task OnValueChanged(TypeParam? newValue)
    {
        // The local copy is updated first so that Validate and a queued commit see the new value
        // before the owner re-renders.
        Value = newValue;
        await ValueChanged.InvokeAsync(newValue);
        Validate();
    }

    /// <summary>Revalida ao perder o foco (importante quando o combo abre para editar um item existente).</summary>
    private void OnSelectBlur(FocusEventArgs e)
    {
        Validate();
    }

    /// <summary>
    /// Tecla pressionada no componente: aplica o valor do atalho (se houver), fecha o popover
    /// e pede um refocus, para continuar sendo possível sair do campo com Tab,
    /// digitar outro valor ou apagar. Teclas sem atalho seguem o comportamento nativo do MudSelect.
    /// </summary>
    private async Task OnRootKeyDown(KeyboardEventArgs e)
    {
        // Shortcuts only apply without Ctrl, Alt or Meta, so browser and system combinations keep
        // working. Shift is still allowed because the key string already reflects it.
        if (KeyShortcuts != null
            && !e.CtrlKey && !e.AltKey && !e.MetaKey
            && !Disabled && !ReadOnly
            && KeyShortcuts.TryGetValue(e.Key, out var shortcutValue))
        {
            // The refocus is queued before the menu closes and the value changes, so the render
            // those steps trigger returns focus to the field.
            _refocusQueued = true;

            if (_select != null)
            {
                // Closing can fail if the select is being torn down; the shortcut value is still
                // applied.
                try { await _select.CloseMenu(false); } catch { }
            } 

            // Shortcuts go through the same path as a mouse selection: ValueChanged, then
            // validation.
            await OnValueChanged(shortcutValue);
            return;
        }

        // Delete limpa o valor, SEM precisar abrir o popover e escolher "Limpar". O refocus
        // (_refocusQueued) devolve o foco ao campo após o fechamento.
        if (e.Key == "Delete"
            && !e.CtrlKey && !e.AltKey && !e.MetaKey && !e.ShiftKey
            && Clearable && !Disabled && !ReadOnly
            && !IsValueEmpty())
        {
            _refocusQueued = true;

            if (_select != null)
            {
                try { await _select.CloseMenu(false); } catch { }
            }

            // default is null for reference types and zero or the first member for value types,
            // which IsValueEmpty then treats as empty.
            await OnValueChanged(default);
        }
    }

    /// <summary>Valida e agenda a confirmação do valor (OnCommitted) para após o próximo render.</summary>
    private void OnSelectClose()
    {
        Validate();
        // The commit is only queued here; OnAfterRenderAsync runs it once the close has rendered.
        _commitQueued = true;
    }

    protected override void OnParametersSet()
    {
        // Once an error is showing, each new parameter set re-checks it, so the red state clears
        // as soon as the owner supplies a value. Before the first failure nothing is validated
        // here, so an untouched empty field is not flagged.
        if (_isError)
            Validate();
    }

    /// <summary>
    /// Mensagens customizadas de validação que o owner pode injetar a partir de uma validação manual
    /// (não-declarativa). Somam-se às de <see cref="Required"/>.
    /// </summary>
    [Parameter] public IEnumerable<string>? CustomErrorTexts { get; set; }

    [Parameter] public bool CollapseErrors { get; set; }

    [Parameter] public bool HideErrorText { get; set; }

    private IEnumerable<string> GetErrorMessages()
    {
        if (_isError)
            yield return NsValidationMessages.Required;

        if (CustomErrorTexts != null)
            foreach (var t in CustomErrorTexts)
                yield return t;
    }

    private bool HasAnyCustomError => CustomErrorTexts != null && CustomErrorTexts.Any(t => !string.IsNullOrEmpty(t));

    /// <summary>
    /// Texto exibido na "ancora" do select (mesma projeção usada pelos MudSelectItems).
    /// Se o valor não estiver na coleção Items, nada é exibido.
    /// </summary>
    private string ToDisplayText(TypeParam? item)
    {
        // The anchor shows nothing for a value outside Items, so a stale or foreign Value appears
        // blank instead of showing text from ToLabel.
        if (item == null || !Items.Contains(item))
            return string.Empty;

        return ToLabel(item);
    }

    private bool IsValueEmpty()
    {
        if (Value == null)
            return true;

        // A string made only of whitespace counts as empty, the same as null.
        if (Value is string text)
            return string.IsNullOrWhiteSpace(text);

        // For value types the default counts as empty, so a Required int field holding 0 or an
        // enum at its first member is reported as missing.
        return EqualityComparer<TypeParam?>.Default.Equals(Value, default);
    }

    /// <summary>
    /// Revalida e atualiza o estado visual, para pintar o campo inválido e mostrar as mensagens.
    /// </summary>
    public bool Validate()
    {
        // Only Required drives _isError; CustomErrorTexts never set it, they only add messages and
        // the red background.
        _isError = Required && IsValueEmpty();
        StateHasChanged();
        return !_isError;
    }

    /// <summary>Cor de fundo do campo obrigatório: erro > vazio (azul claro) > nenhum quando preenchido.</summary>
    private string? BackgroundColor
    {
        get
        {
            if (_isError || HasAnyCustomError)
                return "#DA696B";

            return Required && IsValueEmpty() ? "#E1E6F2" : null;
        }
    }

    /// <summary>
    /// Calcula o font-size (em px) de um item:
    ///  - Se ToFontSize for null -> retorna "" (sem style inline, usa o CSS).
    ///  - Caso contrário: BaseFontSizePx * multiplicador.
    /// </summary>
    private string GetItemStyle(TypeParam item)
    {
        if (ToFontSize == null)
            return "";

        var multiplier = ToFontSize(item);

        // Evita números nulos ou negativos
        if (multiplier <= 0) multiplier = 1;

        // Example: with BaseFontSizePx 16 and a multiplier of 1.5 the result is "font-size:
        // 24.00px".
        var px = BaseFontSizePx * multiplier;

        // Formata com duas casas decimais
        return "font-size: " + px.ToString("F2", CultureInfo.InvariantCulture) + "px";
    }

    private string ContainerStyle
    {
        get
        {
            var parts = new List<string>();

            // An explicit Width takes precedence; AutoWidth only applies when Width is empty.
            if (!string.IsNullOrEmpty(Width))
                parts.Add("width: " + NsRem.PxToRem(Width));
            else if (AutoWidth)
                parts.Add("width: " + ComputeAutoWidth());

            if (!string.IsNullOrEmpty(Height))
                parts.Add("--ns-dropdown-height: " + NsRem.PxToRem(Height));

            if (!string.IsNullOrEmpty(Style))
                parts.Add(NsRem.PxToRem(Style).TrimEnd(';')); // style extra permanece até o final

            // The background is passed as a CSS variable, so the stylesheet decides which inner
            // element gets painted.
            if (BackgroundColor != null)
                parts.Add("--ns-dropdown-bg: " + BackgroundColor);

            return string.Join("; ", parts);
        }
    }

    /// <summary>
    /// Soma os caracteres do item mais longo por peso (2 para caracteres acima de '~', 1 para os demais),
    /// divide por 2 e soma o espaçamento (4) com a margem de segurança (2), retornando em em.
    /// </summary>
    private string ComputeAutoWidth()
    {
        // With no items, Max would throw on an empty sequence, so a fixed 10em is returned
        // instead.
        if (!Items.Any())
            return "10em";

        var longestChars = Items.Max(item => ToLabel(item).Sum(c => c > '~' ? 2 : 1));
        // Weighted length halved plus 6em of padding and margin. Example: a 10-character ASCII
        // label weighs 10, so 10 / 2 + 4 + 2 = 11.0em; a label whose characters are all above '~'
        // counts double.
        var width = longestChars / 2.0 + 4.0 + 2.0;

        return width.ToString("F1", CultureInfo.InvariantCulture) + "em";
    }
}
