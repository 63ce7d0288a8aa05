/*
 * Contract for an office-creation signal: RequestCreate, a CreateRequested event and a
 * bool-returning TryConsume.
 */
namespace Lanletro.Shared.OfficeSelect;

public interface IOfficeCreateIntent
{
    event Action? CreateRequested;

    void RequestCreate();

    bool TryConsume();
}
