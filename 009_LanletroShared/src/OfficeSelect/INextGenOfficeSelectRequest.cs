/*
 * Contract for an office selection request. Handler is a settable nullable delegate with the same
 * result type as RequestAsync, and there is a separate close signal.
 */
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;

namespace Lanletro.Shared.OfficeSelect;

public interface INextGenOfficeSelectRequest
{
    Func<Task<GallenoDto?>>? Handler { get; set; }

    Task<GallenoDto?> RequestAsync(OfficeSelectSource source);

    void RequestCloseActive();

    event Action? CloseActiveRequested;
}
