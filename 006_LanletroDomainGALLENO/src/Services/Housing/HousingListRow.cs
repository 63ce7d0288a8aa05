using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Housing;

/// <summary>住居マスタ一覧の 1 行 (UI 表示用 SEQ 保持型)</summary>
/// <remarks>
/// 一覧は HousingDto を SEQ ごと保つ本クラスで受け、選択・編集・削除の各操作は SEQ をキーとする。
/// </remarks>
public sealed class HousingListRow
{
    /// <summary>
    /// Selection, edit and delete in the list are keyed on this SEQ, not on the code, so changing a
    /// code does not lose the row.
    /// </summary>
    public HousingSeq 住居SEQ { get; set; }
    public string 住居コード { get; set; } = "";
    public string 住居名称 { get; set; } = "";
    public int 住居手当 { get; set; }

    /// <summary>HousingDto から一覧行を生成する。</summary>
    public static HousingListRow FromDto(HousingDto d) => new()
    {
        住居SEQ = d.住居SEQ,
        住居コード = d.住居コード,
        住居名称 = d.住居名称,
        住居手当 = d.住居手当,
    };

    /// <summary>編集用の複製を生成する。</summary>
    public HousingListRow Clone() => (HousingListRow)MemberwiseClone();
}
