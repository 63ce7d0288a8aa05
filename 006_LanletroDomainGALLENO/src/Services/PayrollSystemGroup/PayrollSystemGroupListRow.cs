/*
 * Holds the grid row copied from a DTO field by field by FromDto, and the office and closing-day
 * pair that GetClosingDaysAsync returns.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.PayrollSystemGroup
{
    /// <summary>一覧行</summary>
    public sealed class PayrollSystemGroupListRow
    {
        public PayrollSystemGroupSeq 体系グループSEQ { get; set; }
        public string 体系グループコード { get; set; } = "";
        public string 体系グループ名称 { get; set; } = "";
        public string 締日 { get; set; } = "";
        public string 支払日 { get; set; } = "";
        public string 支払月区分 { get; set; } = "";
        public string 支払休日区分 { get; set; } = "";
        public string 月度表示 { get; set; } = "";
        public static PayrollSystemGroupListRow FromDto(PayrollSystemGroupDto d) => new()
        {
            体系グループSEQ = d.体系グループSEQ,
            体系グループコード = d.体系グループコード,
            体系グループ名称 = d.体系グループ名称,
            締日 = d.締日,
            支払日 = d.支払日,
            支払月区分 = d.支払月区分,
            支払休日区分 = d.支払休日区分,
            月度表示 = d.月度表示,
        };
        /// <summary>
        /// MemberwiseClone copies each property value into a new row. The fields are strings, so
        /// setting them on the copy leaves the original unchanged.
        /// </summary>
        public PayrollSystemGroupListRow Clone() => (PayrollSystemGroupListRow)MemberwiseClone();
    }

    public class OfficeClosingDay
    {
        public GallenoSeq 事業所SEQ { get; set; }

        public string 締日 { get; set; } = "";
    }
}
