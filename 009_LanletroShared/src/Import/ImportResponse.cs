/*
 * Reads a bulk master import API's JSON body and projects it into a MasterImportResult. If the
 * body is JSON null or omits a field, the counts become 0 and the lists become empty. Body and
 * FailedRowBody are private and serve only as deserialization targets, so the server's field names
 * stay out of the public result type.
 */
using System.Net.Http.Json;

namespace Lanletro.Shared.Import;

/// <summary>マスタ一括登録 API の JSON レスポンスを <see cref="MasterImportResult"/> へ変換する共通変換。</summary>
public static class ImportResponse
{
    /// <summary>サーバが返す JSON（camelCase）を読み取り、行単位の失敗・失敗コード群を含む <see cref="MasterImportResult"/> に射影する。</summary>
    public static async Task<MasterImportResult> ReadAsync(HttpContent content)
    {
        // A JSON null body yields null here, so every assignment below goes through ?. and ??
        // instead of dereferencing body.
        var body = await content.ReadFromJsonAsync<Body>();

        // A failed row whose reason is null gets an empty string. Its index is copied unchanged.
        return new MasterImportResult
        {
            Inserted = body?.inserted ?? 0,
            Updated = body?.updated ?? 0,
            Skipped = body?.skipped ?? 0,
            Failed = body?.failed ?? 0,
            FailedCodes = body?.failedCodes ?? [],
            FailedRows = body?.failedRows?
                .Select(r => new MasterImportFailedRow(r.index, r.reason ?? string.Empty))
                .ToList() ?? [],
        };
    }

    /// <summary>サーバ応答 JSON のフィールド対応用ペイロード。</summary>
    private sealed class Body
    {
        public int inserted { get; set; }

        public int updated { get; set; }

        public int skipped { get; set; }

        public int failed { get; set; }

        /// <summary>失敗行の証跡コード群。後退互換のため省略可。</summary>
        public List<string>? failedCodes { get; set; }

        /// <summary>行単位の失敗内容。後退互換のため省略可。</summary>
        public List<FailedRowBody>? failedRows { get; set; }
    }

    /// <summary>サーバの行失敗 DTO の受け皿（index / reason）。</summary>
    private sealed class FailedRowBody
    {
        public int index { get; set; }

        public string? reason { get; set; }
    }
}
