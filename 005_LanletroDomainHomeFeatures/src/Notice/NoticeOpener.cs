/*
 * Writes a notice to an HTML file in the cleaner's folder and launches that file, after first
 * removing files written before today.
 */
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;

namespace Lanletro.Domain.Home.Features.Notice;

/// <summary>
/// お知らせを開く: HTML に書き出して既定のブラウザで開く。古い書き出しはその前に片付ける。
/// </summary>
public class NoticeOpener
{
    private readonly NoticeHtmlRenderer _renderer;
    private readonly NoticeFileCleaner _cleaner;
    private readonly ILaunchService _launchService;

    public NoticeOpener(NoticeHtmlRenderer renderer, NoticeFileCleaner cleaner, ILaunchService launchService)
    {
        _renderer = renderer;
        _cleaner = cleaner;
        _launchService = launchService;
    }

    public async Task OpenAsync(NoticeItem item)
    {
        _cleaner.DeleteExpired();
        Directory.CreateDirectory(_cleaner.Directory);
        // The file name comes from the source and the id, so reopening a notice overwrites its
        // file and equal ids from two sources stay apart.
        var path = Path.Combine(_cleaner.Directory, $"notice_{(byte)item.SourceType}_{item.NoticeId}.html");
        await File.WriteAllTextAsync(path, _renderer.Render(item));
        await _launchService.LaunchAsync(LaunchTarget.OpenFile(path));
    }
}
