/*
 * Holds code-to-name reference data in memory. EnsureWarmedAsync is the only asynchronous member.
 * Every name lookup and map below is synchronous and has no loading step of its own, so callers
 * should complete EnsureWarmedAsync before reading.
 */
namespace Lanletro.Domain.GALLENO.Services.MasterCache;

/// <summary>静的マスタ (都道府県・年金事務所・税務署・労災・監督署・安定所)
/// 6 種の一括ロード + メモリキャッシュインターフェイス。</summary>
public interface IStaticMasterCache
{
    /// <summary>静的マスタ 6 種をロードしてキャッシュに載せる。</summary>
    Task EnsureWarmedAsync();

    // ── 単一コード名引き ──
    string CodeName(string codeKey, string code);
    /// <summary>
    /// Fixed-kind shortcuts that sit alongside the generic CodeName(codeKey, code).
    /// </summary>
    string PrefName(string code);
    string PensionName(string code);
    string TaxName(string code);
    string RosaiName(string code);
    string KantokuName(string code);
    string AnteijoName(string code);

    // ── 辞書形式 (MudSelect の Items 用) ──
    IReadOnlyDictionary<string, string> CodeMap(string codeKey);
    /// <summary>
    /// Fixed-kind dictionaries that sit alongside CodeMap(codeKey). They take no argument, so they
    /// are shaped for binding straight to a select list.
    /// </summary>
    IReadOnlyDictionary<string, string> PrefMap { get; }
    IReadOnlyDictionary<string, string> PensionMap { get; }
    IReadOnlyDictionary<string, string> TaxMap { get; }
    IReadOnlyDictionary<string, string> RosaiMap { get; }
    IReadOnlyDictionary<string, string> KantokuMap { get; }
    IReadOnlyDictionary<string, string> AnteijoMap { get; }
}
