/*
 * Carries the inputs an office-detail check reads: whether the office is a corporation, which
 * social-insurance rounding options are shown, and code-to-name maps for tax, pension and labour
 * offices, all fixed at creation through init accessors.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 事務所詳細の検証コンテキスト。
/// </summary>
public sealed class OfficeDetailValidationContext
{
    /// <summary>法人かどうか。</summary>
    public bool IsHoujin { get; init; }

    /// <summary>社会保険情報を表示するかどうか。</summary>
    public bool ShowSyahoInfo { get; init; }

    /// <summary>健保の端数処理選択を表示するかどうか。</summary>
    public bool ShowRoundUpSenKenpo { get; init; }

    /// <summary>厚年の端数処理選択を表示するかどうか。</summary>
    public bool ShowRoundUpSenKonen { get; init; }

    /// <summary>税務署の正規化済みコード→名称マップ。</summary>
    public IReadOnlyDictionary<string, string> TaxMap { get; init; } = EmptyMap;

    /// <summary>年金事務所の正規化済みコード→名称マップ。</summary>
    public IReadOnlyDictionary<string, string> PensionMap { get; init; } = EmptyMap;

    /// <summary>労働基準監督署の正規化済みコード→名称マップ。</summary>
    public IReadOnlyDictionary<string, string> RosaiMap { get; init; } = EmptyMap;

    /// <summary>
    /// Unless a caller assigns a map, each map is this one shared empty dictionary, so lookups on
    /// an unset map find nothing instead of failing on null.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> EmptyMap = new Dictionary<string, string>();
}
