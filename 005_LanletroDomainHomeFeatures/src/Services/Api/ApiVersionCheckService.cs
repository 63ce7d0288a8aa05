/*
 * Fetches the latest version and sets IsUpdateRequired on that same result object.
 */
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Startup;

namespace Lanletro.Domain.Home.Services.Api;

/// <summary>
/// システム DB の API（GET api/app-version）が返す最新版と、今の版（例: "Ver.9.0.4"）を比べる。
/// 最新版が公開されていない（空）ときは更新不要。
/// </summary>
public class ApiVersionCheckService : ApiClientBase, IVersionCheckService
{
    public ApiVersionCheckService(HttpClient httpClient) : base(httpClient) { }

    public async Task<VersionCheckResult> CheckForUpdateAsync(string currentVersion)
    {
        var latest = await GetAsync<VersionCheckResult>("api/app-version") ?? new VersionCheckResult();
        // The result is true only when both versions parse and the current one is lower:
        // "Ver.9.0.4" against "9.1.0" gives true. A lone "9" fails to parse, because Version needs
        // at least a major and a minor part.
        latest.IsUpdateRequired = Parse(latest.LatestVersion) is { } l && Parse(currentVersion) is { } c && c < l;
        return latest;
    }

    /// <summary>"Ver.9.0.4" や "9.0.4" から版番号を読む。読めなければ null。</summary>
    private static Version? Parse(string? text)
        => Version.TryParse(new string((text ?? "").SkipWhile(ch => !char.IsDigit(ch)).ToArray()), out var v) ? v : null;
}
