/*
 * Loads CodeMaster option lists for one import master field.
 */
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.CodeMaster;

namespace Lanletro.Shared.Services.Import;

public interface IKubunLoader
{
    Task<IReadOnlyList<CodeMasterOptionDto>> LoadAsync(ImportMasterField field);
}
