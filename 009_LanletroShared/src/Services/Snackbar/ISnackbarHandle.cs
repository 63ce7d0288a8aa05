/*
 * Returned by ShowDismissible so that the caller can later call Dismiss on that snackbar.
 */
namespace Lanletro.Shared.Services.Snackbar;

public interface ISnackbarHandle
{
    void Dismiss();
}
