/*
 * Drives the Galleno permission dialog through MudBlazor's dialog service in two entry modes,
 * checking the state of each user's check box and what happens when the dialog is confirmed. The
 * authority, user directory and office clients are small classes defined in this test and
 * registered as singletons. The authority records every ApplyAsync call in Applied, which is how
 * each test tells whether the dialog wrote anything. The detail entry must hand back its pending
 * changes and write nothing. The list entry must apply grant additions and removals itself.
 */
using Bunit;
using Lanletro.Shared.Components.Galleno;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Models;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Users;
using Lanletro.Shared.ValueObjects;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Xunit;

namespace Lanletro.Tests.Shared.Components;

public class GallenoPermissionDialogTests : MudTestContext
{
    private static readonly UserId Alice = UserId.FromRaw("alice");
    private static readonly UserId Bob = UserId.FromRaw("bob");
    /// <summary>
    /// Office has seq 5; the authority reports only Alice as granted on it, so Bob starts unchecked
    /// unless a passed-in stash says otherwise.
    /// </summary>
    private static readonly GallenoSeq Office = GallenoSeq.Existing(5);

    /// <summary>
    /// Held as a field as well as registered, so the tests can read Applied after the dialog has
    /// closed.
    /// </summary>
    private readonly Authority _authority = new();

    public GallenoPermissionDialogTests()
    {
        Services.AddSharedServices();
        Services.AddLogging();
        Services.AddSingleton<IGallenoAuthorityClient>(_authority);
        Services.AddSingleton<IUserDirectoryClient>(new Directory());
        Services.AddSingleton<ICustomerDbGallenoClient>(new Offices());
    }

    [Fact]
    public async Task Office_detail_entry_returns_the_changes_against_the_server_without_applying_them()
    {
        // Dialogs draw inside the rendered MudDialogProvider, so its markup is where the check
        // boxes and buttons are found.
        var host = Render<MudDialogProvider>();
        var dialogs = Services.GetRequiredService<IDialogService>();
        // Assigned inside InvokeAsync because the dialog must be shown on the renderer's
        // dispatcher; null! only covers the time before that call runs.
        Task<IReadOnlyDictionary<UserId, bool>?> result = null!;
        // The stash grants Bob, who has no grant on the server, so his box starts checked as well.
        await host.InvokeAsync(() => { result = dialogs.ShowGallenoPermissionGallenoDetailAsync(
            Office, "0005", "本社", new Dictionary<UserId, bool> { [Bob] = true }); });

        // Rows by name: Alice (granted on the server), Bob (granted by the earlier stash).
        var boxes = host.WaitForElements("input[type=checkbox]");
        // Directory returns Bob before Alice, so box 0 being Alice shows that the rows are sorted
        // by display name.
        Assert.True(boxes[0].HasAttribute("checked"));
        Assert.True(boxes[1].HasAttribute("checked"));

        // Elements are looked up again because the earlier ones may be stale after a re-render;
        // unchecking Alice moves her away from her server grant.
        host.FindAll("input[type=checkbox]")[0].Change(false);
        host.FindAll("button").Single(b => b.TextContent.Trim() == "OK").Click();

        var pending = await result;
        // Alice false comes from the uncheck against her server grant, and Bob true is carried
        // over from the stash; Applied staying empty shows this path returns changes without
        // writing them.
        Assert.Equal(new Dictionary<UserId, bool> { [Alice] = false, [Bob] = true }, pending);
        Assert.Empty(_authority.Applied);
    }

    [Fact]
    public async Task Office_list_entry_applies_added_and_removed_grants()
    {
        var host = Render<MudDialogProvider>();
        var dialogs = Services.GetRequiredService<IDialogService>();
        // The returned task is discarded: this entry is judged only by what reaches the authority.
        await host.InvokeAsync(() => { _ = dialogs.ShowGallenoPermissionGallenoListAsync(Office); });
        host.WaitForElements("input[type=checkbox]");

        // Box 0 is Alice (granted, now unchecked) and box 1 is Bob (not granted, now checked).
        host.FindAll("input[type=checkbox]")[0].Change(false);
        host.FindAll("input[type=checkbox]")[1].Change(true);
        host.FindAll("button").Single(b => b.TextContent.Trim() == "保存").Click();

        // Saving runs asynchronously, so the test waits until exactly one ApplyAsync call has been
        // recorded.
        host.WaitForAssertion(() => Assert.Single(_authority.Applied));
        var (adds, removes) = _authority.Applied[0];
        Assert.Equal([new GallenoAuthorityKey(Bob, Office)], adds);
        Assert.Equal([new GallenoAuthorityKey(Alice, Office)], removes);
    }

    private sealed class Authority : IGallenoAuthorityClient
    {
        public List<(IReadOnlyList<GallenoAuthorityKey> Adds, IReadOnlyList<GallenoAuthorityKey> Removes)> Applied { get; } = [];

        /// <summary>
        /// Grants Alice on Office and nobody on any other seq.
        /// </summary>
        public Task<IReadOnlyList<UserId>> GetGrantedUserIdsByGallenoAsync(GallenoSeq gallenoSeq, CancellationToken ct = default)
            => Task.FromResult<IReadOnlyList<UserId>>(gallenoSeq == Office ? [Alice] : []);

        public Task ApplyAsync(IReadOnlyList<GallenoAuthorityKey> adds, IReadOnlyList<GallenoAuthorityKey> removes, CancellationToken ct = default)
        {
            Applied.Add((adds, removes));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The members that throw make any test in which the dialog reaches them fail.
        /// </summary>
        public Task<IReadOnlyList<GallenoSeq>> GetGrantedGallenoSeqsByUserAsync(UserId userId, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<IReadOnlyList<GallenoSeq>> GetMyGrantedGallenoSeqsAsync(CancellationToken ct = default) => throw new NotSupportedException();
        public Task<int> GrantAllOfficesAsync(IReadOnlyList<UserId> userIds, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<int> RevokeAllOfficesAsync(IReadOnlyList<UserId> userIds, CancellationToken ct = default) => throw new NotSupportedException();
    }

    private sealed class Directory : IUserDirectoryClient
    {
        /// <summary>
        /// Bob is listed before Alice, so sorted rows differ from the directory's order.
        /// </summary>
        public Task<IReadOnlyList<DirectoryUserDto>> GetUsersAsync(CancellationToken ct = default) => Task.FromResult<IReadOnlyList<DirectoryUserDto>>(
        [
            new() { UserId = Bob, DisplayName = "Bob", Mail = "bob@example.test" },
            new() { UserId = Alice, DisplayName = "Alice", Mail = "alice@example.test" },
        ]);
    }

    private sealed class Offices : ICustomerDbGallenoClient
    {
        /// <summary>
        /// A single office, seq 5 with code 5, is the only one the dialog can list.
        /// </summary>
        public Task<IReadOnlyList<GallenoDto>> GetAllGallenoAsync(CancellationToken ct = default)
            => Task.FromResult<IReadOnlyList<GallenoDto>>([new GallenoDto(Office, new GallenoCode(5), "本社")]);

        public Task<IReadOnlyList<GallenoDto>> GetPermittedGallenoAsync(UserId userId, CancellationToken ct = default) => throw new NotSupportedException();
    }
}
