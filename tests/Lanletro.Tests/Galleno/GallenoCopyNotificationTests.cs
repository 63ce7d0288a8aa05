/*
 * Tests the copy-notification coordinator by raising the hub client's events directly from the
 * test and recording what the coordinator publishes. The first test builds the host's service
 * graph with this hub swapped in and starts monitoring twice. It then starts a real office copy
 * through the office service, registers it as this user's job and feeds started, progress and
 * completed events. It checks the in-progress flips, the forwarded progress, the one-time take of
 * the own-job info and the job status kept by the office service. The second test builds the
 * coordinator on its own, seeds its running set from a snapshot, and shows that stopping clears
 * the set and lets go of the hub.
 */
using Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.ValueObjects;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lanletro.Tests.Galleno.Pages;
using Xunit;

namespace Lanletro.Tests.Galleno;

public class GallenoCopyNotificationTests
{
    /// <summary>Stands in for the SignalR hub client: the test raises its events.</summary>
    internal sealed class HubClient : IGallenoCopyHubClient
    {
        /// <summary>
        /// Each event is raised only by the matching public method below, so a test decides exactly
        /// when, and in which order, the coordinator sees hub traffic.
        /// </summary>
        public event Action<GallenoCopyStartedEvent>? OnStarted;
        public event Action<GallenoCopyProgressEvent>? OnProgress;
        public event Action<GallenoCopyCompletedEvent>? OnCompleted;
        public event Action? OnReconnected;
        /// <summary>
        /// Set by ConnectAsync and cleared by DisconnectAsync; the tests read it to see whether the
        /// coordinator has connected to the hub or let go of it.
        /// </summary>
        public bool IsConnected { get; private set; }
        public Task ConnectAsync(CancellationToken ct = default) { IsConnected = true; return Task.CompletedTask; }
        public Task DisconnectAsync() { IsConnected = false; return Task.CompletedTask; }
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
        /// <summary>
        /// The null-conditional invoke makes raising an event with no subscriber a no-op, so an
        /// event raised after the coordinator unsubscribes is simply dropped.
        /// </summary>
        public void Started(GallenoCopyStartedEvent e) => OnStarted?.Invoke(e);
        public void Progress(GallenoCopyProgressEvent e) => OnProgress?.Invoke(e);
        public void Completed(GallenoCopyCompletedEvent e) => OnCompleted?.Invoke(e);
        public void Reconnected() => OnReconnected?.Invoke();
    }

    [Fact]
    public async Task Office_copy_started_by_this_user_ends_in_its_completion_notice()
    {
        var hub = new HubClient();
        // The hub is registered after the host's services, so it is the registration
        // GetRequiredService resolves, and the coordinator listens to the hub the test controls.
        var sp = GallenoPageContext.AddHostServices(new ServiceCollection().AddLogging())
            .AddSingleton<IGallenoCopyHubClient>(hub)
            .BuildServiceProvider();
        var offices = sp.GetRequiredService<IOfficeService>();
        var coordinator = sp.GetRequiredService<IGallenoCopyNotificationCoordinator>();
        // Each handler appends in arrival order, so the assertions check both the sequence and the
        // count of events.
        var inProgress = new List<bool>();
        var progress = new List<GallenoCopyProgressEvent>();
        GallenoCopyCompletedEvent? completed = null;
        coordinator.InProgressChanged += inProgress.Add;
        coordinator.Progress += progress.Add;
        coordinator.Completed += e => completed = e;
        await coordinator.StartMonitoringAsync();
        // If the second call subscribed the handlers again, each hub event would be recorded
        // twice, and the single-progress and [true, false] assertions below would fail.
        await coordinator.StartMonitoringAsync(); // idempotent: handlers are attached once
        Assert.True(hub.IsConnected);

        var job = await offices.StartCopyAsync(GallenoSeq.Existing(1), new OfficeCopyRequest { 事業所コード = "000900", 事業所名称 = "複写先" });
        // Registered before its started event arrives, so the coordinator can recognise the job as
        // this user's own; the three strings are the info that TryTakeOwnJob hands back later.
        coordinator.RegisterOwnJob(job, "000001　元事業所", "000900", "複写先");
        hub.Started(new GallenoCopyStartedEvent(job, "user", "000001", "元事業所", "000900", "複写先"));
        hub.Progress(new GallenoCopyProgressEvent(job, 2, 5, "部門"));
        // Checked between progress and completion: the started event has put the job into the
        // running set.
        Assert.True(coordinator.IsCopyInProgress && coordinator.IsOwnJob(job));
        hub.Completed(new GallenoCopyCompletedEvent(job, "user", true, null));

        // Started flips the flag to true and completed flips it back to false, and the progress
        // event adds no change, so exactly two values are recorded.
        Assert.Equal([true, false], inProgress);
        Assert.Equal(2, Assert.Single(progress).CompletedSteps);
        Assert.True(completed!.Success);
        Assert.True(coordinator.TryTakeOwnJob(job, out var own));
        Assert.Equal(new OwnGallenoCopyJobInfo("000001　元事業所", "000900", "複写先"), own);
        Assert.False(coordinator.TryTakeOwnJob(job, out _)); // taken once only

        // The coordinator only relays hub events; the copy itself is done by the office service,
        // and its status for the job is read back here.
        var status = (await offices.GetCopyJobStatusAsync(job))!;
        Assert.Equal("成功", status.状態);
        Assert.Contains(await offices.GetListAsync(), o => o.事業所SEQ == status.新事業所SEQ && o.事業所名称 == "複写先");
        // A second copy to "000900", which the new office now holds, still returns a job id, but
        // its status reads 失敗 and carries the duplicate-code message instead of throwing.
        var refused = (await offices.GetCopyJobStatusAsync(await offices.StartCopyAsync(GallenoSeq.Existing(1), new OfficeCopyRequest { 事業所コード = "000900" })))!;
        Assert.Equal(("失敗", OfficeCopyValidation.CodeDuplicateMessage), (refused.状態, refused.エラーメッセージ));
    }

    [Fact]
    public async Task Active_job_snapshot_replaces_the_set_and_stopping_clears_it()
    {
        var hub = new HubClient();
        // Built directly with a logger that writes nowhere, so only the hub and the coordinator
        // take part.
        var coordinator = new GallenoCopyNotificationCoordinator(hub, LoggerFactory.Create(_ => { }).CreateLogger<GallenoCopyNotificationCoordinator>());
        var changes = new List<bool>();
        coordinator.InProgressChanged += changes.Add;
        await coordinator.StartMonitoringAsync();

        var other = Guid.NewGuid();
        // Replaces the running set with a snapshot holding one job that never had a started event;
        // the set becoming non-empty raises InProgressChanged(true).
        coordinator.ApplyActiveJobs([other]);
        hub.Completed(new GallenoCopyCompletedEvent(Guid.NewGuid(), "x", true, null)); // unknown job: still running
        Assert.True(coordinator.IsCopyInProgress);
        // Stopping empties the running set, which raises InProgressChanged(false), and disconnects
        // the hub.
        await coordinator.StopMonitoringAsync();
        hub.Started(new GallenoCopyStartedEvent(Guid.NewGuid(), "x", "1", "a", "2", "b")); // no longer listened to

        // Exactly two changes: the started event raised after stopping adds nothing, which shows
        // the handlers were detached.
        Assert.Equal([true, false], changes);
        Assert.False(coordinator.IsCopyInProgress || hub.IsConnected);
    }
}
