using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Galleno;

/// <summary>
/// 顧客 DB の事業所一覧 API。
/// </summary>
public interface ICustomerDbGallenoClient
{
    /// <summary>利用者に権限のある事業所。</summary>
    Task<IReadOnlyList<GallenoDto>> GetPermittedGallenoAsync(UserId userId, CancellationToken ct = default);

    /// <summary>全事業所（コード順）。</summary>
    Task<IReadOnlyList<GallenoDto>> GetAllGallenoAsync(CancellationToken ct = default);
}
