/*
 * Contract for a loading indicator: Show, with an optional message, Hide and StateChanged.
 */
namespace Lanletro.Shared.Services.Loading;

public interface ILoadingService
{
    bool IsLoading { get; }
    string? Message { get; }
    void Show(string? message = null);
    void Hide();
    event Action? StateChanged;
}
