/*
 * Holds five string settings; each starts as an empty string rather than null, so a value left
 * unset reads as empty.
 */
namespace Lanletro.Menu.Wpf.Auth;

/// <summary>
/// AppSettings.json の "AzureAd" セクションにマップするコンフィグモデル。
/// </summary>
public class AzureAdConfig
{
    public string Authority { get; set; } = string.Empty;
    public string ClientId { get; set; } = string.Empty;
    public string TenantId { get; set; } = string.Empty;
    public string RedirectUri { get; set; } = string.Empty;
    public string ApiScope { get; set; } = string.Empty;
}
