/*
 * Generic keyword search for offices that returns the caller's DTO type.
 */
namespace Lanletro.Shared.Services.OfficeSearch;

public interface IOfficeSearchService<TDto>
{
    Task<IReadOnlyList<TDto>> SearchAsync(string keyword, string mode = "any");
}
