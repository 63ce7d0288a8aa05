using Lanletro.Shared.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lanletro.Shared.Context;

public class CurrentGallenoService : ICurrentGallenoService, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Starts as a placeholder built from default values, so CurrentGalleno is never null before the
    /// first ChangeCurrentGalleno call.
    /// </summary>
    private GallenoDto _currentGalleno { get; set; } = new GallenoDto(default(ValueObjects.GallenoSeq), default(ValueObjects.GallenoCode), "", "", false);

    public GallenoDto CurrentGalleno
    {
        get => _currentGalleno;
        set
        {
            if (_currentGalleno == value)
            {
                return;
            }

            _currentGalleno = value;
            // Raised inside the setter, so the reported name is always CurrentGalleno, even when the
            // change comes through ChangeCurrentGalleno.
            OnPropertyChanged();
        }
    }

    public void ChangeCurrentGalleno(GallenoDto currentGalleno)
    {
        CurrentGalleno = currentGalleno;
    }

    protected void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
