/*
 * Appends ".exe" when the last path segment has no dot. The segment is found after the last
 * backslash or slash. Example: "C:\apps\tool" becomes "C:\apps\tool.exe", while "dir.v2\tool.bat"
 * is left unchanged.
 */
namespace Lanletro.Shared.Navigation;

/// <summary>
/// 外部アプリケーションのパス正規化
/// </summary>
public static class ExternalAppPath
{
    private static readonly char[] PathSeparators = ['\\', '/'];
    private const string ExeExtension = ".exe";

    /// <summary>
    /// 拡張子を含まないアプリケーションパスに .exe を補完する
    /// </summary>
    public static string EnsureExeExtension(string appPath)
    {
        // Null, empty or whitespace input comes back unchanged.
        if (string.IsNullOrWhiteSpace(appPath))
        {
            return appPath;
        }

        var separatorIndex = appPath.LastIndexOfAny(PathSeparators);
        var fileName = separatorIndex < 0
            ? appPath
            : appPath[(separatorIndex + 1)..];

        return fileName.Contains('.')
            ? appPath
            : appPath + ExeExtension;
    }
}
