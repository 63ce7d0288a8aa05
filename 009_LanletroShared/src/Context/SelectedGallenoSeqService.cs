/*
 * Holds one selected seq together with its name and code, and raises a change event for each of
 * the three properties whose value actually changed; all three are assigned before any event
 * fires, so a handler reading another property already sees the new state.
 */
using System.ComponentModel;

namespace Lanletro.Shared.Context;

public class SelectedGallenoSeqService : ISelectedGallenoSeqService, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public int? SelectedGallenoSeq { get; private set; }
    public string? SelectedGallenoName { get; private set; }
    public string? SelectedGallenoCode { get; private set; }

    public void SetSelectedGallenoSeq(int? seq, string? name = null, string? code = null)
    {
        // A null seq forces name and code to null, so clearing the selection never leaves a stale
        // name or code.
        var normalizedName = seq.HasValue ? name : null;
        var normalizedCode = seq.HasValue ? code : null;
        // Changes are compared before assignment; comparing afterwards would always find no
        // change.
        var seqChanged = SelectedGallenoSeq != seq;
        var nameChanged = !string.Equals(SelectedGallenoName, normalizedName, StringComparison.Ordinal);
        var codeChanged = !string.Equals(SelectedGallenoCode, normalizedCode, StringComparison.Ordinal);

        SelectedGallenoSeq = seq;
        SelectedGallenoName = normalizedName;
        SelectedGallenoCode = normalizedCode;

        if (seqChanged)
        {
            OnPropertyChanged(nameof(SelectedGallenoSeq));
        }

        if (nameChanged)
        {
            OnPropertyChanged(nameof(SelectedGallenoName));
        }

        if (codeChanged)
        {
            OnPropertyChanged(nameof(SelectedGallenoCode));
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
