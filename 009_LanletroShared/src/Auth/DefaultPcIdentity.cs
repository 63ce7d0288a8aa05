/*
 * Produces this machine's candidate PC keys: the RDP user name under ASP, otherwise the MAC
 * addresses of up, non-loopback, non-tunnel adapters, wired first, with all-zero addresses
 * dropped. Candidates are normalized, blanks removed and duplicates collapsed before wrapping as
 * PcKey.
 */
using System.Net.NetworkInformation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Auth;

/// <summary>
/// <see cref="IPcIdentity"/> の標準実装。
/// 通常は稼働中のネットワークアダプタの MAC アドレスを PC キーとする。
/// ASP（サーバ配信・リモートデスクトップ）では同じサーバを複数の利用者が使うため、
/// セッションの利用者名（RDP ユーザー）をキーとする。
/// </summary>
public sealed class DefaultPcIdentity : IPcIdentity
{
    private readonly ILegacySystemService _legacy;

    public DefaultPcIdentity(ILegacySystemService legacy)
    {
        _legacy = legacy;
    }

    public IReadOnlyList<PcKey> GetPcKeys(CustomerId customerId)
    {
        // A missing RDP user name becomes empty and is filtered out below, leaving no keys.
        IEnumerable<string> raw = _legacy.IsAsp ? [_legacy.GetRdpUserName() ?? string.Empty] : MacAddresses();
        // Distinct runs after Normalize and keeps first-seen order, so ab with spaces and AB
        // collapse into one AB, and an Ethernet MAC stays ahead of the others.
        return raw.Select(Normalize)
            .Where(k => k.Length > 0)
            .Distinct()
            .Select(PcKey.FromRaw)
            .ToList();
    }

    /// <summary>候補の先頭。候補が無ければ値なし。</summary>
    public PcKey GetPreferredRegistrationKey(CustomerId customerId) => GetPcKeys(customerId).FirstOrDefault();

    public string GetMachineName() => Environment.MachineName;

    /// <summary>
    /// This and GetIdentityKind both return RDPユーザー under ASP and PC otherwise.
    /// </summary>
    public string GetIdentityLabel() => _legacy.IsAsp ? "RDPユーザー" : "PC";

    public string GetIdentityKind() => _legacy.IsAsp ? "RDPユーザー" : "PC";

    /// <summary>前後の空白を除き大文字にする（例: " ab-01 " → "AB-01"）。</summary>
    public string Normalize(string raw) => (raw ?? string.Empty).Trim().ToUpperInvariant();

    // Physical adapters that are up, wired first; loopback and tunnel adapters have no usable MAC.
    private static IEnumerable<string> MacAddresses() =>
        NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType is not (NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel))
            .OrderBy(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? 0 : 1)
            .Select(n => n.GetPhysicalAddress().ToString())
            .Where(mac => mac.Trim('0').Length > 0);
}
