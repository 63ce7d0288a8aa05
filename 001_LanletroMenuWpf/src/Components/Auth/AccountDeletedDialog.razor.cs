/*
 * Shows a modal notice with a live countdown, and closes itself either after a one-second timer
 * has fired thirty times or when the user presses the button. The timer raises Elapsed outside the
 * renderer's context, so each tick goes back through InvokeAsync to re-render or close. Both paths
 * close with DialogResult.Ok(true), so a caller awaiting the result cannot tell them apart.
 * Dispose detaches and releases the timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Components.Forms;

namespace Lanletro.Menu.Wpf.Components.Auth;

/// <summary>
/// 自アカウント削除時の通知ダイアログ。30秒カウントダウン後に強制ログアウト。
/// 「ログアウト」ボタンで即時、またはタイマー満了でダイアログを閉じる。
/// </summary>
public class AccountDeletedDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// Supplied by the dialog provider when the dialog is opened through IDialogService; both close
    /// paths call Close on it.
    /// </summary>
    [CascadingParameter] MudBlazor.IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Seconds left. It starts at 30 and drops by one per tick: the first tick shows 29, and the
    /// thirtieth tick reaches 0 and closes the dialog instead of rendering 0.
    /// </summary>
    private int _remaining = CountdownSeconds;
    private const int CountdownSeconds = 30;
    private System.Timers.Timer? _timer;

    protected override void OnInitialized()
    {
        // AutoReset keeps the timer firing every 1000 ms until it is stopped; a one-shot timer
        // would give only one tick.
        _timer = new System.Timers.Timer(1000) { AutoReset = true };
        _timer.Elapsed += OnTick;
        _timer.Start();
    }

    private void OnTick(object? sender, System.Timers.ElapsedEventArgs e)
    {
        _remaining--;
        if (_remaining <= 0)
        {
            // Stopping first keeps later ticks from counting below zero.
            _timer?.Stop();
            _ = InvokeAsync(() =>
            {
                MudDialog.Close(DialogResult.Ok(true));
            });
            return;
        }
        _ = InvokeAsync(() => StateHasChanged());
    }

    /// <summary>
    /// Closes at once with the same result as timer expiry; stopping first keeps later ticks from
    /// also reaching the close path.
    /// </summary>
    private void OnLogoutClick()
    {
        _timer?.Stop();
        MudDialog.Close(DialogResult.Ok(true));
    }

    public void Dispose()
    {
        if (_timer is not null)
        {
            _timer.Elapsed -= OnTick;
            _timer.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// Sequence numbers in each builder method are fixed literals so the renderer can match frames
    /// between renders; keep them unique and in order when adding content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Style", "width: auto; border-radius: 10px; max-width: none");
        builder.AddAttribute(2, "TitleContent", (RenderFragment)BuildTitle);
        builder.AddAttribute(3, "DialogContent", (RenderFragment)BuildContent);
        builder.AddAttribute(4, "DialogActions", (RenderFragment)BuildActions);
        builder.CloseComponent();
    }

    private void BuildTitle(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "account-deleted-dialog-title");
        builder.OpenComponent<MudIcon>(2);
        builder.AddComponentParameter(3, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z\"/>");
        builder.AddComponentParameter(4, "Color", Color.Warning);
        builder.AddComponentParameter(5, "Class", "account-deleted-dialog-icon");
        builder.CloseComponent();
        builder.OpenComponent<MudText>(6);
        builder.AddComponentParameter(7, "Typo", Typo.h6);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(text =>
        {
            text.AddMarkupContent(0, "アカウントが削除されました");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Style", "text-align: center;");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
        {
            text.AddMarkupContent(0, "このアカウントは管理者により削除されました。<br />");
            // This is the only dynamic value, rendered as text; each tick's StateHasChanged
            // redraws it.
            text.AddContent(1, _remaining);
            text.AddMarkupContent(2, " 秒後に自動的にログアウトします。");
        }));
        builder.CloseComponent();
    }

    private void BuildActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "account-deleted-dialog-actions");
        builder.OpenComponent<NsButton>(2);
        builder.AddComponentParameter(3, "Text", "ログアウト");
        builder.AddComponentParameter(4, "Variant", Variant.Filled);
        builder.AddComponentParameter(5, "Color", Color.Primary);
        builder.AddComponentParameter(6, "ButtonType", ButtonType.Button);
        builder.AddComponentParameter(7, "Class", "account-deleted-dialog-buttons");
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLogoutClick));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
