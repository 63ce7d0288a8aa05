using System.Reflection;
using System.Text.RegularExpressions;

namespace Lanletro.Shared.Auth;

/// <summary>
/// API 契約（URL のバージョン・アプリのバージョン）。
/// </summary>
public static partial class ApiContractProtocol
{
    /// <summary>アプリのバージョン（起動アセンブリの版、例: 9.0.4）。</summary>
    public static string AppVersion { get; } =
        (Assembly.GetEntryAssembly() ?? typeof(ApiContractProtocol).Assembly).GetName().Version?.ToString(3) ?? "0.0.0";

    /// <summary>
    /// パスの最初の api/ の直後に版が無ければ v1/ を補う。例: /api/help/x → /api/v1/help/x。
    /// 版付き（/api/v2/...）や api/ を含まないパス（/hubs/...）はそのまま返す。
    /// </summary>
    public static Uri EnsureVersioned(Uri uri)
    {
        var text = uri.OriginalString;
        var match = UnversionedApi().Match(text);
        if (!match.Success)
        {
            return uri;
        }
        var at = match.Index + match.Length;
        return new Uri(text[..at] + "v1/" + text[at..], uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative);
    }

    // Scheme and authority (absolute URIs only), then the path up to the first "api/" segment that
    // is not followed by a version; the query and fragment are never searched.
    [GeneratedRegex(@"^(?:[a-zA-Z][a-zA-Z0-9+.-]*://[^/?#]*)?(?:[^?#]*?/)?api/(?!v\d+/)")]
    private static partial Regex UnversionedApi();
}
