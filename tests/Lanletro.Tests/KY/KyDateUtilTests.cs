using Lanletro.Domain.KY;
using Xunit;

namespace Lanletro.Tests.KY;

public class KyDateUtilTests
{
    [Theory]
    [InlineData("202402", "99", "1", "2024-02-29")] // month end
    [InlineData("202402", "31", "1", "2024-02-29")] // the 31st clamped in February
    [InlineData("202401", "25", "2", "2024-02-25")] // next month
    [InlineData("202401", "25", "3", "2024-02-25")] // "3" reads the next month too, as "2" does
    [InlineData("202401", "25", "4", "2024-03-25")] // two months on
    [InlineData("202401", "２５", "1", "2024-01-25")] // full-width digits
    public void Cutoff_follows_close_day_and_pay_month(string payYm, string closeDay, string dispId, string expected)
        => Assert.Equal(DateTime.Parse(expected), KyDateUtil.GetCutoffDateFromPayYm(payYm, closeDay, dispId));

    [Fact]
    public void Start_is_the_day_after_the_previous_cutoff()
        => Assert.Equal(new DateTime(2024, 2, 26), KyDateUtil.GetStartDateFromPayYm("202403", "25", "1"));

    [Theory]
    [InlineData("10", "1", "0", "2024-01-10")]
    [InlineData("10", "2", "0", "2024-02-10")] // following month
    [InlineData("10", "3", "0", "2024-03-10")] // two months on; "0" leaves a Sunday as it is
    [InlineData("10", "4", "0", "2023-12-10")] // previous month
    [InlineData("99", "2", "0", "2024-02-29")] // month end
    [InlineData("31", "2", "0", "2024-02-29")] // clamped
    [InlineData("99", "4", "1", "2023-12-29")] // Sunday 31 Dec moved back to Friday
    [InlineData("99", "4", "2", "2024-01-01")] // Sunday 31 Dec moved on to Monday
    public void Pay_date_shifts_by_pay_month_and_holiday_rule(string payDate, string payMonthId, string holidayId, string expected)
        => Assert.Equal(DateTime.Parse(expected),
            KyDateUtil.GetPayDate(payDate, payMonthId, new DateTime(2024, 1, 31), holidayId));
}
