/*
 * Reads Galleno records from two CustomerDb endpoints and maps each one to a GallenoDto: one
 * endpoint is filtered by a user's permission and the other is an unfiltered selection list. Both
 * methods deserialize a JSON list and pass each record's fields through TryMap. TryMap logs and
 * drops any record whose code string GallenoCode.TryCreate rejects. A JSON null body yields an
 * empty list, and only the unfiltered list is re-sorted by code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Galleno;

/// <summary>
/// ICustomerDbGallenoClient の HTTP 実装。
/// ※ Code 型・Seq 型が強く型付けされたので、数値変換・範囲検証は ValueObjects 側に委譲する。
/// </summary>
public class CustomerDbGallenoClient : ICustomerDbGallenoClient
{
    private readonly HttpClient _http;
    private readonly ILogger<CustomerDbGallenoClient> _logger;

    /// <summary>
    /// Every request path is relative, so the injected HttpClient must already have a BaseAddress,
    /// or the GET calls throw before sending.
    /// </summary>
    public CustomerDbGallenoClient(HttpClient http, ILogger<CustomerDbGallenoClient> logger)
    {
        _http = http;
        _logger = logger;
    }

    public async Task<IReadOnlyList<GallenoDto>> GetPermittedGallenoAsync(UserId userId, CancellationToken ct = default)
    {
        // The user id is escaped so characters such as '&' or spaces stay inside the userId query
        // value.
        var records = await _http.GetFromJsonAsync<List<GallenoMasterRecord>>(
            $"api/customerdb/galleno/permitted?userId={Uri.EscapeDataString(userId.RequiredValue(nameof(userId)))}", ct);
        // TryMap returns null for rejected records and OfType drops those nulls; a null records
        // list skips the whole chain and falls through to the empty list, and surviving records
        // keep the server's order.
        return records?.Select(r => TryMap(r.事業所SEQ, r.事業所コード, r.事業所名称, r.事業所カナ名, r.契約満期))
                       .OfType<GallenoDto>().ToList()
               ?? new List<GallenoDto>();
    }

    public async Task<IReadOnlyList<GallenoDto>> GetAllGallenoAsync(CancellationToken ct = default)
    {
        var records = await _http.GetFromJsonAsync<List<GallenoSelectionRecord>>(
            "api/customerdb/galleno/selectlist", ct);
        // Sorting uses GallenoCode's own ordering and runs only on records that passed TryMap.
        return records?.Select(r => TryMap(r.事業所SEQ, r.事業所コード, r.事業所名称, r.事業所カナ名, r.契約満期))
                       .OfType<GallenoDto>()
                       .OrderBy(o => o.Code)
                       .ToList()
               ?? new List<GallenoDto>();
    }

    /// <summary>
    /// Returns null instead of throwing so one bad record cannot fail the whole list. For example,
    /// code "abc" fails TryCreate, logs a warning with the code and sequence, and is skipped. A
    /// missing name or kana becomes an empty string, so the DTO never carries null text.
    /// </summary>
    private GallenoDto? TryMap(GallenoSeq seq, string? codeStr, string? name, string? kana, bool expired)
    {
        if (!GallenoCode.TryCreate(codeStr, out var code))
        {
            _logger.LogWarning(
                "事業所コード '{Code}' を数値に変換できない、または範囲外 (0～999999) のため一覧から除外します (事業所SEQ={Seq})",
                codeStr, seq);
            return null;
        }
        return new GallenoDto(seq, code, name ?? "", kana ?? "", expired);
    }

    /// <summary>
    /// This and GallenoMasterRecord share the same JSON shape but are bound to different endpoints.
    /// </summary>
    private sealed class GallenoSelectionRecord
    {
        [JsonPropertyName("事業所SEQ")]  public GallenoSeq 事業所SEQ { get; set; }
        [JsonPropertyName("事業所コード")]  public string? 事業所コード { get; set; }
        [JsonPropertyName("事業所名称")]  public string? 事業所名称 { get; set; }
        [JsonPropertyName("事業所カナ名")]  public string? 事業所カナ名 { get; set; }
        [JsonPropertyName("契約満期")]    public bool 契約満期 { get; set; }
    }

    private sealed class GallenoMasterRecord
    {
        /// <summary>
        /// Both record types bind the JSON keys by exact name, and a missing 契約満期 key leaves the
        /// flag false.
        /// </summary>
        [JsonPropertyName("事業所SEQ")]  public GallenoSeq 事業所SEQ { get; set; }
        [JsonPropertyName("事業所コード")]  public string? 事業所コード { get; set; }
        [JsonPropertyName("事業所名称")]  public string? 事業所名称 { get; set; }
        [JsonPropertyName("事業所カナ名")]  public string? 事業所カナ名 { get; set; }
        [JsonPropertyName("契約満期")]    public bool 契約満期 { get; set; }
    }
}
