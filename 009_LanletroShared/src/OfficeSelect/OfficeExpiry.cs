/*
 * Decides how contract-expired offices appear in the office selection list: a CSS class for
 * highlighting, plus a three-way filter. Exclude keeps only rows that are not expired, and Only
 * keeps only expired rows. Any other filter value, including undefined enum values, keeps every
 * row. IsVisible adds one exception on top of Matches, so the currently selected office stays
 * listed whatever the filter.
 */
namespace Lanletro.Shared.OfficeSelect;

/// <summary>
/// 事業所選択ウインドウの契約満期の行表示と絞込みを行う。（NSJ100）
///
/// 本クラスは契約満期の行の強調色と、コンボ選択（含めない／含める／のみ）による絞込みを担う。
/// </summary>
public static class OfficeExpiry
{
    /// <summary>
    /// 満期行の強調色クラス。
    /// </summary>
    public const string RowClass = "ns-office-expired";

    /// <summary>絞込み列の表示名。</summary>
    public const string FilterLabel = "契約満期";

    /// <summary>"0"：含めない。</summary>
    public const string ExcludeLabel = "含めない";

    /// <summary>"1"：含める。</summary>
    public const string IncludeLabel = "含める";

    /// <summary>"2"：満期分のみ。</summary>
    public const string OnlyLabel = "のみ";

    /// <summary>
    /// These two constants form a pair, the help key and its page identifier, for the expiry filter
    /// column.
    /// </summary>
    public const string HelpKey = "一覧_契約満期";
    public const string HelpPage = "NSJ100";

    /// <summary>行が満期なら <see cref="RowClass"/>、そうでなければ空。</summary>
    public static string RowClassFor(bool expired)
        => expired ? RowClass : "";

    /// <summary>コンボの選択に対して行が残るか。</summary>
    public static bool Matches(OfficeExpiryFilter filter, bool expired)
        => filter switch
        {
            // 含めない → 満期でないもの
            OfficeExpiryFilter.Exclude => !expired,
            // のみ → 満期のもの
            OfficeExpiryFilter.Only => expired,
            // 含める → 常に残る
            _ => true
        };

    /// <summary>
    /// 行表示に限り、現在選択中の事業所はコンボの絞込みから外して残す。
    /// </summary>
    public static bool IsVisible(OfficeExpiryFilter filter, bool expired, bool isCurrentSelection)
        => isCurrentSelection || Matches(filter, expired);
}
