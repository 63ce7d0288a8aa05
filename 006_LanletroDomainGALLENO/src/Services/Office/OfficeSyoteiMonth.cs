namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 月別所定労働情報。
/// </summary>
public class OfficeSyoteiMonth
{
    /// <summary>所定労働年月。</summary>
    public string 所定労働年月 { get; set; } = "";

    /// <summary>暦日数。</summary>
    public int 暦日数 { get; set; }

    /// <summary>月所定労働日数。</summary>
    public int 月所定労働日数 { get; set; }

    /// <summary>月所定労働時間。</summary>
    public int 月所定労働時間 { get; set; }

    /// <summary>複製。</summary>
    public OfficeSyoteiMonth Clone() => (OfficeSyoteiMonth)MemberwiseClone();
}
