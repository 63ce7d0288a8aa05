/*
 * Exposes JsModulePath, a path string to a JavaScript module used for import.
 */
namespace Lanletro.Shared.Services.Import;

public interface IImportDndService
{
    string JsModulePath { get; }
}
