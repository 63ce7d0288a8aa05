/*
 * Tracks one loading state and its message. Show and Hide each set both and raise StateChanged.
 * Calls are not counted, so a single Hide ends loading after any number of Shows.
 */
namespace Lanletro.Shared.Services.Loading;

/// <summary>
/// <see cref="ILoadingService"/> の実装。Show / Hide のたびに StateChanged を発火する。
/// </summary>
public class LoadingService : ILoadingService
{
    public bool IsLoading { get; private set; }

    public string? Message { get; private set; }

    public event Action? StateChanged;

    public void Show(string? message = null)
    {
        IsLoading = true;
        Message = message;
        StateChanged?.Invoke();
    }

    public void Hide()
    {
        IsLoading = false;
        Message = null;
        StateChanged?.Invoke();
    }
}
