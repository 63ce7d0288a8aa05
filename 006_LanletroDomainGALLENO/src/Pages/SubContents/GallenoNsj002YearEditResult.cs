/*
 * Carries what the year-edit window returns on OK: the year save request, the year key, a deleted
 * flag, and optional start month, start day, daily minutes and base-month offset for building a
 * master row.
 */
using Lanletro.Domain.GALLENO.Services.Syotei;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// 年度編集別窓 OK 時の結果。<see cref="Year"/> は所定労働時間の保存要求、
/// <see cref="Master"/> は所定労働時間マスタ行作成用の値を持つ。
/// </summary>
public class GallenoYearEditResult
{
    public SaveSyoteiWorkRequest Year { get; set; } = default!;
    public string 所定労働年度 { get; set; } = "";
    public bool Deleted { get; set; }
    public GallenoYearMasterShortcut? Master { get; set; }
}

/// <summary>
/// 所定労働時間マスタ行作成に必要な値。
/// </summary>
public class GallenoYearMasterShortcut
{
    public int? StartMonth { get; set; }
    public int? StartDay { get; set; }
    public int? DailyMinutes { get; set; }
    /// <summary>開始日の基点月。</summary>
    public BaseMonthOffset? BaseOffset { get; set; }
}
