/*
 * Holds one housing master record as deserialized from the list endpoint. Clone makes a shallow
 * member-wise copy, so an edit dialog can change fields without touching the original.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Housing;

/// <summary>住居マスタ 1 件。</summary>
/// <remarks>
/// 住居は事業所ごとに保持する。コードは 1 バイト、名称は半角 16 文字以内。
/// </remarks>
public class HousingDto
{
    public HousingSeq 住居SEQ { get; set; }
    public string 住居コード { get; set; } = "";
    public string 住居名称 { get; set; } = "";
    public int 住居手当 { get; set; }

    /// <summary>編集ダイアログ用のクローンを生成する。</summary>
    public HousingDto Clone() => (HousingDto)MemberwiseClone();
}
