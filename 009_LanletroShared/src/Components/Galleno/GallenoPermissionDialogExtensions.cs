/*
 * Four extension methods on the dialog service open the same GallenoPermissionDialog, each with
 * the same title and options from BuildOptions and a fixed set of parameters for one entry point.
 * Each method awaits the dialog's Result, so the caller resumes only after the dialog closes. Only
 * the office-detail variant returns data: its pending per-user permission dictionary, or null when
 * nothing usable comes back.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Components.Galleno;

/// <summary>
/// 「事業所権限設定」ダイアログを開く拡張メソッド集。
///
/// <para>
/// 各入口メニューで渡すべき設定値が異なるため、
/// 入口別にメソッドを分けて固定値を渡す（呼出し側のばらつきを防止する責務分担）。
/// </para>
/// </summary>
public static class GallenoPermissionDialogExtensions
{
    /// <summary>
    /// A new options instance is built on every call, so no two dialogs share one mutable options
    /// object; Escape is disabled while a backdrop click still closes the dialog.
    /// </summary>
    private static DialogOptions BuildOptions() => new()
    {
        CloseOnEscapeKey = false,
        BackdropClick = true,
        CloseButton = false,
        NoHeader = true,
        MaxWidth = MaxWidth.False,
    };

    /// <summary>
    /// [A-HD] 管理メニュー・ヘッダのユーザメンテナンスから開く。
    /// StartMode=User / EntryPoint=<see cref="GallenoPermissionEntryPoint.AdminUserHeader"/>。
    /// </summary>
    public static async Task ShowGallenoPermissionUserModeAsync(this IDialogService dialogService, UserId? initialUserId = null)
    {
        // initialUserId defaults to null and is passed through unchanged, so the dialog can open
        // in user mode with no user given.
        var parameters = new DialogParameters<GallenoPermissionDialog>
        {
            { x => x.StartMode, GallenoPermissionMode.User },
            { x => x.InitialUserId, initialUserId },
            { x => x.EntryPoint, GallenoPermissionEntryPoint.AdminUserHeader },
        };
        var dialog = await dialogService.ShowAsync<GallenoPermissionDialog>("事業所権限設定", parameters, BuildOptions());
        // The result is awaited only to wait for the dialog to close; its outcome is discarded.
        await dialog.Result;
    }

    /// <summary>
    /// [A-HD] ユーザメンテナンスグリッドの行から開く。ユーザ単位モード固定・単一ユーザ特化。
    /// EntryPoint=<see cref="GallenoPermissionEntryPoint.AdminUserGridRow"/>。
    /// </summary>
    public static async Task ShowGallenoPermissionSingleUserAsync(this IDialogService dialogService, UserId userId)
    {
        // Unlike the header variant, the user id is required here and SingleUserMode is added on
        // top of the same user-mode settings.
        var parameters = new DialogParameters<GallenoPermissionDialog>
        {
            { x => x.StartMode, GallenoPermissionMode.User },
            { x => x.InitialUserId, userId },
            { x => x.SingleUserMode, true },
            { x => x.EntryPoint, GallenoPermissionEntryPoint.AdminUserGridRow },
        };
        var dialog = await dialogService.ShowAsync<GallenoPermissionDialog>("事業所権限設定", parameters, BuildOptions());
        await dialog.Result;
    }

    /// <summary>
    /// [A-HD] 事業所リストから開く。事業所単位モード固定。
    /// EntryPoint=<see cref="GallenoPermissionEntryPoint.GallenoList"/>。
    /// </summary>
    public static async Task ShowGallenoPermissionGallenoListAsync(this IDialogService dialogService, GallenoSeq? initialGallenoSeq = null)
    {
        // LockToGallenoMode is set only for the office-list entry point.
        var parameters = new DialogParameters<GallenoPermissionDialog>
        {
            { x => x.StartMode, GallenoPermissionMode.Galleno },
            { x => x.InitialGallenoSeq, initialGallenoSeq },
            { x => x.LockToGallenoMode, true },
            { x => x.EntryPoint, GallenoPermissionEntryPoint.GallenoList },
        };
        var dialog = await dialogService.ShowAsync<GallenoPermissionDialog>("事業所権限設定", parameters, BuildOptions());
        await dialog.Result;
    }

    /// <summary>
    /// [A-HD] 事業所の登録・更新画面の事業所情報タブから開く。事業所単位モード固定・Stash参照方式。
    /// キャンセルされた場合は null を返す。
    /// EntryPoint=<see cref="GallenoPermissionEntryPoint.GallenoDetail"/>。
    /// </summary>
    public static async Task<IReadOnlyDictionary<UserId, bool>?> ShowGallenoPermissionGallenoDetailAsync(
        this IDialogService dialogService,
        GallenoSeq gallenoSeq,
        string officeCode,
        string officeName,
        IReadOnlyDictionary<UserId, bool>? initialPending)
    {
        // In StashMode the caller supplies the office code, name and any earlier pending values,
        // so an office can be edited before it is saved and its pending map round-trips between
        // calls.
        var parameters = new DialogParameters<GallenoPermissionDialog>
        {
            { x => x.StartMode, GallenoPermissionMode.Galleno },
            { x => x.InitialGallenoSeq, gallenoSeq },
            { x => x.SingleGallenoMode, true },
            { x => x.StashMode, true },
            { x => x.SyntheticOfficeCode, officeCode },
            { x => x.SyntheticOfficeName, officeName },
            { x => x.InitialPending, initialPending },
            { x => x.EntryPoint, GallenoPermissionEntryPoint.GallenoDetail },
        };
        var dialog = await dialogService.ShowAsync<GallenoPermissionDialog>("事業所権限設定", parameters, BuildOptions());
        var result = await dialog.Result;

        // A null result and a cancelled result both map to null, so the caller cannot tell the two
        // apart.
        if (result is null || result.Canceled)
        {
            return null;
        }

        // The as-cast also yields null when Data holds some other type or nothing, so a confirmed
        // close with no dictionary returns null just like a cancel.
        return result.Data as IReadOnlyDictionary<UserId, bool>;
    }
}
