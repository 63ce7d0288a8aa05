using MudBlazor;
using Lanletro.Menu.Wpf.Components.MainHeader;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;

namespace Lanletro.Menu.Wpf.Extensions;

/// <summary>
/// 事業所選択ダイアログ(<see cref="OfficeSelectDialog"/>)を開く拡張メソッド。
/// </summary>
public static class OfficeSelectDialogExtensions
{
    /// <summary>
    /// 事業所選択ダイアログを開き、確定された事業所を返す(キャンセル時は null)。
    /// <paramref name="onDialogReference"/> には表示したダイアログの参照が渡される(呼出元から閉じるため)。
    /// </summary>
    public static async Task<GallenoDto?> ShowOfficeSelectDialogAsync(
        this IDialogService dialogService,
        IReadOnlyList<GallenoDto> offices,
        GallenoDto? selectedOffice,
        string title,
        bool showAdminBadge,
        Func<Task<IReadOnlyList<GallenoDto>>>? officesReloader,
        Func<Task>? onCreateNew,
        bool closeAfterCreateNew,
        bool showContractExpiry,
        OfficeSelectSystem logSystem,
        Action<IDialogReference>? onDialogReference,
        bool showRefreshButton)
    {
        var parameters = new DialogParameters<OfficeSelectDialog>
        {
            { x => x.Offices, offices },
            { x => x.SelectedOffice, selectedOffice },
            { x => x.Title, title },
            { x => x.ShowAdminBadge, showAdminBadge },
            { x => x.OfficesReloader, officesReloader },
            { x => x.OnCreateNew, onCreateNew },
            { x => x.CloseAfterCreateNew, closeAfterCreateNew },
            { x => x.ShowContractExpiry, showContractExpiry },
            { x => x.LogSystem, logSystem },
            { x => x.ShowRefreshButton, showRefreshButton },
        };
        // The dialog draws its own header and handles Escape and its buttons itself.
        var options = new DialogOptions
        {
            NoHeader = true,
            MaxWidth = MaxWidth.False,
            CloseOnEscapeKey = false,
            BackdropClick = false,
            Position = DialogPosition.Center,
        };

        var dialog = await dialogService.ShowAsync<OfficeSelectDialog>(title, parameters, options);
        onDialogReference?.Invoke(dialog);
        var result = await dialog.Result;
        return result is { Canceled: false, Data: GallenoDto office } ? office : null;
    }
}
