/*
 * Shows every message box as a MudBlazor dialog hosting the NsMessageBox component. Each
 * convenience method fills a MessageBoxOptions with type, title, markup message and button texts,
 * then calls Show. Show and ShowCustomButtons both go through ShowDialogAsync, which calls a JS
 * function, opens the dialog, and keeps it in _openDialogs until its result arrives, so DismissAll
 * can cancel whatever is still open. Dismissed or unexpected results become
 * MessageBoxResult.Cancel, false or -1, depending on the method.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.MessageBox;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Services.MessageBox;

/// <summary>
/// MudBlazor のダイアログを使用したメッセージボックスサービス
/// </summary>
public class MessageBoxService : IMessageBoxService
{
    private IDialogService _dialogService;
    private IJSRuntime _js;
    /// <summary>
    /// This holds only dialogs whose result is still pending; ShowDialogAsync adds each one right
    /// after opening it and removes it in a finally block.
    /// </summary>
    private readonly List<IDialogReference> _openDialogs = new();

    public MessageBoxService(IDialogService dialogService, IJSRuntime js)
    {
        _dialogService = dialogService;
        _js = js;
    }

    public void DismissAll()
    {
        // The loop works on a snapshot because closing a dialog completes its result, which lets
        // ShowDialogAsync's finally remove the dialog from _openDialogs while this loop may still
        // be running.
        foreach (var dialog in _openDialogs.ToArray())
        {
            try
            {
                // Closing with Cancel makes the awaiting Show return MessageBoxResult.Cancel and
                // ShowCustomButtons return -1.
                dialog.Close(DialogResult.Cancel());
            }
            catch
            {
                // ダイアログを閉じられなくても強制遷移を止めない
            }
        }
    }

    /// <summary>
    /// エラーメッセージを表示
    /// </summary>
    public async Task Error(string message, string title = "エラー", MessageBoxOptions? Options = null)
    {
        // A caller's Options object is modified in place rather than copied, so the caller sees
        // the new type, title, message and button text afterward.
        if (Options == null)
            Options = new MessageBoxOptions();

        Options.Type = MessageBoxType.Error;
        // The fallback applies only when null is passed explicitly; an omitted title already gets
        // the parameter default.
        Options.Title = title ?? "エラー";
        Options.Message = ToMarkup(message);
        Options.YesButtonText = "OK";

        await Show(Options);
    }

    /// <summary>
    /// 警告メッセージを表示
    /// </summary>
    public async Task Warning(string message, string title = "警告", MessageBoxOptions? Options = null)
    {
        if (Options == null)
            Options = new MessageBoxOptions();

        Options.Type = MessageBoxType.Warning;
        Options.Title = title ?? "警告";
        Options.Message = ToMarkup(message);
        Options.YesButtonText = "OK";

        await Show(Options);
    }

    /// <summary>
    /// 情報メッセージを表示
    /// </summary>
    public async Task Information(string message, string title = "確認", MessageBoxOptions? Options = null)
    {
        if (Options == null)
            Options = new MessageBoxOptions();

        Options.Type = MessageBoxType.Information;
        Options.Title = title ?? "確認";
        Options.Message = ToMarkup(message);
        Options.YesButtonText = "OK";

        await Show(Options);
    }

    /// <summary>
    /// 警告確認ダイアログを表示
    /// </summary>
    public async Task<bool> ConfirmWarning(string message, string title = "警告", MessageBoxOptions? Options = null)
    {
        if (Options == null)
            Options = new MessageBoxOptions();

        Options.Type = MessageBoxType.Warning;
        Options.Title = title ?? "警告";
        Options.Message = ToMarkup(message);
        Options.YesButtonText = "はい";
        Options.NoButtonText = "いいえ";

        var result = await Show(Options);
        // Only an explicit Yes counts; No, Cancel and a dismissed dialog all return false.
        return result == MessageBoxResult.Yes;
    }

    /// <summary>
    /// 確認メッセージを表示
    /// </summary>
    public async Task<bool> Confirm(string message, string title = "確認", MessageBoxOptions? Options = null)
    {
        if (Options == null)
            Options = new MessageBoxOptions();

        Options.Type = MessageBoxType.Confirm;
        // This differs from ConfirmWarning only in the Confirm type and the Help icon; the buttons
        // and the bool mapping are the same.
        Options.IconType = MessageBoxIconType.Help;
        Options.Title = title ?? "確認";
        Options.Message = ToMarkup(message);
        Options.YesButtonText = "はい";
        Options.NoButtonText = "いいえ";

        var result = await Show(Options);
        return result == MessageBoxResult.Yes;
    }

    /// <summary>
    /// Yes/No確認ダイアログを表示
    /// </summary>
    public async Task<MessageBoxResult> ConfirmYesNo(string message, string title = "確認", MessageBoxOptions? Options = null)
    {
        if (Options == null)
            Options = new MessageBoxOptions();

        Options.Type = MessageBoxType.Confirm;
        Options.IconType = MessageBoxIconType.Help;
        Options.Title = title ?? "確認";
        Options.Message = ToMarkup(message);
        Options.YesButtonText = "はい";
        Options.NoButtonText = "いいえ";
        // Unlike Confirm, this returns the raw result, so the caller can tell No from Cancel,
        // which is what a dismissal yields.
        Options.DefaultFocusButton = MessageBoxResult.Yes;

        return await Show(Options);
    }

    public async Task<MessageBoxResult> ConfirmYesNoCancel(string message, string title = "確認", MessageBoxOptions? Options = null)
    {
        if (Options == null)
            Options = new MessageBoxOptions();

        // This adds a third button; choosing it or dismissing the dialog both arrive as
        // MessageBoxResult.Cancel.
        Options.Type = MessageBoxType.ConfirmYesNoCancel;
        Options.IconType = MessageBoxIconType.Help;
        Options.Title = title ?? "確認";
        Options.Message = ToMarkup(message);
        Options.YesButtonText = "はい";
        Options.NoButtonText = "いいえ";
        Options.CancelButtonText = "キャンセル";
        Options.DefaultFocusButton = MessageBoxResult.Yes;

        return await Show(Options);
    }

    public async Task<MessageBoxResult> ShowCustom(MessageBoxOptions options)
    {
        return await Show(options);
    }

    /// <summary>
    /// メッセージ文字列を <see cref="MarkupString"/> に変換する。
    /// </summary>
    private static MarkupString ToMarkup(string? message) => MsgMarkup.FromText(message);

    public async Task<int> ShowCustomButtons(MessageBoxOptions options)
    {
        // Custom overrides any Type the caller set, and the dialog's result data is read as the
        // clicked button's int index.
        options.Type = MessageBoxType.Custom;
        var result = await ShowDialogAsync(options);
        // For example, clicking the third button returns 2; a null result, a canceled dialog or
        // non-int data returns -1.
        if (result != null && !result.Canceled && result.Data is int idx)
            return idx;
        return -1;
    }

    private async Task<MessageBoxResult> Show( MessageBoxOptions options)
    {
        var result = await ShowDialogAsync(options);
        // A null result, a cancellation or data that is not a MessageBoxResult all map to Cancel.
        if (result != null && !result.Canceled && result.Data is MessageBoxResult r)
            return r;
        return MessageBoxResult.Cancel;
    }

    private async Task<DialogResult?> ShowDialogAsync(MessageBoxOptions options)
    {
        var parameters = new DialogParameters<NsMessageBox>
        {
            { x => x.Options, options }
        };

        // Escape, backdrop click, the close button and width all come from the same options object
        // as the message.
        var dialogOptions = new DialogOptions
        {
            CloseOnEscapeKey = options.CloseOnEscapeKey,
            BackdropClick = options.BackdropClick,
            CloseButton = options.CloseButton,
            MaxWidth = options.MaxWidth,
            FullWidth = options.FullWidth,
        };

        try
        {
            await _js.InvokeVoidAsync("nsForm.pendDialog");
        }
        catch
        {
            // JS呼び出し失敗（切断等）でもダイアログ表示は止めない
        }

        // The options title is also the MudBlazor dialog title. The dialog is registered before
        // its result is awaited, so DismissAll can reach it during the wait.
        var dialog = await _dialogService.ShowAsync<NsMessageBox>(options.Title, parameters, dialogOptions);
        _openDialogs.Add(dialog);
        try
        {
            return await dialog.Result;
        }
        finally
        {
            // The dialog is removed whether its result completes or throws, so a finished dialog
            // never stays in _openDialogs.
            _openDialogs.Remove(dialog);
        }
    }
}
