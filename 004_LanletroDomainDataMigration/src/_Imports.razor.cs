using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Components.ProformaPlus;
using Lanletro.Shared.Components.Icon;

namespace Lanletro.Domain.DataMigration;
/// <summary>
/// Holds no members. What this file contributes to the namespace is the using directives above it.
/// </summary>
public class _Imports
{
}
