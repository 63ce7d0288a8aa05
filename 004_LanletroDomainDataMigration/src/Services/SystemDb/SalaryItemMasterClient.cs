/*
 * Fetches the three item master tables from the system DB API with GET requests and hands them to
 * SalaryItemMaster.Build; it sends no writes.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace Lanletro.Domain.DataMigration.Services.SystemDb;

/// <summary>
/// システムDB API から給与項目基礎マスタを取得する専用クライアント。
/// GET で 3 本のテーブルを取りに行く。書き込み API は持たない（参照専用）。
/// </summary>
public sealed class SalaryItemMasterClient : ISalaryItemMasterClient
{
    private const string BasesPath = "api/system-db/salary-item-bases";
    private const string SetsPath = "api/system-db/salary-item-sets";
    private const string SetDetailsPath = "api/system-db/salary-item-set-details";

    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly HttpClient _http;

    public SalaryItemMasterClient(HttpClient http)
    {
        _http = http;
    }

    /// <summary>
    /// 3 テーブルを取得して <see cref="SalaryItemMaster"/> を組み立てる。
    /// HttpClient の BaseAddress が null（ApiEndpoints:SystemDbApi 未設定）の場合は
    /// InvalidOperationException を送出する。
    /// </summary>
    public async Task<SalaryItemMaster> LoadAsync(CancellationToken ct = default)
    {
        // Checked before any request, because the three paths are relative and need a base address
        // to resolve.
        if (_http.BaseAddress is null)
        {
            throw new InvalidOperationException(
                "ApiEndpoints:SystemDbApi が未設定のため給与項目基礎マスタを取得できません");
        }

        // The requests run one after another. A failure status makes GetFromJsonAsync throw, so no
        // master is built from a partial fetch. A JSON null body becomes an empty list.
        var bases = await _http.GetFromJsonAsync<List<SalaryItemBaseRow>>(BasesPath, JsonOptions, ct)
            ?? [];
        var sets = await _http.GetFromJsonAsync<List<SalaryItemSetRow>>(SetsPath, JsonOptions, ct)
            ?? [];
        var setDetails = await _http.GetFromJsonAsync<List<SalaryItemSetDetailRow>>(SetDetailsPath, JsonOptions, ct)
            ?? [];

        return SalaryItemMaster.Build(bases, sets, setDetails);
    }
}
