/*
 * Listens on the app event bus for new-help-registration requests and answers each by opening a
 * modal with HelpEditorModalBody in new-entry mode for the current page. The subscription is made
 * at initialization and removed on disposal, and the component renders nothing itself.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Shared.Help;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Services.Modal;

namespace Lanletro.Shared.Components.Help;

/// <summary>
/// ヘルプ新規登録モーダル専用ホスト。
/// EventBus → ここが受け取り HelpEditorModalBody を起動する。
/// </summary>
public class HelpAuthoringHost : ComponentBase, IDisposable
{
    /// <summary>
    /// The render tree is empty because the component exists only for its subscription.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) { }
    [Inject] private IAppEventBus EventBus { get; set; } = default!;
    [Inject] private INsModalService ModalService { get; set; } = default!;
    [Inject] private IHelpService HelpService { get; set; } = default!;

    protected override void OnInitialized()
    {
        EventBus.Subscribe<HelpNewRegistrationRequestedEvent>(OnRequested);
    }

    public void Dispose()
    {
        // This passes the same handler as the subscription so that a disposed host stops opening
        // modals.
        EventBus.Unsubscribe<HelpNewRegistrationRequestedEvent>(OnRequested);
    }

    /// <summary>
    /// InvokeAsync runs OpenAsync on the component's dispatcher, whatever thread raises the event,
    /// and the returned task is not awaited.
    /// </summary>
    private void OnRequested(HelpNewRegistrationRequestedEvent evt)
        => InvokeAsync(OpenAsync);

    private async Task OpenAsync()
    {
        // With no current page, PageId becomes an empty string rather than null, and an empty
        // HelpKey with IsNew true marks a new entry.
        var param = new Dictionary<string, object>
        {
            ["PageId"] = HelpService.CurrentPageId ?? string.Empty,
            ["HelpKey"] = string.Empty,
            ["IsNew"] = true
        };
        var options = new NsModalOptions
        {
            Title = "ヘルプ新規登録",
            Width = "760px",
            ShowCloseButton = true,
            ShowFooter = false
        };
        await ModalService.ShowAsync<HelpEditorModalBody>(options, param);
    }
}
