/*
 * Resets an office's 健保組合SEQ and 基金_団体SEQ to unset when the caller-supplied candidate code lists
 * do not contain them. ResolveSelection does the string check with ordinal matching, and
 * ApplySyaho runs it on each field that is set, changes the OfficeSyaho in place and reports
 * whether anything was reset.
 */
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// 候補リストに無い SEQ を空（0）に落とす正規化ルール。
/// 事業所の <c>健保組合SEQ</c>／<c>基金＿団体SEQ</c> が候補に含まれない値を持つ場合、
/// 未設定に戻す（<see cref="ApplySyaho"/>）。
/// </summary>
public static class CandidateSeqCanonicalizer
{
    /// <summary>
    /// 値が候補に含まれるかを見て、含まなければ空文字を返す（= 対象を 0 に落とす）。一致すれば同じ値を返す。
    /// 候補が null または空のときは弾かず読めた値を維持する。
    /// </summary>
    public static string ResolveSelection(string? seqText, IEnumerable<string>? candidates)
    {
        // A null or empty value counts as already unset, so it maps to empty whatever the
        // candidates are.
        if (string.IsNullOrEmpty(seqText)) return "";
        if (candidates is null) return seqText;
        // Records whether the sequence yielded at least one item, because an empty list accepts
        // every value: "7" with [] returns "7", while "7" with ["1","2"] returns "".
        var any = false;
        foreach (var c in candidates)
        {
            any = true;
            if (string.Equals(c, seqText, global::System.StringComparison.Ordinal))
                return seqText;
        }
        return any ? "" : seqText;
    }

    /// <summary>
    /// 事業所の <c>健保組合SEQ</c>／<c>基金＿団体SEQ</c> のうち候補リストにないものを未設定へ落とす。
    /// 1 つでも落とした場合は <c>true</c> を返す。
    /// </summary>
    public static bool ApplySyaho(
        OfficeSyaho? syaho,
        IEnumerable<string>? kenpoUnionCodes,
        IEnumerable<string>? kikinOrgCodes)
    {
        // Null is rejected even though the parameter type is nullable.
        global::System.ArgumentNullException.ThrowIfNull(syaho);
        var any = false;

        // 健保組合SEQ
        if (!syaho.健保組合SEQ.IsUnset())
        {
            // The value's ToString form is compared ordinally, so the candidate strings must use
            // the same formatting.
            var kenpoResolved = ResolveSelection(syaho.健保組合SEQ.ToString(), kenpoUnionCodes);
            if (kenpoResolved.Length == 0)
            {
                // Only a reset sets the flag; a value that is kept or already unset leaves the
                // result false.
                syaho.健保組合SEQ = KenpoUnionSeq.Unset;
                any = true;
            }
        }

        // 基金＿団体SEQ
        if (!syaho.基金_団体SEQ.IsUnset())
        {
            var kikinResolved = ResolveSelection(syaho.基金_団体SEQ.ToString(), kikinOrgCodes);
            if (kikinResolved.Length == 0)
            {
                syaho.基金_団体SEQ = KikinOrgSeq.Unset;
                any = true;
            }
        }

        return any;
    }
}
