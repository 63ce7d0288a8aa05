using System;

namespace Lanletro.Shared.Versioning;

/// <summary>
/// 構築済みタイトル文字列の構成ルール。
/// 純粋関数のみを提供し、Razor や IVersionInfoService に依存しない — 単体テスト容易性のため Shared 層に配置する。
///
/// 規約 (= タイトル表示のみ):
///   Release: 製品名 + ' <Ver.' legacyVersion '-L' displayVer '>'  (legacyVersion が無ければ ' <L' displayVer '>')
///   Debug  : 製品名 + ' <Ver.' legacyVersion '-L' semVerPart '>' suffix  (legacyVersion が無ければ ' <L' semVerPart '>' suffix)
///   Sup    : 製品名をそのまま返す (プロアクティブ抑止)
/// ASP ユーザー名は末尾にオプションで付与（' | 名前'）。
/// </summary>
public static class TitleComposer
{
    public static string Build(
        string productName,
        string legacyVersion,
        bool isAsp,
        string aspUserName,
        string informationalVersion,
        bool isDebugBuild = false,
        bool suppressed = false)
    {
        // A suppressed title ignores every other argument, including the user name, and
        // productName is returned as passed, even when null.
        if (suppressed)
            return productName;  // プロアクティブ抑止: バージョン接尾辞を付けない

        string title = productName;

        if (isDebugBuild)
        {
            (string semVerPart, string suffix) = SplitInformationalVersion(informationalVersion);
            if (!string.IsNullOrEmpty(legacyVersion))
            {
                // バージョン部分は '<' と '>' で囲む。整形はこの関数で統制する。
                title += $" <Ver.{legacyVersion}-L{semVerPart}>{suffix}";
            }
            else if (!string.IsNullOrEmpty(semVerPart))
            {
                // With no legacy version and an empty SemVer part, nothing is appended and the
                // suffix is dropped as well.
                title += " <L" + semVerPart + ">" + suffix;
            }
        }
        else
        {
            string displayVer = StripAspSuffix(informationalVersion);
            if (!string.IsNullOrEmpty(legacyVersion))
            {
                // Debug と同じく '<' をバージョン部分の区切りに統一する。
                title += $" <Ver.{legacyVersion}-L{displayVer}>";
            }
            else if (!string.IsNullOrEmpty(displayVer))
            {
                title += " <L" + displayVer + ">";
            }
        }

        // The user name is appended only for ASP builds, after any version block, and is skipped
        // when null or empty.
        if (isAsp && !string.IsNullOrEmpty(aspUserName))
            title += " | " + aspUserName;

        return title;
    }

    /// <summary>InformationalVersion を最初の '-' の前 (SemVer 部分) と '-' 以降 (接尾辞) に分割。</summary>
    private static (string SemVer, string Suffix) SplitInformationalVersion(string informationalVersion)
    {
        // A null version is treated as empty, so the split never throws.
        string ver = informationalVersion ?? string.Empty;
        // The split is at the first hyphen, so "1.2.3-beta-asp" gives "1.2.3" and "-beta-asp"; the
        // suffix keeps its leading '-' and any "-asp" marker.
        int hyphenIdx = ver.IndexOf('-');
        return hyphenIdx >= 0
            ? (ver.Substring(0, hyphenIdx), ver[hyphenIdx..])
            : (ver, string.Empty);
    }

    /// <summary>
    /// ASP ビルドのバージョンサフィックス '-asp' を表示用文字列から除去する。
    /// 表示層 (タイトル・バージョン文字列) では '-asp' を含めない。
    /// 渡された InformationalVersion 自体（例 "2026.7.1.1-asp"）は変更しない。
    /// </summary>
    private static string StripAspSuffix(string informationalVersion)
    {
        string ver = informationalVersion ?? string.Empty;
        // Only a trailing "-asp" is removed, matched ordinally; "1.2.3-asp" becomes "1.2.3", while
        // "1.2.3-asp.1" or "1.2.3-ASP" pass through unchanged.
        return ver.EndsWith("-asp", StringComparison.Ordinal)
            ? ver[..^"-asp".Length]
            : ver;
    }
}
