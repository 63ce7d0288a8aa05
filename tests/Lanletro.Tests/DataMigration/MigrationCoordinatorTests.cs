/*
 * Checks how the migration coordinator derives its UI phase and lockout. One source is hub events
 * raised through FakeMigrationHub for another user's job. The other is the stored status read
 * through MigrationApiHandler, whose HTTP status and JSON each theory row sets.
 */
using System.Net;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.DataMigration;

public class MigrationCoordinatorTests
{
    [Fact]
    public async Task Another_users_run_locks_out_and_its_end_releases_with_the_result()
    {
        var hub = new FakeMigrationHub();
        using var sp = MigrationTestHost.Build(new AccessShapedReader(), new MigrationApiHandler(), hub);
        var coordinator = sp.GetRequiredService<IMigrationCoordinator>();
        var lockouts = new List<MigrationLockoutChanged>();
        // Every LockoutChanged raised during the test lands in this list, in the order raised.
        coordinator.LockoutChanged += lockouts.Add;
        var other = Guid.NewGuid();

        hub.Started(other);
        Assert.Equal(MigrationUiPhase.BlockedByOther, coordinator.State.Phase);
        Assert.True(coordinator.IsLockedOut);
        hub.Completed(other, success: false);

        Assert.Equal(MigrationUiPhase.PreviouslyFailed, coordinator.State.Phase);
        Assert.False(coordinator.IsLockedOut);
        // Two events are expected: one when the other job starts and one when it ends.
        Assert.Equal([new(true, false), new(false, false, false)], lockouts);
        // The handler's default status body is "null", which the theory below maps to NotStarted.
        // The unchanged phase therefore shows that a later load does not overwrite the hub's
        // result.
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
        // EnsureLoadedAsync runs twice. A 200 answer is read once and then kept, while a 500
        // leaves the status unloaded, so the second call asks /status again.
        Assert.Equal(code == 200 ? 1 : 2, api.To("/status").Count());
    }
}
