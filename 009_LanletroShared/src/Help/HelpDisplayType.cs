/*
 * Maps the stored display-type codes "1" to "3" to enum values after trimming. Null and any other
 * text become Unknown.
 */
namespace Lanletro.Shared.Help;

/// <summary>表示方式。</summary>
public enum HelpDisplayType
{
    Unknown = 0,
    /// <summary>1: モーダル。</summary>
    Modal,
    /// <summary>2: URL。</summary>
    Url,
    /// <summary>3: 添付ファイルパス。</summary>
    File,
}

/// <summary>表示方式の変換。</summary>
public static class HelpDisplayTypeExtensions
{
    public static HelpDisplayType ToDisplayType(this string? value) => value?.Trim() switch
    {
        "1" => HelpDisplayType.Modal,
        "2" => HelpDisplayType.Url,
        "3" => HelpDisplayType.File,
        _ => HelpDisplayType.Unknown,
    };
}
