/*
 * Keeps process-wide, read-only copies of a fixed set of code masters plus six lookup maps, and
 * serves name lookups from memory. WarmUpAsync starts one background load at startup, and
 * EnsureWarmedAsync shares that same task, so callers can await a load that is already running.
 * LoadAllAsync fetches every map in parallel through services resolved from a fresh scope. Each
 * successful map is stored as it arrives. If any fetch fails, the cache is marked unsuccessful and
 * the next EnsureWarmedAsync reloads everything. Until a map has loaded, readers get an empty map,
 * and the name methods fall back to returning the code itself.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.GALLENO.Services.MasterLookup;
using Lanletro.Shared.Services.CodeMaster;
using Lanletro.Shared.Startup;

namespace Lanletro.Domain.GALLENO.Services.MasterCache;

/// <summary>
/// 静的マスタ（コードマスタ群 + 官公署・都道府県などの Lookup）をプロセス単位で事前キャッシュする実装。
/// </summary>
public class StaticMasterCache : IStaticMasterCache, IStartupWarmup
{
    // 事前取得対象のコードマスタキー
    private static readonly string[] CodeKeys =
    {
        "business_type_id", "ky_calc_flg", "pay_input_id", "nencyo_flg", "income_tax_calc_id",
        "dept_use_flg", "galleno_kenpo_insurer_id", "galleno_konen_id", "spec_galleno_id",
        "legal_holiday_week", "regular_holiday_week",
        "paid_leave_grand_id", "paid_leave_grand_day_id", "paid_leave_std_date_id",
        "konen_round_leagal_id", "konen_round_id", "kaigo_adjust_method", "syaho_deduction_mm_id", "koho_id",
        "rouho_round_id", "ky_pay_cash_flg", "paid_leave_mng_id", "paid_leave_rest_id", "paid_leave_record_id",
        "galleno_kenpo_auto", "date_fmt_inp", "close_day", "pay_date", "pay_month_id", "pay_holiday_id", "pay_mm_disp_id"
    };

    /// <summary>
    /// Shared empty fallback for a code key that has not been loaded and for each lookup map before
    /// its first successful load, so readers never see null.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> Empty = new Dictionary<string, string>();

    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<StaticMasterCache> _logger;
    /// <summary>
    /// _warmTask is the single in-flight or last-finished load, guarded by _lock; _succeeded is
    /// volatile so EnsureWarmedAsync can read it without taking the lock.
    /// </summary>
    private Task? _warmTask;
    private volatile bool _succeeded;
    private readonly object _lock = new();

    /// <summary>
    /// Written concurrently by one task per code key, so every access, including CodeMap, goes
    /// through lock (_codeMaps).
    /// </summary>
    private readonly Dictionary<string, IReadOnlyDictionary<string, string>> _codeMaps =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Each lookup field is replaced as a whole reference by its own load task; if a reload fails,
    /// the field keeps its previous map rather than going back to Empty.
    /// </summary>
    private IReadOnlyDictionary<string, string> _pref = Empty;
    private IReadOnlyDictionary<string, string> _pension = Empty;
    private IReadOnlyDictionary<string, string> _tax = Empty;
    private IReadOnlyDictionary<string, string> _rosai = Empty;
    private IReadOnlyDictionary<string, string> _kantoku = Empty;
    private IReadOnlyDictionary<string, string> _anteijo = Empty;

    public StaticMasterCache(IServiceScopeFactory scopeFactory, ILogger<StaticMasterCache> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    /// <summary>
    /// 起動時の事前取得（<see cref="IStartupWarmup"/>）。取得を開始するだけで完了は待たない
    /// （<see cref="EnsureWarmedAsync"/> は同じ取得 Task を共有する）。
    /// </summary>
    public Task WarmUpAsync(CancellationToken cancellationToken = default)
    {
        BeginWarmUp();
        return Task.CompletedTask;
    }

    public Task EnsureWarmedAsync()
    {
        // 取得済みなら即完了、未完了なら構築中（または再試行）の Task を返す
        if (_succeeded) return Task.CompletedTask;
        return BeginWarmUp();
    }

    // 未開始、または前回が失敗で終わっている場合だけ取得を開始する
    private Task BeginWarmUp()
    {
        lock (_lock)
        {
            // Starts a new load only when none exists or the last one finished unsuccessfully; a
            // running load, or a finished successful one, is returned as is, so concurrent callers
            // share one fetch.
            if (_warmTask is null || (_warmTask.IsCompleted && !_succeeded))
            {
                // Cleared before the new task starts so a reader cannot see a success flag left
                // over from an earlier load while this one runs.
                _succeeded = false;
                _warmTask = Task.Run(LoadAllAsync);
            }
            return _warmTask;
        }
    }

    private async Task LoadAllAsync()
    {
        var ok = true;

        try
        {
            // The scope is disposed only after Task.WhenAll below has finished, so the resolved
            // services stay alive for every parallel fetch.
            using var scope = _scopeFactory.CreateScope();
            var code = scope.ServiceProvider.GetService<ICodeMasterService>();
            var lookup = scope.ServiceProvider.GetService<IMasterLookupService>();

            // 失敗しても他の事前取得は継続し、並列に取得する
            var tasks = new List<Task<bool>>();
            // A service that is not registered is skipped; its maps stay empty, and the skip does
            // not count as a failure.
            if (code is not null)
            {
                foreach (var codeKey in CodeKeys)
                {
                    var key = codeKey; // クロージャ用にキャプチャ
                    tasks.Add(Task.Run(async () =>
                    {
                        try
                        {
                            var opts = await code.GetOptionsOrThrowAsync(key);
                            // Duplicate codes keep the first name returned: options
                            // (A,"x"),(A,"y") give A → "x".
                            var map = opts.GroupBy(o => o.Code).ToDictionary(g => g.Key, g => g.First().Name);
                            lock (_codeMaps) { _codeMaps[key] = map; }
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // 取得失敗はログに残し、失敗として集約する
                            _logger.LogWarning(ex, "コードマスタ {Key} の事前取得に失敗", key);
                            return false;
                        }
                    }));
                }
            }

            if (lookup is not null)
            {
                // Each lookup fetch is wrapped by Safe, so one failure is logged and reported as
                // false instead of cancelling the other fetches.
                tasks.Add(Safe(async () => { _pref = await lookup.GetPrefectureMapAsync(); }, "都道府県"));
                tasks.Add(Safe(async () => { _pension = await lookup.GetPensionOfficeMapAsync(); }, "年金事務所"));
                tasks.Add(Safe(async () => { _tax = await lookup.GetTaxOfficeMapAsync(); }, "税務署"));
                tasks.Add(Safe(async () => { _rosai = await lookup.GetWorkersCompBizTypeMapAsync(); }, "労災事業種類"));
                tasks.Add(Safe(async () => { _kantoku = await lookup.GetLaborStandardsOfficeMapAsync(); }, "労働基準監督署"));
                tasks.Add(Safe(async () => { _anteijo = await lookup.GetHelloWorkOfficeMapAsync(); }, "公共職業安定所"));
            }

            // ok is true only if every code key and every lookup fetch reported true; with no
            // tasks at all, All over the empty array is true.
            var results = await Task.WhenAll(tasks);
            ok = results.All(r => r);
        }
        // 事前取得全体の失敗はログに残し、次回利用時の再取得に委ねる
        catch (Exception ex)
        {
            ok = false;
            _logger.LogWarning(ex, "静的マスタの事前キャッシュ中に例外 (利用時に再取得します)");
        }

        // Set only after all fetches finish, so maps that did load stay usable even when ok is
        // false and a retry is pending.
        _succeeded = ok;
        if (ok)
            _logger.LogInformation("静的マスタの事前キャッシュ完了 (codeKeys={Count})", _codeMaps.Count);
        else
            _logger.LogWarning("静的マスタの事前キャッシュが一部失敗。次回利用時に再取得します");
    }

    private async Task<bool> Safe(Func<Task> action, string label)
    {
        try { await action(); return true; }
        catch (Exception ex) { _logger.LogWarning(ex, "{Label}の事前取得に失敗", label); return false; }
    }

    public IReadOnlyDictionary<string, string> CodeMap(string codeKey)
    {
        lock (_codeMaps)
            return _codeMaps.TryGetValue(codeKey, out var m) ? m : Empty;
    }

    public string CodeName(string codeKey, string code)
    {
        // Null or empty code gives ""; a code missing from its map, or a key never loaded, returns
        // the code itself, e.g. CodeName("close_day","99") → "99" with no entry.
        if (string.IsNullOrEmpty(code)) return "";
        return CodeMap(codeKey).TryGetValue(code, out var n) ? n : code;
    }

    public string PrefName(string code) => Lookup(_pref, code);
    public string PensionName(string code) => Lookup(_pension, code);
    public string TaxName(string code) => Lookup(_tax, code);
    public string RosaiName(string code) => Lookup(_rosai, code);
    public string KantokuName(string code) => Lookup(_kantoku, code);
    public string AnteijoName(string code) => Lookup(_anteijo, code);

    private static string Lookup(IReadOnlyDictionary<string, string> map, string code)
    {
        if (string.IsNullOrEmpty(code)) return "";
        return map.TryGetValue(code, out var n) ? n : code;
    }

    /// <summary>
    /// These return whichever map instance is current at the time of the call; a later reload
    /// replaces the field but not a map a caller already holds.
    /// </summary>
    public IReadOnlyDictionary<string, string> PrefMap => _pref;
    public IReadOnlyDictionary<string, string> PensionMap => _pension;
    public IReadOnlyDictionary<string, string> TaxMap => _tax;
    public IReadOnlyDictionary<string, string> RosaiMap => _rosai;
    public IReadOnlyDictionary<string, string> KantokuMap => _kantoku;
    public IReadOnlyDictionary<string, string> AnteijoMap => _anteijo;
}
