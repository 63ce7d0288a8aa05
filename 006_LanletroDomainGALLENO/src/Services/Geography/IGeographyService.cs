/*
 * Searches local government bodies by keyword, with the match mode defaulting to "any". It looks
 * up names by code one at a time or in a batch, and a name may be null.
 */
namespace Lanletro.Domain.GALLENO.Services.Geography;

public interface IGeographyService
{
    Task<IReadOnlyList<GeographyOptionDto>> SearchAsync(
        string keyword,
        string mode = "any");

    Task<string?> GetNameAsync(string 団体コード);

    Task<IReadOnlyDictionary<string, string?>> GetNamesAsync(
        IEnumerable<string> 団体コード群);
}
