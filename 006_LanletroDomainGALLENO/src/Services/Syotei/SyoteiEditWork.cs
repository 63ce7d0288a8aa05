/*
 * Keeps an editable working copy of per-year settings (a year record plus month rows) with a
 * separate list of deletions not yet saved. Seed, AddOrReplace, MarkDeleted and Restore move
 * entries between the active and deleted lists and keep both in descending numeric-year order.
 * SnapshotBaseline records one signature string per active year and clears deletions, and the
 * dirty checks compare against those signatures. ToSaveRequests and the validation checks both
 * rely on month slots from SyoteiWorkCalc.BuildSlots.
 */
using Lanletro.Shared.Domain;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

public sealed class SyoteiEditWork : IAggregateRoot
{
    private readonly List<SyoteiWorkYearDetailDto> _years = new();
    private readonly List<SyoteiWorkYearDetailDto> _deleted = new();
    /// <summary>
    /// Signatures from the last snapshot, keyed by year key. A year absent here counts as new, so
    /// IsDirty reports it as changed.
    /// </summary>
    private Dictionary<string, string> _baselineSigs = new();

    public IReadOnlyList<SyoteiWorkYearDetailDto> Years => _years;
    public IReadOnlyList<SyoteiWorkYearDetailDto> Deleted => _deleted;

    public void Seed(IEnumerable<SyoteiWorkYearDetailDto> years)
    {
        _years.Clear();
        _deleted.Clear();
        // Stores the results of Clone rather than the passed instances.
        _years.AddRange(years.Select(d => d.Clone()));
        SortYears();
        SnapshotBaseline();
    }

    public HashSet<string> ActiveYearKeys() => _years.Select(d => d.Year.所定労働年度).ToHashSet();

    public int CountYearsOtherThan(int year) => _years.Count(d => d.Year.年度数値 != year);

    /// <summary>登録/更新した年度の設定を反映（既存は置換、削除済から復活）。</summary>
    public void AddOrReplace(SyoteiWorkYearDetailDto detail)
    {
        // Entries are matched by the string year key, while ordering uses the numeric year value.
        var i = _years.FindIndex(d => d.Year.所定労働年度 == detail.Year.所定労働年度);
        if (i >= 0) _years[i] = detail;
        else _years.Add(detail);
        // The year leaves the deleted list so that DisplayRows does not show it twice.
        _deleted.RemoveAll(d => d.Year.所定労働年度 == detail.Year.所定労働年度);
        SortYears();
    }

    public bool MarkDeleted(string year)
    {
        var i = _years.FindIndex(d => d.Year.所定労働年度 == year);
        // Returns false when the year is not active, leaving both lists untouched.
        if (i < 0) return false;
        var item = _years[i];
        _years.RemoveAt(i);
        _deleted.Add(item);
        SortDeleted();
        return true;
    }

    public void Restore(SyoteiWorkYearDetailDto detail)
    {
        _deleted.RemoveAll(d => d.Year.所定労働年度 == detail.Year.所定労働年度);
        _years.Add(detail);
        SortYears();
    }

    /// <summary>画面表示用（年度降順）。Item2 = 削除済（未保存の削除）。</summary>
    public IEnumerable<(SyoteiWorkYearDetailDto d, bool isDeleted)> DisplayRows() =>
        _years.Select(d => (d, false))
              .Concat(_deleted.Select(d => (d, true)))
              .OrderByDescending(x => x.d.Year.年度数値);

    public void SnapshotBaseline()
    {
        // ToDictionary throws if two active entries share a year key.
        _baselineSigs = _years.ToDictionary(d => d.Year.所定労働年度, YearSig);
        // After a snapshot, pending deletions count as committed.
        _deleted.Clear();
    }

    public bool WasLoaded(string year) => _baselineSigs.ContainsKey(year);
    /// <summary>
    /// A year that was added and then deleted is not in the baseline, so its deletion is not
    /// counted as a change.
    /// </summary>
    public bool HasUnsavedChanges => _deleted.Any(d => WasLoaded(d.Year.所定労働年度)) || _years.Any(IsDirty);

    public bool IsDirty(SyoteiWorkYearDetailDto detail)
        => !_baselineSigs.TryGetValue(detail.Year.所定労働年度, out var sig) || sig != YearSig(detail);

    /// <summary>一括保存用リクエストを組み立てる。</summary>
    public IReadOnlyList<SaveSyoteiWorkRequest> ToSaveRequests(int startMonth, int startDay, BaseMonthOffset baseOffset, bool newYear = true)
        => _years.Select(d => new SaveSyoteiWorkRequest
        {
            新規年度 = newYear,
            所定労働年度 = d.Year.所定労働年度,
            所定労働最終設定区分 = d.Year.所定労働最終設定区分,
            年平均所定労働日数 = d.Year.年平均所定労働日数,
            年平均所定労働時間 = d.Year.年平均所定労働時間,
            年平均自動計算有無 = d.Year.年平均自動計算有無,
            年平均端数処理区分 = d.Year.年平均端数処理区分,
            年平均小数桁数 = d.Year.年平均小数桁数,
            年間休日数 = d.Year.年間休日数,
            Months = RebuildMonths(d, startMonth, startDay, baseOffset)
        }).ToList();

    /// <summary>
    /// Rebuilds a detail from a save request and clones each month. 新規年度 has no place in the detail
    /// and is dropped.
    /// </summary>
    public static SyoteiWorkYearDetailDto DetailFromRequest(SaveSyoteiWorkRequest r) => new()
    {
        Year = new SyoteiWorkYearDto
        {
            所定労働年度 = r.所定労働年度,
            所定労働最終設定区分 = r.所定労働最終設定区分,
            年平均所定労働日数 = r.年平均所定労働日数,
            年平均所定労働時間 = r.年平均所定労働時間,
            年平均自動計算有無 = r.年平均自動計算有無,
            年平均端数処理区分 = r.年平均端数処理区分,
            年平均小数桁数 = r.年平均小数桁数,
            年間休日数 = r.年間休日数
        },
        Months = r.Months.Select(m => m.Clone()).ToList()
    };

    /// <summary>所定労働日数が暦日数を超える月がある年度か（登録時の検証用）。</summary>
    public static bool HasYearError(SyoteiWorkYearDetailDto detail, int startMonth, int startDay, BaseMonthOffset baseOffset)
    {
        // Only month rows that match a slot are checked. Missing rows pass, as do rows with no
        // slot.
        foreach (var s in SyoteiWorkCalc.BuildSlots(detail.Year.年度数値, startMonth, startDay, baseOffset))
        {
            var m = detail.Months.FirstOrDefault(mm => mm.所定労働年月 == s.所定労働年月);
            if (m is not null && m.月所定労働日数 > s.暦日数) return true;
        }
        return false;
    }

    /// <summary>所定労働日数が暦日数を超える月があるか（一括保存時の警告用）。</summary>
    public bool HasValidationError(int startMonth, int startDay, BaseMonthOffset baseOffset)
        => _years.Any(d => HasYearError(d, startMonth, startDay, baseOffset));

    private static List<SyoteiWorkMonthDto> RebuildMonths(SyoteiWorkYearDetailDto d, int startMonth, int startDay, BaseMonthOffset baseOffset)
    {
        // If two rows share a month key, the first row is kept.
        var byMonth = d.Months.GroupBy(m => m.所定労働年月).ToDictionary(g => g.Key, g => g.First());
        return SyoteiWorkCalc.BuildSlots(d.Year.年度数値, startMonth, startDay, baseOffset).Select(s =>
        {
            // A slot with no row gets 0 days and 0 time. Rows outside the slots are dropped, so
            // the result has exactly one row per slot.
            byMonth.TryGetValue(s.所定労働年月, out var m);
            return new SyoteiWorkMonthDto
            {
                所定労働年月 = s.所定労働年月,
                暦日数 = s.暦日数,
                月所定労働日数 = m?.月所定労働日数 ?? 0,
                月所定労働時間 = m?.月所定労働時間 ?? 0
            };
        }).ToList();
    }

    /// <summary>未保存判定用シグネチャ。</summary>
    private static string YearSig(SyoteiWorkYearDetailDto d)
    {
        var y = d.Year;
        // All-zero rows are skipped, so a zero row and a missing row give the same signature. This
        // matches RebuildMonths, which fills empty slots with zeros.
        var m = string.Join(",", d.Months
            .Where(x => x.月所定労働日数 != 0 || x.月所定労働時間 != 0)
            .OrderBy(x => x.所定労働年月, StringComparer.Ordinal)
            .Select(x => $"{x.所定労働年月}:{x.月所定労働日数}:{x.月所定労働時間}"));
        // 年平均自動計算有無 is not part of the signature, so changing only that flag does not make a year
        // dirty.
        return string.Join("|", y.所定労働年度, y.所定労働最終設定区分, Num(y.年平均所定労働日数), y.年平均所定労働時間, y.年平均端数処理区分, y.年平均小数桁数, y.年間休日数, m);
    }

    /// <summary>
    /// Drops trailing zeros, so 1.50 and 1.5 both give "1.5".
    /// </summary>
    private static string Num(decimal value) => value.ToString("0.############################", System.Globalization.CultureInfo.InvariantCulture);

    private void SortYears()
    {
        // OrderByDescending is stable, so entries with equal years keep their order. Rewriting in
        // place keeps the same list instance behind Years.
        var sorted = _years.OrderByDescending(d => d.Year.年度数値).ToList();
        _years.Clear();
        _years.AddRange(sorted);
    }

    /// <summary>
    /// Uses the same descending numeric-year order as SortYears.
    /// </summary>
    private void SortDeleted() => _deleted.Sort((a, b) => b.Year.年度数値.CompareTo(a.Year.年度数値));
}
