/*
 * Has the same members as ILoadingService but is a separate type for modal loading.
 */
namespace Lanletro.Shared.Services.Modal;

public interface IModalLoadingController
{
    bool IsLoading { get; }
    string? Message { get; }
    void Show(string? message = null);
    void Hide();
    event Action? StateChanged;
}
