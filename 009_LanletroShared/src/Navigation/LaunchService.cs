/*
 * Single entry point for opening a LaunchTarget. Page targets go through the navigation history
 * and then the content-area controller. URL, application and file targets go to the external
 * launcher. For pages, the history is written first, by push or replace. The controller then
 * switches domain or moves within the domain, compared against the entry current before that
 * write. External failures are logged and shown as a snackbar warning rather than thrown, and
 * back/forward are passed straight to the navigation driver.
 */
using System.Diagnostics;
using Lanletro.Shared.Services.Snackbar;
using Microsoft.Extensions.Logging;

namespace Lanletro.Shared.Navigation;

/// <summary>
/// 起動サービス実装
/// </summary>
public class LaunchService : ILaunchService
{
    private readonly IContentAreaController _contentArea;
    private readonly INavigationHistory _history;
    private readonly IDomainRegistry _domainRegistry;
    private readonly INavigationDriver _navigationDriver;
    private readonly IExternalLauncher _launcher;
    private readonly IArgumentResolver _argumentResolver;
    private readonly ISnackbarService _snackbar;
    private readonly ILogger<LaunchService> _logger;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public LaunchService(
        IContentAreaController contentArea,
        INavigationHistory history,
        IDomainRegistry domainRegistry,
        INavigationDriver navigationDriver,
        IExternalLauncher launcher,
        IArgumentResolver argumentResolver,
        ISnackbarService snackbar,
        ILogger<LaunchService> logger)
    {
        _contentArea = contentArea;
        _history = history;
        _domainRegistry = domainRegistry;
        _navigationDriver = navigationDriver;
        _launcher = launcher;
        _argumentResolver = argumentResolver;
        _snackbar = snackbar;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task LaunchAsync(LaunchTarget target)
    {
        await LaunchInternalAsync(target, replaceCurrent: false);
    }

    /// <inheritdoc />
    public async Task LaunchReplacingCurrentAsync(LaunchTarget target)
    {
        await LaunchInternalAsync(target, replaceCurrent: true);
    }

    /// <summary>
    /// Both public launch methods share this. replaceCurrent chooses ReplaceCurrent over Push for
    /// the history write.
    /// </summary>
    private async Task LaunchInternalAsync(LaunchTarget target, bool replaceCurrent)
    {
        if (target.Type == LaunchType.Page)
        {
            _logger.LogInformation("ページ遷移を開始");
        }
        else
        {
            _logger.LogInformation("外部起動を開始");
        }

        _logger.LogDebug("Type={Type} DomainId={DomainId} Destination={Destination} Arguments={Arguments} ReplaceCurrent={ReplaceCurrent}",
            target.Type, target.DomainId, target.Destination, target.Arguments, replaceCurrent);

        // LaunchType による起動分岐
        if (target.Type != LaunchType.Page)
        {
            await LaunchExternalAsync(target);
            return;
        }

        // A missing domain ID becomes an empty string, which ResolvePageKey and the history
        // compare like any other ID.
        var domainId = target.DomainId ?? string.Empty;
        // An empty destination is resolved to the domain's default page before the location is
        // built. The history therefore records the page actually shown, not a blank key.
        var location = new NavigationLocation(domainId, ResolvePageKey(domainId, target.Destination));

        // This is captured before the history write, so the domain test below uses the location as
        // it stood before this request.
        var previous = _history.Current;
        if (previous == location)
        {
            // 同一ページの再要求。LocationChanged は到着URLが現状と同じなら発火しないため、
            // 履歴へ記録すると保持中の到着が確定されずに残る。何もせずに終える
            return;
        }

        // 履歴への記録は、ブラウザ履歴スタックの整合のためナビゲーション前に行う
        // （到着の確定は LocationChanged の観測で行う）。
        if (replaceCurrent)
        {
            _history.ReplaceCurrent(location);
        }
        else
        {
            _history.Push(location);
        }

        // Example: from ("sales","list") to ("sales","detail") calls
        // NavigateWithinDomainAsync("detail"). Going to ("stock","list"), or starting with no
        // prior entry, calls SwitchDomainAsync.
        if (previous == null || previous.DomainId != location.DomainId)
        {
            await _contentArea.SwitchDomainAsync(location.DomainId, location.PageKey);
        }
        else
        {
            await _contentArea.NavigateWithinDomainAsync(location.PageKey);
        }
    }

    /// <summary>
    /// An explicit key wins, then the domain's DefaultPageKey, then an empty string. An unknown
    /// domain also yields an empty string here; SwitchDomainAsync is what throws for it later.
    /// </summary>
    private string ResolvePageKey(string domainId, string? pageKey)
    {
        if (!string.IsNullOrEmpty(pageKey))
        {
            return pageKey;
        }

        // ドメインの DefaultPageKey で解決し、無ければ空文字とする
        var domain = _domainRegistry.GetDomain(domainId);
        var defaultKey = domain?.DefaultPageKey;
        if (!string.IsNullOrEmpty(defaultKey))
        {
            return defaultKey;
        }

        return string.Empty;
    }

    /// <summary>
    /// 外部起動系を処理する。失敗は例外にせず画面の通知で利用者へ案内する。
    /// 失敗は Warning ログに失敗種別と対象を記録する
    /// </summary>
    private async Task LaunchExternalAsync(LaunchTarget target)
    {
        try
        {
            switch (target.Type)
            {
                case LaunchType.ExternalUrl:
                    await _launcher.OpenUrlAsync(target.Destination);
                    break;
                case LaunchType.ExternalApp:
                    await LaunchAppAsync(target);
                    break;
                case LaunchType.File:
                    await _launcher.OpenFileAsync(target.Destination);
                    break;
                default:
                    // Page targets never reach this point. Any other unsupported type throws
                    // inside the try, so it too ends as a logged warning with the generic message.
                    throw new ArgumentOutOfRangeException(nameof(target.Type), $"未対応のLaunchType: {target.Type}");
            }
        }
        catch (Exception ex)
        {
            // Every exception is caught, including ones from argument resolution, so a failed
            // external launch still completes normally.
            _logger.LogWarning(ex, "外部起動に失敗しました: Type={Type} Destination={Destination}",
                target.Type, target.Destination);
            _snackbar.Warning(BuildFailureMessage(target));
        }
    }

    private async Task LaunchAppAsync(LaunchTarget target)
    {
        // 拡張子なしのパスは .exe を補ってから起動する
        var appPath = ExternalAppPath.EnsureExeExtension(target.Destination);

        // 起動引数を解決する
        var arguments = _argumentResolver.Resolve(target.Arguments);

        // 外部アプリ起動の所要時間をログに残す
        var stopwatch = Stopwatch.StartNew();
        await _launcher.OpenAppAsync(appPath, arguments);
        _logger.LogInformation("外部アプリの起動要求が完了: Path={Path} ElapsedMs={ElapsedMs}", appPath, stopwatch.ElapsedMilliseconds);
    }

    /// <inheritdoc />
    public Task<bool> GoBackAsync()
    {
        // The driver moves the history and the content area itself; false means there was no entry
        // to go to.
        return _navigationDriver.GoBackAsync();
    }

    /// <inheritdoc />
    public Task<bool> GoForwardAsync()
    {
        return _navigationDriver.GoForwardAsync();
    }

    /// <summary>
    /// 起動失敗の案内文。種別ごとの固定文言を用いる
    /// </summary>
    private static string BuildFailureMessage(LaunchTarget target)
    {
        // The application message comes from the shared message text. The URL and file messages
        // append the destination, and the generic text covers any other type.
        return target.Type switch
        {
            LaunchType.ExternalUrl => "URL を開けませんでした：" + target.Destination,
            LaunchType.ExternalApp => Messages.MsgText.AppLaunchFailed(target.Destination),
            LaunchType.File => "ファイルを開けませんでした：" + target.Destination,
            _ => "起動できませんでした。",
        };
    }
}
