using Lanletro.ApiStub;
using Lanletro.Domain.AdminUser.Extensions;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Domain.DataMigration.Extensions;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Domain.DataMigration.Shaping;
using Lanletro.Menu.Wpf.Startup;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Shared.ValueObjects;
using Lanletro.Tests.AdminUser;
using Lanletro.Tests.DataMigration;
using Lanletro.Tests.Home;
using Lanletro.Tests.Shared.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.ApiStub;

/// <summary>
/// The Api clients as the host registers them, against the API stand-in started in-process: HTTP and SignalR on loopback.
/// Only sign-in is the host's: any token stands for the stand-in's seeded admin. (A memo's repeat rule through the
/// stand-in is HomeMemoTests' weekly memo; an office saved and listed through it is GallenoOfficeApiTests' new office.)
/// </summary>
public sealed class ApiStubClientTests
{
    private static ServiceProvider Host(StubServer stub, Action<IServiceCollection, IConfiguration> add)
    {
        var api = stub.BaseAddress.ToString();
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiEndpoints:SystemDbApi"] = api,
            ["ApiEndpoints:CustomerDbApi"] = api,
            ["ApiEndpoints:MailOtpApi"] = api,
        }).Build();
        var s = new ServiceCollection();
        s.AddSingleton<IConfiguration>(config);
        s.AddLogging();
        s.AddSharedServices();
        s.AddSingleton(Fake.Of<IAuthService>(Task.FromResult<string?>("entra-token")));
        s.AddSingleton(Fake.Of<ISessionTokenService>(Task.FromResult("session-token")));
        SharedServicesHost.AddHostFakes(s, typeof(ILegacySystemService));
        add(s, config);
        return s.BuildServiceProvider();
    }

    [Fact]
    public async Task A_migration_uploaded_in_chunks_and_imported_reports_its_completion_over_the_hub()
    {
        await using var stub = await StubServer.StartAsync();
        await using var sp = Host(stub, (s, config) =>
        {
            s.AddDataMigrationPlugin(config);
            // The Access file is read through OleDb on Windows only.
            s.AddScoped<IMigrationAccessReader>(_ => new AccessShapedReader());
        });
        var coordinator = sp.GetRequiredService<IMigrationCoordinator>();
        var notice = new TaskCompletionSource<MigrationCompletedNotice>(TaskCreationOptions.RunContinuationsAsynchronously);
        sp.GetRequiredService<IAppEventBus>().Subscribe<MigrationCompletedNotice>(n => notice.TrySetResult(n));
        var lockouts = new List<MigrationLockoutChanged>();
        coordinator.LockoutChanged += lockouts.Add;
        var imported = new List<(int?, int?)>();
        coordinator.StateChanged += () =>
        {
            if (coordinator.State.Phase == MigrationUiPhase.ServerImporting) imported.Add((coordinator.State.Completed, coordinator.State.Total));
        };
        await coordinator.StartMonitoringAsync();
        Assert.Equal(MigrationUiPhase.NotStarted, coordinator.State.Phase);

        await coordinator.StartAsync();

        Assert.Equal(new MigrationCompletedNotice(true, ""), await notice.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        Assert.Equal(MigrationUiPhase.Succeeded, coordinator.State.Phase);
        Assert.NotNull(coordinator.State.CompletedAt);
        var tables = sp.GetServices<ITableExporter>().Count();
        // Every uploaded table was imported, as the hub's progress told.
        Assert.Equal<(int?, int?)>((tables, tables), imported[^1]);
        // The run locked the β menus of this session and its completion released them with the result.
        Assert.Equal([new(true, true), new(false, true, true)], lockouts);
    }

    [Fact]
    public async Task An_admin_granted_over_the_api_reaches_the_users_subscribed_client_as_a_hub_message()
    {
        const string member = "22222222-2222-2222-2222-222222222222";
        await using var stub = await StubServer.StartAsync();
        await using var sp = Host(stub, (s, config) =>
        {
            s.AddAdminUserDomainServices(config);
            // As AddWpfHostServices registers it.
            s.AddSingleton<INotificationHubClient, NotificationHubClient>();
        });
        sp.GetRequiredService<IAppSettingsInitializer>().SetUserInfo(CustomerId.FromRaw("C0001"), UserId.FromRaw(member), "一般 花子");
        var received = new TaskCompletionSource<AdminStatusChangedEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
        sp.GetRequiredService<IAdminRevocationNotifier>().AdminStatusChanged += (_, e) => received.TrySetResult(e);
        // The member's session joins the notification hub; the stand-in names the connection by the token's oid.
        await sp.GetRequiredService<INotificationHubClient>().ConnectAsync(UserListPageTests.Jwt(member));

        var granted = await sp.CreateScope().ServiceProvider.GetRequiredService<IAdminAuthorizationService>()
            .GrantAdminAsync([UserId.FromRaw(member)]);

        Assert.Equal(1, granted.AffectedCount);
        var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((member, true), (message.UserId.Value, message.IsAdmin));
    }
}
