/*
 * Read-only view of legacy environment values: ASP flags, ids, directories, edition, version,
 * dates and the date format. It also has helpers to read an INI value, look up per-customer menus
 * and get the RDP user name.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Settings;

/// <summary>
/// 既存システムの環境設定値を参照するサービス
/// </summary>
public interface ILegacySystemService
{
    /// <summary>
    /// Validate returns a string, not a bool, so callers must check its content.
    /// </summary>
    string Validate();

    /// <summary>
    /// AspFlg holds the raw string, and IsAsp is a separate bool.
    /// </summary>
    string AspFlg { get; }

    bool IsAsp { get; }

    CustomerId CustomerId { get; }

    string MicrosoftEntraId { get; }

    string AccessToken { get; }

    string ApliDirectory { get; }

    string SettingDirectory { get; }

    string DataDirectory { get; }

    string HelpDirectory { get; }

    string FormDirectory { get; }

    string Edition { get; }

    bool IsDemoMode { get; }

    string Galleno { get; }

    string Version { get; }

    string DateCheck { get; }

    string ExpirationDate { get; }

    string AspUserName { get; }

    string ClientPcName { get; }

    string ApiWebUrl { get; }

    string Kijunbi { get; }

    DateFormat DateFormat { get; }

    /// <summary>
    /// Reads one value from the given INI file by section and key.
    /// </summary>
    string GetIniValue(string filePath, string section, string key);

    /// <summary>
    /// This method and the next take a CustomerId to check for, and name, a customer-specific menu.
    /// </summary>
    bool HasCustomerSpecificMenu(CustomerId customerId);

    string GetCustomerSpecificMenuName(CustomerId customerId);

    string GetRdpUserName();
}
