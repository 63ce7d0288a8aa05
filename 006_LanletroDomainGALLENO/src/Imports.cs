// =====================================
// GALLENO (Lanletro.Domain.GALLENO)
// Imports.cs
// =====================================

global using System;
global using System.Collections.Generic;
global using System.ComponentModel.DataAnnotations;
global using System.Globalization;
global using System.Linq;
global using System.Net.Http.Json;
global using System.Net.Http;
global using System.Text;
global using System.Text.Json.Serialization;
global using System.Text.Json;
global using System.Text.RegularExpressions;
global using System.Threading.Tasks;

// 共通ライブラリ
global using Lanletro.Shared;

// UserContextService 等（Shared 側に実体あり）
global using Lanletro.Shared.Services;
global using Microsoft.Extensions.Logging;
global using Microsoft.AspNetCore.Components;
