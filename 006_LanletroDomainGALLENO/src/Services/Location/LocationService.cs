/*
 * Defines two immutable records for location data in the domain layer. UpdateLocationRequest
 * carries a partial update: FromInput copies an edit-work object field by field, converts its code
 * via LocationCode.FromInput, and copies the changed-field list into a new array so later edits to
 * the caller's list do not reach the request. BulkLocationItem is a flat row.
 */
using Lanletro.Shared;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Location;

/// ドメイン層: 入力/表示両用 DTO。
/// changedFields を必ず含める（部分更新用）
public sealed record UpdateLocationRequest
{
    /// <summary>
    /// Defaults to an empty array, so this list is never null even when init is skipped.
    /// </summary>
    public IReadOnlyList<string> ChangedFields { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Identifies the target location; in FromInput this comes from LocationCode.FromInput, not the
    /// raw input value.
    /// </summary>
    public LocationCode 事業場コード { get; init; }

    /// <summary>
    /// These nullable strings are copied unchanged from the edit work in FromInput.
    /// </summary>
    public string? 事業場名称 { get; init; }
    public string? 事業場カナ名 { get; init; }

    public string? 郵便番号 { get; init; }
    public string? 都道府県コード { get; init; }
    public string? 住所1 { get; init; }
    public string? 住所2 { get; init; }
    public string? 住所3 { get; init; }
    public string? 住所カナ1 { get; init; }
    public string? 住所カナ2 { get; init; }
    public string? 住所カナ3 { get; init; }
    public string? 電話番号 { get; init; }
    public string? FAX番号 { get; init; }

    public string? 代表者氏名 { get; init; }
    public string? 代表者カナ氏名 { get; init; }
    public string? 代表者職名 { get; init; }

    // 入力 → ドメイン
    public static UpdateLocationRequest FromInput(LocationEditWork d, IReadOnlyList<string> changedFields) =>
        new()
        {
            ChangedFields = changedFields.ToArray(),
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
            代表者職名 = d.代表者職名,
        };
}

/// ドメイン層: 一覧/インポート行
public sealed record BulkLocationItem
{
    /// <summary>
    /// Rows are keyed by a sequence value rather than by LocationCode.
    /// </summary>
    public LocationSeq 事業場SEQ { get; init; }

    /// <summary>
    /// Defaults to an empty string, like every string below, so a row built without it holds no
    /// null.
    /// </summary>
    public string 事業場名称 { get; init; } = "";
    public string 事業場カナ名 { get; init; } = "";
    public string 郵便番号 { get; init; } = "";
    public string 住所1 { get; init; } = "";
    public string 住所カナ1 { get; init; } = "";
    public string 電話番号 { get; init; } = "";
    public string FAX番号 { get; init; } = "";
    public string 代表者氏名 { get; init; } = "";
    public string 代表者カナ氏名 { get; init; } = "";
    public string 代表者職名 { get; init; } = "";
}
