/*
 * Contract for import presets, scoped by master name: list them, save one (which returns an int),
 * and delete one by seq.
 */
using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Services.Import;

public interface IImportPresetService
{
    Task<ImportPresetListResponse> GetPresetsAsync(string masterName);
    Task<int> SavePresetAsync(string masterName, SaveImportPresetRequest request);
    Task DeletePresetAsync(string masterName, int seq);
}
