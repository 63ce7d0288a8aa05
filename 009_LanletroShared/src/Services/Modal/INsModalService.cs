/*
 * Declares the modal dialog contract. The two ShowAsync overloads return an NsModalResult and the
 * two OpenAsync overloads return an NsModalHandle. Each pair takes the body either as a
 * RenderFragment or as a component type TBody with a parameter dictionary. ShowRadioAsync builds
 * its body from a description and radio items, with an optional preselected value.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Services.Modal;

public interface INsModalService
{
    Task<NsModalResult> ShowAsync(NsModalOptions options, RenderFragment? bodyContent = null);
    Task<NsModalResult> ShowAsync<TBody>(NsModalOptions options, Dictionary<string, object?>? bodyParameters = null) where TBody : ComponentBase;
    Task<NsModalHandle> OpenAsync(NsModalOptions options, RenderFragment? bodyContent = null);
    Task<NsModalHandle> OpenAsync<TBody>(NsModalOptions options, Dictionary<string, object?>? bodyParameters = null) where TBody : ComponentBase;
    Task<NsModalRadioResult<TValue>> ShowRadioAsync<TValue>(NsModalOptions options, string description, IEnumerable<NsModalRadioItem<TValue>> items, TValue? defaultValue = default);
}
