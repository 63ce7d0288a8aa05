/*
 * Holds one flag and raises Changed only when a set actually flips it, so repeated sets send no
 * extra notifications.
 */
namespace Lanletro.Shared.Help;

/// <inheritdoc />
public sealed class HelpAuthoringMode : IHelpAuthoringMode
{
    private bool _isEnabled;

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (_isEnabled == value) return;
            _isEnabled = value;
            Changed?.Invoke();
        }
    }

    public event Action? Changed;
}
