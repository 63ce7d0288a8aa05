/*
 * Drives the launch service and the page history from a main-window scope built by
 * SharedServicesHost. Menu items of three action types become launch targets: pages move the
 * shared test NavigationManager, and programs and PDFs go to the recording launcher. The back and
 * forward test checks several rules: one history entry is kept per page, a repeat of the current
 * page adds nothing, and a new page after going back drops the forward entries. The last test
 * calls NavigationHistory directly. There, Push records a pending location, a later Push replaces
 * it, and CommitPending keeps it.
 */
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.Shared.Services;

public class NavigationServicesTests
{
    /// <summary>
    /// The id is domain + "_" + destination and the sub id is domain + "_Sub001", so ("GALLENO",
    /// "NSM002") gives "GALLENO_NSM002". The destination fills two of the constructor's text
    /// arguments.
    /// </summary>
    private static MenuItem Item(MenuActionType type, string destination, string arguments, string domain) =>
        new(type, domain + "_" + destination, destination, destination, arguments, domain, domain + "_Sub001");

    [Fact]
    public async Task Menu_items_open_a_page_start_a_program_and_open_a_pdf()
    {
        var host = new SharedServicesHost();
        var window = host.MainWindow();
        var launch = window.GetRequiredService<ILaunchService>();
        var resolver = window.GetRequiredService<IArgumentResolver>();

        await launch.LaunchAsync(LaunchTarget.FromMenuItem(Item(MenuActionType.Page, "NSM002", "", "GALLENO"), resolver));
        // A program code without an extension gets ".exe" appended before it reaches OpenAppAsync,
        // and its arguments pass through PassArguments unchanged.
        await launch.LaunchAsync(LaunchTarget.FromMenuItem(Item(MenuActionType.ProgramCode, "SHAA01", "PRC=,NSYS=OFF", "OLDJGY"), resolver));
        // A destination that already ends in ".exe" is not extended again. The empty arguments
        // still leave a trailing space, because RecordingLauncher formats "app {path}
        // {arguments}".
        await launch.LaunchAsync(LaunchTarget.FromMenuItem(Item(MenuActionType.ProgramCode, "SHUR01.exe", "", "OLDJGY"), resolver));
        // A ProgramPdf item goes to OpenFileAsync with its file name unchanged.
        await launch.LaunchAsync(LaunchTarget.FromMenuItem(Item(MenuActionType.ProgramPdf, "算定簡単ガイド.pdf", "", "SYHKYH"), resolver));

        Assert.Equal("http://app/galleno/NSM002", host.Navigation.Uri);
        Assert.Equal(["app SHAA01.exe PRC=,NSYS=OFF", "app SHUR01.exe ", "file 算定簡単ガイド.pdf"], host.Launcher.Calls);
        // External launches leave the page history alone.
        Assert.Equal([new NavigationLocation("GALLENO", "NSM002")], window.GetRequiredService<INavigationHistory>().History);
    }

    [Fact]
    public async Task Back_and_forward_walk_the_page_history_across_domains()
    {
        var host = new SharedServicesHost();
        var window = host.MainWindow();
        var launch = window.GetRequiredService<ILaunchService>();
        var history = window.GetRequiredService<INavigationHistory>();

        // With no page key, the domain's DefaultPageKey is used: NSJ100 for GALLENO, as the second
        // GoBackAsync shows.
        await launch.LaunchAsync(LaunchTarget.Page("GALLENO"));            // the domain's default page
        await launch.LaunchAsync(LaunchTarget.Page("GALLENO", "NSM002"));
        await launch.LaunchAsync(LaunchTarget.Page("GALLENO", "NSM002"));  // same page again: no new entry
        // CMN has an empty default page key, so the URI is its base route alone.
        await launch.LaunchAsync(LaunchTarget.Page("CMN"));
        Assert.Equal("http://app/cmn", host.Navigation.Uri);
        // The entries are NSJ100, NSM002 and CMN; the repeated NSM002 launch added none.
        Assert.Equal(3, history.History.Count);

        Assert.True(await launch.GoBackAsync());
        Assert.Equal("http://app/galleno/NSM002", host.Navigation.Uri);
        Assert.True(await launch.GoBackAsync());
        Assert.Equal("http://app/galleno/NSJ100", host.Navigation.Uri);
        // At the first entry GoBackAsync reports false, and the entries behind it become forward
        // entries.
        Assert.False(await launch.GoBackAsync());
        Assert.True(history.CanGoForward);

        Assert.True(await launch.GoForwardAsync());
        Assert.Equal("http://app/galleno/NSM002", host.Navigation.Uri);

        // A new page after going back drops the forward entries.
        await launch.LaunchAsync(LaunchTarget.Page("GALLENO", "NSJ007"));
        Assert.False(history.CanGoForward);
        Assert.Equal(["NSJ100", "NSM002", "NSJ007"], history.History.Select(l => l.PageKey));
    }

    [Fact]
    public void A_page_that_never_arrived_is_not_kept_for_back()
    {
        var history = new NavigationHistory();
        history.Push(new NavigationLocation("GALLENO", "NSJ100"));
        history.CommitPending();
        history.Push(new NavigationLocation("GALLENO", "NSM002"));   // navigation never arrives
        history.Push(new NavigationLocation("CMN", ""));
        history.CommitPending();

        // The pending NSM002 was replaced by the CMN push before the commit, so it never joins the
        // history.
        Assert.Equal(["NSJ100", ""], history.History.Select(l => l.PageKey));
        // GoBack returns the previous location, here stepping from CMN back to NSJ100.
        Assert.Equal(new NavigationLocation("GALLENO", "NSJ100"), history.GoBack());
    }
}
