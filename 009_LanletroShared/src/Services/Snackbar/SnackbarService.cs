/*
 * Wraps MudBlazor's ISnackbar and adds a position rule. Each add writes a resolved CSS class into
 * the shared ISnackbar configuration before adding. A screen-level override stays in effect until
 * it is cleared. ShowDismissible returns a handle that removes its snackbar at most once. The
 * severity helpers all pass through Show without a position, so they use the override or the
 * default.
 */
using MudBlazor;
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Services.Snackbar;

public class SnackbarService : ISnackbarService
{
    /// <summary>
    /// Position class used when neither the call nor the current screen sets one.
    /// </summary>
    private const string DefaultPositionClass = "ns-snackbar-below-detail-page";
    private readonly ISnackbar _snackbar;

    /// <summary>
    /// Set per screen and read by AddCore on each add; null means fall back to the default.
    /// </summary>
    private string? _screenPositionOverride;

    public SnackbarService(ISnackbar snackbar)
    {
        _snackbar = snackbar;
    }

    public void SetScreenPosition(string positionClass)
    {
        _screenPositionOverride = positionClass;
        // A null argument stores null and applies the default, which has the same effect as
        // ClearScreenPosition.
        _snackbar.Configuration.PositionClass = positionClass ?? DefaultPositionClass;
    }

    public void ClearScreenPosition()
    {
        _screenPositionOverride = null;
        _snackbar.Configuration.PositionClass = DefaultPositionClass;
    }

    /// <summary>
    /// The Snackbar returned by AddCore is discarded, so this snackbar can only be closed by the
    /// user or by its timeout.
    /// </summary>
    public void Show(string message, Severity severity, string? icon = null, string? position = null, NsSnackbarOptions? options = null)
    {
        AddCore(message, severity, icon, position, options);
    }

    public ISnackbarHandle ShowDismissible(string message, Severity severity, string? icon = null, string? position = null, NsSnackbarOptions? options = null)
    {
        var snack = AddCore(message, severity, icon, position, options);
        // The snack may be null; Dismiss then does nothing.
        return new SnackbarHandle(_snackbar, snack);
    }

    private sealed class SnackbarHandle : ISnackbarHandle
    {
        private readonly ISnackbar _snackbar;
        private readonly MudBlazor.Snackbar? _snack;
        private bool _dismissed;

        public SnackbarHandle(ISnackbar snackbar, MudBlazor.Snackbar? snack)
        {
            _snackbar = snackbar;
            _snack = snack;
        }

        public void Dismiss()
        {
            // _dismissed makes repeated Dismiss calls no-ops after the first removal.
            if (_dismissed || _snack is null) return;
            _dismissed = true;
            _snackbar.Remove(_snack);
        }
    }

    /// <summary>
    /// 指定されたオプションを使ってスナックバーを追加し、生成された Snackbar インスタンスを返します。
    /// </summary>
    /// <param name="message">表示するメッセージ。</param>
    /// <param name="severity">スナックバーの重要度レベル。</param>
    /// <param name="icon">スナックバーに表示するアイコンのパス。</param>
    /// <param name="position">スナックバーの表示位置。</param>
    /// <param name="options">スナックバーの表示オプション。</param>
    /// <returns>追加されたスナックバー。</returns>
    private MudBlazor.Snackbar? AddCore(string message, Severity severity, string? icon, string? position, NsSnackbarOptions? options)
    {
        var opt = options ?? new NsSnackbarOptions();
        // Precedence goes: explicit position, then screen override, then default. With override
        // "x", passing null gives "x" and passing "y" gives "y". The configuration then stays at
        // "y" until the next add, set or clear.
        var resolvedPosition = position ?? _screenPositionOverride ?? DefaultPositionClass;
        _snackbar.Configuration.PositionClass = resolvedPosition;
        return _snackbar.Add(message, severity, o =>
        {
            o.ShowTransitionDuration = opt.ShowTransitionDuration;
            o.HideTransitionDuration = opt.HideTransitionDuration;
            o.VisibleStateDuration = opt.VisibleStateDuration;
            // The icon argument wins over options.Icon. If both are null, o.Icon keeps MudBlazor's
            // own value.
            if (icon is not null)
            {
                o.Icon = icon;
            }
            else if (opt.Icon is not null)
            {
                o.Icon = opt.Icon;
            }
            o.IconColor = opt.IconColor;
            o.IconSize = opt.IconSize;
            o.HideIcon = opt.HideIcon;
            o.SnackbarVariant = opt.SnackbarVariant;
            o.SnackbarTypeClass = opt.SnackbarTypeClass;
            o.MaximumOpacity = opt.MaximumOpacity;
            o.Action = opt.Action;
            o.ActionColor = opt.ActionColor;
            o.ActionVariant = opt.ActionVariant;
            o.ShowCloseIcon = opt.ShowCloseIcon;
            o.RequireInteraction = opt.RequireInteraction;
            o.CloseAfterNavigation = opt.CloseAfterNavigation;
            o.BackgroundBlurred = opt.BackgroundBlurred;
            o.DuplicatesBehavior = opt.DuplicatesBehavior;
            // OnClick and CloseButtonClickFunc are only assigned when set, so null options never
            // overwrite MudBlazor's values.
            if (opt.OnClick is not null)
            {
                o.OnClick = opt.OnClick;
            }

            if (opt.CloseButtonClickFunc is not null)
            {
                o.CloseButtonClickFunc = opt.CloseButtonClickFunc;
            }
        });
    }

    /// <summary>
    /// Each severity helper forwards to Show with no position, so the screen override or the
    /// default applies.
    /// </summary>
    public void Success(string message, string? icon = null, NsSnackbarOptions? options = null)
    {
        Show(message, Severity.Success, icon, options: options);
    }

    public void Error(string message, string? icon = null, NsSnackbarOptions? options = null)
    {
        Show(message, Severity.Error, icon, options: options);
    }

    public void Warning(string message, string? icon = null, NsSnackbarOptions? options = null)
    {
        Show(message, Severity.Warning, icon, options: options);
    }

    public void Info(string message, string? icon = null, NsSnackbarOptions? options = null)
    {
        Show(message, Severity.Info, icon, options: options);
    }

    public void Normal(string message, string? icon = null, NsSnackbarOptions? options = null)
    {
        Show(message, Severity.Normal, icon, options: options);
    }
}
