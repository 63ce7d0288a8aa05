using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Galleno;

/// <summary>
/// 事業の権限キー(ユーザーIDと事業Seqの組)
/// </summary>
public sealed record class GallenoAuthorityKey
{
    /// <summary>
    /// ユーザーID
    /// </summary>
    public UserId UserId { get; init; }

    /// <summary>
    /// 事業Seq
    /// </summary>
    public GallenoSeq GallenoSeq { get; init; }

    /// <summary>
    /// Keys are equal only when both user and business match.
    /// </summary>
    public GallenoAuthorityKey(UserId UserId, GallenoSeq GallenoSeq)
    {
        this.UserId = UserId;
        this.GallenoSeq = GallenoSeq;
    }

    /// <summary>
    /// Order matches the constructor, so var (userId, gallenoSeq) = key works.
    /// </summary>
    public void Deconstruct(out UserId UserId, out GallenoSeq GallenoSeq)
    {
        UserId = this.UserId;
        GallenoSeq = this.GallenoSeq;
    }
}
