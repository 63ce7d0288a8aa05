/*
 * Sidebar item holding display text, icon and launch target, and flagging page launches.
 */
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Navigation;

public record SidebarEntry(string Id, string DisplayName, string Abbreviation, IconKey IconKey, LaunchTarget Target)
{
    public bool IsPageTarget => Target.Type == LaunchType.Page;
}
