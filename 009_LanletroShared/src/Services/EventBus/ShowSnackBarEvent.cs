/*
 * Event that carries a snackbar message; the MudBlazor severity defaults to Normal and the options
 * default to null.
 */
using MudBlazor;
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Services.EventBus;

public record ShowSnackBarEvent(string Message, Severity Severity = Severity.Normal, NsSnackbarOptions? Options = null) :  IAppEvent;
