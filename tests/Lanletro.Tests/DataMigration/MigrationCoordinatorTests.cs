using System.Net;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Shared.Services.EventBus;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.DataMigration;

public class MigrationCoordinatorTests
{
    private static readonly Guid JobId = MigrationApiHandler.JobId;

    private static Task Reached(IMigrationCoordinator coordinator, MigrationUiPhase phase)
    {
        var reached = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        coordinator.StateChanged += () =>
        {
            if (coordinator.State.Phase == phase) reached.TrySetResult();
        };
        if (coordinator.State.Phase == phase) reached.TrySetResult();
        return reached.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    [Fact]
    public async Task A_cancel_during_upload_stops_it_and_calls_cancel()
    {
        var api = new MigrationApiHandler { UploadGate = new() };
        using var sp = MigrationTestHost.Build(new AccessShapedReader(), api);
        var coordinator = sp.GetRequiredService<IMigrationCoordinator>();
        var lockouts = new List<MigrationLockoutChanged>();
        coordinator.LockoutChanged += lockouts.Add;
        var notices = 0;
        sp.GetRequiredService<IAppEventBus>().Subscribe<MigrationCancelledNotice>(_ => notices++);
        var cancelled = Reached(coordinator, MigrationUiPhase.Cancelled);

        await coordinator.StartAsync();
        await api.UploadStarted.Task.WaitAsync(TimeSpan.FromSeconds(30));
        // As the page does while its cancel box is open: the upload holds, then the cancel is asked for.
        sp.GetRequiredService<IMigrationUploadPause>().Pause();
        await coordinator.RequestCancelAsync();
        await cancelled;

        Assert.Single(api.To("/upload"));
        Assert.Contains(JobId.ToString(), Assert.Single(api.To("/cancel")).Query);
        Assert.Empty(api.To("/import"));
        Assert.Equal(1, notices);
        Assert.Equal([new(true, true), new(false, true)], lockouts);
    }

    [Fact]
    public async Task Another_users_run_locks_out_and_its_end_releases_with_the_result()
    {
        var hub = new FakeMigrationHub();
        using var sp = MigrationTestHost.Build(new AccessShapedReader(), new MigrationApiHandler(), hub);
        var coordinator = sp.GetRequiredService<IMigrationCoordinator>();
        var lockouts = new List<MigrationLockoutChanged>();
        coordinator.LockoutChanged += lockouts.Add;
        var other = Guid.NewGuid();

        hub.Started(other);
        Assert.Equal(MigrationUiPhase.BlockedByOther, coordinator.State.Phase);
        Assert.True(coordinator.IsLockedOut);
        hub.Completed(other, success: false);

        Assert.Equal(MigrationUiPhase.PreviouslyFailed, coordinator.State.Phase);
        Assert.False(coordinator.IsLockedOut);
        Assert.Equal([new(true, false), new(false, false, false)], lockouts);
        await coordinator.EnsureLoadedAsync();
        Assert.Equal(MigrationUiPhase.PreviouslyFailed, coordinator.State.Phase);
    }

    [Theory]
    [InlineData(200, "null", MigrationUiPhase.NotStarted, false)]
    [InlineData(200, "{\"status\":\"uploading\"}", MigrationUiPhase.InterruptedUpload, false)]
    [InlineData(200, "{\"status\":\"importing\"}", MigrationUiPhase.BlockedByOther, true)]
    [InlineData(200, "{\"status\":\"completed\",\"completedAt\":\"2024-04-01T10:00:00\"}", MigrationUiPhase.PreviouslySucceeded, false)]
    [InlineData(200, "{\"status\":\"failed\",\"error\":\"x\"}", MigrationUiPhase.PreviouslyFailed, false)]
    [InlineData(500, "", MigrationUiPhase.StatusError, false)]
    public async Task The_stored_status_decides_the_phase_and_the_lockout_and_is_read_until_it_loads(
        int code, string json, MigrationUiPhase phase, bool locked)
    {
        var api = new MigrationApiHandler { StatusCode = (HttpStatusCode)code, StatusJson = json };
        using var sp = MigrationTestHost.Build(new AccessShapedReader(), api);
        var coordinator = sp.GetRequiredService<IMigrationCoordinator>();

        await coordinator.EnsureLoadedAsync();
        await coordinator.EnsureLoadedAsync();

        Assert.Equal(phase, coordinator.State.Phase);
        Assert.Equal(locked, coordinator.IsLockedOut);
        Assert.Equal(code == 200 ? 1 : 2, api.To("/status").Count());
    }
}
