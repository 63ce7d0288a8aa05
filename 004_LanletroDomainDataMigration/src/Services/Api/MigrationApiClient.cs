/*
 * Wraps the migration HTTP API. StartAsync obtains a job id, UploadChunkAsync sends each table's
 * tab-separated text in numbered chunks under that id, and ImportAsync or CancelAsync then act on
 * the job. BeginVerifyAsync, UploadVerifyChunkAsync and RunVerifyAsync follow the same pattern
 * with a verification job id. The client keeps no job state, so the caller must pass the returned
 * ids into the later calls. Every POST sends its response through ThrowIfConflict before
 * EnsureSuccessStatusCode, so a 409 becomes MigrationConflictException and any other failure
 * status becomes HttpRequestException.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Domain.DataMigration.Services.Api.Dtos;

namespace Lanletro.Domain.DataMigration.Services.Api;

/// <summary>
/// 移行 API（POST/GET）のクライアント。
///
/// ジョブ開始・チャンクアップロード・キャンセル・取込・状態取得と、
/// 復元検証（検証ジョブ開始・比較元アップロード・検証実行）の HTTP 呼出しを行う。
///
/// 重複起動ガードは API 側で行われ、409 は <see cref="MigrationConflictException"/> へ翻訳する。
/// </summary>
internal sealed class MigrationApiClient : IMigrationApiClient
{
    private const string BasePath = "api/customerdb/migration";
    private const string VerifyBasePath = "api/customerdb/migration/verify";
    /// <summary>
    /// Shared by every response read; case-insensitive matching lets camelCase JSON names bind to
    /// the DTO properties.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly HttpClient _http;
    private readonly Microsoft.Extensions.Logging.ILogger<MigrationApiClient> _logger;

    public MigrationApiClient(HttpClient http, Microsoft.Extensions.Logging.ILogger<MigrationApiClient> logger)
    {
        _http = http;
        _logger = logger;
    }

    /// <summary>移行ジョブを開始し、API が払い出した JobId を返す。</summary>
    public async Task<Guid> StartAsync(CancellationToken ct = default)
    {
        var url = $"{BasePath}/start";
        using var res = await _http.PostAsync(url, content: null, ct);
        // Must run before EnsureSuccessStatusCode, which would otherwise turn the 409 into a plain
        // HttpRequestException and lose the API's message.
        await ThrowIfConflict(res, ct);
        res.EnsureSuccessStatusCode();
        // A JSON body of null deserializes to null and is rejected here instead of returning an
        // empty Guid.
        var body = await res.Content.ReadFromJsonAsync<StartResponse>(JsonOptions, ct)
            ?? throw new InvalidOperationException("start のレスポンスが空です。");
        return body.JobId;
    }

    /// <summary>
    /// タブ区切りの本文をチャンク単位で POST する。
    /// </summary>
    public async Task UploadChunkAsync(Guid jobId, string logicalTable, int chunkNo, string tsv, CancellationToken ct = default)
    {
        // Only the table name is escaped, because Guid and int already format to characters that
        // are valid in a query string.
        var url = $"{BasePath}/upload?jobId={jobId}&logicalTable={Uri.EscapeDataString(logicalTable)}&chunkNo={chunkNo}";
        using var content = new StringContent(tsv, Encoding.UTF8);
        // Replaces the text/plain type that StringContent sets by default, so the API receives the
        // tab-separated media type with an explicit utf-8 charset.
        content.Headers.ContentType = new MediaTypeHeaderValue("text/tab-separated-values") { CharSet = "utf-8" };
        using var res = await _http.PostAsync(url, content, ct);
        await ThrowIfConflict(res, ct);
        res.EnsureSuccessStatusCode();
    }

    /// <summary>ユーザーが Cancel ボタンを押したときのジョブのキャンセル。</summary>
    public async Task CancelAsync(Guid jobId, CancellationToken ct = default)
    {
        var url = $"{BasePath}/cancel?jobId={jobId}";
        using var res = await _http.PostAsync(url, content: null, ct);
        await ThrowIfConflict(res, ct);
        res.EnsureSuccessStatusCode();
    }

    /// <summary>アップロード済みデータの取込を実行し、結果を返す。</summary>
    public async Task<ImportResponse> ImportAsync(Guid jobId, CancellationToken ct = default)
    {
        var url = $"{BasePath}/import?jobId={jobId}";
        using var res = await _http.PostAsync(url, content: null, ct);
        await ThrowIfConflict(res, ct);
        res.EnsureSuccessStatusCode();
        return await res.Content.ReadFromJsonAsync<ImportResponse>(JsonOptions, ct)
            ?? throw new InvalidOperationException("import のレスポンスが空です。");
    }

    /// <summary>
    /// 移行の状態を取得する。
    /// 記録がない場合は <c>null</c> が返る。
    /// </summary>
    public async Task<MigrationStatus?> GetStatusAsync(CancellationToken ct = default)
    {
        var url = $"{BasePath}/status";
        using var res = await _http.GetAsync(url, ct);
        // There is no conflict check here, so a 409 from status becomes HttpRequestException like
        // any other failure.
        res.EnsureSuccessStatusCode();
        var text = await res.Content.ReadAsStringAsync(ct);
        // The body is read as text first because an empty body would make JSON deserialization
        // throw. An empty or whitespace body, or the literal null in any case (for example " NULL
        // " trimmed to "NULL"), yields null, meaning no record.
        if (string.IsNullOrWhiteSpace(text) || string.Equals(text.Trim(), "null", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return JsonSerializer.Deserialize<MigrationStatus>(text, JsonOptions);
    }

    // ------------------------------------------------------------------
    // 復元検証
    // ------------------------------------------------------------------

    /// <summary>検証 JobID の払い出し。</summary>
    public async Task<Guid> BeginVerifyAsync(CancellationToken ct = default)
    {
        // Builds the same path as VerifyBasePath followed by /begin.
        var url = $"{BasePath}/verify/begin";
        using var res = await _http.PostAsync(url, content: null, ct);
        await ThrowIfConflict(res, ct);
        res.EnsureSuccessStatusCode();
        var body = await res.Content.ReadFromJsonAsync<VerifyBeginResponse>(JsonOptions, ct)
            ?? throw new InvalidOperationException("verify/begin のレスポンスが空です。");
        return body.VerifyJobId;
    }

    /// <summary>比較元データの検証 JobID 配下へのアップロード。</summary>
    public async Task UploadVerifyChunkAsync(Guid verifyJobId, string logicalTable, int chunkNo, string tsv, CancellationToken ct = default)
    {
        var url = $"{VerifyBasePath}/upload?verifyJobId={verifyJobId}&logicalTable={Uri.EscapeDataString(logicalTable)}&chunkNo={chunkNo}";
        using var content = new StringContent(tsv, Encoding.UTF8);
        content.Headers.ContentType = new MediaTypeHeaderValue("text/tab-separated-values") { CharSet = "utf-8" };
        using var res = await _http.PostAsync(url, content, ct);
        await ThrowIfConflict(res, ct);
        res.EnsureSuccessStatusCode();
    }

    /// <summary>検証の実行とテーブルごとの結果の取得。</summary>
    public async Task<IReadOnlyList<TableVerifyResult>> RunVerifyAsync(Guid verifyJobId, CancellationToken ct = default)
    {
        var url = $"{VerifyBasePath}/run?verifyJobId={verifyJobId}";
        using var res = await _http.PostAsync(url, content: null, ct);
        await ThrowIfConflict(res, ct);
        res.EnsureSuccessStatusCode();
        // A JSON null body gives an empty list instead of null.
        return await res.Content.ReadFromJsonAsync<List<TableVerifyResult>>(JsonOptions, ct) ?? [];
    }

    private async Task ThrowIfConflict(HttpResponseMessage res, CancellationToken ct)
    {
        if (res.StatusCode != HttpStatusCode.Conflict)
        {
            return;
        }
        // Default text, kept when the body has no usable message.
        var message = "ほかの移行処理が進行中です。";
        try
        {
            // An empty or non-JSON body makes Parse throw JsonException, which is swallowed so the
            // default message stays.
            var text = await res.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(text);
            // Only a non-empty string replaces the default.
            if (doc.RootElement.TryGetProperty("message", out var m) && m.GetString() is { Length: > 0 } s)
            {
                message = s;
            }
        }
        catch (JsonException)
        {
        }
        _logger.LogWarning("移行 API が 409 を返しました: {Message}", message);
        // Every 409 is logged and thrown, whether or not the body could be parsed.
        throw new MigrationConflictException(message);
    }
}
