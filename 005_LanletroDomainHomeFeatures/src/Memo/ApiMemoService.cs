/*
 * Wraps the customer database memo Web API in the memo service interface and turns its occurrence
 * and filter data into list, calendar, detail and filter models for the home screen. Create,
 * update, delete and repeat-rule calls send the current user id in the query string and throw on a
 * non-success status. The read methods log failures and return an empty list or null instead.
 * Weekly and calendar reads fetch the user's office codes first, then the occurrences in a date
 * range, then the per-filter settings. Category names and colors are then looked up from those
 * settings by FilterKey, case-insensitively.
 */
using System.Linq;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.Home.Features.Memo;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Models;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// WebAPIベースでメモデータにアクセスするサービスクラス
/// </summary>
public class ApiMemoService : ApiClientBase, IMemoService
{
    /// <summary>
    /// Supplies the current UserId. It goes into every write query string and every range or filter
    /// request body, and ResolveFilterName uses it to spot the user's own "U|" filter.
    /// </summary>
    private readonly IAppSettingsService _appSettings;
    /// <summary>
    /// Source of the office list. It yields the positive numeric codes sent with range and filter
    /// requests and the code-to-name lookup used for filter names.
    /// </summary>
    private readonly IGallenoListProvider _gallenoListProvider;
    private readonly ILogger<ApiMemoService> _logger;

    /// <summary>
    /// The HttpClient is handed to ApiClientBase, which exposes it as _httpClient and backs the
    /// GetAsync and PostAsync helpers used below.
    /// </summary>
    public ApiMemoService(
        HttpClient httpClient,
        IAppSettingsService appSettings,
        IGallenoListProvider gallenoListProvider,
        ILogger<ApiMemoService> logger)
        : base(httpClient)
    {
        _appSettings = appSettings;
        _gallenoListProvider = gallenoListProvider;
        _logger = logger;
    }

    /// <summary>
    /// Posts a new memo and returns the id the server assigns. A memo without GallenoSeq carries
    /// the current UserId in its body, while an office memo sends userId as null.
    /// </summary>
    public async Task<MemoId> CreateMemoAsync(CreateMemoRequest request)
    {
        // 利用者事業所メモ（gallenoSeq 指定なし）は UserId を紐付ける
        var userId = request.GallenoSeq == null ? _appSettings.UserId.Value : null;
        // isShared is always sent as false, so this method never creates a shared memo. A blank or
        // whitespace-only Body is sent as null rather than as an empty string.
        var memoRequest = new
        {
            request.GallenoSeq,
            userId,
            isShared = false,
            request.StartDate,
            request.Duration,
            request.Title,
            Body = string.IsNullOrWhiteSpace(request.Body) ? null : request.Body,
            request.RepeatRule
        };

        // EnsureSuccessStatusCode below throws HttpRequestException on any non-2xx status, so
        // callers see a failed create as an exception.
        var response = await _httpClient.PostAsJsonAsync(
            $"api/customerdb/memos?userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}",
            memoRequest);
        response.EnsureSuccessStatusCode();

        // APIはintを返すがImplicitのMemoIdがnullを受け付けないのでラッパー経由で変換
        var result = await response.Content.ReadFromJsonAsync<CreateMemoResult>();
        // A missing or null response body yields MemoId.Unset instead of throwing.
        return result?.MemoId ?? MemoId.Unset;
    }

    /// <summary>
    /// Follows the same body rules as CreateMemoAsync, but sends neither isShared nor RepeatRule.
    /// Repeat changes go through UpdateRepeatRuleAsync and RemoveRepeatRuleAsync.
    /// </summary>
    public async Task UpdateMemoAsync(MemoId memoId, UpdateMemoRequest request)
    {
        var userId = request.GallenoSeq == null ? _appSettings.UserId.Value : null;
        var memoRequest = new
        {
            request.GallenoSeq,
            userId,
            request.StartDate,
            request.Duration,
            request.Title,
            Body = string.IsNullOrWhiteSpace(request.Body) ? null : request.Body
        };

        var response = await _httpClient.PutAsJsonAsync(
            $"api/customerdb/memos/{memoId}?userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}",
            memoRequest);
        response.EnsureSuccessStatusCode();
    }

    public async Task DeleteMemoAsync(MemoId memoId)
    {
        var response = await _httpClient.DeleteAsync(
            $"api/customerdb/memos/{memoId}?userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}");
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Cancels a single occurrence of a repeating memo, identified by targetDate, through the
    /// repeat-exceptions endpoint. The memo and its rule stay in place.
    /// </summary>
    public async Task CancelMemoOccurrenceAsync(MemoId memoId, DateTime targetDate)
    {
        var response = await _httpClient.PostAsJsonAsync(
            $"api/customerdb/memos/{memoId}/repeat-exceptions/cancel?userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}",
            new { targetDate });
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Replaces the memo's repeat rule with the request as given.
    /// </summary>
    public async Task UpdateRepeatRuleAsync(MemoId memoId, CreateRepeatRuleRequest request)
    {
        var response = await _httpClient.PutAsJsonAsync(
            $"api/customerdb/memos/{memoId}/repeat-rule?userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}",
            request);
        response.EnsureSuccessStatusCode();
    }

    public async Task RemoveRepeatRuleAsync(MemoId memoId)
    {
        var response = await _httpClient.DeleteAsync(
            $"api/customerdb/memos/{memoId}/repeat-rule?userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}");
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Posts fromDate to the repeat rule's until-date endpoint, which ends the series from that
    /// date on.
    /// </summary>
    public async Task TerminateMemoFromDateAsync(MemoId memoId, DateTime fromDate)
    {
        var response = await _httpClient.PostAsJsonAsync(
            $"api/customerdb/memos/{memoId}/repeat-rule/until-date?userId={Uri.EscapeDataString(_appSettings.UserId.RequiredValue())}",
            new { fromDate });
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Builds the home list for today through seven days ahead. Hidden filters are dropped and the
    /// rest are grouped into dated labels. Any exception is logged and turned into an empty list.
    /// </summary>
    public async Task<IReadOnlyList<MemoListLabel>> GetWeeklyMemosAsync()
    {
        try
        {
            var today = DateTime.Today;
            var rangeStart = today;
            // Both bounds come from DateTime.Today, so they are midnight values. RangeEnd is
            // midnight seven days after today.
            var rangeEnd = today.AddDays(7);
            // Calls the office provider once here, and GetMemoFilterItemsAsync calls it again
            // below.
            var gallenoCodes = await GetGallenoCodesAsync();

            var request = new
            {
                RangeStart = rangeStart,
                RangeEnd = rangeEnd,
                UserId = _appSettings.UserId,
                GallenoCodes = gallenoCodes
            };
            var occurrences = await PostAsync<object, List<MemoOccurrenceDto>>(
                "api/customerdb/memos/occurrences/range/v2",
                request);

            // Returns before the filter-settings request is made, so an empty range costs only one
            // API call.
            if (occurrences == null || occurrences.Count == 0)
            {
                return Array.Empty<MemoListLabel>();
            }

            // サーバー側で権限判定済み（表示可否 + 色）
            var filterItems = await GetMemoFilterItemsAsync();
            // Keys are matched ignoring case. Two settings whose keys differ only by case make
            // ToDictionary throw, and the catch below then returns an empty list.
            var filterMap = filterItems.ToDictionary(f => f.FilterKey, StringComparer.OrdinalIgnoreCase);

            // An occurrence whose FilterKey has no setting is kept. One with a setting is kept
            // only when that setting is Visible.
            var visibleOccurrences = occurrences
                .Where(o => !filterMap.TryGetValue(o.FilterKey, out var fi) || fi.Visible)
                .ToList();

            return GroupMemosIntoLabels(visibleOccurrences, today, filterMap);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "メモ一覧の取得に失敗しました。");
            return Array.Empty<MemoListLabel>();
        }
    }

    /// <summary>
    /// Loads one memo and maps it to the edit model, returning null when the body is empty or any
    /// exception occurs.
    /// </summary>
    public async Task<MemoEditModel?> GetMemoDetailAsync(MemoId memoId)
    {
        try
        {
            var detail = await GetAsync<MemoDetailDto>($"api/customerdb/memos/{memoId}");
            if (detail == null) return null;

            // EndDate is inclusive: StartDate plus Duration minus one day. Duration 1 gives
            // EndDate equal to StartDate, and Duration 3 gives StartDate plus two days. A missing
            // RepeatInterval becomes 1, and Category ignores the filter settings.
            return new MemoEditModel
            {
                MemoId = detail.MemoId,
                GallenoSeq = detail.GallenoSeq,
                Category = ResolveMemoCategory(
                    detail.GroupId,
                    detail.GallenoSeq,
                    detail.UserId,
                    detail.IsShared),
                Title = detail.Title,
                Body = detail.Body ?? string.Empty,
                StartDate = detail.StartDate,
                EndDate = detail.StartDate.AddDays(detail.Duration - 1),
                IsRepeat = detail.IsRepeat,
                RepeatDescription = detail.RepeatDescription,
                RepeatFrequency = detail.RepeatFrequency,
                RepeatInterval = detail.RepeatInterval ?? 1,
                RepeatUntilDate = detail.RepeatUntilDate,
                RepeatOptions = detail.RepeatOptions?
                    .Select(o => new MemoRepeatOptionData
                    {
                        OptionType = o.OptionType,
                        OptionValue = o.OptionValue
                    })
                    .ToList()
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "メモ詳細の取得に失敗しました。MemoId={MemoId}", memoId);
            return null;
        }
    }

    /// <summary>
    /// Uses the same range request as the weekly list, but applies no visibility filter. filterMap
    /// here only supplies category names, and every item gets the fixed color "#999".
    /// </summary>
    public async Task<IReadOnlyList<MemoCalendarItem>> GetMemoCalendarItemsAsync(DateTime rangeStart, DateTime rangeEnd)
    {
        try
        {
            var gallenoCodes = await GetGallenoCodesAsync();

            var request = new
            {
                RangeStart = rangeStart,
                RangeEnd = rangeEnd,
                UserId = _appSettings.UserId,
                GallenoCodes = gallenoCodes
            };

            var occurrences = await PostAsync<object, List<MemoOccurrenceDto>>(
                "api/customerdb/memos/occurrences/range/v2",
                request);

            if (occurrences == null || occurrences.Count == 0)
            {
                return Array.Empty<MemoCalendarItem>();
            }

            var filterItems = await GetMemoFilterItemsAsync();
            // A case-only duplicate FilterKey makes ToDictionary throw, which ends in the empty
            // result from the catch below.
            var filterMap = filterItems.ToDictionary(f => f.FilterKey, StringComparer.OrdinalIgnoreCase);

            return occurrences
                .Select(e => new MemoCalendarItem
                {
                    MemoId = e.MemoId,
                    FilterKey = e.FilterKey,
                    Category = ResolveCategoryName(e, filterMap),
                    Title = e.Title,
                    Start = e.StartDate,
                    End = e.EndDate,
                    Color = "#999"
                })
                .ToList()
                .AsReadOnly();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "メモカレンダーの取得に失敗しました。");
            return Array.Empty<MemoCalendarItem>();
        }
    }

    /// <summary>
    /// Syncs the user's filter settings with the server, sending the user id and office codes, and
    /// names each filter for display. Any failure outside the inner office lookup returns an empty
    /// list.
    /// </summary>
    public async Task<IReadOnlyList<MemoFilterItem>> GetMemoFilterItemsAsync()
    {
        try
        {
            // 事業所名解決用にJGY一覧を取得
            var gallenoList = new List<GallenoDto>();
            // Maps numeric office code to office name for ResolveFilterName. If two offices share
            // a code, the later one in the list wins.
            var gallenoLookup = new Dictionary<int, string>();
            // An office-list failure is caught separately, so the sync still runs with an empty
            // code list and an empty lookup. Office filters are then named "code 不明な事業所".
            try
            {
                var list = await _gallenoListProvider.GetGallenoListAsync();
                gallenoList = list.ToList();
                foreach (var galleno in gallenoList)
                {
                    if (galleno.Code.ToNumber() is int n)
                    {
                        gallenoLookup[n] = galleno.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "事業所一覧の取得に失敗しました。フィルタ名称はキーのまま表示します。");
            }

            // 利用者の事業所コードリスト
            var gallenoCodes = gallenoList.Select(j => j.Code.ToNumber()).Where(c => c.HasValue && c.Value > 0).Select(c => c!.Value).ToList();

            // サーバーへ投げる権限リクエスト
            var requestBody = new
            {
                UserId = _appSettings.UserId,
                GallenoCodes = gallenoCodes
            };

            var response = await PostAsync<object, List<MemoFilterSettingDto>>(
                "api/customerdb/memos/filter-settings/sync",
                requestBody);

            if (response == null || response.Count == 0)
            {
                return Array.Empty<MemoFilterItem>();
            }

            // Colors come back normalized to carry a leading '#', and Visible mirrors the server's
            // IsVisible flag.
            return response
                .Select(s => new MemoFilterItem
                {
                    FilterKey = s.FilterKey,
                    Name = ResolveFilterName(s.FilterKey, gallenoLookup),
                    Visible = s.IsVisible,
                    Color = NormalizeColor(s.Color)
                })
                .ToList()
                .AsReadOnly();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "フィルタ設定の取得に失敗しました。");
            return Array.Empty<MemoFilterItem>();
        }
    }

    /// <summary>
    /// Returns the server palette with every entry normalized by NormalizeColor. A null body, an
    /// empty list or an error gives an empty list.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetColorPaletteAsync()
    {
        try
        {
            var response = await GetAsync<List<string>>("api/customerdb/memos/color-palette");
            if (response == null || response.Count == 0)
            {
                return Array.Empty<string>();
            }

            return response.Select(c => NormalizeColor(c)).ToList().AsReadOnly();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "カラーパレットの取得に失敗しました。");
            return Array.Empty<string>();
        }
    }

    /// <summary>
    /// Saves a filter's color. A non-success status is only logged and never thrown, so callers
    /// cannot tell whether the save succeeded.
    /// </summary>
    public async Task UpdateFilterColorAsync(string filterKey, string color)
    {
        try
        {
            // TrimStart removes every leading '#', so "#ff0000" is sent as "ff0000".
            // NormalizeColor adds one '#' back when settings are read.
            var hex = color.TrimStart('#');
            var body = new
            {
                UserId = _appSettings.UserId,
                Color = hex
            };

            // filterKey is escaped because it sits in the path, and keys such as "J|..." contain
            // '|'.
            var response = await _httpClient.PutAsJsonAsync(
                $"api/customerdb/memos/filter-settings/{Uri.EscapeDataString(filterKey)}/color",
                body);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("フィルタ色更新失敗: Status={Status}", (int)response.StatusCode);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "フィルタ色更新でエラーが発生しました。");
        }
    }

    /// <summary>
    /// Saves a filter's visibility. It follows the same log-and-continue handling as
    /// UpdateFilterColorAsync.
    /// </summary>
    public async Task UpdateFilterVisibilityAsync(string filterKey, bool isVisible)
    {
        try
        {
            var body = new
            {
                UserId = _appSettings.UserId,
                IsVisible = isVisible
            };

            var response = await _httpClient.PutAsJsonAsync(
                $"api/customerdb/memos/filter-settings/{Uri.EscapeDataString(filterKey)}/visibility",
                body);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("フィルタ表示可否更新失敗: Status={Status}", (int)response.StatusCode);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "フィルタ表示可否更新でエラーが発生しました。");
        }
    }

    /// <summary>
    /// Returns the positive numeric office codes for the range requests. On a provider error it
    /// logs and returns an empty list, and the request is still sent.
    /// </summary>
    private async Task<List<int>> GetGallenoCodesAsync()
    {
        try
        {
            var gallenoList = await _gallenoListProvider.GetGallenoListAsync();
            return gallenoList
                .Select(j => j.Code.ToNumber())
                .Where(c => c.HasValue && c.Value > 0)
                .Select(c => c!.Value)
                .ToList();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "事業所コード取得に失敗しました。事業所名の解決だけが効かなくなります。");
            return new List<int>();
        }
    }

    /// <summary>
    /// メモ表示データを日付グループでラベル化する
    /// </summary>
    private static IReadOnlyList<MemoListLabel> GroupMemosIntoLabels(
        List<MemoOccurrenceDto> entries,
        DateTime today,
        Dictionary<string, MemoFilterItem> filterMap)
    {
        // Labels come out in this order: one overdue label first if any entry is overdue, then one
        // label per distinct start and end date pair.
        var labels = new List<MemoListLabel>();

        // 期限切れグループ
        var overdueEntries = entries.Where(e => e.EndDate < today).ToList();
        // An entry is overdue when its EndDate is before midnight today, so an entry ending later
        // today is not overdue.
        if (overdueEntries.Any())
        {
            labels.Add(new MemoListLabel
            {
                Label = "期限切れ",
                IsOverdue = true,
                Items = overdueEntries.Select(e => ToMemoItem(e, filterMap)).ToList()
            });
        }

        // 当日以降のデータ
        var futureEntries = entries.Where(e => e.EndDate >= today).ToList();
        // Groups by start and end date. Groups are ordered by start, then by whether they are
        // single-day, then by end. Because false sorts before true, for the same start a group
        // whose End is not Start plus one day is listed before the single-day group.
        var dateGroups = futureEntries
            .GroupBy(e => new { Start = e.StartDate.Date, End = e.EndDate.Date })
            .OrderBy(g => g.Key.Start)
            .ThenBy(g => g.Key.End.AddDays(-1) == g.Key.Start)
            .ThenBy(g => g.Key.End);

        foreach (var group in dateGroups)
        {
            // End is treated as one day past the last shown day. Start D with End D+1 gives the
            // single label D. Start D with End D+3 gives "D ～ D+2", with dates formatted as
            // yyyy/MM/dd.
            var label = group.Key.Start == group.Key.End.AddDays(-1)
                ? group.Key.Start.ToString("yyyy/MM/dd")
                : $"{group.Key.Start:yyyy/MM/dd} ～ {group.Key.End.AddDays(-1):yyyy/MM/dd}";

            labels.Add(new MemoListLabel
            {
                Label = label,
                IsOverdue = false,
                Items = group.Select(e => ToMemoItem(e, filterMap)).ToList()
            });
        }

        return labels.AsReadOnly();
    }

    /// <summary>
    /// Takes the color from the matching filter setting, or "#999" when none exists. A RepeatRuleId
    /// above zero marks the item as repeating.
    /// </summary>
    private static MemoItem ToMemoItem(MemoOccurrenceDto entry, Dictionary<string, MemoFilterItem> filterMap)
    {
        var color = filterMap.TryGetValue(entry.FilterKey, out var fi) ? fi.Color : "#999";
        return new MemoItem
        {
            MemoId = entry.MemoId,
            StartDate = entry.StartDate,
            EndDate = entry.EndDate,
            Category = ResolveCategoryName(entry, filterMap),
            Title = entry.Title,
            IsRepeat = entry.RepeatRuleId > 0,
            RepeatDescription = entry.RepeatDescription,
            FilterKey = entry.FilterKey,
            Color = color
        };
    }

    /// <summary>
    /// Prefers a non-empty name from the filter settings. Next it tries an office key such as
    /// "J|123", which becomes "123 不明な事業所". Otherwise it falls back to the shared, office or
    /// personal category.
    /// </summary>
    private static string ResolveCategoryName(MemoOccurrenceDto entry, Dictionary<string, MemoFilterItem> filterMap)
    {
        if (filterMap.TryGetValue(entry.FilterKey, out var filterItem) && !string.IsNullOrEmpty(filterItem.Name))
        {
            return filterItem.Name;
        }

        // フォールバック: FilterKeyが J| なら JGY番号 + 不明
        if (entry.FilterKey?.Length > 2 && entry.FilterKey.StartsWith("J|"))
        {
            // Reaching here requires the key to be longer than two characters and start with "J|".
            // A non-numeric remainder skips to the category fallback.
            var gallenoStr = entry.FilterKey;
            if (int.TryParse(gallenoStr.Substring(2, gallenoStr.Length - 2), out var gallenoCode))
            {
                return $"{gallenoCode} 不明な事業所";
            }
        }

        return ResolveMemoCategory(entry);
    }

    /// <summary>
    /// Passes the occurrence's fields to the shared precedence rule, which the detail view also
    /// uses.
    /// </summary>
    private static string ResolveMemoCategory(MemoOccurrenceDto entry)
    {
        return ResolveMemoCategory(entry.GroupId, entry.GallenoSeq, entry.UserId, entry.IsShared);
    }

    /// <summary>
    /// Precedence is shared, then office (GallenoSeq present), then personal. GroupId and UserId do not
    /// change the result.
    /// </summary>
    private static string ResolveMemoCategory(int? groupId, int? gallenoSeq, UserId userId, bool isShared)
    {
        if (isShared)
        {
            return "全社メモ";
        }

        if (gallenoSeq.HasValue)
        {
            return "事業所メモ";
        }

        return "個人メモ";
    }

    /// <summary>
    /// A null or empty color becomes "#999". A value without a leading '#' gets one, so "abc"
    /// becomes "#abc".
    /// </summary>
    private static string NormalizeColor(string color)
    {
        if (string.IsNullOrEmpty(color)) return "#999";
        return color.StartsWith('#') ? color : "#" + color;
    }

    /// <summary>
    /// Turns a filter key into a display name. "J|" keys with a numeric code become "code name", or
    /// "code 不明な事業所" when the code is not in the lookup. Any other key, including "J|" with a
    /// non-numeric code, is returned unchanged unless it starts with "U|".
    /// </summary>
    private string ResolveFilterName(string filterKey, Dictionary<int, string> gallenoLookup)
    {
        if (filterKey.StartsWith("J|"))
        {
            var galleno = filterKey.Substring(2, filterKey.Length - 2);
            if (int.TryParse(galleno, out var code))
            {
                return gallenoLookup.TryGetValue(code, out var name)
                    ? $"{code} {name}"
                    : $"{code} 不明な事業所";
            }
        }
        // The user part is compared to the current UserId ignoring case. A match is shown as the
        // personal category.
        if (filterKey.StartsWith("U|"))
        {
            var userPart = filterKey.Substring(2, filterKey.Length - 2);
            if (string.Equals(userPart, (string)_appSettings.UserId, StringComparison.OrdinalIgnoreCase))
            {
                return "個人メモ";
            }
            // Another user's key shows at most the first eight characters of its id. For
            // "U|abcdefghij" this gives "ユーザー(abcdefgh)".
            return $"ユーザー({userPart[..Math.Min(8, userPart.Length)]})";
        }
        return filterKey;
    }

    /// <summary>
    /// CreateMemoのAPIレスポンス
    /// （WebAPIはintを返すが、ImplicitのMemoIdがnullを受け付けない）
    /// </summary>
    private record CreateMemoResult(MemoId MemoId);

    /// <summary>
    /// Shape of the single-memo response read by GetMemoDetailAsync. Duration counts days, and
    /// RepeatInterval may be absent.
    /// </summary>
    private class MemoDetailDto
    {
        public MemoId MemoId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string? Body { get; set; }
        public DateTime StartDate { get; set; }
        public int Duration { get; set; }
        public int? GroupId { get; set; }
        public int? GallenoSeq { get; set; }
        public UserId UserId { get; set; }
        public bool IsShared { get; set; }
        public bool IsRepeat { get; set; }
        public string RepeatDescription { get; set; } = string.Empty;
        public Dtos.MemoRepeatRuleDto? RepeatRule { get; set; }
        public string? RepeatFrequency { get; set; }
        public int? RepeatInterval { get; set; }
        public DateTime? RepeatUntilDate { get; set; }
        public List<Dtos.MemoRepeatRuleOptionDto>? RepeatOptions { get; set; }
    }

    /// <summary>
    /// One per-filter setting from the sync endpoint. Color may arrive with or without a leading
    /// '#'.
    /// </summary>
    private class MemoFilterSettingDto
    {
        public string FilterKey { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
        public bool IsVisible { get; set; }
    }

    /// <summary>
    /// One dated occurrence from the range endpoint. A repeating memo yields one entry per
    /// occurrence in the requested range.
    /// </summary>
    private class MemoOccurrenceDto
    {
        public int MemoId { get; set; }
        public int ContextId { get; set; }
        /// <summary>
        /// A value above zero is read as a repeating occurrence in ToMemoItem.
        /// </summary>
        public int RepeatRuleId { get; set; }
        public int ExceptionId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int Duration { get; set; }
        public string Title { get; set; } = string.Empty;
        public string? Body { get; set; }
        public string RepeatDescription { get; set; } = string.Empty;
        public int? GroupId { get; set; }
        public int? GallenoSeq { get; set; }
        public UserId UserId { get; set; }
        public bool IsShared { get; set; }
        /// <summary>
        /// Used to match filter settings, ignoring case. The "J|" and "U|" prefixes drive the name
        /// fallbacks.
        /// </summary>
        public string FilterKey { get; set; } = string.Empty;
    }
}
