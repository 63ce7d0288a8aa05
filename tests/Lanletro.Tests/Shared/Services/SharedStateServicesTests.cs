/*
 * Tests the Shared state services resolved from SharedServicesHost's root provider: the event bus
 * with the help service, the session token with expiry and startup phase, app settings
 * notifications, and saving favourites. HTTP answers come from Responder replies queued in the
 * order the requests are made. The startup phase host and the favourites store are replaced by
 * in-test fakes, registered through the host callback.
 */
using System.Net;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Favorites;
using Lanletro.Shared.Help;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Shared.ValueObjects;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.Shared.Services;

public class SharedStateServicesTests
{
    [Fact]
    public async Task A_page_view_event_loads_that_pages_help_through_the_help_api()
    {
        var host = new SharedServicesHost();
        // Exactly one reply is queued, because the page view should cause exactly one help
        // request.
        host.Http.Replies.Enqueue((HttpStatusCode.OK, """[{"helpKey":"kubun","displayType":"1","subject":"区分"}]"""));
        var bus = host.Provider.GetRequiredService<IAppEventBus>();
        var help = host.Provider.GetRequiredService<IHelpService>();
        var seen = new List<string>();
        bus.Subscribe<PageViewChangedEvent>(e => seen.Add(e.MenuId));
        var loaded = new TaskCompletionSource();
        // Waiting on OnStateChanged rather than on Publish also covers loading that finishes after
        // Publish returns; the wait is capped at ten seconds.
        help.OnStateChanged += () => { if (help.IsLoaded("NSJ100")) loaded.TrySetResult(); };

        // The menu id "GALLENO_NSJ100" yields page id "NSJ100", the part after the domain prefix.
        bus.Publish(new PageViewChangedEvent("GALLENO", "GALLENO_NSJ100"));
        await loaded.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(["GALLENO_NSJ100"], seen);
        Assert.Equal("NSJ100", help.CurrentPageId);
        Assert.Equal("区分", help.TryGet("NSJ100", "kubun")?.Subject);
        var request = Assert.Single(host.Http.Requests);
        // The URL is the SystemDbApi base plus api/v1/help/ and the page id. The bearer token is
        // the one from SignedInUser.
        Assert.Equal("http://systemdb/api/v1/help/NSJ100", request.RequestUri!.ToString());
        Assert.Equal("entra-token", request.Headers.Authorization?.Parameter);
    }

    [Fact]
    public async Task Session_expiry_follows_the_session_token_and_sends_a_ready_app_back_to_sign_in()
    {
        // The app starts in Ready, so an expiry has a running app to move to AuthFailed.
        var phase = new PhaseHost { CurrentPhase = StartupPhase.Ready };
        var host = new SharedServicesHost(services =>
        {
            services.AddSingleton<IStartupPhaseHost>(phase);
            services.AddSingleton<ISessionTokenService, ApiSessionTokenService>();
            // The named client gets the SystemDb base address, and still sends through the
            // Responder set for all clients.
            services.AddHttpClient(ApiSessionTokenService.HttpClientName, c => c.BaseAddress = new Uri("http://systemdb/"));
        });
        var expiry = host.Provider.GetRequiredService<ISessionExpiryState>();
        var session = host.Provider.GetRequiredService<ISessionTokenService>();
        // Resolved only for its side effect: nothing else touches it, yet the test expects the
        // phase change it drives.
        host.Provider.GetRequiredService<SessionExpiryPhaseCoordinator>();
        var changes = 0;
        expiry.Changed += () => changes++;

        host.Http.Replies.Enqueue((HttpStatusCode.Unauthorized, "{}"));
        // A forced refresh answered with 401 returns false, marks the session expired and moves
        // the phase to AuthFailed with the coordinator's message.
        Assert.False(await session.RefreshAsync(force: true));
        Assert.True(expiry.IsExpired);
        Assert.Equal((StartupPhase.AuthFailed, SessionExpiryPhaseCoordinator.ExpiredMessage), (phase.CurrentPhase, phase.Message));

        // expiresAt is in Unix seconds, one hour ahead of now.
        var exp = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
        host.Http.Replies.Enqueue((HttpStatusCode.OK, $$"""{"accessToken":"jwt","expiresAt":{{exp}},"customerId":"C001","pcLinkStatus":"registration_required"}"""));
        // Fetching a token consumes the second queued reply; the successful answer clears the
        // expiry.
        Assert.Equal("jwt", await session.GetSessionTokenAsync());
        Assert.False(expiry.IsExpired);
        // Changed fired twice: once on expiry and once when it cleared.
        Assert.Equal(2, changes);
        // The JSON value "registration_required" maps to RegistrationRequired.
        Assert.Equal(PcLinkVerificationStatus.RegistrationRequired, session.LastPcLinkStatus);
        Assert.Equal("C001", session.CustomerId.Value);
    }

    [Fact]
    public void Settings_announce_scale_and_login_changes_once_each()
    {
        var host = new SharedServicesHost();
        var settings = host.Provider.GetRequiredService<IAppSettingsService>();
        var initializer = host.Provider.GetRequiredService<IAppSettingsInitializer>();
        // One object serves both interfaces, so values set through the initializer are seen
        // through settings.
        Assert.Same(settings, initializer);
        var changed = new List<string?>();
        var logins = 0;
        settings.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        settings.LoginStateChanged += () => logins++;

        initializer.Initialize(1.25, CustomerId.FromRaw("C001"));
        settings.ChangeScale(1.25);
        initializer.SetUserInfo(CustomerId.FromRaw("C001"), UserId.FromRaw("u1"), "山田");
        initializer.SetLoggedIn(true);
        // The repeated SetLoggedIn(true) raises neither IsLoggedIn nor LoginStateChanged.
        initializer.SetLoggedIn(true);

        // Across Initialize, ChangeScale and SetUserInfo with repeated values, each property is
        // announced once, in this order.
        Assert.Equal(["CurrentScale", "CustomerId", "UserId", "DisplayName", "IsLoggedIn"], changed);
        Assert.Equal(1, logins);
        Assert.Equal((1.25, "山田", true), (settings.CurrentScale, settings.DisplayName, settings.IsLoggedIn));
    }

    [Fact]
    public async Task Favourites_add_remove_and_reorder_are_saved_through_the_repository()
    {
        var repository = new MemoryFavorites();
        repository.Stored.Add("OLDJGY_SHAA01");
        var host = new SharedServicesHost(s => s.AddSingleton<IFavoriteRepository>(repository));
        var favorites = host.Provider.GetRequiredService<IFavoritesService>();
        var saves = new List<bool>();
        favorites.OnSaveCompleted += saves.Add;

        favorites.Add("ROUHO_SHRA01");               // before any user is loaded: kept, not saved
        await favorites.LoadAsync(UserId.FromRaw("u1"));
        await favorites.LoadAsync();                 // same user again: no second read
        favorites.Add("SYHKYH_SHSA01");
        favorites.Add("SYHKYH_SHSA01");              // already there: nothing saved
        favorites.Add("GALLENO_NSJ100");             // beta menu: never a favourite
        // The reorder is saved as the second snapshot.
        favorites.ApplyOrder(["SYHKYH_SHSA01", "OLDJGY_SHAA01"]);
        favorites.Remove("OLDJGY_SHAA01");
        // From here every save returns false without being recorded.
        repository.Fail = true;
        favorites.Add("ROUHO_SHRA01");

        // One read, although LoadAsync ran twice.
        Assert.Equal(1, repository.Reads);
        // ROUHO_SHRA01 is missing from the first save, so loading replaced the pre-load list. The
        // one shown here comes from the add whose save failed, which stays in Items.
        Assert.Equal(["SYHKYH_SHSA01", "ROUHO_SHRA01"], favorites.Items.Select(i => i.MenuId));
        Assert.Equal(
            [["OLDJGY_SHAA01", "SYHKYH_SHSA01"], ["SYHKYH_SHSA01", "OLDJGY_SHAA01"], ["SYHKYH_SHSA01"]],
            repository.Saves);
        // Add, reorder and remove each saved successfully; the final add reported false.
        Assert.Equal([true, true, true, false], saves);
    }

    /// <summary>
    /// Keeps the last phase and message, and raises StateChanged after each change.
    /// </summary>
    private sealed class PhaseHost : IStartupPhaseHost
    {
        public StartupPhase CurrentPhase { get; set; }
        public string? Message { get; private set; }
        public event Action? StateChanged;
        public void ApplyPhase(StartupPhase phase, string? errorMessage)
        {
            (CurrentPhase, Message) = (phase, errorMessage);
            StateChanged?.Invoke();
        }
    }

    /// <summary>
    /// Each read copies Stored into a new FavoriteList and counts the read. Each successful save
    /// keeps a snapshot of the menu ids, and Fail makes saves return false without one.
    /// </summary>
    private sealed class MemoryFavorites : IFavoriteRepository
    {
        public List<string> Stored { get; } = [];
        public List<List<string>> Saves { get; } = [];
        public int Reads { get; private set; }
        public bool Fail { get; set; }

        public Task<FavoriteList> FindByUserIdAsync(UserId userId)
        {
            Reads++;
            var list = new FavoriteList();
            Stored.ForEach(list.Add);
            return Task.FromResult(list);
        }

        public Task<bool> SaveAsync(UserId userId, FavoriteList list)
        {
            if (Fail) return Task.FromResult(false);
            Saves.Add(list.Items.Select(i => i.MenuId).ToList());
            return Task.FromResult(true);
        }
    }
}
