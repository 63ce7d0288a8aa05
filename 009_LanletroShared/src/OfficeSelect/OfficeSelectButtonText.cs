using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.OfficeSelect;

/// <summary>
/// 「事業所を選択」ボタンの事業所情報表示テキスト解決
/// </summary>
public static class OfficeSelectButtonText
{
    /// <summary>
    /// 未選択時のコードプレースホルダー
    /// </summary>
    private const string CodePlaceholder = "--------";

    /// <summary>
    /// 未選択時の事業所名プレースホルダー
    /// </summary>
    private const string NamePlaceholder = "事業所を選択";

    /// <summary>
    /// 事業所が未選択かどうか（事業所が無い、またはコードが存在状態でない）を判定する。
    /// </summary>
    public static bool IsUnselected(GallenoDto? office)
        => office == null || office.Code.State != CodeState.Present;

    /// <summary>
    /// 事業所コード表示テキスト（IsUnselected の場合はコードプレースホルダー -------- を返す）。
    /// </summary>
    public static string Code(GallenoDto? office)
        => IsUnselected(office) ? CodePlaceholder : office!.Code.ToString()!;

    /// <summary>
    /// 事業所名称（IsUnselected の場合は事業所プレースホルダーを返す）。
    /// </summary>
    public static string Name(GallenoDto? office)
        => IsUnselected(office) ? NamePlaceholder : office!.Name;

    /// <summary>
    /// 表示テキスト色強調の判定（契約満期）。
    /// 未選択の場合は契約満期として扱わない。
    /// = 契約満期（<see cref="GallenoDto.契約満期"/>）
    /// </summary>
    public static bool IsExpired(GallenoDto? office)
        => !IsUnselected(office) && office!.契約満期;

    /// <summary>
    /// 表示テキスト色の CSS。契約満期の場合は #FF0000（赤色）を、それ以外は
    /// null を返す。
    /// </summary>
    public static string? TextStyle(GallenoDto? office)
        => IsExpired(office) ? "color: #FF0000;" : null;
}
