/*
 * Renders the account management page with bUnit and drives it through DOM clicks, against a stub
 * API server started for each test. Each test then checks the result in two places: the rendered
 * markup and the stub's in-memory store, which is read under a lock. InitializeAsync must run
 * first: it starts the server, points the API endpoints at its address, registers the services,
 * and sets the signed-in user. The nested Host fake stands in for sign-in, tokens, the
 * notification hub, the two-factor prompt and launching. It records prompts and launches, lets a
 * test change the token, and can raise admin status events.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Channels;
using Bunit;
using Bunit.Rendering;
using Lanletro.ApiStub;
using Lanletro.Domain.AdminUser.Components;
using Lanletro.Domain.AdminUser.Extensions;
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Domain.AdminUser.Pages;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Menu.Wpf.OfficeSelect;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Shared.TwoFactor;
using Lanletro.Shared.ValueObjects;
using Lanletro.Tests.Shared.Services;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using Xunit;

namespace Lanletro.Tests.AdminUser;

/// <summary>
/// The account management screen through the Api services as the host registers them
/// (AddAdminUserDomainServices(config, false)), against the API stand-in started in-process.
/// Sign-in, the two-factor window and page launching are the host's: they are answered here.
/// </summary>
public sealed class UserListPageTests : IAsyncLifetime
{
    /// <summary>
    /// Ids the tests look up in the stub's users table. Admin is also the signed-in user set in
    /// InitializeAsync, and Member is the other listed user.
    /// </summary>
    private const string Admin = "11111111-1111-1111-1111-111111111111";
    private const string Member = "22222222-2222-2222-2222-222222222222";

    /// <summary>
    /// DisposeAsync disposes the bUnit context before the server it talks to.
    /// </summary>
    private readonly BunitContext _ctx = new();
    private readonly Host _host = new();
    private StubServer _server = null!;

    public async Task InitializeAsync()
    {
        // The server is started first because its base address feeds both endpoint settings below.
        _server = await StubServer.StartAsync();
        var api = _server.BaseAddress.ToString();
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiEndpoints:SystemDbApi"] = api,
            ["ApiEndpoints:CustomerDbApi"] = api,
        }).Build();
        // In loose mode, JS calls that no test has set up return default values instead of failing
        // the render.
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Every step is a round trip to the stand-in and a dialog of the real message box service.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        var s = _ctx.Services;
        s.AddSingleton<IConfiguration>(config);
        s.AddLogging();
        s.AddMudServices();
        s.AddSharedServices();
        // The host's office clients beside them (the permission dialog lists the offices through its CustomerDb client).
        s.AddNextGenOfficeSelect(config);
        s.AddGallenoPermissionClients(config);
        // The host fakes below are registered after the domain services. If those services also
        // register these interfaces, the last registration is the one GetRequiredService resolves,
        // so the fake wins.
        s.AddAdminUserDomainServices(config, false);
        // The host's part: sign-in, session token, notification hub, two-factor window, page launching.
        s.AddSingleton<IAuthService>(_host);
        s.AddSingleton<ISessionTokenService>(_host);
        s.AddSingleton<INotificationHubClient>(_host);
        s.AddSingleton<ITwoFactorPrompt>(_host);
        s.AddSingleton<ILaunchService>(_host);
        SharedServicesHost.AddHostFakes(s, typeof(ILegacySystemService));
        // The signed-in user is Admin. The self-revocation test relies on this, as does the
        // revocation event raised for Admin.
        s.GetRequiredService<IAppSettingsInitializer>()
            .SetUserInfo(CustomerId.FromRaw("C0001"), UserId.FromRaw(Admin), "管理者 太郎");
    }

    public async Task DisposeAsync()
    {
        await _ctx.DisposeAsync();
        await _server.DisposeAsync();
    }

    /// <summary>
    /// The popover, dialog and snackbar providers are rendered beside the page, so dialogs and
    /// snackbars the page opens appear in the same markup. With loaded set, the method waits until
    /// the member's row text appears, which shows the list has loaded. Pass false when the page is
    /// expected never to list.
    /// </summary>
    private IRenderedComponent<ContainerFragment> RenderPage(bool loaded = true)
    {
        var cut = _ctx.Render(b =>
        {
            b.OpenComponent<MudPopoverProvider>(0);
            b.CloseComponent();
            b.OpenComponent<MudDialogProvider>(1);
            b.CloseComponent();
            b.OpenComponent<MudSnackbarProvider>(2);
            b.CloseComponent();
            // MainLayout's snackbar notifier, beside the page
            b.OpenComponent<AdminStatusNotifier>(3);
            b.CloseComponent();
            b.OpenComponent<UserListPage>(4);
            b.CloseComponent();
        });
        if (loaded) cut.WaitForAssertion(() => Assert.Contains("一般 花子", cut.Markup));
        return cut;
    }

    /// <summary>
    /// Single throws when no row or more than one row contains the text, so the name must pick out
    /// exactly one row.
    /// </summary>
    private static AngleSharp.Dom.IElement Row(IRenderedComponent<ContainerFragment> cut, string name)
        => cut.FindAll("tbody tr").Single(r => r.TextContent.Contains(name));

    /// <summary>
    /// Takes the last button whose trimmed text matches exactly and throws if none matches. Inside
    /// WaitForAssertion the call is therefore retried until the button has rendered. Wait blocks
    /// until the click handler has run.
    /// </summary>
    private static void ClickButton(IRenderedComponent<ContainerFragment> cut, string text)
        => cut.InvokeAsync(() => cut.FindAll("button").Last(b => b.TextContent.Trim() == text).Click()).Wait();

    /// <summary>
    /// Holds the Store's monitor while reading, because the server handles requests on other
    /// threads. The same helper is also used for writes that seed data.
    /// </summary>
    private T OnServer<T>(Func<Store, T> read) { lock (_server.Store) return read(_server.Store); }

    private static System.Text.Json.Nodes.JsonObject User(Store s, string id) => s.T("users").Single(u => (string?)u["userId"] == id);

    /// <summary>
    /// The null-forgiving access and GetValue&lt;bool&gt; throw if the user has no isAdmin value or
    /// it is not a boolean.
    /// </summary>
    private bool IsAdmin(string id) => OnServer(s => User(s, id)["isAdmin"]!.GetValue<bool>());

    private int UserCount() => OnServer(s => s.T("users").Count);

    /// <summary>
    /// True when any authority row carries the user's id, that is, when the user holds at least one
    /// office permission.
    /// </summary>
    private bool HasOffices(string id) => OnServer(s => s.T("authority").Any(a => (string?)a["userId"] == id));

    private void Select(IRenderedComponent<ContainerFragment> cut, string name)
        => cut.InvokeAsync(() => Row(cut, name).QuerySelector("input[type=checkbox]")!.Change(true)).Wait();

    /// <summary>The page with its AdminUser hub connected, as the guard leaves it once the handshake is done.</summary>
    private async Task<IRenderedComponent<ContainerFragment>> RenderConnectedPageAsync()
    {
        // The notifier is started before rendering, so the page comes up with its hub connection
        // already running. The hub-driven tests depend on this.
        await _ctx.Services.GetRequiredService<IAdminRevocationNotifier>().StartAsync();
        return RenderPage();
    }

    [Fact]
    public void The_list_shows_the_users_and_a_search_narrows_it()
    {
        var cut = RenderPage();
        Assert.Contains("管理者 太郎", cut.Markup);
        // The usage count's first figure matches the two users in the store.
        Assert.Contains("アカウント利用状況: 2/10", cut.Markup);

        cut.Find(".userlist-toolbar input").Input("花子");

        // The filter takes effect asynchronously after the input, so the row's disappearance is
        // awaited rather than asserted at once.
        cut.WaitForAssertion(() => Assert.DoesNotContain("管理者 太郎", cut.Find("tbody").TextContent));
        Assert.Contains("一般 花子", cut.Find("tbody").TextContent);
    }

    [Fact]
    public void Granting_admin_to_a_row_changes_it_on_the_server_and_on_screen()
    {
        var cut = RenderPage();
        // The toggle opens a confirmation dialog. The execute button renders later, which is why
        // its click is wrapped in WaitForAssertion.
        Row(cut, "一般 花子").QuerySelector("button[aria-label=管理者切替]")!.Click();
        cut.WaitForAssertion(() => ClickButton(cut, "実行"));

        // The role is checked on the server first, and then on screen through the toggle's
        // primary-text class.
        cut.WaitForAssertion(() => Assert.True(IsAdmin(Member)));
        cut.WaitForAssertion(() => Assert.Contains("mud-primary-text",
            Row(cut, "一般 花子").QuerySelector("button[aria-label=管理者切替]")!.ClassName));
    }

    [Fact]
    public void Revoking_ones_own_admin_is_refused()
    {
        var cut = RenderPage();
        cut.InvokeAsync(() => Row(cut, "管理者 太郎").QuerySelector("input[type=checkbox]")!.Change(true)).Wait();
        ClickButton(cut, "管理者解除");

        cut.WaitForAssertion(() => Assert.Contains("自身は管理者解除対象に含められません", cut.Markup));
        // The refusal happens before any request, so the admin flag on the server is unchanged.
        Assert.True(IsAdmin(Admin));
    }

    [Fact]
    public void A_bulk_delete_without_the_two_factor_consent_deletes_nothing()
    {
        var cut = RenderPage();
        cut.InvokeAsync(() => Row(cut, "一般 花子").QuerySelector("input[type=checkbox]")!.Change(true)).Wait();
        ClickButton(cut, "アカウント削除");
        cut.WaitForAssertion(() => ClickButton(cut, "削除"));

        // Host.ShowAsync always returns false. One prompt shown, the user count still at two, and
        // the row still listed show that the refused consent stopped the delete.
        cut.WaitForAssertion(() => Assert.Equal(1, _host.TwoFactorAsked));
        Assert.Equal(2, UserCount());
        Assert.Contains("一般 花子", cut.Find("tbody").TextContent);
    }

    [Fact]
    public void A_non_admin_is_told_and_sent_home()
    {
        // The stub takes the token's oid as the caller, so the page sees Member, a non-admin. The
        // list never loads, hence loaded: false.
        _host.Token = Jwt(Member);
        var page = RenderPage(loaded: false);
        page.WaitForAssertion(() => Assert.Contains("管理者権限が必要なため", page.Markup));
        // Nothing is launched until OK is clicked. After that, exactly one launch goes to HOME
        // with an empty destination.
        Assert.Empty(_host.Launched);
        ClickButton(page, "OK");

        page.WaitForAssertion(() => Assert.Single(_host.Launched));
        Assert.Equal(("HOME", ""), (_host.Launched[0].DomainId, _host.Launched[0].Destination));
        Assert.DoesNotContain("一般 花子", page.Markup);
    }

    [Fact]
    public void A_remote_revocation_is_told_in_the_snackbar_and_the_open_page_goes_home()
    {
        var cut = RenderPage();
        // Raised on the Host fake as if the notification hub had delivered it. The event names
        // Admin, the signed-in user, with admin status false.
        _host.RaiseAdminStatusChanged(new AdminStatusChangedEvent(UserId.FromRaw(Admin), DateTime.UtcNow, false, "revoked"));

        cut.WaitForAssertion(() => Assert.Contains("管理者権限が解除されました。ホーム画面に戻ります。", cut.Markup));
        Assert.Contains("管理者権限が解除されました。", cut.Find(".mud-snackbar").TextContent);
        Assert.Empty(_host.Launched);
        ClickButton(cut, "OK");

        cut.WaitForAssertion(() => Assert.Single(_host.Launched));
        Assert.Equal(("HOME", ""), (_host.Launched[0].DomainId, _host.Launched[0].Destination));
    }

    [Fact]
    public async Task Two_factor_set_per_row_and_in_bulk_is_saved_and_fanned_out_to_other_admin_screens()
    {
        // Another admin's open screen on the same hub.
        var seen = Channel.CreateUnbounded<UserListChangedEvent>();
        await using var other = new HubConnectionBuilder()
            .WithUrl(new Uri(_server.BaseAddress, "hubs/adminuser"), o => o.AccessTokenProvider = () => Task.FromResult<string?>("other")).Build();
        other.On<UserListChangedEvent>("UserListChanged", e => seen.Writer.TryWrite(e));
        await other.StartAsync();
        // The other connection is started before the page renders, so it is already listening when
        // the page's changes are broadcast.
        var cut = await RenderConnectedPageAsync();
        // Returns the change kind and the single affected id. Single throws if an event names more
        // than one user.
        async Task<(string, string?)> Next() { var e = await seen.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10)); return (e.ChangeKind, e.AffectedUserIds.Single().Value); }
        // A missing isRequired value counts as false.
        bool Required() => OnServer(s => s.Prefs(Member)["isRequired"]?.GetValue<bool>() == true);

        // The per-row toggle has no confirmation step, unlike the bulk OFF below.
        Row(cut, "一般 花子").QuerySelector("button[aria-label=二段階認証切替]")!.Click();
        Assert.Equal(("TwoFactorEnabled", Member), await Next());
        Assert.True(Required());

        Select(cut, "一般 花子");
        ClickButton(cut, "二段階認証OFF");
        cut.WaitForAssertion(() => ClickButton(cut, "実行"));
        Assert.Equal(("TwoFactorDisabled", Member), await Next());
        Assert.False(Required());
    }

    [Fact]
    public void A_bulk_pc_unlink_clears_the_link_on_the_server_and_in_the_row()
    {
        // The PC link is seeded on the server before rendering, so the row shows it.
        OnServer(s => User(s, Member)["machineName"] = "PC-HANAKO");
        var cut = RenderPage();
        Assert.Contains("PC-HANAKO", Row(cut, "一般 花子").TextContent);

        Select(cut, "一般 花子");
        ClickButton(cut, "紐付け解除");
        cut.WaitForAssertion(() => ClickButton(cut, "実行"));

        cut.WaitForAssertion(() => Assert.DoesNotContain("PC-HANAKO", Row(cut, "一般 花子").TextContent));
        // The JsonObject indexer yields null both for a JSON null and for an absent property, so
        // either counts as unlinked.
        Assert.Null(OnServer(s => User(s, Member)["machineName"]));
    }

    [Fact]
    public void Office_permissions_granted_from_the_header_for_a_user_show_when_the_users_row_opens_them()
    {
        var cut = RenderPage();
        ClickButton(cut, "事業所権限設定");
        // The header button opens the dialog with a list of subjects. Clicking the member's entry
        // switches the dialog to that user.
        cut.WaitForAssertion(() => cut.FindAll(".ns-permission-subject").Single(e => e.TextContent.Contains("一般 花子")).Click());
        cut.WaitForAssertion(() => Assert.Contains("一般 花子（user@example.com）", cut.Find(".ns-permission-dialog").TextContent));
        // Find returns the first match, so only the first office is granted.
        cut.WaitForAssertion(() => cut.Find(".ns-permission-rows input[type=checkbox]").Change(true));
        ClickButton(cut, "保存");
        cut.WaitForAssertion(() => Assert.True(HasOffices(Member)));
        // The snackbar shows that the save has finished before the dialog is closed.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".mud-snackbar"))); // the save has ended in the dialog too
        ClickButton(cut, "閉じる");
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".ns-permission-dialog")));

        // The row's last button opens the same dialog for that user alone. There the saved office
        // shows checked and no subject list is rendered.
        cut.WaitForAssertion(() => Row(cut, "一般 花子").QuerySelectorAll("button").Last().Click());
        cut.WaitForAssertion(() => Assert.True(cut.Find(".ns-permission-rows input[type=checkbox]").HasAttribute("checked")));
        Assert.Empty(cut.FindAll(".ns-permission-subject"));
    }

    [Fact]
    public void Bulk_grant_and_revoke_of_all_offices_reach_the_server()
    {
        var cut = RenderPage();
        Select(cut, "一般 花子");
        ClickButton(cut, "事業所権限付与");
        cut.WaitForAssertion(() => ClickButton(cut, "付与"));
        cut.WaitForAssertion(() => Assert.True(HasOffices(Member)));
        // The success message is awaited before selecting the row again.
        cut.WaitForAssertion(() => Assert.Contains("事業所権限を付与しました", cut.Markup)); // and the page has cleared its selection

        Select(cut, "一般 花子");
        ClickButton(cut, "事業所権限解除");
        cut.WaitForAssertion(() => ClickButton(cut, "解除"));
        cut.WaitForAssertion(() => Assert.False(HasOffices(Member)));
    }

    [Fact]
    public async Task A_change_another_admin_makes_is_patched_into_the_open_list()
    {
        var cut = await RenderConnectedPageAsync();
        // A separate client acting as another admin posts the grant straight to the API. The open
        // page only learns of it over its hub connection.
        using var http = new HttpClient { BaseAddress = _server.BaseAddress };
        http.DefaultRequestHeaders.Authorization = new("Bearer", "other-admin");

        (await http.PostAsJsonAsync("api/adminuser/admin/grant", new { userIds = new[] { Member } })).EnsureSuccessStatusCode();

        cut.WaitForAssertion(() => Assert.Contains("mud-primary-text",
            Row(cut, "一般 花子").QuerySelector("button[aria-label=管理者切替]")!.ClassName));
    }

    [Fact]
    public async Task A_hub_start_refused_once_connects_on_the_next_start()
    {
        var notifier = _ctx.Services.GetRequiredService<IAdminRevocationNotifier>();
        // The first start is refused and must leave the notifier able to start again. A second
        // call with a token set must then connect.
        _host.Token = ""; // no token yet: the hub refuses the handshake
        await notifier.StartAsync();
        _host.Token = "signed-in";

        await notifier.StartAsync();

        Assert.True(notifier.IsRunning);
    }

    /// <summary>An unsigned token whose oid the stand-in takes as the caller.</summary>
    internal static string Jwt(string oid)
    {
        static string B64(object o) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(o)).TrimEnd('=');
        return $"{B64(new { alg = "none" })}.{B64(new { oid })}.x";
    }

    /// <summary>The host's side: signed in as the seeded admin, the two-factor window refused, launches recorded.</summary>
    private sealed class Host : IAuthService, ISessionTokenService, INotificationHubClient, ITwoFactorPrompt, ILaunchService
    {
        /// <summary>
        /// Both token methods return this value. Tests replace it to change the caller or to make
        /// the hub refuse.
        /// </summary>
        public string Token { get; set; } = "signed-in";
        public int TwoFactorAsked { get; private set; }
        public List<LaunchTarget> Launched { get; } = [];

        public Task<string?> GetApiAccessTokenAsync() => Task.FromResult<string?>(Token);
        public Task<string> GetSessionTokenAsync(CancellationToken ct = default) => Task.FromResult(Token);
        /// <summary>
        /// Counts each prompt and always declines, so any operation that needs two-factor consent
        /// is refused.
        /// </summary>
        public Task<bool> ShowAsync(UserId userId, bool allowCancel = false)
        {
            TwoFactorAsked++;
            return Task.FromResult(false);
        }
        public Task LaunchAsync(LaunchTarget target) { Launched.Add(target); return Task.CompletedTask; }
        /// <summary>
        /// Replacing launches are recorded in the same list as ordinary ones.
        /// </summary>
        public Task LaunchReplacingCurrentAsync(LaunchTarget target) => LaunchAsync(target);

        public CustomerId CustomerId => CustomerId.FromRaw("C0001");

        public Task<IReadOnlyDictionary<string, string>> GetClaimsAsync() => Task.FromResult<IReadOnlyDictionary<string, string>>(new Dictionary<string, string>());
        public Task SignOutAsync(bool selectAccount = true) => Task.CompletedTask;
        public Task<bool> RefreshAsync(bool force = false, CancellationToken ct = default) => Task.FromResult(true);
        public bool IsContractValid => false;
        public SessionTokenFailureReason LastFailureReason => default;
        public PcLinkVerificationStatus LastPcLinkStatus => default;
        public string DbName => "";
        public string PlanType => "";
        public string ContractExpiry => "";
        public event Action OnContractInvalid { add { } remove { } }
        public event Action? OnNotificationReceived { add { } remove { } }
        public event Action? OnAccountDeleted { add { } remove { } }
        /// <summary>
        /// This is the only event that keeps its subscribers; the others discard them. Tests fire
        /// it through RaiseAdminStatusChanged.
        /// </summary>
        public event Action<AdminStatusChangedEvent>? OnAdminStatusChanged;
        public void RaiseAdminStatusChanged(AdminStatusChangedEvent e) => OnAdminStatusChanged?.Invoke(e);
        public event Action<PcUnlinkedEvent>? OnPcUnlinked { add { } remove { } }
        public bool IsConnected => false;
        public Task ConnectAsync(string accessToken) => Task.CompletedTask;
        public Task DisconnectAsync() => Task.CompletedTask;
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
        public Task<bool> GoBackAsync() => Task.FromResult(false);
        public Task<bool> GoForwardAsync() => Task.FromResult(false);
    }
}
