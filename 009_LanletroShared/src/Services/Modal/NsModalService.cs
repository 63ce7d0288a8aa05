/*
 * Opens NsModal through MudBlazor's dialog service and maps each dialog outcome to an
 * NsModalResult. Every public method goes through OpenDialogAsync, which packs the options and
 * callbacks into dialog parameters, notifies the page script and shows the dialog. The body is
 * either a given RenderFragment or a component built from a parameter dictionary. ShowAsync and
 * ShowRadioAsync wait for the dialog to close, while OpenAsync returns an NsModalHandle at once
 * whose Result task completes on close.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MudBlazor;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Models;
using Microsoft.JSInterop;

namespace Lanletro.Shared.Services.Modal;

/// <summary>
/// Nsモーダルを制御するハンドル。<br/>
/// <c>OpenAsync</c> で取得し、 <see cref="Confirm"/> / <see cref="Cancel"/> でプログラムから閉じる。
/// </summary>
public class NsModalHandle
{
    /// <summary>
    /// The open MudBlazor dialog; Confirm and Cancel close it through this reference.
    /// </summary>
    private readonly IDialogReference _dialog;

    /// <summary>モーダルが閉じられたときに <see cref="NsModalResult"/> を返すタスク。</summary>
    public Task<NsModalResult> Result { get; }

    /// <summary>
    /// The constructor is internal, so code outside the assembly gets handles from OpenAsync.
    /// </summary>
    internal NsModalHandle(IDialogReference dialog, Task<NsModalResult> result)
    {
        _dialog = dialog;
        Result = result;
    }

    /// <summary>プログラム側からモーダルを確定として閉じる。</summary>
    public void Confirm() => _dialog.Close(DialogResult.Ok(NsModalResult.Ok));

    /// <summary>プログラム側からモーダルをキャンセルとして閉じる。</summary>
    public void Cancel() => _dialog.Close(DialogResult.Cancel());
}

public class NsModalService : INsModalService
{
    private readonly IDialogService _dialogService;
    private readonly IJSRuntime _js;

    public NsModalService(IDialogService dialogService, IJSRuntime js)
    {
        _dialogService = dialogService;
        _js = js;
    }

    /// <summary>
    /// 指定したオプションを使用してモーダルを表示し、NsModalResult を取得します。
    /// </summary>
    public async Task<NsModalResult> ShowAsync(NsModalOptions options, RenderFragment? bodyContent = null)
    {
        var dialog = await OpenDialogAsync(options, bodyContent);
        // Waits until the dialog closes. A cancel, or a close carrying other data, yields
        // Canceled.
        return ToModalResult(await dialog.Result);
    }

    public async Task<NsModalResult> ShowAsync<TBody>(NsModalOptions options, Dictionary<string, object?>? bodyParameters = null)
        where TBody : ComponentBase
    {
        // TBody is rendered as the body, with the dictionary entries as its parameters.
        var dialog = await OpenDialogAsync(options, BuildBodyContent<TBody>(bodyParameters));
        return ToModalResult(await dialog.Result);
    }

    /// <summary>
    /// 指定したオプションを使用してモーダルを開き、プログラムから閉じられる NsModalHandle を取得します。
    /// </summary>
    /// <param name="options">モーダルの設定。</param>
    /// <param name="bodyContent">ボディ内容を指定したレンダリングフラグメント。</param>
    public async Task<NsModalHandle> OpenAsync(NsModalOptions options, RenderFragment? bodyContent = null)
    {
        var dialog = await OpenDialogAsync(options, bodyContent);
        // The result task starts here, before the caller gets the handle, and completes whenever
        // the dialog closes by any route.
        return new NsModalHandle(dialog, AwaitResult(dialog));
    }

    public async Task<NsModalHandle> OpenAsync<TBody>(NsModalOptions options, Dictionary<string, object?>? bodyParameters = null)
        where TBody : ComponentBase
    {
        var dialog = await OpenDialogAsync(options, BuildBodyContent<TBody>(bodyParameters));
        // The generic AwaitResult does the same work as the plain one; TBody appears only in its
        // signature.
        return new NsModalHandle(dialog, AwaitResult<TBody>(dialog));
    }

    /// <summary>
    /// 指定したオプションを使ってダイアログを表示し、NsModalOptions に基づいた DialogParameters を使用して NsModal コンポーネントをレンダリングします。
    /// </summary>
    private async Task<IDialogReference> OpenDialogAsync(NsModalOptions options, RenderFragment? bodyContent)
    {
        // The guard callbacks go to NsModal as their own parameters, in addition to sitting inside
        // Options.
        var parameters = new DialogParameters<NsModal>
        {
            { x => x.Options, options },
            { x => x.BodyContent, bodyContent },
            { x => x.OnBackdropClick, options.OnBackdropClick },
            { x => x.OnCancel, options.OnCancel },
            { x => x.OnConfirmGuard, options.OnConfirmGuard },
            { x => x.OnLeftButton, options.OnLeftButton }
        };
        if (options.OnConfirm is not null)
        {
            // Added only when set, wrapped as an EventCallback with this service as receiver; when
            // it is not set, NsModal's OnConfirm parameter is left unassigned.
            parameters.Add(x => x.OnConfirm, EventCallback.Factory.Create(this, options.OnConfirm));
        }

        // MudBlazor's backdrop close is on only when BackdropClick is true and neither
        // OnBackdropClick nor OnCancel is given. MudBlazor's own header is hidden and its max
        // width is turned off, so size comes from NsModal's style.
        var dialogOptions = new DialogOptions
        {
            BackdropClick = options.OnBackdropClick is null && options.OnCancel is null && options.BackdropClick,
            CloseOnEscapeKey = options.CloseOnEscapeKey,
            NoHeader = true,
            MaxWidth = MaxWidth.False
        };

        // ダイアログを開く直前に JS 側へダイアログ表示待ちを通知する。
        try
        {
            await _js.InvokeVoidAsync("nsForm.pendDialog");
        }
        catch
        {
            // JS 呼び出しに失敗してもダイアログ表示は続行する。
        }

        // The title is also handed to MudBlazor, although NoHeader keeps MudBlazor from drawing
        // it.
        return await _dialogService.ShowAsync<NsModal>(options.Title, parameters, dialogOptions);
    }

    private static RenderFragment? BuildBodyContent<TBody>(Dictionary<string, object?>? parameters)
        where TBody : ComponentBase
    {
        // Always returns a fragment, never null, even when there are no parameters; ShowRadioAsync
        // relies on that with its null-forgiving operator.
        return builder =>
        {
            builder.OpenComponent<TBody>(0);
            if (parameters is not null)
            {
                // Sequence numbers start at 1, after the component's 0, and follow dictionary
                // order. Blazor rejects a key that TBody does not accept as a parameter unless
                // TBody captures unmatched values.
                var i = 1;
                foreach (var (name, value) in parameters)
                {
                    builder.AddAttribute(i++, name, value);
                }
            }
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// 指定したオプションを使ってモーダルを表示し、NsModalResult とラジオ選択された値をセットにして返却します。
    /// </summary>
    public async Task<NsModalRadioResult<TValue>> ShowRadioAsync<TValue>(
        NsModalOptions options,
        string? description,
        IEnumerable<NsModalRadioItem<TValue>> items,
        TValue defaultValue = default!)
    {
        // The binding is passed to the body as its Binding parameter. Its Value is read after the
        // dialog closes, whatever the result, so a cancelled dialog still returns the value it
        // holds then.
        var binding = new NsRadioBinding<TValue> { Value = defaultValue };
        RenderFragment bodyContent = BuildBodyContent<NsRadioButtonDialogBody<TValue>>(new Dictionary<string, object?>
        {
            ["Description"] = description,
            ["Items"] = items,
            ["Binding"] = binding
        })!;

        var dialog = await OpenDialogAsync(options, bodyContent);
        var result = ToModalResult(await dialog.Result);
        return new NsModalRadioResult<TValue>(result, binding.Value);
    }

    /// <summary>
    /// Only a non-cancelled result whose Data is an NsModalResult passes through. Null, cancelled,
    /// or other data all become Canceled. Example: NsModalHandle.Confirm closes with
    /// Ok(NsModalResult.Ok), which maps to Ok.
    /// </summary>
    private static NsModalResult ToModalResult(DialogResult? result)
        => result is { Canceled: false, Data: NsModalResult modalResult }
            ? modalResult
            : NsModalResult.Canceled;

    internal static async Task<NsModalResult> AwaitResult(IDialogReference d) => ToModalResult(await d.Result);

    internal static async Task<NsModalResult> AwaitResult<TBody>(IDialogReference d) where TBody : ComponentBase
        => ToModalResult(await d.Result);
}

/// <summary>
/// ラジオ選択値をダイアログ本体から呼び出し元へ受け渡すためのバインディング。
/// </summary>
public class NsRadioBinding<TValue>
{
    /// <summary>現在選択されている値。</summary>
    public TValue? Value { get; set; }
}
