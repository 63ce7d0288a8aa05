/*
 * Parameters for a generic dialog body holding a description, a sequence of radio items and a
 * binding, each defaulting to a non-null value when the caller omits it.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.Modal;

namespace Lanletro.Shared.Components.Display;

public partial class NsRadioButtonDialogBody<TValue>
{
    [Parameter] public string Description { get; set; } = "";
    [Parameter] public IEnumerable<NsModalRadioItem<TValue>> Items { get; set; } = System.Array.Empty<NsModalRadioItem<TValue>>();
    [Parameter] public NsRadioBinding<TValue> Binding { get; set; } = new NsRadioBinding<TValue>();
}
