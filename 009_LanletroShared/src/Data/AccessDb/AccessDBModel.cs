/*
 * Carries the Access file name that the controller passes to AccessDBAdoHelper.Open.
 */
namespace Lanletro.Shared.Data.AccessDb;

public class AccessDBModel
{
	public string DbName { get; set; } = string.Empty;
}
