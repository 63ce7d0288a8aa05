/*
 * Reads installation and licensing settings for the menu from the registry (HKLM for normal
 * installs, HKCU for ASP users), from ShSetting.ini via GetPrivateProfileString, and from the
 * current Remote Desktop session via WTSQuerySessionInformation. Most properties first check
 * IsAsp, which comes from the numeric ASP registry flag, and use a different source in each mode.
 * Nothing is cached: every property access reads the registry and ini again, and DataDirectory,
 * for example, calls SettingDirectory, which may call ApliDirectory. Validate walks the folder
 * properties in order and returns the first problem message, or an empty string.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.Services;

/// <summary>
/// Legacy の SystemInfo / SystemInfoApi に相当する情報取得。
/// Registry / ini / WTSQuerySessionInformation を使う。
/// </summary>
public class LegacySystemService : ILegacySystemService
{
    // WTSQuerySessionInformation 用定数（Windows SDK の値と同じ）
    private const int WTS_CURRENT_SESSION = -1;

    /// <summary>
    /// Reads into a 255-character buffer with an empty default, so a missing file, section or key
    /// all come back as an empty string.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    private static extern int GetPrivateProfileString(
        string section, string key, string defaultValue, StringBuilder retVal, int size, string filePath);

    [DllImport("Wtsapi32.dll")]
    private static extern bool WTSQuerySessionInformation(
        nint hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out nint ppBuffer, out int pBytesReturned);

    [DllImport("Wtsapi32.dll")]
    private static extern void WTSFreeMemory(nint pointer);

    private enum WTS_INFO_CLASS { WTSUserName = 5, WTSClientName = 10 }

    public string AspFlg
    {
        get
        {
            // Example: an ASP value of "1" gives "1", while a missing key, an empty value or "abc"
            // gives "0", which makes IsAsp false.
            var value = GetRegCurrentUser(@"SOFTWARE\Rennolia\Option", "ASP") ?? "";
            return (!string.IsNullOrEmpty(value) && IsNumeric(value)) ? value : "0";
        }
    }

    public bool IsAsp => AspFlg != "0";

    public string ApliDirectory
    {
        get
        {
            // The WOW6432Node path is tried only when the first key is absent. GetRegValue returns
            // an empty string, not null, when the key exists but the value does not, so an empty
            // value under the first key does not fall back.
            var dir = GetRegLocalMachine(@"SOFTWARE\Rennolia\Files", "Program")
                      ?? GetRegLocalMachine(@"SOFTWARE\WOW6432Node\Rennolia\Files", "Program")
                      ?? "";
            if (IsAsp)
            {
                // For ASP users a non-empty per-user ExeFolder replaces the machine-wide folder.
                var aspDir = GetRegCurrentUser(@"SOFTWARE\Rennolia\Folder", "ExeFolder") ?? "";
                if (!string.IsNullOrEmpty(aspDir)) dir = aspDir;
            }
            // An empty result stays empty, so Validate reports a missing folder.
            return EnsureTrailingBackslash(dir);
        }
    }

    public string SettingDirectory
    {
        get
        {
            // Non-ASP installs keep settings in the program folder. ASP users get a Setting
            // subfolder of their UserFolder, so X:\U becomes X:\U\Setting\, and an empty
            // UserFolder gives just Setting\.
            if (!IsAsp) return ApliDirectory;
            var userFolder = GetRegCurrentUser(@"SOFTWARE\Rennolia\Folder", "UserFolder") ?? "";
            return EnsureTrailingBackslash(userFolder) + @"Setting\";
        }
    }

    public string DataDirectory
    {
        get
        {
            // The ini entry wins when it is non-empty; only then are the registry values read,
            // with the same HKCU/HKLM split as the other folder properties.
            var dir = GetIni($"{SettingDirectory}ShSetting.ini", "Files", "RemoteDB");
            if (string.IsNullOrEmpty(dir))
            {
                dir = IsAsp
                    ? GetRegCurrentUser(@"SOFTWARE\Rennolia\Folder", "DBFolder") ?? ""
                    : GetRegLocalMachine(@"SOFTWARE\Rennolia\Files", "RemoteDB")
                      ?? GetRegLocalMachine(@"SOFTWARE\WOW6432Node\Rennolia\Files", "RemoteDB")
                      ?? "";
            }
            return EnsureTrailingBackslash(dir);
        }
    }

    public string HelpDirectory
    {
        get
        {
            var dir = GetIni($"{SettingDirectory}ShSetting.ini", "Files", "Help");
            if (string.IsNullOrEmpty(dir))
            {
                if (IsAsp)
                {
                    var userFolder = GetRegCurrentUser(@"SOFTWARE\Rennolia\Folder", "UserFolder") ?? "";
                    // With no UserFolder an ASP user falls back to a fixed drive path, which then
                    // gets a trailing backslash below.
                    dir = string.IsNullOrEmpty(userFolder) ? @"C:\RennoliaSys\HELP" : EnsureTrailingBackslash(userFolder) + "HELP";
                }
                else
                {
                    dir = GetRegLocalMachine(@"SOFTWARE\Rennolia\Files", "Help")
                          ?? GetRegLocalMachine(@"SOFTWARE\WOW6432Node\Rennolia\Files", "Help")
                          ?? "";
                }
            }
            return EnsureTrailingBackslash(dir);
        }
    }

    public string FormDirectory
    {
        get
        {
            var dir = GetIni($"{SettingDirectory}ShSetting.ini", "Files", "Form");
            if (string.IsNullOrEmpty(dir))
            {
                if (IsAsp)
                {
                    var userFolder = GetRegCurrentUser(@"SOFTWARE\Rennolia\Folder", "UserFolder") ?? "";
                    // Same fallback rule as HelpDirectory, with FORM in place of HELP.
                    dir = string.IsNullOrEmpty(userFolder) ? @"C:\RennoliaSys\FORM" : EnsureTrailingBackslash(userFolder) + "FORM";
                }
                else
                {
                    dir = GetRegLocalMachine(@"SOFTWARE\Rennolia\Files", "Form")
                          ?? GetRegLocalMachine(@"SOFTWARE\WOW6432Node\Rennolia\Files", "Form")
                          ?? "";
                }
            }
            return EnsureTrailingBackslash(dir);
        }
    }

    public string Edition
    {
        get
        {
            if (!IsAsp)
            {
                var edit = GetRegLocalMachine(@"SOFTWARE\Rennolia\Option", "Edit")
                           ?? GetRegLocalMachine(@"SOFTWARE\WOW6432Node\Rennolia\Option", "Edit");
                return edit ?? "";
            }
            return GetRegCurrentUser(@"SOFTWARE\Rennolia\Option", "Edit") ?? "";
        }
    }

    public bool IsDemoMode
    {
        get
        {
            var mode = GetRegCurrentUser(@"SOFTWARE\Rennolia\Option", "Mode") ?? "";
            // Any non-empty value other than "0", including non-numeric text, turns demo mode on.
            return !string.IsNullOrEmpty(mode) && mode != "0";
        }
    }

    public string Galleno
    {
        get
        {
            // ShSetting.iniの[Option] GALLENO を優先して参照
            var iniGalleno = GetIni($"{SettingDirectory}ShSetting.ini", "Option", "GALLENO");
            // A non-empty ini value is used in both modes, and the registry is read only when it
            // is empty.
            if (!string.IsNullOrEmpty(iniGalleno)) return iniGalleno;

            if (!IsAsp)
            {
                var galleno = GetRegLocalMachine(@"SOFTWARE\Rennolia\Option", "GALLENO")
                          ?? GetRegLocalMachine(@"SOFTWARE\WOW6432Node\Rennolia\Option", "GALLENO");
                return galleno ?? "";
            }
            return GetRegCurrentUser(@"SOFTWARE\Rennolia\Option", "GALLENO") ?? "";
        }
    }

    /// <summary>
    /// バージョンを ShSetting.ini と Registry の比較で大きい方を返す。
    /// ASP の場合は CurrentUser の Registry に値があればそれを優先する。
    /// </summary>
    public string Version
    {
        get
        {
            var iniVersion = GetIni($"{SettingDirectory}ShSetting.ini", "Option", "Version");
            var registryVersion = GetRegLocalMachine(@"SOFTWARE\Rennolia\User", "Version")
                                  ?? GetRegLocalMachine(@"SOFTWARE\WOW6432Node\Rennolia\User", "Version")
                                  ?? "";
            // This is an ordinal string comparison: the ini value wins only when it is strictly
            // greater, so ties and an empty ini value return the registry value. Example: "2.1"
            // against "2.0" gives "2.1".
            var result = string.Compare(iniVersion, registryVersion, StringComparison.Ordinal) >= 1
                ? iniVersion : registryVersion;

            if (IsAsp)
            {
                var aspVersion = GetRegCurrentUser(@"SOFTWARE\Rennolia\User", "Version")
                                 ?? GetRegCurrentUser(@"SOFTWARE\WOW6432Node\Rennolia\User", "Version")
                                 ?? "";
                // For ASP any non-empty per-user version replaces the compared result entirely.
                if (!string.IsNullOrEmpty(aspVersion)) return aspVersion;
            }
            return result;
        }
    }

    public string DateCheck
    {
        get
        {
            if (IsAsp) return "0";
            // Reads the ini in ApliDirectory. ASP has already returned, and otherwise
            // SettingDirectory equals ApliDirectory, so this is the same file the other properties
            // read.
            var n1 = GetIni($"{ApliDirectory}ShSetting.ini", "User", "Number1");
            var n2 = GetIni($"{ApliDirectory}ShSetting.ini", "User", "Number2");
            // Returns "0" when both Number1 and Number2 are present and "1" when either is
            // missing; ExpirationDate applies the same test.
            return (!string.IsNullOrEmpty(n1) && !string.IsNullOrEmpty(n2)) ? "0" : "1";
        }
    }

    public string ExpirationDate
    {
        get
        {
            if (IsAsp) return "2099/12/31";
            var n1 = GetIni($"{ApliDirectory}ShSetting.ini", "User", "Number1");
            var n2 = GetIni($"{ApliDirectory}ShSetting.ini", "User", "Number2");
            return (string.IsNullOrEmpty(n1) || string.IsNullOrEmpty(n2)) ? "????/??/??" : "2099/12/31";
        }
    }

    public CustomerId CustomerId
    {
        get
        {
            var id = GetIni($"{ApliDirectory}ShSetting.ini", "User", "UserID");
            // "000000" is treated like a missing id and leads to the registry lookup.
            if (!string.IsNullOrEmpty(id) && id != "000000")
                return CustomerId.FromRaw(id);

            id = (!IsAsp)
                ? GetRegLocalMachine(@"SOFTWARE\Rennolia\User", "UserID")
                  ?? GetRegLocalMachine(@"SOFTWARE\WOW6432Node\Rennolia\User", "UserID")
                  ?? ""
                : GetRegCurrentUser(@"SOFTWARE\Rennolia\User", "UserID") ?? "";
            // Any registry id that is not exactly six characters, including an empty one, is
            // replaced by the fixed id "289999".
            return CustomerId.FromRaw(id.Length == 6 ? id : "289999");
        }
    }

    public string MicrosoftEntraId => "";
    public string AccessToken => "";

    public string AspUserName => IsAsp ? GetSessionInfo(WTS_INFO_CLASS.WTSUserName) ?? "" : "";
    public string ClientPcName => IsAsp ? GetSessionInfo(WTS_INFO_CLASS.WTSClientName) ?? "" : "";

    public string ApiWebUrl => "";
    public string Kijunbi => "";
    public DateFormat DateFormat => DateFormat.Wareki;

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure. The returned text is the message
    /// for that failure, and an empty string means every folder and the settings ini exist.
    /// </summary>
    public string Validate()
    {
        if (string.IsNullOrEmpty(ApliDirectory))
            return "システム情報を取得できませんでした。(A001)";
        if (!Directory.Exists(ApliDirectory))
            return $"システムフォルダが存在しません。({ApliDirectory})";
        // This is the first check that needs the settings ini, which DataDirectory, HelpDirectory
        // and FormDirectory read from next.
        if (!File.Exists($"{SettingDirectory}ShSetting.ini"))
            return "システムファイルが存在しません。(S001)";
        if (string.IsNullOrEmpty(DataDirectory))
            return "システム情報を取得できませんでした。(D001)";
        if (!Directory.Exists(DataDirectory))
            return $"システムフォルダが存在しません。({DataDirectory})";
        if (string.IsNullOrEmpty(HelpDirectory))
            return "システム情報を取得できませんでした。(H001)";
        if (!Directory.Exists(HelpDirectory))
            return $"システムフォルダが存在しません。({HelpDirectory})";
        if (string.IsNullOrEmpty(FormDirectory))
            return "システム情報を取得できませんでした。(F001)";
        if (!Directory.Exists(FormDirectory))
            return $"システムフォルダが存在しません。({FormDirectory})";
        return "";
    }

    public bool HasCustomerSpecificMenu(CustomerId customerId)
    {
        var menuName = GetCustomerSpecificMenuName(customerId);
        // Looks for the named executable in the APLIV4 subfolder of ApliDirectory.
        return File.Exists(Path.Combine(ApliDirectory, "APLIV4", $"{menuName}.exe"));
    }

    public string GetCustomerSpecificMenuName(CustomerId customerId)
    {
        var idValue = customerId.Value ?? "";
        // Example: the id "123456" gives the suffix "3456" and the name SHUR3456ME; an id of four
        // characters or fewer gives SHURxxxxME.
        var suffix = idValue.Length > 4 ? idValue[^4..] : "xxxx";
        return $"SHUR{suffix}ME";
    }

    public string? GetRdpUserName()
    {
        // A server handle of zero and session -1 query the current session on the local server; a
        // failed call or a null buffer returns null.
        if (!WTSQuerySessionInformation(nint.Zero, WTS_CURRENT_SESSION,
                WTS_INFO_CLASS.WTSUserName, out var buffer, out _) || buffer == nint.Zero)
            return null;
        try
        {
            return Marshal.PtrToStringAnsi(buffer);
        }
        finally
        {
            // The buffer is allocated by the WTS API and must be released with WTSFreeMemory, so
            // it is freed even if reading the string throws.
            WTSFreeMemory(buffer);
        }
    }

    // ---- Helpers ---------------------------------------------------------

    private static string? GetRegLocalMachine(string path, string valueName)
        => GetRegValue(Registry.LocalMachine, path, valueName);

    private static string? GetRegCurrentUser(string path, string valueName)
        => GetRegValue(Registry.CurrentUser, path, valueName);

    private static string? GetRegValue(RegistryKey root, string path, string valueName)
    {
        // Returns null only when the subkey is missing; a missing value under an existing key
        // becomes an empty string.
        using var key = root.OpenSubKey(path);
        if (key is null) return null;
        var raw = key.GetValue(valueName)?.ToString() ?? "";
        // Legacy 踏襲：NULL 文字以降を切り捨て
        var nulIdx = raw.IndexOf('\0');
        return nulIdx >= 0 ? raw[..nulIdx] : raw;
    }

    /// <summary>INI ファイルの [Section] key の値を返す</summary>
    public string GetIniValue(string filePath, string section, string key)
    {
        return GetIni(filePath, section, key);
    }

    private static string GetIni(string filePath, string section, string key)
    {
        var sb = new StringBuilder(255);
        GetPrivateProfileString(section, key, "", sb, sb.Capacity, filePath);
        return sb.ToString();
    }

    private static string? GetSessionInfo(WTS_INFO_CLASS infoClass)
    {
        // Uses the same query-and-free pattern as GetRdpUserName for a given info class. It
        // returns null on failure so that the ASP properties fall back to an empty string.
        if (!WTSQuerySessionInformation(nint.Zero, WTS_CURRENT_SESSION, infoClass, out var buffer, out _) || buffer == nint.Zero)
            return null;
        try
        {
            return Marshal.PtrToStringAnsi(buffer);
        }
        finally
        {
            WTSFreeMemory(buffer);
        }
    }

    /// <summary>
    /// An empty path stays empty (it names no folder).
    /// </summary>
    private static string EnsureTrailingBackslash(string path) =>
        path.Length == 0 || Path.EndsInDirectorySeparator(path) ? path : path + "\\";

    /// <summary>
    /// Accepts anything that parses as a long or a decimal under the current culture, such as "1"
    /// or "-3".
    /// </summary>
    private static bool IsNumeric(string value) =>
        long.TryParse(value, out _) || decimal.TryParse(value, out _);
}
