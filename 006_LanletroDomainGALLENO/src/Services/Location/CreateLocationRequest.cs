/*
 * Builds an immutable registration request from a LocationEditWork, copying each string field
 * across unchanged and converting only the location code through LocationCode.FromInput.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Location;

/// <summary>サーバー登録用リクエスト（EditWork を入力源とする）。</summary>
public sealed record CreateLocationRequest
{
    /// <summary>
    /// Unlike the other properties, this holds a LocationCode value rather than a raw string, so
    /// any conversion of the entered code happens once here.
    /// </summary>
    public LocationCode 事業場コード { get; init; }
    public string 事業場名称 { get; init; }
    public string 事業場カナ名 { get; init; }
    public string 郵便番号 { get; init; }
    public string 都道府県コード { get; init; }
    public string 住所1 { get; init; }
    public string 住所2 { get; init; }
    public string 住所3 { get; init; }
    public string 住所カナ1 { get; init; }
    public string 住所カナ2 { get; init; }
    public string 住所カナ3 { get; init; }
    public string 電話番号 { get; init; }
    public string FAX番号 { get; init; }
    public string 代表者氏名 { get; init; }
    public string 代表者カナ氏名 { get; init; }
    public string 代表者職名 { get; init; }

    /// <summary>
    /// Strings are copied without trimming or checks, so empty or null input values pass through to
    /// the request.
    /// </summary>
    public static CreateLocationRequest FromInput(LocationEditWork d) => new()
    {
        事業場コード = LocationCode.FromInput(d.事業場コード),
        事業場名称 = d.事業場名称,
        事業場カナ名 = d.事業場カナ名,
        郵便番号 = d.郵便番号,
        都道府県コード = d.都道府県コード,
        住所1 = d.住所1,
        住所2 = d.住所2,
        住所3 = d.住所3,
        住所カナ1 = d.住所カナ1,
        住所カナ2 = d.住所カナ2,
        住所カナ3 = d.住所カナ3,
        電話番号 = d.電話番号,
        FAX番号 = d.FAX番号,
        代表者氏名 = d.代表者氏名,
        代表者カナ氏名 = d.代表者カナ氏名,
        代表者職名 = d.代表者職名
    };
}
