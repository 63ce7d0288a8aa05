/*
 * Serves code-master choices for screens by fetching every row once from GET
 * api/system-db/code-masters and filtering them per code key on the client. GetOptionsAsync and
 * GetOptionsOrThrowAsync both go through GetOptionsWithFailureAsync, which answers from a per-key
 * cache or builds the list from the shared row set that LoadAllAsync loads. Load failures come
 * back as values rather than exceptions: only GetOptionsOrThrowAsync rethrows them, and
 * GetNameAsync looks names up in the same lists.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;

namespace Lanletro.Shared.Services.CodeMaster;

/// <summary>コードマスタ（SYKCODE）サービスインターフェース。</summary>
public interface ICodeMasterService
{
    /// <summary>コードキーに基づいてコード・名称リストを取得（並び順昇順、日本語のみ）。初期化失敗時は空。取得失敗を例外にしたい場合は <see cref="GetOptionsOrThrowAsync"/>。</summary>
    Task<IReadOnlyList<CodeMasterOptionDto>> GetOptionsAsync(string codeKey);

    /// <summary>指定コードキーとコード区分の名称を取得。</summary>
    Task<string> GetNameAsync(string codeKey, string code);

    /// <summary>取得失敗時に例外。接続不可の場合は API_CONNECTION_NETWORK_DOWN。</summary>
    public Task<IReadOnlyList<CodeMasterOptionDto>> GetOptionsOrThrowAsync(string codeKey) =>
        GetOptionsAsync(codeKey);
}

/// <summary>コードマスタ1件の画面表示用モデル（コード区分・コード区分名称のみ使用）。</summary>
public class CodeMasterOptionDto
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
}

/// <summary>
/// ApiCodeMasterService - コードマスタのAPIサービス実装。
/// 対応テーブル: 【SYK】コードマスタテーブル。
/// API: GET api/system-db/code-masters
/// </summary>
public class ApiCodeMasterService : ApiClientBase, ICodeMasterService
{
    private readonly ILogger<ApiCodeMasterService> _logger;

    /// <summary>コードキー → 選択肢リストのキャッシュ。</summary>
    private readonly ConcurrentDictionary<string, IReadOnlyList<CodeMasterOptionDto>> _cache = new();

    /// <summary>全件取得（API 側で削除フラグ等を絞らないためクライアント側でフィルタ）。SemaphoreSlim でスレッドセーフに全件取得する。</summary>
    private List<CodeMasterRow>? _all;
    /// <summary>
    /// Allows one loader at a time, so concurrent first calls send a single HTTP request.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>コードマスタ1行を保持する内部モデル。</summary>
    private sealed class CodeMasterRow
    {
        public string コードキー { get; set; } = "";
        public string コード区分 { get; set; } = "";
        public string 言語 { get; set; } = "";
        public string? コード区分名称 { get; set; }
        public int? 並び順 { get; set; }
        public string? 削除フラグ { get; set; }
    }

    public ApiCodeMasterService(HttpClient httpClient, ILogger<ApiCodeMasterService> logger)
        : base(httpClient)
    {
        _logger = logger;
    }

    /// <summary>指定コードキーのコードリスト（画面の選択肢用）を取得。表示順は並び順昇順。日本語のみ。</summary>
    public async Task<IReadOnlyList<CodeMasterOptionDto>> GetOptionsAsync(string codeKey)
    {
        (IReadOnlyList<CodeMasterOptionDto> options, _) = await GetOptionsWithFailureAsync(codeKey);
        return options;
    }

    /// <summary>取得失敗を例外にする（UI で失敗エラー表示するとき）。</summary>
    public async Task<IReadOnlyList<CodeMasterOptionDto>> GetOptionsOrThrowAsync(string codeKey)
    {
        (IReadOnlyList<CodeMasterOptionDto> options, Exception? failure) = await GetOptionsWithFailureAsync(codeKey);
        // Rethrows the captured load failure and keeps its original stack trace.
        if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        return options;
    }

    private async Task<(IReadOnlyList<CodeMasterOptionDto> Options, Exception? Failure)> GetOptionsWithFailureAsync(string codeKey)
    {
        // Only successful results reach the cache, so a key whose load failed is fetched again on
        // the next call.
        if (_cache.TryGetValue(codeKey, out IReadOnlyList<CodeMasterOptionDto>? cached))
            return (cached, null);

        (List<CodeMasterRow>? all, Exception? failure) = await LoadAllAsync();
        if (all == null)
            return (Array.Empty<CodeMasterOptionDto>(), failure);

        // Keeps rows of this key whose language is "ja" or empty and whose delete flag is not "1".
        // Rows without a sort order go last, so orders 2, null, 1 come out as 1, 2, null.
        var options = all
            .Where(r => r.コードキー == codeKey && (r.言語 == "ja" || string.IsNullOrEmpty(r.言語)) && r.削除フラグ != "1")
            .OrderBy(r => r.並び順 ?? int.MaxValue)
            .Select(r => new CodeMasterOptionDto { Code = r.コード区分 ?? "", Name = r.コード区分名称 ?? "" })
            .ToList();

        // A key with no matching rows is cached as an empty list and is not looked up again.
        _cache[codeKey] = options;
        return (options, null);
    }

    public async Task<string> GetNameAsync(string codeKey, string code)
    {
        if (string.IsNullOrEmpty(code)) return "";
        var options = await GetOptionsAsync(codeKey);
        var found = options.FirstOrDefault(o => o.Code == code);
        // An unknown code, or any code after a failed load, is returned unchanged as its own name.
        return found?.Name ?? code;
    }

    private async Task<(List<CodeMasterRow>? All, Exception? NetworkFailure)> LoadAllAsync()
    {
        // Skips the gate once rows are already loaded.
        if (_all != null) return (_all, null);
        await _gate.WaitAsync();
        try
        {
            // Checked again inside the gate, because a waiting caller may find the rows already
            // loaded by the caller before it.
            if (_all != null) return (_all, null);
            _logger.LogInformation("コードマスタ取得 GET");
            _logger.LogDebug("コードマスタ取得 URL={Base}{Url}", _httpClient.BaseAddress, "api/system-db/code-masters");
            var list = await _httpClient.GetFromJsonAsync<List<CodeMasterRow>>("api/system-db/code-masters");
            // A null JSON body is treated as an empty master and counts as success.
            _all = list ?? new List<CodeMasterRow>();
            _logger.LogInformation("コードマスタ取得 成功 Count={Count}", _all.Count);
            return (_all, null);
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // Unreachable-network errors are turned into the classifier's exception. Every other
            // error is logged and returned unchanged.
            return (null, ApiFailureClassifier.NetworkUnreachable(ex, _logger, "コードマスタ取得"));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "コードマスタ取得に失敗");
            return (null, ex);
        }
        finally
        {
            // Released in finally so that a failed load never blocks later callers.
            _gate.Release();
        }
    }
}
