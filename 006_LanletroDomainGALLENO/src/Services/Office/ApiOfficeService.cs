/*
 * Acts as the HTTP client for the office master API, and all requests go through one HttpClient
 * whose BaseAddress resolves the relative paths. It reads lists, details, option lists and union
 * sub-records; saves a detail as a diff against a baseline; runs bulk updates; starts and polls
 * copy jobs; deletes; and posts import rows. Most calls follow one path: log, send, let
 * EnsureSuccessOrThrowAsync turn a non-success status into HttpRequestException, then read JSON
 * and replace a null body with an empty result. Save, copy and delete read the error body through
 * ReadSaveErrorAsync and throw OfficeSaveException or a subtype instead. Network-unreachable
 * failures go through ApiFailureClassifier; other failures are logged and rethrown as they are.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 事業所 (GALLENO) マスタの API クライアント。
/// 一覧・詳細の取得、詳細保存 (ベースからの差分送信)、一括更新、複写ジョブ、削除、取込を行う。
/// </summary>
public class ApiOfficeService : ApiClientBase, IOfficeService
{
    /// <summary>
    /// Each method uses this logger: Information for the operation and its counts, Debug for the
    /// full URL, and Error or Warning on failure.
    /// </summary>
    private readonly ILogger<ApiOfficeService> _logger;
    /// <summary>
    /// Supplies the user id for the import query string and the display name sent when a copy job
    /// starts.
    /// </summary>
    private readonly IAppSettingsService _appSettings;

    // 取込 API 共通のクエリ (ユーザーID)
    private string UserIdQuery => $"userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue("_appSettings.UserId"))}";

    /// <summary>
    /// The HttpClient is handed to the base class, and the relative URLs passed to it below resolve
    /// against its BaseAddress.
    /// </summary>
    public ApiOfficeService(
        HttpClient httpClient,
        ILogger<ApiOfficeService> logger,
        IAppSettingsService appSettings)
        : base(httpClient)
    {
        _logger = logger;
        _appSettings = appSettings;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<OfficeDto>> GetListAsync()
    {
        // The path is logged only at Debug, joined to the base address, so the Information line
        // stays short. Most read methods here log the same pair.
        _logger.LogInformation("事業所マスタ一覧取得 GET");
        _logger.LogDebug("事業所マスタ一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, "api/customerdb/galleno/list");
        try
        {
            // The response is not disposed here, and its content is read after the status check.
            var response = await _httpClient.GetAsync("api/customerdb/galleno/list");
            await EnsureSuccessOrThrowAsync(response, "事業所マスタ一覧取得");
            // ReadFromJsonAsync yields null when the body is JSON null, which is why the result is
            // treated as nullable.
            var result = await response.Content.ReadFromJsonAsync<List<OfficeDto>>();
            _logger.LogInformation("事業所マスタ一覧取得 成功 Count={Count}", result?.Count ?? 0);
            // A null body becomes an empty list, so this method never returns null.
            return result ?? new List<OfficeDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // Only exceptions the classifier matches reach this handler; all others fall to the
            // general catch below, including the HttpRequestException raised for a bad status
            // unless the classifier matches it.
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所マスタ一覧取得");
        }
        catch (Exception ex)
        {
            // The original exception is rethrown with its stack intact after logging, so callers
            // see the same type that was raised.
            _logger.LogError(ex, "事業所マスタ一覧取得に失敗");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<bool> IsCodeDuplicateAsync(string 事業所コード, GallenoSeq excludeSeq)
    {
        // A null or empty code is reported as not duplicated without sending any request.
        if (string.IsNullOrEmpty(事業所コード))
            return false;

        // The code is escaped because it is a query value. excludeSeq is written through string
        // interpolation, so its ToString form is what the server receives.
        var url = $"api/customerdb/galleno/code-exists?code={Uri.EscapeDataString(事業所コード)}&excludeSeq={excludeSeq}";
        // The code itself is left out of the Information line; it appears only in the Debug URL.
        _logger.LogInformation("事業所コード重複確認 GET excludeSeq={ExcludeSeq}", excludeSeq);
        _logger.LogDebug("事業所コード重複確認 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            await EnsureSuccessOrThrowAsync(response, "事業所コード重複確認");
            var result = await response.Content.ReadFromJsonAsync<CodeExistsResult>();
            // A missing body, or one without Exists, counts as not duplicated.
            return result?.Exists ?? false;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所コード重複確認");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事業所コード重複確認に失敗");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<OfficeCalcClassification>> GetCalcClassificationsAsync()
    {
        // The same read pattern as the list call, on the calculation-classification endpoint.
        _logger.LogInformation("労保計算区分一覧取得 GET");
        _logger.LogDebug("労保計算区分一覧取得 URL={Base}{Url}", _httpClient.BaseAddress, "api/customerdb/galleno/calcclassifications");
        try
        {
            var response = await _httpClient.GetAsync("api/customerdb/galleno/calcclassifications");
            await EnsureSuccessOrThrowAsync(response, "労保計算区分一覧取得");
            var result = await response.Content.ReadFromJsonAsync<List<OfficeCalcClassification>>();
            _logger.LogInformation("労保計算区分一覧取得 成功 Count={Count}", result?.Count ?? 0);
            // A null body gives an empty list, so callers can bind the result directly.
            return result ?? new List<OfficeCalcClassification>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "労保計算区分一覧取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "労保計算区分一覧取得に失敗");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<OfficeDetailWork> GetDetailAsync(GallenoSeq 事業所SEQ)
    {
        // The SEQ is interpolated into the path segment through its ToString form, without
        // escaping.
        var url = $"api/customerdb/galleno/{事業所SEQ}/detail";
        _logger.LogInformation("事業所詳細取得 GET Seq={Seq}", 事業所SEQ);
        _logger.LogDebug("事業所詳細取得 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            await EnsureSuccessOrThrowAsync(response, "事業所詳細取得");
            var result = await response.Content.ReadFromJsonAsync<OfficeDetailWork>();
            // The log reports how many 労保 detail rows came back.
            _logger.LogInformation("事業所詳細取得 成功 Seq={Seq} 労保={Count}", 事業所SEQ, result?.RouhoList.Count ?? 0);
            // A null body yields a blank work that carries only the requested SEQ, so callers
            // always receive an object tied to the request.
            return result ?? new OfficeDetailWork { 事業所SEQ = 事業所SEQ };
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所詳細取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事業所詳細取得に失敗 Seq={Seq}", 事業所SEQ);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<string?> GetAddressPrefCodeAsync(GallenoSeq 事業所SEQ)
    {
        // Looks up a default prefecture code, so every failure path below ends in null instead of
        // an exception.
        var url = $"api/customerdb/galleno/{事業所SEQ}/address";
        _logger.LogInformation("事業所住所都道府県取得 GET Seq={Seq}", 事業所SEQ);
        _logger.LogDebug("事業所住所都道府県取得 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            // Network errors from this call are caught by the single catch below and are not
            // passed to ApiFailureClassifier.
            var response = await _httpClient.GetAsync(url);
            // 事業所マスタが未登録なら 404 NotFound。呼出し側が既定値へフォールバックする。
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;
            // Only non-404 failures get here. Their HttpRequestException is swallowed by the catch
            // below, which turns it into null.
            await EnsureSuccessOrThrowAsync(response, "事業所住所都道府県取得");
            var result = await response.Content.ReadFromJsonAsync<OfficeAddressPrefDto>();
            // Null is also returned when the body is missing or has no code.
            return result?.都道府県コード;
        }
        catch (Exception ex)
        {
            // 既定値の取得用のため、失敗しても処理は止めず null を返す。
            _logger.LogWarning(ex, "事業所住所都道府県取得に失敗 Seq={Seq}", 事業所SEQ);
            // Every exception type ends here, network failures included, so the caller cannot tell
            // a failure from a missing address.
            return null;
        }
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<OfficeCodeOption<KenpoUnionSeq>>> GetKenpoUnionOptionsAsync() =>
        GetCodeOptionsAsync<KenpoUnionSeq>("api/customerdb/galleno/kenpo-union-options", "健保組合候補取得");

    /// <inheritdoc />
    public Task<IReadOnlyList<OfficeCodeOption<KikinOrgSeq>>> GetKikinOrgOptionsAsync() =>
        GetCodeOptionsAsync<KikinOrgSeq>("api/customerdb/galleno/kikin-org-options", "厚年基金団体候補取得");

    /// <inheritdoc />
    public Task<IReadOnlyList<OfficeCodeOption<JimuUnionSeq>>> GetJimuUnionOptionsAsync() =>
        GetCodeOptionsAsync<JimuUnionSeq>("api/customerdb/galleno/jimu-union-options", "労働保険事務組合候補取得");

    /// <inheritdoc />
    public async Task<IReadOnlyList<JimuUnionRohoNumber>> GetJimuUnionRohoNumbersAsync(string 事務組合コード)
    {
        // The code is escaped as a path segment, so a slash inside it stays part of the one
        // segment and does not add a path level.
        var url = $"api/customerdb/jimu-union/{Uri.EscapeDataString(事務組合コード)}/roho-numbers";
        _logger.LogInformation("事務組合労働保険番号取得 GET Code={Code}", 事務組合コード);
        _logger.LogDebug("事務組合労働保険番号取得 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            // 事務組合コードが未登録なら 404 NotFound。呼出し側が該当なしとして扱う。
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _logger.LogInformation("事務組合労働保険番号取得 該当なし Code={Code}", 事務組合コード);
                // A 404 returns an empty list, so an unknown code and a known code with no numbers
                // look the same to callers.
                return new List<JimuUnionRohoNumber>();
            }
            await EnsureSuccessOrThrowAsync(response, "事務組合労働保険番号取得");
            var result = await response.Content.ReadFromJsonAsync<List<JimuUnionRohoNumber>>();
            _logger.LogInformation("事務組合労働保険番号取得 成功 Code={Code} Count={Count}", 事務組合コード, result?.Count ?? 0);
            return result ?? new List<JimuUnionRohoNumber>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事務組合労働保険番号取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事務組合労働保険番号取得に失敗 Code={Code}", 事務組合コード);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<JimuUnionBankAccountDto>> GetJimuUnionBankAccountsAsync(string 事務組合コード)
    {
        // コードは URL セグメントに乗せるため Uri.EscapeDataString する。
        var url = $"api/customerdb/jimu-union/{Uri.EscapeDataString(事務組合コード)}/bank-accounts";
        // Same shape as the labour-insurance number lookup, on the bank-accounts path.
        _logger.LogInformation("事務組合銀行口座取得 GET Code={Code}", 事務組合コード);
        _logger.LogDebug("事務組合銀行口座取得 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            // 事務組合コードが未登録なら 404 NotFound。呼出し側が該当なしとして扱う。
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _logger.LogInformation("事務組合銀行口座取得 該当なし Code={Code}", 事務組合コード);
                // An unknown union code gives an empty list here too, not an exception.
                return new List<JimuUnionBankAccountDto>();
            }
            await EnsureSuccessOrThrowAsync(response, "事務組合銀行口座取得");
            var result = await response.Content.ReadFromJsonAsync<List<JimuUnionBankAccountDto>>();
            _logger.LogInformation("事務組合銀行口座取得 成功 Code={Code} Count={Count}", 事務組合コード, result?.Count ?? 0);
            // A null body also gives an empty list.
            return result ?? new List<JimuUnionBankAccountDto>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事務組合銀行口座取得");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事務組合銀行口座取得に失敗 Code={Code}", 事務組合コード);
            throw;
        }
    }

    // 候補一覧を取得する共通処理。
    private async Task<IReadOnlyList<OfficeCodeOption<TSeq>>> GetCodeOptionsAsync<TSeq>(string url, string op)
        where TSeq : struct, ISeqValue<TSeq>
    {
        // One body serves the three option lookups. op is both the log label and the operation
        // name used in the exception thrown by EnsureSuccessOrThrowAsync.
        _logger.LogInformation("{Op} GET", op);
        _logger.LogDebug("{Op} URL={Base}{Url}", op, _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            await EnsureSuccessOrThrowAsync(response, op);
            // TSeq fixes the type of each option's key, so each caller gets options typed to its
            // own SEQ value.
            var result = await response.Content.ReadFromJsonAsync<List<OfficeCodeOption<TSeq>>>();
            _logger.LogInformation("{Op} 成功 Count={Count}", op, result?.Count ?? 0);
            return result ?? new List<OfficeCodeOption<TSeq>>();
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, op);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Op} に失敗", op);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<OfficeSaveDetailResult> SaveDetailAsync(OfficeDetailWork work, OfficeDetailWork baseline,
        IReadOnlyList<LocationDto> provisionalLocations,
        IReadOnlyList<LocationDto> existingLocationUpdates,
        IReadOnlyList<int> existingLocationDeletes)
    {
        // IsNew decides the HTTP verb and path, and also whether any baseline diff is made.
        var isNew = work.IsNew;
        var url = isNew ? "api/customerdb/galleno/detail" : $"api/customerdb/galleno/{work.事業所SEQ}/detail";
        // Logs the counts of every part of the request before anything is sent, so a failed save
        // still leaves them in the log.
        _logger.LogInformation("事業所詳細保存 {Method} Seq={Seq} 労保={Rouho} 仮登録={Prov} 事業場更新={LocUpd} 事業場削除={LocDel}", isNew ? "POST" : "PUT", work.事業所SEQ, work.RouhoList.Count, provisionalLocations.Count, existingLocationUpdates.Count, existingLocationDeletes.Count);
        _logger.LogDebug("事業所詳細保存 URL={Base}{Url}", _httpClient.BaseAddress, url);

        // 既存事業所はベースから変更した部分だけを送る。新規登録はベースなしで全部送る。
        // 労保明細に変更があれば、明細は一覧ではなく差分 (追加/更新/削除) で送る。
        var cur = isNew ? null : baseline;
        // A non-null block means the 労保 list differs from the baseline. In that case RouhoList
        // inside Work is forced to null, so the list travels only as the diff. Example: baseline
        // rows with SEQ 5 and 7, work with 5 edited and a new row at SEQ 0 gives inserted [new
        // row], updated [row 5], deleted [7].
        object? changesBlock = BuildRouhoChanges(work, cur);
        // The three location lists are sent exactly as given, for new and existing records alike,
        // with no diffing.
        var wire = new
        {
            Work = BuildWorkWire(work, cur, changesBlock != null),
            changes = changesBlock,  // 労保明細の差分
            provisionalLocations,
            existingLocationUpdates,
            existingLocationDeletes,
        };
        // The OfficeSaveException thrown inside this try is caught by the first handler below and
        // passes out unchanged.
        try
        {
            // 新規登録は POST、修正は PUT
            var response = isNew
                ? await _httpClient.PostAsJsonAsync(url, wire)
                : await _httpClient.PutAsJsonAsync(url, wire);
            // Save failures skip EnsureSuccessOrThrowAsync, because the body is needed both for
            // the user message and for the structured error kinds.
            if (!response.IsSuccessStatusCode)
            {
                // 同時更新や重複コードなど、サーバが判別した理由は例外の種類で区別して返す。
                var (userMessage, rawBody) = await ReadSaveErrorAsync(response);
                // The raw body goes to the log, while callers get only the message chosen by
                // ReadSaveErrorAsync.
                _logger.LogError("事業所詳細保存が失敗: HTTP {Status} {Reason} / Body={Body}", (int)response.StatusCode, response.ReasonPhrase, rawBody);
                // A recognisable body becomes a duplicate-codes, concurrency or
                // office-code-duplicate exception. Anything else becomes a plain
                // OfficeSaveException, and all of them carry the same user message.
                throw ParseStructuredSaveError(rawBody, userMessage) ?? new OfficeSaveException(userMessage);
            }
            var result = await response.Content.ReadFromJsonAsync<SaveDetailResult>();
            // If the body lacks a SEQ, the work's own SEQ is returned. For a new record that is
            // whatever SEQ the unsaved work carried.
            var savedSeq = result?.事業所SEQ ?? work.事業所SEQ;
            // A missing restored array gives an empty list, and null list or label names become
            // empty strings.
            var restored = (result?.restored ?? new List<RestoredEntryBody>())
                .Select(r => new OfficeRestoredEntry { List = r.list ?? "", Label = r.label ?? "", Count = r.count })
                .ToList();
            // Restored entries are logged as label:count pairs joined by commas, or as なし when
            // there are none.
            _logger.LogInformation("事業所詳細保存 成功 Seq={Seq} 更新={Updated} 追加={Inserted} 削除={Deleted} 据置={Skipped} 復元={Restored}", savedSeq, result?.updated ?? 0, result?.inserted ?? 0, result?.deleted ?? 0, result?.skipped ?? 0, restored.Count == 0 ? "なし" : string.Join(",", restored.Select(r => $"{r.Label}:{r.Count}")));
            return new OfficeSaveDetailResult { 事業所SEQ = savedSeq, Restored = restored };
        }
        catch (OfficeSaveException)
        {
            // This handler must stay ahead of the next two. Without it, the OfficeSaveException
            // thrown above would go through the classifier filter and be logged a second time by
            // the general catch.
            throw;   // 判別済み例外は包まずそのまま (「操作は失敗しました」へ変じさせない)
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // Network failures during the send come here and do not become OfficeSaveException.
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所詳細保存");
        }
        catch (Exception ex)
        {
            // Anything else, such as a deserialisation error on a success body, is logged with the
            // SEQ and rethrown.
            _logger.LogError(ex, "事業所詳細保存に失敗 Seq={Seq}", work.事業所SEQ);
            throw;
        }
    }

    // 各ブロック (基本/設定/社保/労保設定/労保明細/所定) のうちベースから変更したものだけ同梱する。
    // 変更のないブロックは null で送る。ベースがなければ全部送る。
    // 比較は JSON シリアライズ結果で行う。
    private static object? BuildWorkWire(OfficeDetailWork w, OfficeDetailWork? b, bool suppressRouhoList = false)
    {
        // With no baseline, the whole work object is serialised as it is.
        if (b == null) return w;
        // Blocks are compared by serialised text, so equality depends on values and property
        // order, not on references. Example: if only Basic was edited, the object carries 事業所SEQ
        // and Basic, and the other five blocks are null.
        return new
        {
            事業所SEQ = w.事業所SEQ,  // 識別用
            Basic = Json(w.Basic) == Json(b.Basic) ? null : w.Basic,
            Setting = Json(w.Setting) == Json(b.Setting) ? null : w.Setting,
            Syaho = Json(w.Syaho) == Json(b.Syaho) ? null : w.Syaho,
            RouhoSet = Json(w.RouhoSet) == Json(b.RouhoSet) ? null : w.RouhoSet,
            RouhoList = suppressRouhoList || Json(w.RouhoList) == Json(b.RouhoList) ? null : w.RouhoList,
            SyoteiList = Json(w.SyoteiList) == Json(b.SyoteiList) ? null : w.SyoteiList,
        };
    }

    // 明細一覧をベースと比べ、追加 (SEQ 0 以下)/更新/削除 (SEQ) に分けた差分を作る。
    // ベースがない、または変更がなければ null。
    private static object? BuildListChanges<T>(
        IReadOnlyList<T>? current, IReadOnlyList<T>? baseline, Func<T, int> seqOf)
    {
        // No baseline means no diff, and the caller then sends the list whole inside the work
        // object.
        if (baseline == null) return null;
        // Identical serialised lists return null, which also leaves RouhoList unsuppressed in
        // BuildWorkWire, where the same comparison nulls it anyway.
        if (Json(current) == Json(baseline)) return null;
        // A null current list counts as empty, so every positive-SEQ baseline row is then reported
        // as deleted.
        var cur = current ?? new List<T>();
        var baseBySeq = new Dictionary<int, T>();
        // Only positive SEQs index the baseline. If a SEQ repeats, the last row with it wins.
        foreach (var r in baseline) { if (seqOf(r) > 0) baseBySeq[seqOf(r)] = r; }
        // Every row with SEQ zero or below counts as inserted, even if it matches a baseline row's
        // content.
        var inserted = cur.Where(r => seqOf(r) <= 0).ToList();
        // A positive-SEQ row counts as updated when its serialised form differs from the baseline
        // row, or when the baseline has no row with that SEQ.
        var updated = cur.Where(r => seqOf(r) > 0 && (!baseBySeq.TryGetValue(seqOf(r), out var v) || Json(r) != Json(v))).ToList();
        var currentSeqs = new HashSet<int>(cur.Where(r => seqOf(r) > 0).Select(seqOf));
        // Deleted holds SEQ numbers only, not rows. Example: baseline {3, 5} and current {3
        // edited, 0 new} give inserted [new], updated [3], deleted [5].
        var deleted = baseline.Where(r => seqOf(r) > 0 && !currentSeqs.Contains(seqOf(r))).Select(seqOf).ToList();
        return new { inserted, updated, deleted };
    }

    /// <summary>
    /// Rows are keyed by 事業所労保SEQ cast to int. A null baseline, as for a new record, yields null.
    /// </summary>
    private static object? BuildRouhoChanges(OfficeDetailWork w, OfficeDetailWork? b) =>
        BuildListChanges(w.RouhoList, b?.RouhoList, r => (int)r.事業所労保SEQ);

    // 判別できる Body (<c>duplicates</c>/<c>reason</c>) を読む。読めなければ null。
    private static OfficeSaveException? ParseStructuredSaveError(string rawBody, string userMessage)
    {
        // Any parse or property error falls to the empty catch and yields null, so the caller
        // falls back to a plain OfficeSaveException.
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(rawBody);
            // A body that is valid JSON but not an object, such as a bare string or an array, is
            // not treated as structured.
            if (doc.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object) return null;
            // Duplicates are checked before reason, so a body carrying both yields the
            // duplicate-codes exception.
            if (doc.RootElement.TryGetProperty("duplicates", out var dups) && dups.ValueKind == System.Text.Json.JsonValueKind.Array)
            {
                // Entries without a string list or an array of codes are skipped, and non-string
                // codes are dropped. If a list name repeats, the later entry's codes replace the
                // earlier ones.
                var byList = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
                foreach (var d in dups.EnumerateArray())
                    if (d.ValueKind == System.Text.Json.JsonValueKind.Object
                        && d.TryGetProperty("list", out var ln) && ln.ValueKind == System.Text.Json.JsonValueKind.String
                        && d.TryGetProperty("codes", out var cs) && cs.ValueKind == System.Text.Json.JsonValueKind.Array)
                        byList[ln.GetString()!] = cs.EnumerateArray()
                            .Where(c => c.ValueKind == System.Text.Json.JsonValueKind.String).Select(c => c.GetString()!).ToList();
                // Example: duplicates [{"list":"a","codes":["01","02"]}] maps a to [01, 02]. An
                // array with no usable entries falls through to the reason check.
                if (byList.Count > 0) return new OfficeSaveDuplicateCodesException(userMessage, byList);
            }
            // Only the two reason values listed map to exceptions; any other string, or a
            // non-string reason, gives null.
            if (doc.RootElement.TryGetProperty("reason", out var rsn) && rsn.ValueKind == System.Text.Json.JsonValueKind.String)
                return rsn.GetString() switch
                {
                    "concurrency" => new OfficeSaveConcurrencyException(userMessage),
                    "officeCodeDuplicate" => new OfficeSaveOfficeCodeDuplicateException(userMessage),
                    _ => null,
                };
        }
        catch { /* 非 JSON */ }
        // Reached when neither key yields an exception.
        return null;
    }

    // 失敗応答から利用者向け文言と生の Body を取り出す。
    //   4xx = サーバが返した message (なければ Body) を利用者向け文言とする
    //   それ以外 = 5xx 等のため定型文言とする
    private static async Task<(string message, string raw)> ReadSaveErrorAsync(HttpResponseMessage response)
    {
        // If reading the body throws, it stays empty and does not replace the original failure.
        string body = "";
        try { body = await response.Content.ReadAsStringAsync(); } catch { }
        var code = (int)response.StatusCode;
        // Any status outside 400 to 499, such as 500 or 503, gets the fixed message, while the raw
        // body is still returned for logging.
        if (code is not (>= 400 and < 500))
            return ("保存に失敗しました。予期しないエラーです。繰り返し発生する場合はお問い合わせください。", body);
        try
        {
            // A 4xx body is tried as JSON first, so a server-supplied message takes priority over
            // the raw text.
            using var doc = System.Text.Json.JsonDocument.Parse(body);
            if (doc.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object
                && doc.RootElement.TryGetProperty("message", out var msg) && msg.ValueKind == System.Text.Json.JsonValueKind.String)
            {
                var m = msg.GetString();
                // A blank or whitespace message is ignored and falls through to the body text.
                if (!string.IsNullOrWhiteSpace(m))
                    return (m!, body);
            }
        }
        catch { /* 非JSON 応答は既定の文言へ */ }
        // A 4xx without a usable message shows the raw body itself, or a short default when the
        // body is blank. Example: 409 with body conflict shows conflict.
        return (string.IsNullOrWhiteSpace(body) ? "保存に失敗しました。" : body, body);
    }

    /// <inheritdoc />
    public async Task<BulkOfficeSaveResult> SaveBulkAsync(IReadOnlyList<BulkOfficeItem> items)
    {
        // Sends all items in one PUT, so one HTTP failure fails the whole batch, while per-item
        // outcomes come back in the body.
        var url = "api/customerdb/galleno/bulk";
        _logger.LogInformation("事業所マスタ一括更新 PUT Count={Count}", items.Count);
        _logger.LogDebug("事業所マスタ一括更新 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            // The items are wrapped under a single Items property, not sent as a bare array.
            var response = await _httpClient.PutAsJsonAsync(url, new { Items = items });
            await EnsureSuccessOrThrowAsync(response, "事業所マスタ一括更新");
            var result = await response.Content.ReadFromJsonAsync<BulkResult>();
            _logger.LogInformation("事業所マスタ一括更新 成功 要求={Count} 更新={Updated} スキップ={Skipped} 失敗={Failed}", items.Count, result?.updated ?? 0, result?.skipped ?? 0, result?.failed ?? 0);
            // With no body, Requested and Updated both fall back to the number of items sent,
            // Skipped and Failed to zero, and FailedSeqs to an empty list.
            return new BulkOfficeSaveResult
            {
                Requested = result?.requested ?? items.Count,
                Updated = result?.updated ?? items.Count,
                Skipped = result?.skipped ?? 0,
                Failed = result?.failed ?? 0,
                FailedSeqs = result?.failedSeqs ?? new List<GallenoSeq>(),
            };
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所マスタ一括更新");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事業所マスタ一括更新に失敗 Count={Count}", items.Count);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<Guid> StartCopyAsync(GallenoSeq sourceSeq, OfficeCopyRequest request)
    {
        // ユーザー名はクエリに乗せるため Uri.EscapeDataString する。
        var name = Uri.EscapeDataString(_appSettings.DisplayName ?? "");
        // The source SEQ goes in the path and the escaped display name in the query. A null
        // DisplayName sends an empty userName.
        var url = $"api/customerdb/galleno/{sourceSeq}/copy?userName={name}";
        _logger.LogInformation("事業所複写 POST (開始) SourceSeq={SourceSeq}", sourceSeq);
        _logger.LogDebug("事業所複写 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, request);
            // Failures use ReadSaveErrorAsync but not ParseStructuredSaveError, so a failed start
            // only ever raises a plain OfficeSaveException.
            if (!response.IsSuccessStatusCode)
            {
                var (userMessage, rawBody) = await ReadSaveErrorAsync(response);
                _logger.LogError("事業所複写の開始が失敗: HTTP {Status} {Reason} / Body={Body}", (int)response.StatusCode, response.ReasonPhrase, rawBody);
                throw new OfficeSaveException(userMessage);
            }
            var result = await response.Content.ReadFromJsonAsync<StartCopyAcceptedResult>();
            _logger.LogInformation("事業所複写 受付 JobId={JobId}", result?.jobId);
            // Guid.Empty is returned when the body is missing.
            return result?.jobId ?? Guid.Empty;
        }
        catch (OfficeSaveException)
        {
            throw;   // 判別済み例外は包まずそのまま (「操作は失敗しました」へ変じさせない)
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所複写の開始");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事業所複写の開始に失敗 SourceSeq={SourceSeq}", sourceSeq);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<OfficeCopyJobStatus> GetCopyJobStatusAsync(Guid jobId)
    {
        // Only Debug logging happens on the normal path of this status check.
        var url = $"api/customerdb/galleno/copy-jobs/{jobId}";
        _logger.LogDebug("事業所複写 ジョブ状態確認 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                var (userMessage, rawBody) = await ReadSaveErrorAsync(response);
                _logger.LogError("事業所複写ジョブ状態確認が失敗: HTTP {Status} {Reason} / Body={Body}", (int)response.StatusCode, response.ReasonPhrase, rawBody);
                // A failed status check raises OfficeSaveException with the chosen user message,
                // like a failed save.
                throw new OfficeSaveException(userMessage);
            }
            // A null body yields a status with only JobId set.
            return await response.Content.ReadFromJsonAsync<OfficeCopyJobStatus>()
                   ?? new OfficeCopyJobStatus { JobId = jobId };
        }
        catch (OfficeSaveException)
        {
            // Keeps the exception from the non-success branch away from the general handler's
            // second log entry.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所複写ジョブ状態確認");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事業所複写ジョブ状態確認に失敗 JobId={JobId}", jobId);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<OfficeActiveCopyJob>> GetActiveCopyJobsAsync()
    {
        // Best effort: any non-success status and any exception, network failures included, yield
        // an empty array, and nothing reaches the caller.
        var url = "api/customerdb/galleno/copy-jobs/active";
        _logger.LogDebug("事業所複写 進行中ジョブ一覧確認 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                // The body is read only for the log, and its user message is discarded.
                var (_, rawBody) = await ReadSaveErrorAsync(response);
                _logger.LogError("事業所複写 進行中ジョブ一覧確認が失敗: HTTP {Status} {Reason} / Body={Body}", (int)response.StatusCode, response.ReasonPhrase, rawBody);
                return Array.Empty<OfficeActiveCopyJob>();
            }
            return await response.Content.ReadFromJsonAsync<List<OfficeActiveCopyJob>>()
                   ?? new List<OfficeActiveCopyJob>();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "事業所複写 進行中ジョブ一覧確認に失敗 (無視)。");
            return Array.Empty<OfficeActiveCopyJob>();
        }
    }

    /// <inheritdoc />
    public async Task DeleteAsync(GallenoSeq 事業所SEQ)
    {
        // The SEQ is written straight into the path, and the verb alone selects deletion.
        var url = $"api/customerdb/galleno/{事業所SEQ}";
        _logger.LogInformation("事業所削除 DELETE Seq={Seq}", 事業所SEQ);
        _logger.LogDebug("事業所削除 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.DeleteAsync(url);
            // サーバが拒否した場合は Body の {message} を利用者向け文言にする。
            if (!response.IsSuccessStatusCode)
            {
                // A 4xx refusal shows the server's message, while other statuses show the fixed
                // text.
                var (userMessage, rawBody) = await ReadSaveErrorAsync(response);
                _logger.LogError("事業所削除が失敗: HTTP {Status} {Reason} / Body={Body}", (int)response.StatusCode, response.ReasonPhrase, rawBody);
                throw new OfficeSaveException(userMessage);
            }
            // No body is read on success.
            _logger.LogInformation("事業所削除 成功 Seq={Seq}", 事業所SEQ);
        }
        catch (OfficeSaveException)
        {
            throw;   // 判別済み例外は包まずそのまま (「操作は失敗しました」へ変じさせない)
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "事業所削除");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事業所削除に失敗 Seq={Seq}", 事業所SEQ);
            throw;
        }
    }

    /// <summary>失敗時は詳細をログに出して HttpRequestException を投げる。</summary>
    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        // Success returns at once, so callers can always call this before reading content.
        if (response.IsSuccessStatusCode)
            return;
        string body = "";
        // A failure reading the body is ignored, so the status error is still reported, with an
        // empty body.
        try { body = await response.Content.ReadAsStringAsync(); } catch { }
        _logger.LogError("{Operation} が失敗: HTTP {Status} {Reason} / Body={Body}", operation, (int)response.StatusCode, response.ReasonPhrase, body);
        // The status code is carried on HttpRequestException.StatusCode, and the message combines
        // the operation, code, reason phrase and body.
        throw new HttpRequestException(
            $"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}",
            null, response.StatusCode);
    }

    /// <summary>
    /// 4 テーブル分の取込行をまとめてサーバへ送る。
    /// <paramref name="duplicateHandling"/> で重複時の動作を指定する。
    /// bound*Fields は各テーブルで取込対象とした項目名。未指定なら空配列を送る。
    /// </summary>
    public async Task<Lanletro.Shared.Import.MasterImportResult> ImportOfficeAsync(
        IReadOnlyList<OfficeImportRowDto> officeRows,
        IReadOnlyList<OfficeSettingImportRowDto> officeSettingRows,
        IReadOnlyList<OfficeSyahoImportRowDto> officeSyahoRows,
        IReadOnlyList<OfficeRouhoSettingImportRowDto> officeRouhoSettingRows,
        Lanletro.Shared.Import.DuplicateHandling duplicateHandling = Lanletro.Shared.Import.DuplicateHandling.Skip,
        IReadOnlyList<string>? boundOfficeFields = null,
        IReadOnlyList<string>? boundOfficeSettingFields = null,
        IReadOnlyList<string>? boundOfficeSyahoFields = null,
        IReadOnlyList<string>? boundOfficeRouhoSettingFields = null)
    {
        // UserIdQuery is evaluated here, outside the try, so any exception it raises reaches the
        // caller without this method's logging.
        var url = $"api/customerdb/galleno/import?{UserIdQuery}";
        // Each row is projected onto an explicit set of fields, so only the listed columns are
        // sent. duplicateHandling goes as its integer value, and each null bound-field list
        // becomes an empty array.
        var payload = new
        {
            office = officeRows.Select(r => new
            {
                事業所コード = r.事業所コード,
                事業所名称 = r.事業所名称,
                事業所カナ名 = r.事業所カナ名,
                事業所略称 = r.事業所略称,
                事業所カナ略称 = r.事業所カナ略称,
                事業開始年月日 = r.事業開始年月日,
                事業形態区分 = r.事業形態区分,
                法人番号 = r.法人番号,
                郵便番号 = r.郵便番号,
                都道府県コード = r.都道府県コード,
                住所1 = r.住所1,
                住所2 = r.住所2,
                住所カナ1 = r.住所カナ1,
                住所カナ2 = r.住所カナ2,
                電話番号 = r.電話番号,
                FAX番号 = r.FAX番号,
                代表者氏名 = r.代表者氏名,
                代表者カナ名 = r.代表者カナ名,
                代表者職名 = r.代表者職名,
                代表者生年月日 = r.代表者生年月日,
                代表者郵便番号 = r.代表者郵便番号,
                代表者都道府県コード = r.代表者都道府県コード,
                代表者住所1 = r.代表者住所1,
                代表者住所2 = r.代表者住所2,
                代表者住所1カナ = r.代表者住所1カナ,
                代表者住所2カナ = r.代表者住所2カナ,
                代表者電話番号 = r.代表者電話番号,
                代表者携帯電話番号 = r.代表者携帯電話番号,
                代表者FAX番号 = r.代表者FAX番号,
                代表者メールアドレス = r.代表者メールアドレス,
                処理コード = r.処理コード,
                地区コード = r.地区コード,
                産業分類コード = r.産業分類コード,
                決算月 = r.決算月,
                メモ = r.メモ,
                契約終了日 = r.契約終了日,
            }).ToList(),
            officeSetting = officeSettingRows.Select(r => new
            {
                給与計算有無 = r.給与計算有無,
                賃金入力方法区分 = r.賃金入力方法区分,
                部門使用有無 = r.部門使用有無,
                給与現金支払初期値設定区分 = r.給与現金支払初期値設定区分,
                社保_控除月区分 = r.社保_控除月区分,
                社保_健保_端数処理法令区分 = r.社保_健保_端数処理法令区分,
                社保_健保_端数処理区分 = r.社保_健保_端数処理区分,
                社保_健保_切上額 = r.社保_健保_切上額,
                社保_健保_介護保険料調整方法 = r.社保_健保_介護保険料調整方法,
                社保_厚年_端数処理法令区分 = r.社保_厚年_端数処理法令区分,
                社保_厚年_端数処理区分 = r.社保_厚年_端数処理区分,
                社保_厚年_切上額 = r.社保_厚年_切上額,
                所得税_年末調整有無 = r.所得税_年末調整有無,
                所得税_計算区分 = r.所得税_計算区分,
                所得税_税務署コード = r.所得税_税務署コード,
                所得税_徴収義務者番号 = r.所得税_徴収義務者番号,
                労保_端数処理区分 = r.労保_端数処理区分,
                雇保_計算区分 = r.雇保_計算区分,
                有給_有給管理区分 = r.有給_有給管理区分,
                有給_繰越区分 = r.有給_繰越区分,
                有給_管理簿作成区分 = r.有給_管理簿作成区分,
                有給_基準日区分 = r.有給_基準日区分,
                有給_付与月_区分 = r.有給_付与月_区分,
                有給_付与月_開始月_事業所単位 = r.有給_付与月_開始月_事業所単位,
                有給_付与月_初年度 = r.有給_付与月_初年度,
                有給_付与日数_区分 = r.有給_付与日数_区分,
                有給_付与日数_初年度 = r.有給_付与日数_初年度,
                有給_付与日数_次年度増加日数 = r.有給_付与日数_次年度増加日数,
                有給_付与日数_次次年度増加日数 = r.有給_付与日数_次次年度増加日数,
                有給_付与日数_上限 = r.有給_付与日数_上限,
                日付入力形式 = r.日付入力形式,
                住民税指定番号 = r.住民税指定番号,
            }).ToList(),
            officeSyaho = officeSyahoRows.Select(r => new
            {
                健保_保険者区分 = r.健保_保険者区分,
                健保_協会支部コード = r.健保_協会支部コード,
                健保_最終番号 = r.健保_最終番号,
                健保_自動採番 = r.健保_自動採番,
                健保_適用年月日 = r.健保_適用年月日,
                健保組合コード = r.健保組合コード,
                健組_編入年月日 = r.健組_編入年月日,
                健組_社会保険事業所整理記号_前 = r.健組_社会保険事業所整理記号_前,
                健組_社会保険事業所整理記号_後 = r.健組_社会保険事業所整理記号_後,
                健組_社会保険事業所番号 = r.健組_社会保険事業所番号,
                厚年_適用区分 = r.厚年_適用区分,
                厚年_適用年月日 = r.厚年_適用年月日,
                基金団体コード = r.基金団体コード,
                基金_加入年月日 = r.基金_加入年月日,
                基金_事業所整理記号_前 = r.基金_事業所整理記号_前,
                基金_事業所整理記号_後 = r.基金_事業所整理記号_後,
                基金_事業所番号 = r.基金_事業所番号,
                健保_社会保険事業所整理記号_漢字 = r.健保_社会保険事業所整理記号_漢字,
                健保_社会保険事業所整理記号_カナ = r.健保_社会保険事業所整理記号_カナ,
                健保_社会保険事業所整理記号_協会けんぽ_前 = r.健保_社会保険事業所整理記号_協会けんぽ_前,
                健保_社会保険事業所整理記号_協会けんぽ_後 = r.健保_社会保険事業所整理記号_協会けんぽ_後,
                健保_社会保険事業所整理記号_CSV用_数字 = r.健保_社会保険事業所整理記号_CSV用_数字,
                健保_社会保険事業所整理記号_CSV用_カナ = r.健保_社会保険事業所整理記号_CSV用_カナ,
                管轄年金事務所コード = r.管轄年金事務所コード,
                健保_社会保険事業所番号 = r.健保_社会保険事業所番号,
                特定適用事業所区分 = r.特定適用事業所区分,
            }).ToList(),
            officeRouhoSetting = officeRouhoSettingRows.Select(r => new
            {
                主となる労災業種 = r.主となる労災業種,
                主となる雇用保険事業種類 = r.主となる雇用保険事業種類,
            }).ToList(),
            duplicateHandling = (int)duplicateHandling,
            boundOfficeFields = boundOfficeFields ?? Array.Empty<string>(),
            boundOfficeSettingFields = boundOfficeSettingFields ?? Array.Empty<string>(),
            boundOfficeSyahoFields = boundOfficeSyahoFields ?? Array.Empty<string>(),
            boundOfficeRouhoSettingFields = boundOfficeRouhoSettingFields ?? Array.Empty<string>(),
        };
        // The four tables go in one POST, so they succeed or fail together at the HTTP level.
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, payload);
            // The object built by ApiErrorReader.BuildImportFailureAsync is thrown as it is, with
            // an empty last argument.
            if (!response.IsSuccessStatusCode)
                throw await Lanletro.Shared.ApiClient.ApiErrorReader.BuildImportFailureAsync(
                    response, _logger, "Officeインポート", "");
            // Reading the success body is left to ImportResponse.ReadAsync.
            return await Lanletro.Shared.Import.ImportResponse.ReadAsync(response.Content);
        }
        catch (Lanletro.Shared.ApiClient.ApiUserFacingException) { throw; }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            // The ApiUserFacingException handler above stops the failure built for a bad status
            // from being reclassified or logged again here.
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "Officeインポート");
        }
        catch (Exception ex)
        {
            // Other exceptions, such as a failure in ImportResponse.ReadAsync, are logged and
            // rethrown.
            _logger.LogError(ex, "Officeインポートに失敗", Array.Empty<object>());
            throw;
        }
    }

    /// <summary>
    /// 事業所労保の取込で行を突き合わせるためのキー一覧を取得する。
    /// </summary>
    public async Task<IReadOnlyList<OfficeRouhoKeyDto>> GetOfficeRouhoKeysAsync()
    {
        // Has no try/catch, unlike the other calls here: network failures reach the caller as
        // raised, while status failures are still logged by EnsureSuccessOrThrowAsync.
        var response = await _httpClient.GetAsync("api/customerdb/jgydetailrouho/keys");
        await EnsureSuccessOrThrowAsync(response, "事業所労保キーの取得");
        // A null body gives an empty key list.
        return await response.Content.ReadFromJsonAsync<List<OfficeRouhoKeyDto>>()
            ?? new List<OfficeRouhoKeyDto>();
    }

    /// <summary>
    /// <c>GallenoDetailRouho</c> の取込行をサーバへ送る。
    /// <paramref name="duplicateHandling"/> で重複時の動作を指定する。
    /// <paramref name="boundFieldIds"/> は取込対象とした項目名。
    /// </summary>
    public async Task<Lanletro.Shared.Import.MasterImportResult> ImportOfficeRouhoAsync(
        IReadOnlyList<OfficeRouhoImportRowDto> rows,
        Lanletro.Shared.Import.DuplicateHandling duplicateHandling = Lanletro.Shared.Import.DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        // Uses a separate jgydetailrouho path, with the same user-id query as the office import.
        var url = $"api/customerdb/jgydetailrouho/import?{UserIdQuery}";
        // boundFieldIds is passed as given, so a null list is serialised as null here, whereas
        // ImportOfficeAsync replaces null with empty arrays.
        var payload = new
        {
            rows = rows.Select(r => new
            {
                事業所コード = r.事業所コード,
                事業所労保コード = r.事業所労保コード,
                労働保険名称 = r.労働保険名称,
                事業場コード = r.事業場コード,
                労保番号1 = r.労保番号1,
                労保番号2 = r.労保番号2,
                労保番号3 = r.労保番号3,
                労保番号4 = r.労保番号4,
                労保枝番号 = r.労保枝番号,
                労保末尾番号 = r.労保末尾番号,
                労保関係成立区分 = r.労保関係成立区分,
                労保関係成立年月日 = r.労保関係成立年月日,
                労保関係適用区分 = r.労保関係適用区分,
                労保関係計算区分 = r.労保関係計算区分,
                労保関係消滅年月日 = r.労保関係消滅年月日,
                労保関係消滅理由 = r.労保関係消滅理由,
                労保保険料支払区分 = r.労保保険料支払区分,
                労保担当者氏名 = r.労保担当者氏名,
                事務組合コード = r.事務組合コード,
                取引銀行コード = r.取引銀行コード,
                事務組合銀行コード = r.事務組合銀行コード,
                雇保事業所番号1 = r.雇保事業所番号1,
                雇保事業所番号2 = r.雇保事業所番号2,
                雇保事業所番号3 = r.雇保事業所番号3,
                雇保区分 = r.雇保区分,
                安定所コード = r.安定所コード,
                監督署コード = r.監督署コード,
                事業概要 = r.事業概要,
                事業種類コード = r.事業種類コード,
                事業種類細目コード = r.事業種類細目コード,
            }).ToList(),
            duplicateHandling = (int)duplicateHandling,
            boundFieldIds = boundFieldIds,
        };
        // Failure handling matches the office import: status failures become the object built by
        // ApiErrorReader, and network failures go to the classifier.
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, payload);
            if (!response.IsSuccessStatusCode)
                throw await Lanletro.Shared.ApiClient.ApiErrorReader.BuildImportFailureAsync(
                    response, _logger, "GallenoDetailRouhoインポート", "");
            return await Lanletro.Shared.Import.ImportResponse.ReadAsync(response.Content);
        }
        catch (Lanletro.Shared.ApiClient.ApiUserFacingException)
        {
            // Lets the user-facing failure built above pass without further logging or wrapping.
            throw;
        }
        catch (Exception ex) when (ApiFailureClassifier.IsNetworkUnreachable(ex))
        {
            throw ApiFailureClassifier.NetworkUnreachable(ex, _logger, "GallenoDetailRouhoインポート");
        }
        catch (Exception ex)
        {
            // Anything not handled above is logged under the import name and rethrown.
            _logger.LogError(ex, "GallenoDetailRouhoインポートに失敗", Array.Empty<object>());
            throw;
        }
    }

    /// <summary>ベースとの比較用に JSON へシリアライズする。</summary>
    internal static string Json(object? o) => System.Text.Json.JsonSerializer.Serialize(o);

    /// <summary>
    /// Body of the code-exists check; a missing property leaves Exists false.
    /// </summary>
    private sealed class CodeExistsResult
    {
        public bool Exists { get; set; }
    }

    /// <summary>
    /// Body of a successful detail save. Lower-case names still bind because ReadFromJsonAsync
    /// matches property names case-insensitively by default.
    /// </summary>
    private sealed class SaveDetailResult
    {
        public GallenoSeq 事業所SEQ { get; set; }
        public int updated { get; set; }
        public int inserted { get; set; }
        public int deleted { get; set; }
        public int skipped { get; set; }
        /// <summary>
        /// Null when the server sends no restored array, which SaveDetailAsync turns into an empty
        /// list.
        /// </summary>
        public List<RestoredEntryBody>? restored { get; set; }
    }

    /// <summary>
    /// One restored entry; null list or label values are replaced with empty strings when mapped.
    /// </summary>
    private sealed class RestoredEntryBody
    {
        public string? list { get; set; }
        public string? label { get; set; }
        public int count { get; set; }
    }

    /// <summary>
    /// Body of a bulk update. Missing numbers read as zero, but SaveBulkAsync replaces fields only
    /// when the whole body is null.
    /// </summary>
    private sealed class BulkResult
    {
        public int requested { get; set; }
        public int updated { get; set; }
        public int skipped { get; set; }
        public int failed { get; set; }
        public List<GallenoSeq>? failedSeqs { get; set; }
    }

    /// <summary>
    /// Body of an accepted copy start; a missing jobId reads as Guid.Empty.
    /// </summary>
    private sealed class StartCopyAcceptedResult
    {
        public Guid jobId { get; set; }
    }
}
