/*
 * Lists the migration files once on load, then converts them one at a time in name order. Each
 * file shows its own status and error lines, and MemoChangedEvent is published at the end.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Domain.NsMemoConverter.Services.Abstractions;
using Lanletro.Shared.Services.EventBus;

namespace Lanletro.Domain.NsMemoConverter.Pages;

/// <summary>
/// メモデータ移行ウィンドウ。ヘルプフォルダの ShMemo.NNNNNN（拡張子が事業所コード、000000 は個人メモ）を一覧し、
/// ファイルごとに移行して、取り込めなかった行（コード:[セクション,キー]内容）を表示する。
/// </summary>
public partial class MemoConverterPage : ComponentBase
{
    [Inject] private IMemoConverterService Converter { get; set; } = default!;
    [Inject] private IAppEventBus EventBus { get; set; } = default!;

    private readonly List<FileRow> _rows = new();
    private string? _errorMessage;
    private bool _loaded;
    private bool _converting;
    private bool _done;

    protected override async Task OnInitializedAsync()
    {
        var result = await Converter.GetIniFilesAsync();
        _errorMessage = result.ErrorMessage;
        // Ordinal sort keeps the listing order independent of culture.
        _rows.AddRange(result.IniFiles.OrderBy(f => f, StringComparer.Ordinal).Select(f => new FileRow(f)));
        _loaded = true;
    }

    private async Task ConvertAsync()
    {
        _converting = true;
        foreach (var row in _rows)
        {
            row.Result = "移行中…";
            // Rendered before the await so the in-progress text shows while the file converts.
            StateHasChanged();
            // One path per call, so the returned errors belong to this row only.
            var errors = await Converter.ConvertMemoDataAsync(new[] { row.Path });
            // Empty lines are dropped, so a trailing newline adds nothing to the count. Two
            // non-empty lines give エラー 2 件 followed by those lines.
            var lines = errors.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            row.Result = lines.Length == 0 ? "完了" : $"エラー {lines.Length} 件{Environment.NewLine}{string.Join(Environment.NewLine, lines)}";
        }
        _converting = false;
        _done = true;

        // ホームのメモ表示を更新させる
        EventBus.Publish(new MemoChangedEvent());
    }

    private sealed class FileRow(string path)
    {
        public string Path { get; } = path;
        public string FileName { get; } = System.IO.Path.GetFileName(path);
        /// <summary>
        /// Extension .000000 means a personal memo; otherwise the extension is shown without its
        /// dot, so ShMemo.123456 gives 事業所 123456.
        /// </summary>
        public string Kind { get; } = System.IO.Path.GetExtension(path) == ".000000" ? "個人メモ" : $"事業所 {System.IO.Path.GetExtension(path).TrimStart('.')}";
        public string Result { get; set; } = "";
    }
}
