/*
 * Global usings give every file of the project these namespaces; the _Imports class itself holds
 * only an empty Execute method.
 */
global using System;
global using System.Collections;
global using System.Net.Http.Json;
global using System.Reflection;
global using Microsoft.AspNetCore.Components;
global using Microsoft.AspNetCore.Components.Forms;
global using Microsoft.AspNetCore.Components.Web;
global using Microsoft.JSInterop;
global using MudBlazor;
global using MudBlazor.Services;
global using Lanletro.Domain.NsMemoConverter.Services;

namespace Lanletro.Domain.NsMemoConverter;

public class _Imports
{
        protected void Execute()
        {
        }
}
