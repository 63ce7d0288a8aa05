global using System;
global using System.Collections.Generic;
global using System.Threading.Tasks;
global using Microsoft.AspNetCore.Components;
global using Lanletro.Shared.Abstractions;
global using Lanletro.Shared.Enums;
global using Lanletro.Shared.Services.CodeMaster;
global using Lanletro.Shared.Services.PrefectureMaster;
