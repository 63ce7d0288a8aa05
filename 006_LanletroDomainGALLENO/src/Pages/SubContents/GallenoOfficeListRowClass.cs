using Lanletro.Shared.OfficeSelect;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// 사무소 목록 행의 CSS 클래스 산출기.
/// 만료 여부 클래스에 일괄 편집 모드 상태(오류/편집) 클래스를 덧붙인다.
/// </summary>
public static class GallenoOfficeListRowClass
{
    // ── 일괄 편집 모드 식별 클래스 ──

    /// <summary>편집 중(서버 원본 대비 변경됨) 행.</summary>
    public const string BulkDirty = "nsj-bulk-dirty";

    /// <summary>저장 오류가 난 행(편집 표시보다 우선).</summary>
    public const string BulkError = "nsj-bulk-error";

    /// <summary>
    /// OfficeExpiry.RowClassFor 결과에 일괄 편집 모드 상태를 정규식 없이 합친다.
    /// 우선순위: 오류 > 편집(dirty). 모드 OFF(bulkEdit false)면 기존 expired 결과만 그대로 반환.
    /// </summary>
    public static string For(bool expired, bool bulkEdit, bool hasError, bool dirty)
    {
        var cls = OfficeExpiry.RowClassFor(expired);
        // Outside bulk edit, the error and dirty flags are ignored.
        if (!bulkEdit)
        {
            return cls;
        }
        // Checked before dirty, so a changed row that failed to save gets only the error class.
        if (hasError)
        {
            return Join(cls, BulkError);
        }
        if (dirty)
        {
            return Join(cls, BulkDirty);
        }
        return cls;
    }

    /// <summary>
    /// Skips the separator when either side is empty, so a non-expired row yields "nsj-bulk-error"
    /// rather than one with a stray leading space.
    /// </summary>
    private static string Join(string a, string b) =>
        string.IsNullOrEmpty(a) ? b : (string.IsNullOrEmpty(b) ? a : $"{a} {b}");
}
