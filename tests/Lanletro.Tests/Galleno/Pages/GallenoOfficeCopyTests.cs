/*
 * Tests the office copy dialog and the progress window over the in-memory offices. The first
 * fixture wraps the real coordinator in a recording proxy, so the test can see the RegisterOwnJob
 * call the dialog makes after a copy and still use the real coordinator behind it. A second
 * fixture brings in a hub client the test raises by hand and an office service built by Fake.Of
 * around a status of 実行中 with 4 of 5 steps done. With them, it shows that a completion event alone
 * ends the progress view.
 */
using System.Reflection;
using Bunit;
using Lanletro.Domain.GALLENO.Pages.SubContents;
using Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.ValueObjects;
using Lanletro.Tests.Home;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.Galleno.Pages;

/// <summary>The copy dialog opened from the office detail window.</summary>
public sealed class GallenoOfficeCopyTests : GallenoPageContext
{
    /// <summary>Forwards every call to the real service and records it.</summary>
    public class Recording<T> : DispatchProxy where T : class
    {
        /// <summary>
        /// Set after creation, because DispatchProxy.Create builds the proxy through a
        /// parameterless constructor and cannot be handed the wrapped instance.
        /// </summary>
        public T Inner { get; set; } = default!;
        public List<(string Name, object?[] Args)> Calls { get; } = [];

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            // Records before forwarding, so a call is kept even if the wrapped method throws; a
            // null argument array is stored as empty.
            Calls.Add((method!.Name, args ?? []));
            // MethodInfo.Invoke wraps any exception thrown by the wrapped service in a
            // TargetInvocationException.
            return method.Invoke(Inner, args);
        }
    }

    private readonly Recording<IGallenoCopyNotificationCoordinator> _coordinator;

    public GallenoOfficeCopyTests()
    {
        // The proxy is typed as the interface; the cast through object reaches the Recording
        // instance it really is, so Calls and Inner can be used.
        var coordinator = DispatchProxy.Create<IGallenoCopyNotificationCoordinator, Recording<IGallenoCopyNotificationCoordinator>>();
        _coordinator = (Recording<IGallenoCopyNotificationCoordinator>)(object)coordinator;
        // The factory runs on first resolve: it builds the real coordinator from the container's
        // services and sets it as Inner before the proxy is handed out.
        Services.AddSingleton(sp =>
        {
            _coordinator.Inner = ActivatorUtilities.CreateInstance<GallenoCopyNotificationCoordinator>(sp);
            return coordinator;
        });
    }

    [Fact]
    public async Task Copy_started_from_the_copy_dialog_creates_the_office_and_is_registered_as_this_users_job()
    {
        var cut = await RenderDetailAsync("000010");
        Button(cut, "複写").Click();

        // The click is retried inside WaitForAssertion until the copy dialog has rendered the
        // button.
        Dialogs.WaitForAssertion(() => Dialogs.FindAll("button").First(b => b.TextContent.Contains("未使用")).Click());
        Dialogs.WaitForAssertion(() => Assert.Contains("value=\"4\"", Dialogs.Markup)); // codes 1, 2, 3 are taken
        Button(Dialogs, "複写元の名称をセット").Click();
        Button(Dialogs, "複写").Click();

        // The dialog closing shows the copy was started and registered.
        Dialogs.WaitForAssertion(() => Assert.Empty(Dialogs.FindAll(".mud-dialog")));
        var register = Assert.Single(_coordinator.Calls, c => c.Name == nameof(IGallenoCopyNotificationCoordinator.RegisterOwnJob));
        // The arguments after the job id are the source as code, full-width space and name, then
        // the new code "4" and the name taken from the source.
        Assert.Equal(["000010　テスト事業所", "4", "テスト事業所"], register.Args.Skip(1));
        var job = (Guid)register.Args[0]!;
        Assert.Equal("成功", (await Offices.GetCopyJobStatusAsync(job))!.状態);
        Assert.Contains(await Offices.GetListAsync(), o => o.事業所コード == "4" && o.事業所名称 == "テスト事業所");
        // Called through Inner, so the take itself is not recorded; true shows the registration
        // reached the real coordinator.
        Assert.True(_coordinator.Inner.TryTakeOwnJob(job, out _));
    }

    [Fact]
    public async Task Progress_window_opened_for_a_finished_copy_shows_its_result_to_the_user_who_started_it()
    {
        // The office service has already finished the copy before the window opens, so the result
        // can only come from the job's stored status.
        var job = await Offices.StartCopyAsync(GallenoSeq.Existing(1), new OfficeCopyRequest { 事業所コード = "000900", 事業所名称 = "複写先" });

        var cut = RenderInWindow<GallenoOfficeCopyProgressWindow>(p => p.Add(x => x.JobId, job).Add(x => x.IsOwnJob, true));

        cut.WaitForAssertion(() => Assert.Contains("複写が完了しました。", cut.Markup));
    }
}

/// <summary>The progress window when the completion notice comes before the server has saved the job's status row.</summary>
public sealed class GallenoOfficeCopyProgressTests : GallenoPageContext
{
    /// <summary>
    /// Registered in the container so the coordinator listens to it while the test raises the
    /// completion event.
    /// </summary>
    private readonly GallenoCopyNotificationTests.HubClient _hub = new();

    public GallenoOfficeCopyProgressTests()
    {
        Services.AddSingleton<IGallenoCopyHubClient>(_hub);
        // The status never leaves 実行中, so the completion message can only come from the hub event.
        Services.AddSingleton(Fake.Of<IOfficeService>(Task.FromResult(new OfficeCopyJobStatus { 状態 = "実行中", 全ステップ数 = 5, 完了ステップ数 = 4 })));
    }

    [Fact]
    public async Task Completion_notice_read_while_the_status_still_says_running_ends_the_progress_view()
    {
        // Monitoring is started before the event is raised; otherwise the coordinator has no
        // handler on the hub.
        await Services.GetRequiredService<IGallenoCopyNotificationCoordinator>().StartMonitoringAsync();
        var job = Guid.NewGuid();
        var cut = RenderInWindow<GallenoOfficeCopyProgressWindow>(p => p.Add(x => x.JobId, job).Add(x => x.IsOwnJob, true));

        _hub.Completed(new GallenoCopyCompletedEvent(job, "user", true, null));

        cut.WaitForAssertion(() => Assert.Contains("複写が完了しました。", cut.Markup));
    }
}
