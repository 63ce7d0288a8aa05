using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Icons;

/// <summary>
/// Tłumaczy IconKey na surowy markup SVG (string).
/// </summary>
public static partial class IconSvg
{
    /// <summary>
    /// Returns null, not an empty string, when the key has no registered markup.
    /// </summary>
    public static string? Get(IconKey key)
        => _map.TryGetValue(key, out var svg) ? svg : null;
}
