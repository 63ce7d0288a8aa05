/*
 * Shows a full-screen overlay whenever the startup service's phase is anything but Ready, with a
 * card that holds a spinner, message, icon or buttons chosen per phase. OnInitialized subscribes
 * to three events from the startup service, the two-factor coordinator and the two-factor window
 * service, and Dispose removes the same three. Each handler sends its UI update through
 * InvokeAsync. When the coordinator asks for a dialog, the component opens the two-factor window.
 * If that window closes before it finishes, a flag makes the card show a reopen button instead of
 * the spinner. Retry buttons rerun the startup sequence, and exit buttons force a shutdown with a
 * reason string. The render tree is built by hand, and each helper wraps its frames in a region so
 * its inner numbering restarts at 0.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Menu.Wpf.TwoFactor;
using Lanletro.Shared.Startup;

namespace Lanletro.Menu.Wpf.Components.Startup;

public class StartupOverlay : ComponentBase, IDisposable
{
    private const bool IsAspBuild = false;
    /// <summary>
    /// Set when the two-factor window closes before completion, so the VerifyingTwoFactor phase
    /// shows a reopen prompt instead of the spinner. It is cleared each time the window is opened
    /// again.
    /// </summary>
    private bool _twoFactorReopenRequired;

    /// <summary>
    /// SVG path markup passed straight to MudIcon as the icon for the generic Error phase, in place
    /// of one of the built-in Icons constants.
    /// </summary>
    private const string ErrorOutlineIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 15h2v2h-2zm0-8h2v6h-2zm.99-5C6.47 2 2 6.48 2 12s4.47 10 9.99 10C17.52 22 22 17.52 22 12S17.52 2 11.99 2zM12 20c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>";

    /// <summary>
    /// Added on every render, including Ready, at the same sequence number, so the class rules are
    /// present whenever the overlay div appears.
    /// </summary>
    private const string OverlayStyle = """
<style>
    .startup-overlay {
        position: fixed;
        top: 0;
        left: 0;
        width: 100%;
        height: 100%;
        display: flex;
        align-items: center;
        justify-content: center;
        background: rgba(255, 255, 255, 0.95);
        /* MudBlazor の z-index 階層:
             drawer=1100 / popover=1200 / appbar=1300 / dialog=1400 / snackbar=1500 / tooltip=1600
           dialog (1400) の下に置くことで、PcRegistrationGate が出すダイアログがオーバーレイの上に
           表示される。startup overlay は appbar/drawer/popover より上に居たいので 1390。 */
        z-index: 1390;
    }

    .startup-card {
        display: flex;
        flex-direction: column;
        align-items: center;
        padding: 3rem 4rem;
        min-width: 400px;
        text-align: center;
    }

    .startup-logo {
        height: 40px;
        margin-bottom: 1.5rem;
    }
</style>
""";

 [Inject] private IStartupService Startup { get; set; } = default!;
 [Inject] private IAppLifecycleService Lifecycle { get; set; } = default!;
 [Inject] private TwoFactorCoordinator Coordinator { get; set; } = default!;
 [Inject] private TwoFactorWindowService TwoFactorWindow { get; set; } = default!;

 /// <summary>
 /// Each subscription here has a matching removal in Dispose, keeping the handler set balanced.
 /// </summary>
 protected override void OnInitialized()
 {
  Startup.StateChanged += OnStateChanged;
  Coordinator.DialogRequested += OnTwoFactorDialogRequested;
  TwoFactorWindow.WindowClosedBeforeComplete += OnTwoFactorWindowClosedEarly;
 }

 /// <summary>
 /// Events may be raised off the renderer's synchronization context, so the rerender is dispatched
 /// through InvokeAsync; the returned task is discarded, not awaited.
 /// </summary>
 private void OnStateChanged() => _ = InvokeAsync(StateHasChanged);

 /// <summary>
 /// Clears the reopen flag and rerenders before opening the window, so the card goes back to the
 /// spinner while the window is up. The window gets whatever Coordinator.UserId holds when the
 /// request arrives.
 /// </summary>
 private void OnTwoFactorDialogRequested()
 {
  _ = InvokeAsync(() =>
  {
   _twoFactorReopenRequired = false;
   StateHasChanged();
   TwoFactorWindow.Open(Coordinator.UserId);
   return Task.CompletedTask;
  });
 }

 /// <summary>
 /// Only flips the flag and rerenders; the phase is left to the startup service, so the prompt
 /// shows only while the phase is still VerifyingTwoFactor.
 /// </summary>
 private void OnTwoFactorWindowClosedEarly()
 {
  _ = InvokeAsync(() =>
  {
   _twoFactorReopenRequired = true;
   StateHasChanged();
   return Task.CompletedTask;
  });
 }

 /// <summary>
 /// Runs from a button click, already on the renderer, so it calls Open directly. The EventCallback
 /// was created with this component as receiver, so the component rerenders after the click and the
 /// prompt disappears.
 /// </summary>
 private void ReopenTwoFactorWindow()
 {
  _twoFactorReopenRequired = false;
  TwoFactorWindow.Open(Coordinator.UserId);
 }

 /// <summary>
 /// When the phase is Ready, only the style block is emitted, so the overlay vanishes while the
 /// component itself stays mounted and subscribed.
 /// </summary>
 protected override void BuildRenderTree(RenderTreeBuilder builder)
 {
  if (Startup.CurrentPhase != StartupPhase.Ready)
  {
   builder.OpenElement(0, "div");
   builder.AddAttribute(1, "class", "startup-overlay");
   builder.OpenComponent<MudPaper>(2);
   builder.AddComponentParameter(3, "Class", "startup-card");
   builder.AddComponentParameter(4, "Elevation", 4);
   // The card body is a RenderFragment, so BuildCardContent runs later with MudPaper's own builder
   // and numbers its frames from 0 independently of this method.
   builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildCardContent);
   builder.CloseComponent();
   builder.CloseElement();
  }

  builder.AddMarkupContent(6, OverlayStyle);
 }

 private void BuildCardContent(RenderTreeBuilder builder)
 {
  // The logo sits at sequence 0 ahead of the switch, so it stays in place across every phase
  // change.
  builder.AddMarkupContent(0, "<img src=\"_content/Lanletro.Shared/images/logo/logo_lunoma.png\" class=\"startup-logo\">");

  // PC 登録は PcRegistrationGate が MudDialog で出すので startup overlay には含めない。
  switch (Startup.CurrentPhase)
  {
   case StartupPhase.CheckingMaintenance:
    // Sequence numbers stay unique across all cases (1 to 35), so the diff treats a phase change
    // as different content rather than patching one phase's controls into another's.
    AddProgress(builder, 1);
    AddText(builder, 2, Typo.body1, null, null, "起動中...");
    break;

   case StartupPhase.Authenticating:
    AddProgress(builder, 3);
    AddText(builder, 4, Typo.body1, null, null, "認証中...");
    AddText(builder, 5, Typo.body2, Color.Secondary, null, "ブラウザで認証を完了してください");
    break;

   case StartupPhase.AuthFailed:
    AddIcon(builder, 6, Icons.Material.Filled.Error, Color.Error);
    AddText(builder, 7, Typo.body1, Color.Error, null, Startup.ErrorMessage);
    AddRetryAndExitButtons(builder, 8, "認証失敗");
    break;

   case StartupPhase.VerifyingTwoFactor:
    if (_twoFactorReopenRequired)
    {
     AddIcon(builder, 9, Icons.Material.Filled.Security, Color.Warning);
     AddText(builder, 10, Typo.body1, null, "mb-2", "二段階認証ウィンドウが閉じられました");
     AddText(builder, 11, Typo.body2, Color.Secondary, null, "認証を完了するには再表示してください。");
     AddButton(builder, 12, Variant.Filled, Color.Primary, "mt-4", "再表示",
      EventCallback.Factory.Create<MouseEventArgs>(this, ReopenTwoFactorWindow));
    }
    else
    {
     AddProgress(builder, 13);
     AddText(builder, 14, Typo.body1, null, null, "二段階認証を確認中...");
    }
    break;

   case StartupPhase.TwoFactorFailed:
    AddIcon(builder, 15, Icons.Material.Filled.Error, Color.Error);
    AddText(builder, 16, Typo.body1, Color.Error, null, Startup.ErrorMessage);
    AddRetryAndExitButtons(builder, 17, "二段階認証失敗");
    break;

   case StartupPhase.ContractInvalid:
    AddIcon(builder, 18, Icons.Material.Filled.Block, Color.Error);
    AddText(builder, 19, Typo.h6, null, "mb-2", "契約エラー");
    AddText(builder, 20, Typo.body1, Color.Error, null, Startup.ErrorMessage);
    AddRetryAndExitButtons(builder, 21, "契約エラー");
    break;

   case StartupPhase.FetchingData:
    AddProgress(builder, 22);
    AddText(builder, 23, Typo.body1, null, null, "情報を取得中...");
    break;

   case StartupPhase.Error:
    // Uses the SVG markup constant rather than an Icons entry, unlike the other failure phases.
    AddIcon(builder, 24, ErrorOutlineIcon, Color.Error);
    AddText(builder, 25, Typo.body1, Color.Error, null, Startup.ErrorMessage);
    AddButton(builder, 26, Variant.Filled, Color.Primary, "mt-4", "再試行", CreateRetryCallback());
    break;

   case StartupPhase.MaintenanceOngoing:
    // The schedule may be missing even while maintenance is ongoing; then only the heading shows.
    var maintenance = Startup.MaintenanceInfo;
    AddIcon(builder, 27, Icons.Material.Filled.Construction, Color.Warning);
    AddText(builder, 28, Typo.h6, null, "mb-2", maintenance?.Title ?? "メンテナンス中");
    if (maintenance != null)
    {
     AddText(builder, 29, Typo.body1, null, null, maintenance.Detail);
     // Both times use the fixed pattern year/month/day hour:minute, joined by a full-width tilde,
     // whatever the current culture's date order.
     AddText(builder, 30, Typo.body2, Color.Secondary, "mt-2", $"{maintenance.StartTime:yyyy/MM/dd HH:mm} ～ {maintenance.EndTime:yyyy/MM/dd HH:mm}");
    }
    AddRetryAndExitButtons(builder, 31, "メンテナンス中");
    break;

   case StartupPhase.UpdateRequired:
    AddIcon(builder, 32, Icons.Material.Filled.SystemUpdate, Color.Warning);
    AddText(builder, 33, Typo.body1, Color.Error, null, Startup.ErrorMessage);
    // If VersionInfo is null, the interpolation yields the label followed by nothing.
    AddText(builder, 34, Typo.body2, Color.Secondary, null, $"最新バージョン: {Startup.VersionInfo?.LatestVersion}");
    // Unlike the other failure phases, this one offers only an exit button, and no retry; its
    // reason string goes to ForceShutdownAsync.
    AddButton(builder, 35, Variant.Filled, Color.Primary, "mt-4", "終了",
     EventCallback.Factory.Create<MouseEventArgs>(this, () => Lifecycle.ForceShutdownAsync("更新が必要")));
    break;
  }
 }

 /// <summary>
 /// A new callback is built on each render. The async lambda is awaited by the EventCallback, so
 /// the component rerenders once RunStartupAsync has finished, as well as on any StateChanged
 /// events raised meanwhile.
 /// </summary>
 private EventCallback<MouseEventArgs> CreateRetryCallback()
  => EventCallback.Factory.Create<MouseEventArgs>(this, async () => await Startup.RunStartupAsync());

 /// <summary>
 /// Opening a region at the caller's sequence lets the inner numbers 0 to 4 restart safely. The
 /// same helper can then be used at many sequences without clashing with the caller's numbering.
 /// </summary>
 private static void AddProgress(RenderTreeBuilder builder, int sequence)
 {
  builder.OpenRegion(sequence);
  builder.OpenComponent<MudProgressCircular>(0);
  builder.AddComponentParameter(1, "Indeterminate", true);
  builder.AddComponentParameter(2, "Color", Color.Primary);
  builder.AddComponentParameter(3, "Size", Size.Medium);
  builder.AddComponentParameter(4, "Class", "my-4");
  builder.CloseComponent();
  builder.CloseRegion();
 }

 private static void AddIcon(RenderTreeBuilder builder, int sequence, string icon, Color color)
 {
  builder.OpenRegion(sequence);
  builder.OpenComponent<MudIcon>(0);
  builder.AddComponentParameter(1, "Icon", icon);
  builder.AddComponentParameter(2, "Color", color);
  builder.AddComponentParameter(3, "Size", Size.Large);
  builder.AddComponentParameter(4, "Class", "my-4");
  builder.CloseComponent();
  builder.CloseRegion();
 }

 /// <summary>
 /// Color and Class are added only when given, leaving MudText's own defaults otherwise. A skipped
 /// number, for example 2 when color is null, is allowed because sequences need only increase.
 /// </summary>
 private static void AddText(RenderTreeBuilder builder, int sequence, Typo typo, Color? color, string? cssClass, string? text)
 {
  builder.OpenRegion(sequence);
  builder.OpenComponent<MudText>(0);
  builder.AddComponentParameter(1, "Typo", typo);
  if (color.HasValue)
   builder.AddComponentParameter(2, "Color", color.Value);
  if (cssClass != null)
   builder.AddComponentParameter(3, "Class", cssClass);
  // The lambda captures text, so the fragment shows the value read during this render, such as the
  // current ErrorMessage.
  builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
  builder.CloseComponent();
  builder.CloseRegion();
 }

 private static void AddButton(RenderTreeBuilder builder, int sequence, Variant variant, Color color, string? cssClass, string label, EventCallback<MouseEventArgs> onClick)
 {
  builder.OpenRegion(sequence);
  builder.OpenComponent<MudButton>(0);
  builder.AddComponentParameter(1, "Variant", variant);
  builder.AddComponentParameter(2, "Color", color);
  if (cssClass != null)
   builder.AddComponentParameter(3, "Class", cssClass);
  // The callback is passed in already built, so each caller decides what a click does: rerun
  // startup, reopen the window or shut down.
  builder.AddComponentParameter(4, "OnClick", onClick);
  builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, label)));
  builder.CloseComponent();
  builder.CloseRegion();
 }

 /// <summary>
 /// Wraps both buttons in a centred row. shutdownReason is captured by the exit callback and passed
 /// to ForceShutdownAsync only when that button is clicked.
 /// </summary>
 private void AddRetryAndExitButtons(RenderTreeBuilder builder, int sequence, string shutdownReason)
 {
  builder.OpenRegion(sequence);
  builder.OpenComponent<MudStack>(0);
  builder.AddComponentParameter(1, "Row", true);
  builder.AddComponentParameter(2, "Justify", (Justify?)Justify.Center);
  builder.AddComponentParameter(3, "Class", "mt-4");
  builder.AddComponentParameter(4, "Spacing", 2);
  builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(buttons =>
  {
   // Inside the stack's fragment the buttons are numbered 0 and 1 on the fragment's own builder,
   // separate from the outer region.
   AddButton(buttons, 0, Variant.Filled, Color.Primary, null, "再試行", CreateRetryCallback());
   AddButton(buttons, 1, Variant.Outlined, Color.Default, null, "終了",
    EventCallback.Factory.Create<MouseEventArgs>(this, () => Lifecycle.ForceShutdownAsync(shutdownReason)));
  }));
  builder.CloseComponent();
  builder.CloseRegion();
 }

 /// <summary>
 /// Removes exactly the three handlers added in OnInitialized, so the services no longer call into
 /// this component after it is disposed.
 /// </summary>
 public void Dispose()
 {
  Startup.StateChanged -= OnStateChanged;
  Coordinator.DialogRequested -= OnTwoFactorDialogRequested;
  TwoFactorWindow.WindowClosedBeforeComplete -= OnTwoFactorWindowClosedEarly;
 }
}
