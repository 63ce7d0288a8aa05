/*
 * Single async call returning the Galleno list as GallenoDto items.
 */
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Galleno;

/// <summary>
/// 事業所一覧の取得元（ホストが実装する）。
/// </summary>
public interface IGallenoListProvider
{
    Task<IReadOnlyList<GallenoDto>> GetGallenoListAsync();
}
