/*
 * Renders MigrationPage with bUnit against the migration provider. One test cancels a run while
 * its first upload is held by the handler's gate, then checks the confirmation, the cancel call,
 * the notice and the window close. The other shows the verify panel after the hub reports success.
 * CallRecorder proxies the window and message-box services, recording every call and giving
 * default answers.
 */
using System.Reflection;
using Bunit;
using Lanletro.Domain.DataMigration.Pages;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Services.MessageBox;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Xunit;

namespace Lanletro.Tests.DataMigration;

public class MigrationPageTests
{
    /// <summary>
    /// Builds the bUnit context. The coordinator, upload pause and verifier are the very instances
    /// from sp, so what the page does is seen through the same objects the test inspects.
    /// </summary>
    private static (BunitContext Ctx, CallRecorder<ISubWindowService> Windows, CallRecorder<IMessageBoxService> Box) Host(ServiceProvider sp)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddMudServices();
        var (windows, windowCalls) = CallRecorder<ISubWindowService>.Create();
        var (box, boxCalls) = CallRecorder<IMessageBoxService>.Create();
        // Only ShowCustom is answered, with Yes; every other call gets CallRecorder's defaults.
        boxCalls.Answer = m => m.Name == "ShowCustom" ? Task.FromResult(MessageBoxResult.Yes) : null;
        ctx.Services.AddSingleton(windows);
        ctx.Services.AddSingleton(box);
        ctx.Services.AddSingleton(sp.GetRequiredService<IMigrationCoordinator>());
        ctx.Services.AddSingleton(sp.GetRequiredService<IMigrationUploadPause>());
        ctx.Services.AddSingleton(sp.GetRequiredService<IServiceScopeFactory>().CreateScope().ServiceProvider.GetRequiredService<IMigrationVerifier>());
        return (ctx, windowCalls, boxCalls);
    }

    [Fact]
    public async Task Cancelling_a_running_conversion_holds_the_upload_while_asking_then_cancels_and_closes()
    {
        // With UploadGate set, each upload blocks until the gate is released or its request is
        // cancelled. The gate is never released here, so only cancellation ends the upload.
        var api = new MigrationApiHandler { UploadGate = new() };
        using var sp = MigrationTestHost.Build(new AccessShapedReader(), api);
        var (ctx, windows, box) = Host(sp);
        using var _ = ctx;
        var coordinator = sp.GetRequiredService<IMigrationCoordinator>();
        var lockouts = new List<MigrationLockoutChanged>();
        coordinator.LockoutChanged += lockouts.Add;
        var notices = 0;
        sp.GetRequiredService<IAppEventBus>().Subscribe<MigrationCancelledNotice>(_ => notices++);
        await coordinator.StartAsync();
        // The page is rendered only once an upload is in flight, so the cancel hits a running
        // conversion.
        await api.UploadStarted.Task.WaitAsync(TimeSpan.FromSeconds(30));
        var cut = ctx.Render<MigrationPage>();

        cut.FindAll("button").Single(b => b.TextContent.Contains("中止")).Click();

        cut.WaitForAssertion(() => Assert.Equal(MigrationUiPhase.Cancelled, coordinator.State.Phase), TimeSpan.FromSeconds(30));
        // The notice and the window's close follow the phase's last render, on the send loop's and the page's threads.
        SpinWait.SpinUntil(() => notices == 1 && windows.Calls.ToArray().Any(c => c.Method == "CloseWindow"), TimeSpan.FromSeconds(30));
        Assert.Equal(1, notices);
        Assert.Contains(windows.Calls, c => c.Method == "CloseWindow");
        Assert.Single(box.Calls, c => c.Method == "ShowCustom");
        // The pause is still engaged after the cancel, so a waiter on it would not proceed.
        Assert.False(sp.GetRequiredService<IMigrationUploadPause>().WaitWhilePausedAsync(default).IsCompleted);
        // Only the gated upload was sent; the cancel ended it before any further table.
        Assert.Single(api.To("/upload"));
        Assert.Contains(MigrationApiHandler.JobId.ToString(), Assert.Single(api.To("/cancel")).Query);
        Assert.Empty(api.To("/import"));
        Assert.Equal([new(true, true), new(false, true)], lockouts);
    }

    [Fact]
    public async Task After_a_successful_run_the_page_hosts_the_verify_panel()
    {
        var hub = new FakeMigrationHub();
        using var sp = MigrationTestHost.Build(new AccessShapedReader(), new MigrationApiHandler(), hub);
        var (ctx, _, _) = Host(sp);
        using var __ = ctx;
        var coordinator = sp.GetRequiredService<IMigrationCoordinator>();
        var cut = ctx.Render<MigrationPage>();
        Assert.DoesNotContain("全テーブル検証", cut.Markup);

        await coordinator.StartAsync();
        // With no gate, the run passes all uploads and reaches ServerImporting, where it waits for
        // the hub.
        cut.WaitForAssertion(() => Assert.Equal(MigrationUiPhase.ServerImporting, coordinator.State.Phase), TimeSpan.FromSeconds(30));
        hub.Completed(MigrationApiHandler.JobId, success: true);

        cut.WaitForAssertion(() => Assert.Contains("全テーブル検証", cut.Markup));
    }
}

/// <summary>An interface stand-in that records each call and answers with defaults unless told otherwise.</summary>
public class CallRecorder<T> : DispatchProxy where T : class
{
    /// <summary>
    /// Entries are added under a lock on the list itself, since calls can come from several
    /// threads.
    /// </summary>
    public List<(string Method, object?[]? Args)> Calls { get; } = new();
    /// <summary>
    /// A non-null answer is returned as it is. Null falls back to the defaults in Invoke, so null
    /// cannot be forced for a Task-returning method.
    /// </summary>
    public Func<MethodInfo, object?> Answer { get; set; } = _ => null;

    public static (T Proxy, CallRecorder<T> Recorder) Create()
    {
        // DispatchProxy creates the proxy as an instance of CallRecorder<T>, so the same object
        // serves as T and as the recorder.
        var proxy = Create<T, CallRecorder<T>>();
        return (proxy, (CallRecorder<T>)(object)proxy);
    }

    /// <summary>
    /// Default answers go by return type. Task gets a completed task, and Task&lt;TResult&gt; gets
    /// Task.FromResult(default) built by reflection, since TResult is only known at run time. A
    /// non-void value type gets a default instance, and anything else gets null. For
    /// Task&lt;bool&gt; this is a finished task holding false.
    /// </summary>
    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        lock (Calls) Calls.Add((method!.Name, args));
        var type = method.ReturnType;
        return Answer(method)
            ?? (type == typeof(Task) ? Task.CompletedTask
            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>)
                ? typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GetGenericArguments()[0])
                    .Invoke(null, [type.GetGenericArguments()[0].IsValueType ? Activator.CreateInstance(type.GetGenericArguments()[0]) : null])
            : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
    }
}
