/*
 * Describes what to open. Type decides how Destination is read, DomainId is used only for pages,
 * and Arguments only for applications. Each factory sets just the fields for its type.
 * FromMenuItem maps ProgramCode, Page and ProgramPdf to application, page and file launches,
 * adding ".exe" to dot-less program paths. LaunchService adds ".exe" again only when it is still
 * missing, so the second step changes nothing. In FromMenuItem, the argument resolver runs before
 * an unsupported action type throws NotSupportedException.
 */
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Navigation;

/// <summary>
/// 起動先を表す値オブジェクト。
/// ナビゲーションシステムの入力単位。
/// </summary>
public class LaunchTarget
{
    /// <summary>
    /// 起動種別
    /// </summary>
    public LaunchType Type { get; set; }

    /// <summary>
    /// 起動先。
    /// Page: ページキー。ExternalUrl: URL。ExternalApp: EXEパス。File: ファイルパス。
    /// </summary>
    public string Destination { get; set; } = string.Empty;

    /// <summary>
    /// ドメインID（Page の場合のみ）
    /// </summary>
    public string? DomainId { get; set; }

    /// <summary>
    /// 起動パラメータ
    /// </summary>
    public Dictionary<string, object?>? Parameters { get; set; }

    /// <summary>
    /// 起動引数
    /// </summary>
    public string? Arguments { get; set; }

    /// <summary>
    /// ページ起動の文脈を生成するファクトリメソッド。ページキーを省くとドメインの既定ページ
    /// </summary>
    public static LaunchTarget Page(string domainId, string pageKey = "", Dictionary<string, object?>? parameters = null)
    {
        // An empty page key is kept as given; LaunchService swaps in the domain's default page at
        // launch time.
        return new LaunchTarget
        {
            Type = LaunchType.Page,
            DomainId = domainId,
            Destination = pageKey,
            Parameters = parameters
        };
    }

    /// <summary>
    /// URL起動の文脈を生成するファクトリメソッド
    /// </summary>
    public static LaunchTarget Url(string url)
    {
        // Only Type and Destination are set; DomainId, Parameters and Arguments stay null.
        return new LaunchTarget
        {
            Type = LaunchType.ExternalUrl,
            Destination = url
        };
    }

    /// <summary>
    /// アプリ起動の文脈を生成するファクトリメソッド
    /// </summary>
    public static LaunchTarget App(string appPath, string? arguments = null)
    {
        // The path is stored unchanged; LaunchService appends ".exe" at launch when the file name
        // has no dot.
        return new LaunchTarget
        {
            Type = LaunchType.ExternalApp,
            Destination = appPath,
            Arguments = arguments
        };
    }

    /// <summary>
    /// ファイル起動の文脈を生成するファクトリメソッド
    /// </summary>
    public static LaunchTarget OpenFile(string filePath)
    {
        // Only Type and Destination are set; the launcher opens the path as given.
        return new LaunchTarget
        {
            Type = LaunchType.File,
            Destination = filePath
        };
    }

    /// <summary>
    /// MenuItemから起動文脈を生成するファクトリメソッド
    /// </summary>
    public static LaunchTarget FromMenuItem(MenuItem menuItem, IArgumentResolver argumentResolver)
    {
        // Program menu items get ".exe" only when their destination has no extension.
        return new LaunchTarget
        {
            DomainId = menuItem.DomainId,
            Destination = menuItem.ActionType == MenuActionType.ProgramCode
                ? ExternalAppPath.EnsureExeExtension(menuItem.Destination)
                : menuItem.Destination,
            Arguments = argumentResolver.Resolve(menuItem),
            Type = menuItem.ActionType switch
            {
                MenuActionType.Page => LaunchType.Page,
                MenuActionType.ProgramCode => LaunchType.ExternalApp,
                MenuActionType.ProgramPdf => LaunchType.File,
                _ => throw new NotSupportedException($"未対応の MenuActionType: {menuItem.ActionType}")
            }
        };
    }
}
