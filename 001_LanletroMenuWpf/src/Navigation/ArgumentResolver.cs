/*
 * Builds the argument string passed to a screen launched from a menu item. Resolve(MenuItem) first
 * looks up the item's MenuId in a table of factory functions. On a hit it returns the factory's
 * string and ignores the item's own Arguments; on a miss it falls through to ResolveDefault, which
 * replaces the 事業所コード placeholder with the current office code. The two legacy bulk-application
 * menus are registered in the constructor, and their factories read INI files and legacy settings
 * again on every call.
 */
using Lanletro.Shared.Context;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;

namespace Lanletro.Menu.Wpf.Navigation;

// メニューの引数解決サービス。
// 画面遷移先へ渡す引数を、遷移先に応じて組み立てる。
public sealed class ArgumentResolver : IArgumentResolver
{
    /// <summary>
    /// Read only when a non-empty argument string is resolved, so the current office is looked up
    /// at resolve time rather than captured at construction.
    /// </summary>
    private readonly ICurrentGallenoService _galleno;

    // メニューID → 引数解決関数の登録テーブル
    private readonly Dictionary<string, Func<MenuItem, string?>> _overrides = [];

    // 差し替えを行うメニューを構築時点で登録する
    public ArgumentResolver(ICurrentGallenoService currentGalleno, ILegacySystemService legacy)
    {
        _galleno = currentGalleno;
        // The legacy service is captured by the registered closures instead of a field; nothing
        // reads it until Resolve hits one of those menu IDs.
        RegisterOverrides(legacy);
    }

    // メニュー項目から引数を解決する。差し替え対象のメニューIDはオーバーライドを優先し、
    // それ以外は「事業所コード」プレースホルダを置換する
    public string? Resolve(MenuItem menuItem)
    {
        // Lookup uses the dictionary's default string comparer, so MenuId must match a registered
        // key exactly, including case.
        if (_overrides.TryGetValue(menuItem.MenuId, out var factory))
            return factory(menuItem);

        return ResolveDefault(menuItem.Arguments);
    }

    // 引数文字列のプレースホルダ解決
    public string? Resolve(string? arguments) => ResolveDefault(arguments);

    // メニューIDに対して引数解決関数を登録する
    public void Register(string menuId, Func<MenuItem, string?> factory)
        => _overrides[menuId] = factory;

    /// <summary>
    /// Every occurrence of the placeholder is replaced. For example, "JGY=事業所コード" with an office
    /// code whose ToString() is "12" becomes "JGY=12". A string without the placeholder comes back
    /// unchanged.
    /// </summary>
    private string? ResolveDefault(string? arguments)
    {
        // Null and empty are returned unchanged, so CurrentGalleno is not touched for menus without
        // arguments.
        if (string.IsNullOrEmpty(arguments))
            return arguments;

        // 引数の「事業所コード」を現在の事業所コードに置換
        return arguments.Replace("事業所コード", _galleno.CurrentGalleno.Code.ToString());
    }

    // 旧システムの一括申請系メニューの引数差し替えを登録する
    private void RegisterOverrides(ILegacySystemService legacy)
    {
        // Register assigns through the indexer, so registering one of these IDs again replaces the
        // factory instead of throwing. The MenuItem passed in is discarded.
        Register("SUBMIT_SHEGC1", _ => BuildSHEGC1Args(legacy));
        Register("SUBMIT_SHEGD1", _ => BuildSHEGD1Args(legacy));
    }

    // SHEGC1 引数解決
    private static string BuildSHEGC1Args(ILegacySystemService legacy)
    {
        // ASP 配信の場合はサーバベースのパスを使う
        if (!legacy.IsAsp)
        {
            // SHMenu.INI [一括申請] から保存先ドライブを取得
            var driveLetter = legacy.GetIniValue(legacy.HelpDirectory + "ShMenu.INI", "一括申請", "DRIVE");
            // An empty DRIVE falls back to C:\. Because driveLetter is joined directly to folder
            // names, it needs a trailing backslash, as the default has. With the default, FOLDER
            // becomes C:\電子申請保存\一括申請\.
            if (driveLetter == "")
                driveLetter = @"C:\";

            // 電子申請保存フォルダ
            const string saveDir = "電子申請保存\\";

            // ShSetting.INI [DbInfo] から DbMode を取得
            var dbMode = legacy.GetIniValue(legacy.SettingDirectory + "ShSetting.INI", "DbInfo", "DbMode");

            // 引数組み立て
            var DB_FILE = "PATH=" + legacy.DataDirectory + "SHMSTR12.db";
            // In this branch FOLDER and KaitoFolder get the same path; in the ASP branch
            // KaitoFolder is the help directory instead.
            DB_FILE += ",FOLDER=" + driveLetter + saveDir + "一括申請\\";
            DB_FILE += ",EGOVINFO=" + legacy.HelpDirectory + "ShEgovInfo.CSV";
            DB_FILE += ",KaitoFolder=" + driveLetter + saveDir + "一括申請\\";
            DB_FILE += ",SaveDrive=" + driveLetter;
            DB_FILE += ",SaveFolder=" + driveLetter + saveDir;
            // The log folder is a fixed path that does not follow DRIVE, and the DbMode value read
            // above becomes the LogFile entry.
            DB_FILE += ",LogFolder=C:\\RennoliaSys\\Help\\SendLog\\";
            DB_FILE += ",LogFile=" + dbMode;

            DB_FILE += ",ASP=" + legacy.AspFlg;
            // ASPClientPC and ASPUserName are emitted empty here, keeping the same keys and order
            // as the ASP branch, which fills them.
            DB_FILE += ",ASPClientPC=";
            DB_FILE += ",ASPUserName=";
            // Demo mode is sent as 1 or 0, while AspFlg, DateCheck and ExpirationDate go through
            // their default string conversion.
            DB_FILE += ",DEMO=" + (legacy.IsDemoMode ? "1" : "0");
            DB_FILE += ",DATECHK=" + legacy.DateCheck;
            DB_FILE += ",EXPDATE=" + legacy.ExpirationDate;
            DB_FILE += ",NSYS=OFF";

            return DB_FILE;
        }
        else
        {
            // SHEGB1.INI [一括申請] の DRIVE / FOLDER からパスを構築
            var driveLetter = legacy.GetIniValue(legacy.DataDirectory + "SHEGB1.INI", "一括申請", "DRIVE");
            // Server-side defaults apply: an empty DRIVE becomes H:\ and an empty FOLDER becomes
            // 電子申請関係. With both empty, FOLDER resolves to H:\電子申請関係\010_一括申請\ and SaveFolder to
            // H:\電子申請関係\.
            if (driveLetter == "")
                driveLetter = @"H:\";

            var savePath = legacy.GetIniValue(legacy.DataDirectory + "SHEGB1.INI", "一括申請", "FOLDER");
            if (savePath == "")
                savePath = "電子申請関係";

            // The separator is appended after the fallback, whether the folder name came from the
            // INI file or from the default.
            savePath += "\\";

            // ShSetting.INI [DbInfo] から DbMode を取得
            var dbMode = legacy.GetIniValue(legacy.SettingDirectory + "ShSetting.INI", "DbInfo", "DbMode");

            // 引数組み立て
            var DB_FILE = "PATH=" + legacy.DataDirectory + "SHMSTR12.db";
            DB_FILE += ",FOLDER=" + driveLetter + savePath + "010_一括申請\\";
            DB_FILE += ",EGOVINFO=" + legacy.HelpDirectory + "ShEgovInfo.CSV";
            DB_FILE += ",KaitoFolder=" + legacy.HelpDirectory;
            DB_FILE += ",SaveDrive=" + driveLetter;
            DB_FILE += ",SaveFolder=" + driveLetter + savePath;
            DB_FILE += ",LogFolder=C:\\RennoliaSys\\Help\\SendLog\\";
            DB_FILE += ",LogFile=" + dbMode;

            DB_FILE += ",ASP=" + legacy.AspFlg;
            // Only in this branch are the client PC name and the ASP user name filled in.
            DB_FILE += ",ASPClientPC=" + legacy.ClientPcName;
            DB_FILE += ",ASPUserName=" + legacy.AspUserName;
            DB_FILE += ",DEMO=" + (legacy.IsDemoMode ? "1" : "0");
            DB_FILE += ",DATECHK=" + legacy.DateCheck;
            DB_FILE += ",EXPDATE=" + legacy.ExpirationDate;
            DB_FILE += ",NSYS=OFF";

            return DB_FILE;
        }
    }

    // SHEGD1 引数解決
    private static string BuildSHEGD1Args(ILegacySystemService legacy)
    {
        // ASP 配信の場合はサーバベースのパスを使う
        if (!legacy.IsAsp)
        {
            // SHMenu.INI [一括申請] から保存先ドライブを取得
            var driveLetter = legacy.GetIniValue(legacy.HelpDirectory + "ShMenu.INI", "一括申請", "DRIVE");
            // This uses the same DRIVE source and C:\ fallback as SHEGC1. PATH becomes
            // C:\電子申請保存\一括申請 with no trailing backslash, unlike SHEGC1's FOLDER.
            if (driveLetter == "")
                driveLetter = @"C:\";

            // 電子申請保存フォルダ
            const string saveFolder = "電子申請保存\\";

            // 電子申請関係パス
            const string savePath = @"一括申請";

            // SHMenu.INI [Version4] から Color を取得
            var colorFlag = legacy.GetIniValue(legacy.HelpDirectory + "ShMenu.INI", "Version4", "Color");
            // A missing Color setting defaults to "1"; the ASP branch repeats the same lookup and
            // default.
            if (colorFlag == "")
                colorFlag = "1";

            // 引数組み立て
            var arguments = "JGYSERCH=0";
            // Keys PRC through BPG are always sent with empty values.
            arguments += ",PRC=";
            arguments += ",GALLENO=";
            arguments += ",KJN=";
            arguments += ",HZK=";
            arguments += ",NPG=";
            arguments += ",BPG=";
            // This is evaluated on each resolve: the local date seven days before the call. In a
            // .NET custom format, "/" is the current culture's date separator, so the output
            // follows that culture.
            arguments += string.Concat(",DISPHZK=", DateTime.Now.AddDays(-7).ToString("yyyy/MM/dd"));
            arguments += ",PATH=" + driveLetter + saveFolder + savePath;
            arguments += ",HELP=" + legacy.HelpDirectory;
            arguments += ",COLOR=" + colorFlag;
            arguments += ",ASPFLG=" + legacy.AspFlg;
            // ASPFLG carries the legacy AspFlg value, while ASP itself is sent as OFF in both
            // branches of this method.
            arguments += ",ASP=OFF";
            arguments += ",ASPPATH=";
            arguments += ",ASPFILE=";
            arguments += ",ASPMEISAI=";
            arguments += ",NSYS=OFF";

            return arguments;
        }
        else
        {
            // SHEGB1.INI [一括申請] の DRIVE / FOLDER からパスを構築
            var driveLetter = legacy.GetIniValue(legacy.DataDirectory + "SHEGB1.INI", "一括申請", "DRIVE");
            // PATH is DRIVE + FOLDER + "\" + 010_一括申請. For example, H:\ and 電子申請関係 give
            // H:\電子申請関係\010_一括申請.
            var savePath = legacy.GetIniValue(legacy.DataDirectory + "SHEGB1.INI", "一括申請", "FOLDER");
            savePath += "\\";
            const string saveFolder = @"010_一括申請";

            // SHMenu.INI [Version4] から Color を取得
            var colorFlag = legacy.GetIniValue(legacy.HelpDirectory + "ShMenu.INI", "Version4", "Color");
            if (colorFlag == "")
                colorFlag = "1";

            // 引数組み立て
            var arguments = "JGYSERCH=0";
            arguments += ",PRC=";
            arguments += ",GALLENO=";
            arguments += ",KJN=";
            arguments += ",HZK=";
            arguments += ",NPG=";
            arguments += ",BPG=";
            arguments += string.Concat(",DISPHZK=", DateTime.Now.AddDays(-7).ToString("yyyy/MM/dd"));
            arguments += ",PATH=" + driveLetter + savePath + saveFolder;
            arguments += ",HELP=" + legacy.HelpDirectory;
            arguments += ",COLOR=" + colorFlag;
            arguments += ",ASPFLG=" + legacy.AspFlg;
            arguments += ",ASP=OFF";
            arguments += ",ASPPATH=";
            arguments += ",ASPFILE=";
            arguments += ",ASPMEISAI=";
            arguments += ",NSYS=OFF";

            return arguments;
        }
    }
}
