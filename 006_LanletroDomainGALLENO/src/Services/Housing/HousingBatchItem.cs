/*
 * Converts one edited housing-list row into the value passed to the save API, turning the raw code
 * string into a HousingCode and trimming the name. FromNewRow and FromExistingRow map fields
 * identically, so new and existing rows yield the same shape.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Housing;

/// <summary>
/// 住居一覧のバッチ編集1件分。
/// 
/// 責務:
///   - GridRow を外部契約（Save API）へ渡せる値へ正規化する
///   - new行と既存行の差分を生じさせない
/// 
/// Role:
///   1:N分離バッチの外部契約。
///   外部は文字列（raw）を渡す世界だが、ここでVOへ変換して以降VOで扱う。
/// </summary>
public sealed record HousingBatchItem
{
    /// <summary>
    /// 変換元realtimeテーブルの主キー
    /// </summary>
    public HousingSeq 住居SEQ { get; init; }

    /// <summary>
    /// Trimmed before HousingCode.FromRaw, so " A01 " and "A01" reach the conversion as the same
    /// input.
    /// </summary>
    public HousingCode 住居コード { get; init; }

    /// <summary>
    /// Both factories assign the trimmed row name; null! only suppresses the nullable warning.
    /// </summary>
    public string 住居名称 { get; init; } = null!;

    /// <summary>
    /// Copied from the row as is, with no range check.
    /// </summary>
    public int 住居手当 { get; init; }

    // =========================
    // Mapping
    // =========================
    /// <summary>
    /// 新規行（Id == null）を外部契約の形へ変換する。
    /// </summary>
    public static HousingBatchItem FromNewRow(HousingListRow row)
        => new HousingBatchItem
        {
            住居SEQ = row.住居SEQ,
            住居コード = HousingCode.FromRaw(row.住居コード.Trim()),
            住居名称 = row.住居名称.Trim(),
            住居手当 = row.住居手当,
        };

    /// <summary>
    /// 既存行（Id != null）を外部契約の形へ変換する。
    /// </summary>
    public static HousingBatchItem FromExistingRow(HousingListRow row)
        => new HousingBatchItem
        {
            住居SEQ = row.住居SEQ,
            住居コード = HousingCode.FromRaw(row.住居コード.Trim()),
            住居名称 = row.住居名称.Trim(),
            住居手当 = row.住居手当,
        };
}
