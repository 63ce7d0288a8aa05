/*
 * Turns each dialog request raised by the coordinator into one run of the registration flow. The
 * run feeds the flow the coordinator's current status and hands the outcome back through Complete.
 * A flag flipped with Interlocked admits one run at a time, and requests that arrive mid-run are
 * ignored rather than queued.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Auth.PcRegistration;

namespace Lanletro.Menu.Wpf.Components.Auth;

/// <summary>
/// PC 登録ダイアログの起動兼トリガー受け皿（ルータルート外の常設）。
/// <see cref="PcRegistrationCoordinator"/> に積まれた依頼を受けてフロー（<see cref="IPcRegistrationFlow"/>）を実行し、
/// 結果を Coordinator へ返して依頼元へ引き渡す。
/// </summary>
public class PcRegistrationGate : ComponentBase, IDisposable
{
    [Inject] PcRegistrationCoordinator Coordinator { get; set; } = null!;
    [Inject] IPcRegistrationFlow Flow { get; set; } = null!;
    [Inject] ILogger<PcRegistrationGate> Logger { get; set; } = null!;

    int _handling;

    protected override void OnInitialized()
    {
        Coordinator.DialogRequested += OnDialogRequested;
    }

    void OnDialogRequested()
    {
        // 二重実行ガード（同時に 2 箇所から HandleAsync が走るのを防ぐ）。
        if (Interlocked.CompareExchange(ref _handling, 1, 0) != 0) return;
        _ = InvokeAsync(RunFlowAsync);
    }

    async Task RunFlowAsync()
    {
        try
        {
            // Any exception from the flow is mapped to LogoutRequired, so Complete is reached on
            // every path.
            var outcome = await Flow.HandleAsync(Coordinator.Status);
            Coordinator.Complete(outcome);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "PcRegistrationGate: フロー実行で例外。安全側で LogoutRequired を返します。");
            Coordinator.Complete(PcRegistrationOutcome.LogoutRequired);
        }
        finally
        {
            // Cleared only after Complete, so the next request can start a new run.
            Interlocked.Exchange(ref _handling, 0);
        }
    }

    public void Dispose()
    {
        Coordinator.DialogRequested -= OnDialogRequested;
    }
}
