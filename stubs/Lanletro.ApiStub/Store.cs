// Stand-in for the SystemDb, CustomerDb and MailOtp API servers: the in-memory store that every route reads and writes.
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lanletro.ApiStub;

/// <summary>
/// The stand-in's data: JSON rows per table, in memory, under one lock. Rows are kept as the clients send them.
/// seed.json holds only what no client can create: the directory users, a first office, the system-wide masters.
/// </summary>
public sealed class Store
{
    internal static readonly JsonNodeOptions CI = new() { PropertyNameCaseInsensitive = true };
    internal static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web) { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private readonly Dictionary<string, List<JsonObject>> _tables = new();
    private int _seq = 1000;

    public Store()
    {
        using var stream = typeof(Store).Assembly.GetManifestResourceStream("seed.json")!;
        var seed = JsonNode.Parse(stream, CI, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })!.AsObject();
        CustomerId = J.S(seed["customerId"])!;
        DefaultUserId = J.S(seed["defaultUserId"])!;
        AccountLimit = J.I(seed["accountLimit"]);
        foreach (var (name, rows) in seed["tables"]!.AsObject())
            _tables[name] = J.Objs(rows).Select(J.Copy).ToList();
    }

    /// <summary>The customer's contract: sessions are refused until a test's own call sets this.</summary>
    public bool ContractValid { get; set; }

    /// <summary>The domains the customer's contract holds: the base product (HOME) alone until a test's own call adds one.</summary>
    public HashSet<string> ContractedDomains { get; } = new(StringComparer.OrdinalIgnoreCase) { "HOME" };

    public string CustomerId { get; }

    /// <summary>The user a bearer token stands for when it is no JWT carrying an oid.</summary>
    public string DefaultUserId { get; }

    public int AccountLimit { get; }

    internal HubSender Hubs { get; set; } = null!;

    /// <summary>The last one-time password issued per user (the stand-in logs it instead of mailing it).</summary>
    public string? LastOtp(string userId) { lock (this) return J.S(J.Find(T("otp"), "userId", userId)?["otp"]); }

    public List<JsonObject> T(string table) => _tables.TryGetValue(table, out var t) ? t : _tables[table] = [];

    public int Next() => ++_seq;

    public IResult Do(Func<IResult> f) { lock (this) return f(); }

    /// <summary>The per-user CustomerDb settings row (two-factor, layout, favourites), made on first use.</summary>
    public JsonObject Prefs(string userId)
    {
        var row = J.Find(T("prefs"), "userId", userId);
        if (row == null) T("prefs").Add(row = J.Node(new { userId, isRequired = false }));
        return row;
    }
}

/// <summary>JSON helpers shared by the route files.</summary>
internal static class J
{
    public static string? S(JsonNode? n) => n is not JsonValue v ? null
        : v.GetValueKind() != JsonValueKind.String ? v.ToJsonString()
        : v.TryGetValue(out string? s) ? s : JsonSerializer.Deserialize<string>(v.ToJsonString());

    public static int I(JsonNode? n) => int.TryParse(S(n), out var i) ? i : 0;

    public static DateTime? D(JsonNode? n) => D(S(n));

    public static DateTime? D(string? s) => DateTime.TryParse(s, out var d) ? d
        : DateTime.TryParseExact(s, "yyyyMMdd", null, default, out d) ? d : null;

    public static JsonObject New() => new(Store.CI);

    public static JsonObject Node(object o) => JsonSerializer.SerializeToNode(o, Store.Web)!.AsObject();

    public static JsonObject Copy(JsonObject o) => o.DeepClone().AsObject();

    public static IEnumerable<JsonObject> Objs(JsonNode? a) => a is JsonArray arr ? arr.OfType<JsonObject>() : [];

    public static JsonArray Arr(IEnumerable<JsonNode?> items) => new(Store.CI, [.. items.Select(i => i?.DeepClone())]);

    public static JsonObject? Find(IEnumerable<JsonObject> rows, string field, object? value)
        => value == null ? null : rows.FirstOrDefault(r => S(r[field]) == value.ToString());

    /// <summary>The SEQ of the row whose code field holds code, or 0 (unset).</summary>
    public static int SeqOf(IEnumerable<JsonObject> rows, string codeField, string? code, string seqField)
        => string.IsNullOrEmpty(code) ? 0 : I(Find(rows, codeField, code)?[seqField]);

    /// <summary>Copies every property of from onto to, except the names in skip.</summary>
    public static JsonObject Set(JsonObject to, JsonObject from, params string[] skip)
    {
        foreach (var (k, v) in from)
            if (!skip.Contains(k, StringComparer.OrdinalIgnoreCase)) to[k] = v?.DeepClone();
        return to;
    }

    /// <summary>An update body: only its ChangedFields when it names any, else every property but skip.</summary>
    public static void Apply(JsonObject to, JsonObject body, params string[] skip)
    {
        if (body["changedFields"] is JsonArray { Count: > 0 } changed)
            foreach (var f in changed.Select(S).OfType<string>()) to[f] = body[f]?.DeepClone();
        else Set(to, body, [.. skip, "changedFields"]);
    }

    public static JsonObject Without(JsonObject o, params string[] keys) => Set(New(), o, keys);

    /// <summary>Renames the client's wire names to the stored DTO names (import rows sent under other names).</summary>
    public static JsonObject Rename(JsonObject row, IReadOnlyDictionary<string, string>? names)
    {
        var o = New();
        foreach (var (k, v) in row)
            o[names != null && names.TryGetValue(k, out var to) ? to : k] = v is JsonValue && S(v) == "" ? null : v?.DeepClone();
        return o;
    }

    public static IResult Ok(object? o, int status = 200) => Results.Text(
        o is JsonNode n ? n.ToJsonString(Store.Web) : JsonSerializer.Serialize(o, Store.Web),
        "application/json", Encoding.UTF8, status);

    public static IResult Error(int status, string message) => Ok(new { message }, status);

    public static IResult ImportResult(int inserted, int updated, List<object>? failedRows = null) => Ok(new
    {
        inserted, updated, skipped = 0, failed = failedRows?.Count ?? 0,
        failedCodes = Array.Empty<string>(), failedRows = failedRows ?? [],
    });
}
