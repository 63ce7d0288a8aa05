/*
 * Three immutable request records carry one health-insurance-union record's basic fields (健保組合コード
 * through 被扶養者異動届名称) together with its rate data. The basic field set is identical in all three;
 * they differ only in how rates travel. The update record adds ChangedFields, a Rates list and a
 * RateChanges object, the create record a single RateDraft plus a Rates list, and the with-rates
 * record only a Rates list. Any string property left unset is null.
 */
namespace Lanletro.Domain.CMN.Services.KenpoUnion;

using System.Collections.Generic;

public sealed record UpdateKenpoUnionRequest
{
    /// <summary>
    /// Defaults to an empty list, so an update request built without it yields zero entries rather
    /// than null.
    /// </summary>
    public IReadOnlyList<string> ChangedFields { get; init; } = [];
    public Lanletro.Shared.ValueObjects.KenpoUnionCode 健保組合コード { get; init; }
    public string 健保組合名称 { get; init; }
    public string 保険者番号 { get; init; }
    public string 都道府県コード { get; init; }
    public string 郵便番号 { get; init; }
    public string 住所1 { get; init; }
    public string 住所2 { get; init; }
    public string 電話番号 { get; init; }
    public string FAX番号 { get; init; }
    public string 健組介護保険料調整方法 { get; init; }
    public string 健組調整保険料調整方法 { get; init; }
    public string メモ { get; init; }
    public string 資格取得届名称 { get; init; }
    public string 資格喪失届名称 { get; init; }
    public string 算定基礎届名称 { get; init; }
    public string 月額変更届名称 { get; init; }
    public string 賞与支払届名称 { get; init; }
    public string 被扶養者異動届名称 { get; init; }
    /// <summary>
    /// Unlike the Rates lists on the other two records, this one has no initializer and stays null
    /// when omitted; RateChanges below is likewise null unless set.
    /// </summary>
    public IReadOnlyList<SaveSyahoRateRequest> Rates { get; init; }
    public SaveSyahoRateChanges RateChanges { get; init; }
}

public sealed record CreateKenpoUnionRequest
{
    public Lanletro.Shared.ValueObjects.KenpoUnionCode 健保組合コード { get; init; }
    public string 健保組合名称 { get; init; }
    public string 保険者番号 { get; init; }
    public string 都道府県コード { get; init; }
    public string 郵便番号 { get; init; }
    public string 住所1 { get; init; }
    public string 住所2 { get; init; }
    public string 電話番号 { get; init; }
    public string FAX番号 { get; init; }
    public string 健組介護保険料調整方法 { get; init; }
    public string 健組調整保険料調整方法 { get; init; }
    public string メモ { get; init; }
    public string 資格取得届名称 { get; init; }
    public string 資格喪失届名称 { get; init; }
    public string 算定基礎届名称 { get; init; }
    public string 月額変更届名称 { get; init; }
    public string 賞与支払届名称 { get; init; }
    public string 被扶養者異動届名称 { get; init; }
    /// <summary>
    /// A single rate entry kept apart from the Rates list; it is null when omitted, while Rates
    /// falls back to an empty list.
    /// </summary>
    public SaveSyahoRateRequest RateDraft { get; init; }
    public IReadOnlyList<SaveSyahoRateRequest> Rates { get; init; } = [];
}

/// <summary>基本情報と料率の一括保存（PUT …/with-rates）。</summary>
public sealed record SaveKenpoUnionWithRatesRequest
{
    public Lanletro.Shared.ValueObjects.KenpoUnionCode 健保組合コード { get; init; }
    public string 健保組合名称 { get; init; }
    public string 保険者番号 { get; init; }
    public string 都道府県コード { get; init; }
    public string 郵便番号 { get; init; }
    public string 住所1 { get; init; }
    public string 住所2 { get; init; }
    public string 電話番号 { get; init; }
    public string FAX番号 { get; init; }
    public string 健組介護保険料調整方法 { get; init; }
    public string 健組調整保険料調整方法 { get; init; }
    public string メモ { get; init; }
    public string 資格取得届名称 { get; init; }
    public string 資格喪失届名称 { get; init; }
    public string 算定基礎届名称 { get; init; }
    public string 月額変更届名称 { get; init; }
    public string 賞与支払届名称 { get; init; }
    public string 被扶養者異動届名称 { get; init; }
    /// <summary>
    /// This list is the record's only rate field and defaults to empty, so a request without rates
    /// carries zero entries, not null.
    /// </summary>
    public IReadOnlyList<SaveSyahoRateRequest> Rates { get; init; } = [];
}
