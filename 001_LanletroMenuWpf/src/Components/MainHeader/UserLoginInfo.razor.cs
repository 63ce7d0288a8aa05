/*
 * Shows the signed-in user's customer ID and display name, plus an ASP user name in builds whose
 * informational version ends with "-asp". The block sits inside a context menu offering user info
 * and logout. Clicking the customer ID copies it to the clipboard and confirms with a snackbar.
 * Logout can start from the menu or from the logout trigger, which is subscribed in OnInitialized
 * and released in Dispose. Both paths go through HandleLogoutCoreAsync, which blocks overlapping
 * runs, consults the logout guard and possibly the user, signs out and then forces application
 * shutdown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Lanletro.Menu.Wpf.Definitions;
using Lanletro.Menu.Wpf.Lifecycle;
using Lanletro.Menu.Wpf.Versioning;
using Lanletro.Shared.Components.ContextMenu;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.Logout;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;

namespace Lanletro.Menu.Wpf.Components.MainHeader;

public class UserLoginInfo : ComponentBase, IDisposable
{
    /// <summary>
    /// ASP 向けビルドかどうか（バージョンの接尾辞 "-asp"）。true のとき ASP 名の行を表示する。
    /// </summary>
    private static readonly bool IsAspBuild = AppVersion.InformationalVersion.EndsWith("-asp", StringComparison.Ordinal);

    /// <summary>
    /// ログアウト処理の重複起動 guard。
    /// <para>
    /// ログアウト処理の実行中に再度 `ログアウト` が選ばれても反応しないようにする。
    /// </para>
    /// </summary>
    private bool _logoutInProgress;

    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
    [Inject] private IAuthService AuthService { get; set; } = default!;
    [Inject] private IAppSettingsInitializer AppSettingsInitializer { get; set; } = default!;
    [Inject] private INotificationHubClient NotificationHub { get; set; } = default!;
    [Inject] private IAppLifecycleService Lifecycle { get; set; } = default!;
    [Inject] private ILaunchService LaunchService { get; set; } = default!;
    [Inject] private IArgumentResolver ArgumentResolver { get; set; } = default!;
    [Inject] private ILegacySystemService LegacySystem { get; set; } = default!;
    [Inject] private ILogger<UserLoginInfo> Logger { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ISnackbarService SnkBar { get; set; } = default!;
    [Inject] private ILogoutGuard LogoutGuard { get; set; } = default!;
    [Inject] private ILogoutTrigger LogoutTrigger { get; set; } = default!;
    /// <summary>
    /// Fixed to false, so each ternary that reads it renders the real value rather than an empty
    /// string.
    /// </summary>
    private bool SuppressLoginInfo => false;

    /// <summary>
    /// ログアウトトリガーは初期化時に購読し、コンポーネント破棄で解除する。
    /// </summary>
    protected override void OnInitialized()
    {
        // The trigger receives the Task<bool> method itself. A trigger-started logout gets false
        // when it was ignored as a duplicate or cancelled, and true once shutdown was requested.
        LogoutTrigger.Subscribe(HandleLogoutCoreAsync);
    }

    public void Dispose()
    {
        // Unsubscribing on dispose keeps the trigger from calling back into a component that is no
        // longer rendered.
        LogoutTrigger.Unsubscribe();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsContextMenu>(0);
        // _menuItems builds a new list on every render, so the logout label follows
        // LegacySystem.IsAsp as it stands at that render.
        builder.AddComponentParameter(1, nameof(NsContextMenu.Items), _menuItems);
        builder.AddComponentParameter(2, nameof(NsContextMenu.TriggerPivot), ContextMenuTriggerPivot.BottomRight);
        builder.AddComponentParameter(3, nameof(NsContextMenu.MenuAnchor), ContextMenuAnchor.TopLeft);
        builder.AddAttribute(4, nameof(NsContextMenu.ChildContent), (RenderFragment)(innerBuilder =>
        {
            innerBuilder.OpenElement(5, "div"); innerBuilder.AddAttribute(6, "class", "user-login-info");

            // アイコン
            innerBuilder.OpenComponent<Shared.Components.Icon.NsIcon>(8);
            innerBuilder.AddComponentParameter(9, nameof(Shared.Components.Icon.NsIcon.IconKey), Shared.Enums.IconKey.UserAccount03);
            innerBuilder.AddComponentParameter(10, nameof(Shared.Components.Icon.NsIcon.Size), Shared.Helpers.NsRem.FromPx(30));
            innerBuilder.AddComponentParameter(11, nameof(Shared.Components.Icon.NsIcon.Color), "#416DBF");
            innerBuilder.CloseComponent();
            innerBuilder.AddMarkupContent(12, "\n        ");

            // テキスト
            innerBuilder.OpenElement(13, "div"); innerBuilder.AddAttribute(14, "class", "user-login-info__labels");

            innerBuilder.OpenElement(16, "div"); innerBuilder.AddAttribute(17, "class", "user-login-info__row");
            innerBuilder.AddMarkupContent(19, "<span class=\"user-login-info__key\">お客様番号:</span>\n                ");
            // The customer ID value has its own click handler and stops propagation, so copying
            // the ID does not also fire click handlers on enclosing elements.
            innerBuilder.OpenElement(20, "span"); innerBuilder.AddAttribute(21, "class", "user-login-info__value"); innerBuilder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyCustomerIdAsync)); innerBuilder.AddEventStopPropagationAttribute(23, "onclick", true);
            innerBuilder.AddContent(25, SuppressLoginInfo ? "" : AppSettings.CustomerId);
            innerBuilder.CloseElement(); // span
            innerBuilder.CloseElement(); // div
            innerBuilder.AddMarkupContent(26, "\n            ");

            innerBuilder.OpenElement(27, "div"); innerBuilder.AddAttribute(28, "class", "user-login-info__row");
            innerBuilder.AddMarkupContent(30, "<span class=\"user-login-info__key\">表示名:</span>\n                ");
            innerBuilder.OpenElement(31, "span"); innerBuilder.AddAttribute(32, "class", "user-login-info__value");
            innerBuilder.AddContent(34, SuppressLoginInfo ? "" : DisplayName);
            innerBuilder.CloseElement(); // span
            innerBuilder.CloseElement(); // div

            // Outside ASP builds only the customer ID and display name rows are rendered. Sequence
            // numbers 35 to 42 stay reserved for this branch so render diffing matches it
            // consistently.
            if (IsAspBuild)
            {
                innerBuilder.OpenElement(35, "div"); innerBuilder.AddAttribute(36, "class", "user-login-info__row");
                innerBuilder.AddMarkupContent(38, "<span class=\"user-login-info__key\">ASP名:</span>\n                    ");
                innerBuilder.OpenElement(39, "span"); innerBuilder.AddAttribute(40, "class", "user-login-info__value");
                innerBuilder.AddContent(42, SuppressLoginInfo ? "" : AspName);
                innerBuilder.CloseElement(); // span
                innerBuilder.CloseElement(); // div
            }

            innerBuilder.CloseElement(); // user-login-info__labels
            innerBuilder.CloseElement(); // user-login-info
        }));
        builder.CloseComponent();
    }

    /// <summary>メニュー項目リスト(右クリック時のポップアップメニュー)</summary>
    private List<NsContextMenuItemData> _menuItems => new()
    {
        new NsContextMenuItemData
        {
            Text = "ユーザー情報",
            OnClick = HandleUserInfoAsync,
        },
        new NsContextMenuItemData
        {
            Text = LegacySystem.IsAsp ? "サインアウト" : "ログアウト",
            OnClick = HandleLogoutAsync,
        },
    };

    private async Task CopyCustomerIdAsync()
    {
        // The success snackbar appears only after the clipboard write completes. If the interop
        // call throws, the exception leaves the method and no snackbar is shown.
        await JS.InvokeVoidAsync("navigator.clipboard.writeText", AppSettings.CustomerId);
        SnkBar.Success("お客様番号をコピーしました", null, new Shared.Models.NsSnackbarOptions { VisibleStateDuration = 1500, ShowTransitionDuration = 150, HideTransitionDuration = 150 });
    }

    /// <summary>表示名から「{顧客ID}_」プレフィックスを除去する</summary>
    private string DisplayName
    {
        get
        {
            // A null display name is treated as empty, so the prefix check below never sees null.
            var name = AppSettings.DisplayName ?? "";
            var prefix = $"{AppSettings.CustomerId}_";

            // Only one leading "{CustomerId}_" is removed, using a culture-sensitive StartsWith.
            // With CustomerId "C01", "C01_sales" shows as "sales", while "sales" and "C02_sales"
            // are shown unchanged.
            return name.StartsWith(prefix) ? name[prefix.Length..] : name;
        }
    }

    private string AspName => LegacySystem.AspUserName;

    /// <summary>
    /// ユーザー情報を起動する (右クリックメニューの「ユーザー情報」項目)。
    /// MenuId 'OLDCMN_SHXA00' のメニュー項目を検索して起動する。
    /// </summary>
    private async Task HandleUserInfoAsync()
    {
        // Takes the first menu item with this MenuId. When none exists, the error is only logged
        // and nothing launches, so the menu click has no visible effect.
        var item = MenuItems.Items.FirstOrDefault(i => i.MenuId == "OLDCMN_SHXA00");
        if (item == null)
        {
            Logger.LogError("ユーザー情報の起動に失敗: MenuId 'OLDCMN_SHXA00' が見つかりません");
            return;
        }
        await LaunchService.LaunchAsync(LaunchTarget.FromMenuItem(item, ArgumentResolver));
    }

    /// <summary>ログアウト (右クリックメニューの「ログアウト」項目)。確認ダイアログ表示後に Lifecycle に委譲する</summary>
    private Task HandleLogoutAsync() => HandleLogoutCoreAsync();

    /// <summary>
    /// <c>HandleLogoutAsync</c> の内部実装。
    /// <para>
    /// ログアウトトリガーからも同じ処理を使う。実行中の二重起動は無視して false を返す。
    /// </para>
    /// </summary>
    internal async Task<bool> HandleLogoutCoreAsync()
    {
        // The flag is set before the first await, so a second request arriving while the guard,
        // the dialog or sign-out is pending returns false at once. The finally block clears it on
        // cancel, success or exception, so a later attempt can run.
        if (_logoutInProgress) return false;
        _logoutInProgress = true;
        try
        {
            return await HandleLogoutPkgAsync();
        }
        finally
        {
            _logoutInProgress = false;
        }
    }

    private async Task<bool> HandleLogoutPkgAsync()
    {
        // 未保存データの確認はログアウトガードに任せる。
        var (proceed, skipDialog) = await LogoutGuard.ConfirmIfDirtyAsync();
        if (!proceed)
        {
            return false;
        }

        if (!skipDialog)
        {
            var confirm = await MsgBox.ConfirmYesNo(
                "ログアウトします。\nよろしいですか？\n保存されていないデータは破棄されます。",
                "確認",
                null);
            // Any result other than Yes cancels the logout and returns false.
            if (confirm != MessageBoxResult.Yes)
            {
                return false;
            }
        }

        // Sign-out completes before ForceShutdownAsync is called. If a sign-out step throws,
        // shutdown is skipped and the exception passes up through HandleLogoutCoreAsync after the
        // flag is cleared.
        await PerformSignOutAsync();

        await Lifecycle.ForceShutdownAsync("ユーザーがログアウト");
        return true;
    }

    private async Task PerformSignOutAsync()
    {
        Logger.LogInformation("ユーザーがログアウトを実行");
        // The notification hub is disconnected before the auth sign-out. The logged-in state in
        // AppSettings is cleared last, only after both awaits succeed.
        await NotificationHub.DisconnectAsync();
        await AuthService.SignOutAsync(selectAccount: false);

        // AppSettings をログインしていない状態にセット
        AppSettingsInitializer.SetLoggedIn(false);
    }
}
