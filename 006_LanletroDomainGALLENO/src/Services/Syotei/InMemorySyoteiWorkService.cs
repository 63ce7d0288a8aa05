/*
 * Keeps 所定労働 year records in a list that lives only as long as the instance, keyed by SyoteiSeq
 * plus the 所定労働年度 string, and seeds it in the constructor with two records for SyoteiSeq 1 and one
 * for SyoteiSeq 2. Reads filter by SyoteiSeq, order by 年度数値 descending and return deep copies, so
 * callers never hold a reference into the store. SaveAsync builds a fresh record from the request
 * and either replaces or appends it, and DeleteYearAsync removes matching records.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>
/// 所定労働 仮サービス（メモリ上のデータストア）。2025 年度の月度設定と 2024 年度の年平均値設定を、
/// 計算ロジックで得た値で初期化する。
/// </summary>
public class InMemorySyoteiWorkService : ISyoteiWorkService
{
    /// <summary>所定労働SEQ + 年度（"yyyy"）をキーとするデータストア。</summary>
    private readonly List<(SyoteiSeq SyoteiSeq, SyoteiWorkYearDetailDto Detail)> _store = new();

    /// <summary>
    /// SyoteiSeq 1 gets a monthly-set 2025 and a yearly-set 2024, so GetLatestAsync on it returns
    /// 2025; the 2024 average of 10080 equals 480 minutes × 21 days.
    /// </summary>
    public InMemorySyoteiWorkService()
    {
        _store.Add((SyoteiSeq.Existing(1), BuildMonthly("2025", month: 4, day: 1, dailyMinutes: 480, days: 21)));
        _store.Add((SyoteiSeq.Existing(1), BuildYearly("2024", avgDays: 21m, avgMinutes: 10080)));
        _store.Add((SyoteiSeq.Existing(2), BuildMonthly("2025", month: 4, day: 1, dailyMinutes: 360, days: 20)));
    }

    /// <summary>
    /// Each record is cloned before sorting, so callers may edit the results freely; for SyoteiSeq
    /// 1 this yields [2025, 2024], and an unknown seq yields an empty list.
    /// </summary>
    public Task<IReadOnlyList<SyoteiWorkYearDetailDto>> GetAllAsync(GallenoSeq gallenoSeq, SyoteiSeq syoteiSeq)
        => Task.FromResult<IReadOnlyList<SyoteiWorkYearDetailDto>>(_store
            .Where(x => x.SyoteiSeq == syoteiSeq)
            .Select(x => Clone(x.Detail))
            .OrderByDescending(d => d.Year.年度数値)
            .ToList());

    /// <summary>
    /// The nullable cast lets FirstOrDefault return null when the seq has no year; on equal 年度数値
    /// the earlier stored record wins because OrderByDescending is stable.
    /// </summary>
    public Task<SyoteiWorkYearDetailDto?> GetLatestAsync(GallenoSeq gallenoSeq, SyoteiSeq syoteiSeq)
        => Task.FromResult(_store
            .Where(x => x.SyoteiSeq == syoteiSeq)
            .OrderByDescending(x => x.Detail.Year.年度数値)
            .Select(x => (SyoteiWorkYearDetailDto?)Clone(x.Detail))
            .FirstOrDefault());

    public Task SaveAsync(GallenoSeq gallenoSeq, SyoteiSeq syoteiSeq, SaveSyoteiWorkRequest request)
    {
        // A record is matched on SyoteiSeq plus the exact 所定労働年度 string, so "2025" and "02025"
        // count as different years even though both give 年度数値 2025.
        var index = _store.FindIndex(x => x.SyoteiSeq == syoteiSeq && x.Detail.Year.所定労働年度 == request.所定労働年度);
        // Only a save flagged as a new year rejects an existing key; a save not flagged as new,
        // for a year that is absent, is appended rather than rejected.
        if (request.新規年度 && index >= 0)
        {
            throw new SyoteiWorkYearDuplicateException();
        }

        // Months are cloned so that later changes to the request's list do not reach the stored
        // record.
        var dto = new SyoteiWorkYearDetailDto
        {
            Year = new SyoteiWorkYearDto
            {
                所定労働年度 = request.所定労働年度,
                所定労働最終設定区分 = request.所定労働最終設定区分,
                年平均所定労働日数 = request.年平均所定労働日数,
                年平均所定労働時間 = request.年平均所定労働時間,
                年平均自動計算有無 = request.年平均自動計算有無,
                年平均端数処理区分 = request.年平均端数処理区分,
                年平均小数桁数 = request.年平均小数桁数,
                年間休日数 = request.年間休日数,
            },
            Months = request.Months.Select(CloneMonth).ToList()
        };

        // Replacing in place keeps the record's position in the list, which decides order only
        // between records with equal 年度数値.
        if (index >= 0)
        {
            _store[index] = (syoteiSeq, dto);
        }
        else
        {
            _store.Add((syoteiSeq, dto));
        }

        return Task.CompletedTask;
    }

    public Task DeleteYearAsync(GallenoSeq gallenoSeq, SyoteiSeq syoteiSeq, string 所定労働年度)
    {
        // Removes every match and does nothing when the year is absent.
        _store.RemoveAll(x => x.SyoteiSeq == syoteiSeq && x.Detail.Year.所定労働年度 == 所定労働年度);
        return Task.CompletedTask;
    }

    private static SyoteiWorkYearDetailDto BuildMonthly(string year, int month, int day, int dailyMinutes, int days)
    {
        // Every slot gets the same day count and the same MonthMinutes(dailyMinutes, days) value,
        // so the year average is taken over identical months.
        var months = SyoteiWorkCalc.BuildSlots(int.Parse(year), month, day, BaseMonthOffset.当月)
            .Select(s => new SyoteiWorkMonthDto
            {
                所定労働年月 = s.所定労働年月,
                暦日数 = s.暦日数,
                月所定労働日数 = days,
                月所定労働時間 = SyoteiWorkCalc.MonthMinutes(dailyMinutes, days),
            })
            .ToList();
        // Rounded with roundId "1" and zero decimal places, the same values stored below as
        // 年平均端数処理区分 and 年平均小数桁数; avgMinutes is then narrowed to int.
        var (avgDays, avgMinutes) = SyoteiWorkCalc.CalcYearAverage(
            months.Select(m => m.月所定労働日数).ToList(),
            months.Select(m => m.月所定労働時間).ToList(),
            roundId: "1", decLen: 0);
        return new SyoteiWorkYearDetailDto
        {
            Year = new SyoteiWorkYearDto
            {
                所定労働年度 = year,
                所定労働最終設定区分 = "2",  // 月度
                年平均所定労働日数 = avgDays,
                年平均所定労働時間 = (int)avgMinutes,
                年平均自動計算有無 = "1",
                年平均端数処理区分 = "1",
                年平均小数桁数 = 0,
            },
            Months = months,
        };
    }

    /// <summary>
    /// Records set by year average alone carry an empty month list and store 年平均自動計算有無 as "0".
    /// </summary>
    private static SyoteiWorkYearDetailDto BuildYearly(string year, decimal avgDays, int avgMinutes)
        => new()
        {
            Year = new SyoteiWorkYearDto
            {
                所定労働年度 = year,
                所定労働最終設定区分 = "1",  // 年平均値
                年平均所定労働日数 = avgDays,
                年平均所定労働時間 = avgMinutes,
                年平均自動計算有無 = "0",
                年平均端数処理区分 = "1",
                年平均小数桁数 = 0,
            },
            Months = new List<SyoteiWorkMonthDto>(),
        };

    /// <summary>
    /// Deep copy of the year and of each month, used by both read methods so that the stored DTOs
    /// are never handed out.
    /// </summary>
    private static SyoteiWorkYearDetailDto Clone(SyoteiWorkYearDetailDto src) => new()
    {
        Year = new SyoteiWorkYearDto
        {
            所定労働年度 = src.Year.所定労働年度,
            所定労働最終設定区分 = src.Year.所定労働最終設定区分,
            年平均所定労働日数 = src.Year.年平均所定労働日数,
            年平均所定労働時間 = src.Year.年平均所定労働時間,
            年平均自動計算有無 = src.Year.年平均自動計算有無,
            年平均端数処理区分 = src.Year.年平均端数処理区分,
            年平均小数桁数 = src.Year.年平均小数桁数,
            年間休日数 = src.Year.年間休日数,
        },
        Months = src.Months.Select(CloneMonth).ToList()
    };

    private static SyoteiWorkMonthDto CloneMonth(SyoteiWorkMonthDto m) => new()
    {
        所定労働年月 = m.所定労働年月,
        暦日数 = m.暦日数,
        月所定労働日数 = m.月所定労働日数,
        月所定労働時間 = m.月所定労働時間,
    };
}
