/*
 * Three async entry points for URLs, files and programs. The arguments for a program may be null.
 */
namespace Lanletro.Shared.Navigation;

/// <summary>
/// OS 側の起動（ブラウザ・既定アプリ・実行ファイル）。ホストが実装する。
/// </summary>
public interface IExternalLauncher
{
    Task OpenUrlAsync(string url);

    Task OpenFileAsync(string filePath);

    Task OpenAppAsync(string path, string? arguments);
}
