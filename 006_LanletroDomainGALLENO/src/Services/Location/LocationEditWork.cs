/*
 * Mutable edit model for one location (事業場), converted to and from LocationDto. FromDto replaces
 * null DTO strings with "", and the initializers do the same for new instances, so the string
 * properties start non-null. Trim normalizes whitespace before comparing or saving. Clone gives
 * LocationEditSnapshot its base copy.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Location;

public sealed class LocationEditWork
{
    /// <summary>
    /// No default and never trimmed; FromDto and ToDto copy it unchanged.
    /// </summary>
    public LocationSeq 事業場SEQ { get; set; }
    /// <summary>
    /// The code is wrapped in LocationCode, whose Value may be null; the methods below guard it
    /// with ?. or ??.
    /// </summary>
    public LocationCode 事業場コード    { get; set; } = LocationCode.FromRaw("");
    public string 事業場名称     { get; set; } = "";
    public string 事業場カナ名   { get; set; } = "";
    public string 郵便番号       { get; set; } = "";
    public string 都道府県コード { get; set; } = "";
    public string 住所1          { get; set; } = "";
    public string 住所2          { get; set; } = "";
    public string 住所3          { get; set; } = "";
    public string 住所カナ1      { get; set; } = "";
    public string 住所カナ2      { get; set; } = "";
    public string 住所カナ3      { get; set; } = "";
    public string 電話番号       { get; set; } = "";
    public string FAX番号        { get; set; } = "";
    public string 代表者氏名     { get; set; } = "";
    public string 代表者カナ氏名 { get; set; } = "";
    public string 代表者職名     { get; set; } = "";

    public void Trim()
    {
        // The code is rebuilt through FromRaw instead of being edited in place; if Value is null,
        // null is passed on to FromRaw.
        事業場コード    = LocationCode.FromRaw(事業場コード.Value?.Trim());
        // The string Trim calls assume non-null values; if a caller sets one of these properties
        // to null, Trim throws NullReferenceException.
        事業場名称      = 事業場名称.Trim();
        事業場カナ名    = 事業場カナ名.Trim();
        郵便番号        = 郵便番号.Trim();
        都道府県コード  = 都道府県コード.Trim();
        住所1           = 住所1.Trim();
        住所2           = 住所2.Trim();
        住所3           = 住所3.Trim();
        住所カナ1       = 住所カナ1.Trim();
        住所カナ2       = 住所カナ2.Trim();
        住所カナ3       = 住所カナ3.Trim();
        電話番号        = 電話番号.Trim();
        FAX番号         = FAX番号.Trim();
        代表者氏名      = 代表者氏名.Trim();
        代表者カナ氏名  = 代表者カナ氏名.Trim();
        代表者職名      = 代表者職名.Trim();
    }

    public static LocationEditWork FromDto(LocationDto d) => new()
    {
        事業場SEQ      = d.事業場SEQ,
        事業場コード   = LocationCode.FromRaw(d.事業場コード ?? ""),
        事業場名称     = d.事業場名称     ?? "",
        事業場カナ名   = d.事業場カナ名   ?? "",
        郵便番号       = d.郵便番号       ?? "",
        都道府県コード = d.都道府県コード ?? "",
        住所1          = d.住所1          ?? "",
        住所2          = d.住所2          ?? "",
        住所3          = d.住所3          ?? "",
        住所カナ1      = d.住所カナ1      ?? "",
        住所カナ2      = d.住所カナ2      ?? "",
        住所カナ3      = d.住所カナ3      ?? "",
        電話番号       = d.電話番号       ?? "",
        FAX番号        = d.FAX番号        ?? "",
        代表者氏名     = d.代表者氏名     ?? "",
        代表者カナ氏名 = d.代表者カナ氏名 ?? "",
        代表者職名     = d.代表者職名     ?? "",
    };

    public LocationDto ToDto() => new()
    {
        事業場SEQ      = 事業場SEQ,
        事業場コード   = 事業場コード.Value ?? "",
        事業場名称     = 事業場名称,
        事業場カナ名   = 事業場カナ名,
        郵便番号       = 郵便番号,
        都道府県コード = 都道府県コード,
        住所1          = 住所1,
        住所2          = 住所2,
        住所3          = 住所3,
        住所カナ1      = 住所カナ1,
        住所カナ2      = 住所カナ2,
        住所カナ3      = 住所カナ3,
        電話番号       = 電話番号,
        FAX番号        = FAX番号,
        代表者氏名     = 代表者氏名,
        代表者カナ氏名 = 代表者カナ氏名,
        代表者職名     = 代表者職名,
    };

    /// <summary>
    /// Shallow copy. Each field, including the LocationCode reference, is copied, so reassigning a
    /// property on one object does not change the other.
    /// </summary>
    public LocationEditWork Clone() => (LocationEditWork)MemberwiseClone();
}
