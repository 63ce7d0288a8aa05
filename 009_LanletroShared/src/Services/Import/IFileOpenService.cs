/*
 * Contract for opening a file, which returns a nullable FileOpenResult.
 */
namespace Lanletro.Shared.Services.Import;

public interface IFileOpenService
{
    Task<FileOpenResult?> OpenAsync();
}
