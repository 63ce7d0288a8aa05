/*
 * Fixed in-memory lookup maps that stand in for IMasterLookupService without any I/O. Each getter
 * returns an already completed task holding the same static dictionary on every call.
 */
namespace Lanletro.Domain.GALLENO.Services.MasterLookup;

/// <summary>
/// モック用の <see cref="IMasterLookupService"/>。固定の値だけを返す。
/// </summary>
public class InMemoryMasterLookupService : IMasterLookupService
{
    /// <summary>
    /// Each map holds only a few entries, so lookups for any other code find nothing.
    /// StaticMasterCache then shows the raw code as the name.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> Prefectures =
        new Dictionary<string, string> { ["12"] = "千葉県", ["13"] = "東京都", ["14"] = "神奈川県", ["23"] = "愛知県", ["27"] = "大阪府" };

    private static readonly IReadOnlyDictionary<string, string> PensionOffices =
        new Dictionary<string, string> { ["1310"] = "千代田年金事務所", ["1420"] = "横浜西年金事務所" };

    private static readonly IReadOnlyDictionary<string, string> TaxOffices =
        new Dictionary<string, string> { ["13101"] = "麹町税務署", ["14101"] = "横浜中税務署" };

    private static readonly IReadOnlyDictionary<string, string> WorkersComp =
        new Dictionary<string, string> { ["9801"] = "その他の各種事業", ["3801"] = "金属製品製造業又は金属加工業" };

    private static readonly IReadOnlyDictionary<string, string> LaborStandardsOffices =
        new Dictionary<string, string> { ["13201"] = "中央労働基準監督署", ["14201"] = "横浜西労働基準監督署" };

    private static readonly IReadOnlyDictionary<string, string> HelloWorkOffices =
        new Dictionary<string, string> { ["1301"] = "ハローワーク千代田", ["1420"] = "ハローワーク横浜" };

    /// <summary>
    /// Task.FromResult gives a completed task, so awaiting callers continue at once and never hit
    /// the failure or retry paths.
    /// </summary>
    public Task<IReadOnlyDictionary<string, string>> GetPrefectureMapAsync() => Task.FromResult(Prefectures);

    public Task<IReadOnlyDictionary<string, string>> GetPensionOfficeMapAsync() => Task.FromResult(PensionOffices);

    public Task<IReadOnlyDictionary<string, string>> GetTaxOfficeMapAsync() => Task.FromResult(TaxOffices);

    public Task<IReadOnlyDictionary<string, string>> GetWorkersCompBizTypeMapAsync() => Task.FromResult(WorkersComp);

    public Task<IReadOnlyDictionary<string, string>> GetLaborStandardsOfficeMapAsync() => Task.FromResult(LaborStandardsOffices);

    public Task<IReadOnlyDictionary<string, string>> GetHelloWorkOfficeMapAsync() => Task.FromResult(HelloWorkOffices);
}
