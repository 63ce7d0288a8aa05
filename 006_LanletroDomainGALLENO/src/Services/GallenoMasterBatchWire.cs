/*
 * Parses the JSON bodies returned by the master bulk-save endpoint. ParseDuplicateCodes takes a
 * raw error body and gathers the codes from every entry of its duplicates array, returning null
 * for any other shape. ReadResultAsync reads a success body into private DTOs whose property names
 * match the JSON fields, then maps it into GallenoMasterBatchSaveResult. The two methods share no
 * state and can be called in any order.
 */
namespace Lanletro.Domain.GALLENO.Services;

using System.Net.Http.Json;
using System.Linq;
using System.Text.Json;

/// <summary>
/// マスター Save 一括エンドポイント（商品/部門共通）の応答をパースするユーティリティ。
/// サーバ（<c>GallenoMasterBatchResult</c>）の JSON と camelCase で対応する DTO を使う。
/// </summary>
public static class GallenoMasterBatchWire
{
    /// <summary>
    /// コード重複時のエラー本文（<c>{ error, duplicates:[{list/label/codes}] }</c>）から
    /// 重複コード一覧を取り出す。想定外の形式なら <c>null</c>（呼び出し側は通常エラー扱い）。
    /// </summary>
    public static IReadOnlyList<string>? ParseDuplicateCodes(string rawBody)
    {
        // Any exception thrown while parsing, such as malformed JSON, ends in the catch below and
        // becomes null, the same result as a body that has the wrong shape.
        try
        {
            using var doc = JsonDocument.Parse(rawBody);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return null;
            // The body must be an object with a duplicates array. Otherwise it is treated as an
            // ordinary error body, not a duplicate report.
            if (!doc.RootElement.TryGetProperty("duplicates", out var dups)
                || dups.ValueKind != JsonValueKind.Array) return null;

            var codes = new List<string>();
            foreach (var d in dups.EnumerateArray())
            {
                // A bad entry is skipped rather than failing the whole parse. For example,
                // {"duplicates":[1,{"codes":["A","B"]},{"codes":["C"]}]} yields A, B, C.
                if (d.ValueKind != JsonValueKind.Object) continue;
                if (!d.TryGetProperty("codes", out var arr) || arr.ValueKind != JsonValueKind.Array) continue;
                // Non-string items are dropped. Codes that appear in several entries are kept once
                // per entry, with no de-duplication.
                codes.AddRange(arr.EnumerateArray()
                    .Where(c => c.ValueKind == JsonValueKind.String)
                    .Select(c => c.GetString() ?? ""));
            }
            // An empty list is reported as null, so a duplicates array with no string codes counts
            // as an unexpected format.
            return codes.Count > 0 ? codes : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>成功本文（<c>GallenoMasterBatchResult</c> の JSON）を結果 record に詰め替える。</summary>
    public static async Task<GallenoMasterBatchSaveResult> ReadResultAsync(HttpContent content)
    {
        // A JSON null body gives a null DTO, which the mapping below turns into all zeros and an
        // empty Restored list. Fields missing from the body stay at 0 or null.
        var body = await content.ReadFromJsonAsync<BatchResultBody>();
        return new GallenoMasterBatchSaveResult(
            Created: body?.created ?? 0,
            Updated: body?.updated ?? 0,
            Deleted: body?.deleted ?? 0,
            Skipped: body?.skipped ?? 0,
            Restored: (body?.restored ?? new List<RestoredBody>())
                .Select(r => new GallenoMasterRestoredEntry(r.label ?? r.list ?? "", r.count)).ToList());
    }

    private sealed class BatchResultBody
    {
        public int created { get; set; }
        public int updated { get; set; }
        public int deleted { get; set; }
        public int skipped { get; set; }
        public List<RestoredBody>? restored { get; set; }
    }

    private sealed class RestoredBody
    {
        public string? list { get; set; }
        public string? label { get; set; }
        public int count { get; set; }
    }
}
