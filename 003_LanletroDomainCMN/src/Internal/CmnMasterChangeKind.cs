/*
 * Tells whether a master change event came from a save or a delete.
 */
namespace Lanletro.Domain.CMN.Internal;

/// <summary>マスタ変更通知の種類。</summary>
public enum CmnMasterChangeKind
{
    Saved = 0,
    Deleted = 1,
}
