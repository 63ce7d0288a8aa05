namespace Lanletro.Domain.GALLENO.Services.MasterLookup;

/// <summary>
/// 他画面マスタ表示用の Lookup 読取サービス。コード → 名称のマップを提供する。
/// </summary>
public interface IMasterLookupService
{
    /// <summary>都道府県コード → 都道府県名のマップを取得する。</summary>
    Task<IReadOnlyDictionary<string, string>> GetPrefectureMapAsync();

    /// <summary>年金事務所コード → 年金事務所名のマップを取得する。</summary>
    Task<IReadOnlyDictionary<string, string>> GetPensionOfficeMapAsync();

    /// <summary>税務署コード → 税務署名のマップを取得する。</summary>
    Task<IReadOnlyDictionary<string, string>> GetTaxOfficeMapAsync();

    /// <summary>労災保険の業種コード → 名称のマップを取得する。</summary>
    Task<IReadOnlyDictionary<string, string>> GetWorkersCompBizTypeMapAsync();

    /// <summary>労働基準監督署コード → 名称のマップを取得する。</summary>
    Task<IReadOnlyDictionary<string, string>> GetLaborStandardsOfficeMapAsync();

    /// <summary>公共職業安定所(ハローワーク)コード → 名称のマップを取得する。</summary>
    Task<IReadOnlyDictionary<string, string>> GetHelloWorkOfficeMapAsync();
}
