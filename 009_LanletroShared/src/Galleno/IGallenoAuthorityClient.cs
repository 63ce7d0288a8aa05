/*
 * Contract for user-to-Galleno permission data: lookups in both directions, a lookup for the
 * signed-in user, a batched add and remove of key pairs, and bulk grant or revoke for a list of
 * users, all cancellable.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Galleno;

/// <summary>
/// 事業所権限 API（利用者 × 事業所）。
/// </summary>
public interface IGallenoAuthorityClient
{
    /// <summary>
    /// Seqs of the Galleno entries the given user holds rights to.
    /// </summary>
    Task<IReadOnlyList<GallenoSeq>> GetGrantedGallenoSeqsByUserAsync(UserId userId, CancellationToken ct = default);

    /// <summary>サインイン中の利用者に権限のある事業所。</summary>
    Task<IReadOnlyList<GallenoSeq>> GetMyGrantedGallenoSeqsAsync(CancellationToken ct = default);

    Task<IReadOnlyList<UserId>> GetGrantedUserIdsByGallenoAsync(GallenoSeq gallenoSeq, CancellationToken ct = default);

    /// <summary>権限の追加と削除をまとめて反映する。</summary>
    Task ApplyAsync(IReadOnlyList<GallenoAuthorityKey> adds, IReadOnlyList<GallenoAuthorityKey> removes, CancellationToken ct = default);

    /// <summary>全事業所の権限を付与し、反映件数を返す。</summary>
    Task<int> GrantAllOfficesAsync(IReadOnlyList<UserId> userIds, CancellationToken ct = default);

    /// <summary>全事業所の権限を外し、反映件数を返す。</summary>
    Task<int> RevokeAllOfficesAsync(IReadOnlyList<UserId> userIds, CancellationToken ct = default);
}
