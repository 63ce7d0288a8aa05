/*
 * Reads the entry assembly's informational version once, or "unknown" if it is absent, and treats
 * a "-debug" part as a debug build.
 */
using System.Reflection;

namespace Lanletro.Menu.Wpf.Versioning;

public static class AppVersion
{
    public static string InformationalVersion { get; }
        = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
          ?? "unknown";

    // InformationalVersion に "-debug" サフィックスが含まれるかどうか。
    public static bool IsDebug => InformationalVersion.Contains("-debug");
}
