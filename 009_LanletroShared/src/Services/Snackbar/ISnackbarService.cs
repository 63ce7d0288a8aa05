/*
 * Contract for snackbar messages that uses MudBlazor's Severity. Show takes an explicit severity
 * plus an optional icon, position and options. Success through Normal fix the severity and take no
 * position argument.
 */
using MudBlazor;
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Services.Snackbar;

public interface ISnackbarService
{
    void Show(string message, Severity severity, string? icon = null, string? position = null, NsSnackbarOptions? options = null);
    /// <summary>
    /// Same arguments as Show, but it returns an ISnackbarHandle so the caller can dismiss the
    /// message later.
    /// </summary>
    ISnackbarHandle ShowDismissible(string message, Severity severity, string? icon = null, string? position = null, NsSnackbarOptions? options = null);
    void Success(string message, string? icon = null, NsSnackbarOptions? options = null);
    void Error(string message, string? icon = null, NsSnackbarOptions? options = null);
    void Warning(string message, string? icon = null, NsSnackbarOptions? options = null);
    void Info(string message, string? icon = null, NsSnackbarOptions? options = null);
    void Normal(string message, string? icon = null, NsSnackbarOptions? options = null);

    /// <summary>
    /// Sets a positionClass string for the screen, and ClearScreenPosition resets it.
    /// </summary>
    void SetScreenPosition(string positionClass);
    void ClearScreenPosition();
}
