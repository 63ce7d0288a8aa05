/*
 * Points the drag-and-drop import feature at the shared library's JavaScript module, which is
 * served from the _content static asset path.
 */
using System.Windows;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Web.WebView2.Core;
using Lanletro.Shared.Services.Import;

namespace Lanletro.Menu.Wpf.Import;

/// <summary>
/// クイック・インポート取込ツールのドラッグ&ドロップサービス (WPF対応版)
/// JSモジュールは共有ライブラリ(Lanletro.Shared/js/import-dnd-html5.js)を使用する
/// </summary>
public sealed class WpfImportDndService : IImportDndService
{
    public string JsModulePath => "./_content/Lanletro.Shared/js/import-dnd-html5.js";
}
