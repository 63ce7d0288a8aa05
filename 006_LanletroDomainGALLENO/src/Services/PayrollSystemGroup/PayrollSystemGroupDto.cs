using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;

public class PayrollSystemGroupDto
{
    public PayrollSystemGroupSeq 体系グループSEQ { get; set; }  // [原則PK] SEQ

    public string 体系グループコード { get; set; } = "";  // [ビジネスキー] コード

    public string 体系グループ名称 { get; set; } = "";  // [ビジネスキー] 名称

    public string 締日 { get; set; } = "";  // [ビジネスキー] 締日

    public string 支払日 { get; set; } = "";  // [ビジネスキー] 支払日

    public string 支払月区分 { get; set; } = "";  // [ビジネスキー] 支払月区分コード

    public string 支払休日区分 { get; set; } = "";  // [ビジネスキー] 支払日が休日の場合の区分コード

    public string 月度表示 { get; set; } = "";  // [ビジネスキー] 月度表示日区分コード

    /// <summary>
    /// A shallow copy is enough because every member is a string or a SEQ value object.
    /// </summary>
    public PayrollSystemGroupDto Clone() => (PayrollSystemGroupDto)MemberwiseClone();
}
