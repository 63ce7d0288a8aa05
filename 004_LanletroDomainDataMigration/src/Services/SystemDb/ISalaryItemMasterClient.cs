/*
 * Declares one cancellable asynchronous call that loads the salary item master as a
 * SalaryItemMaster.
 */
using Lanletro.Domain.DataMigration.Services.Api.Dtos;

namespace Lanletro.Domain.DataMigration.Services.SystemDb;

/// <summary>
/// 給与項目マスタを取得する。
/// </summary>
public interface ISalaryItemMasterClient
{
    Task<SalaryItemMaster> LoadAsync(CancellationToken ct = default);
}
