/*
 * Serves a fixed prefecture list for use when no SystemDB is connected. The list is built once per
 * process, and every call returns that same list instance.
 */
namespace Lanletro.Shared.Services.PrefectureMaster;

/// <summary>
/// SystemDB 未接続（InMemory モード）用の都道府県マスタ。JIS の都道府県コード順。
/// </summary>
public class InMemoryPrefectureMasterService : IPrefectureMasterService
{
    /// <summary>
    /// Each code comes from the name's position: index i becomes (i+1) as two digits. So the 1st
    /// name gets "01" and the 13th, 東京都, gets "13", and reordering the names changes the codes.
    /// </summary>
    private static readonly IReadOnlyList<PrefectureMasterDto> Rows =
    [
        .. new[]
        {
            "北海道", "青森県", "岩手県", "宮城県", "秋田県", "山形県", "福島県", "茨城県", "栃木県", "群馬県",
            "埼玉県", "千葉県", "東京都", "神奈川県", "新潟県", "富山県", "石川県", "福井県", "山梨県", "長野県",
            "岐阜県", "静岡県", "愛知県", "三重県", "滋賀県", "京都府", "大阪府", "兵庫県", "奈良県", "和歌山県",
            "鳥取県", "島根県", "岡山県", "広島県", "山口県", "徳島県", "香川県", "愛媛県", "高知県", "福岡県",
            "佐賀県", "長崎県", "熊本県", "大分県", "宮崎県", "鹿児島県", "沖縄県",
        }.Select((name, i) => new PrefectureMasterDto { Code = (i + 1).ToString("D2"), Name = name }),
    ];

    public Task<IReadOnlyList<PrefectureMasterDto>> GetAllAsync() => Task.FromResult(Rows);
}
