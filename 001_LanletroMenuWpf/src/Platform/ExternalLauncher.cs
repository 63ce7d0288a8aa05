using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;

namespace Lanletro.Menu.Wpf.Platform;

/// <summary>
/// <see cref="IExternalLauncher"/> の実装。URL・ファイルは OS の既定アプリで開き、プログラムは引数付きで起動する。
/// メニューはプログラムと手引き PDF をファイル名だけで指すため、相対パスのプログラムは旧システムの
/// プログラムフォルダ、相対パスのファイルはヘルプフォルダから開く。
/// </summary>
public sealed class ExternalLauncher : IExternalLauncher
{
    private readonly ILegacySystemService _legacy;
    private readonly ILogger<ExternalLauncher> _logger;

    public ExternalLauncher(ILegacySystemService legacy, ILogger<ExternalLauncher> logger)
    {
        _legacy = legacy;
        _logger = logger;
    }

    public Task OpenUrlAsync(string url) => Start(new ProcessStartInfo(url) { UseShellExecute = true });

    public Task OpenFileAsync(string filePath)
        => Start(new ProcessStartInfo(InFolder(_legacy.HelpDirectory, filePath)) { UseShellExecute = true });

    public Task OpenAppAsync(string path, string? arguments)
    {
        var program = InFolder(_legacy.ApliDirectory, path);
        return Start(new ProcessStartInfo(program, arguments ?? string.Empty)
        {
            UseShellExecute = true,
            // Legacy programs read their settings relative to their own folder.
            WorkingDirectory = Path.GetDirectoryName(program) ?? string.Empty,
        });
    }

    private static string InFolder(string folder, string path)
        => Path.IsPathRooted(path) || string.IsNullOrEmpty(folder) ? path : Path.Combine(folder, path);

    /// <summary>Throws when the OS cannot start it; the launch service reports that to the user.</summary>
    private Task Start(ProcessStartInfo info)
    {
        _logger.LogInformation("外部起動: {FileName}", info.FileName);
        Process.Start(info)?.Dispose();
        return Task.CompletedTask;
    }
}
