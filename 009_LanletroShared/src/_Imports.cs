global using System.Reflection;
global using System.Text.Json;
global using System.Text.Json.Serialization;
global using MudBlazor;
global using Lanletro.Shared.Visibility;
