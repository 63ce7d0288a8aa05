/*
 * Holds a code and name pair for one prefecture; both default to an empty string.
 */
namespace Lanletro.Shared.Services.PrefectureMaster;

public class PrefectureMasterDto
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
