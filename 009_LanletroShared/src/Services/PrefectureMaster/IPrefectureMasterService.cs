/*
 * Returns every prefecture master entry as a read-only list.
 */
namespace Lanletro.Shared.Services.PrefectureMaster;

public interface IPrefectureMasterService
{
    Task<IReadOnlyList<PrefectureMasterDto>> GetAllAsync();
}
