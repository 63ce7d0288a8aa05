using MudBlazor;
using Lanletro.Menu.Wpf.Components.MainHeader;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;

namespace Lanletro.Menu.Wpf.Extensions;

/// <summary>
/// 事業所選択ダイアログ（<see cref="OfficeSelectDialog"/>）を開く。現行版・次世代版の選択サービスが共用する。
/// </summary>
public static class OfficeSelectDialogExtensions
{
    /// <summary>
    /// ダイアログを開き、確定された事業所を返す。キャンセル・新規作成で閉じた場合は null。
    /// 引数はダイアログのパラメータの宣言順に並ぶ。契約満期は次世代版の一覧（顧客DB）だけが持つ。
    /// </summary>
    /// <param name="onShown">表示したダイアログの参照を受け取る（呼出元からのクローズ用）。</param>
    public static async Task<GallenoDto?> ShowOfficeSelectDialogAsync(
        this IDialogService dialogService,
        IReadOnlyList<GallenoDto> offices,
        GallenoDto? selectedOffice,
        string title,
        bool showAdminBadge,
        Func<Task<IReadOnlyList<GallenoDto>>>? officesReloader,
        Func<Task>? onCreateNew,
        bool closeAfterCreateNew,
        bool showRefreshButton,
        OfficeSelectSystem logSystem,
        Action<IDialogReference>? onShown,
        bool showContractExpiry)
    {
        // onShown is not a dialog parameter; it is called by this method.
        var parameters = new DialogParameters<OfficeSelectDialog>
        {
            { d => d.Offices, offices },
            { d => d.SelectedOffice, selectedOffice },
            { d => d.Title, title },
            { d => d.ShowAdminBadge, showAdminBadge },
            { d => d.OfficesReloader, officesReloader },
            { d => d.OnCreateNew, onCreateNew },
            { d => d.CloseAfterCreateNew, closeAfterCreateNew },
            { d => d.ShowRefreshButton, showRefreshButton },
            { d => d.LogSystem, logSystem },
            { d => d.ShowContractExpiry, showContractExpiry },
        };
        // The dialog draws its own title row and handles Escape through its key hook.
        var options = new DialogOptions { NoHeader = true, MaxWidth = MaxWidth.False, CloseOnEscapeKey = false };
        // title is passed both as the dialog caption and as a parameter, because NoHeader hides
        // the caption and the dialog draws the title itself.
        var dialog = await dialogService.ShowAsync<OfficeSelectDialog>(title, parameters, options);
        // Called before the result is awaited, so the caller can close the dialog while it is
        // open.
        onShown?.Invoke(dialog);
        var result = await dialog.Result;
        // Only a confirmed close that carries a GallenoDto returns an office. Cancel or any other
        // data gives null.
        return result is { Canceled: false, Data: GallenoDto office } ? office : null;
    }
}
