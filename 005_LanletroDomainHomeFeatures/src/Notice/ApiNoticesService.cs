/*
 * Loads notices over HTTP and then marks each one read from the read records, in two steps that
 * fail separately. A failed notice request yields no notices. A failed read lookup keeps the
 * notices but reports read status as unavailable. Both failures are logged as warnings instead of
 * being thrown.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Notice;

/// <summary>
/// お知らせサービス（API 版）。お知らせはシステム DB（GET api/notices）、既読は顧客 DB（<see cref="ApiNoticeReadService"/>）から取る。
/// 状態はシングルトンの <see cref="NoticesState"/> に置く。既読が取れないときは IsReadStatusAvailable を false にする。
/// </summary>
public class ApiNoticesService : NoticesService
{
    private readonly HttpClient _httpClient;
    private readonly ApiNoticeReadService _readService;
    private readonly ILogger<ApiNoticesService> _logger;

    public ApiNoticesService(HttpClient httpClient, NoticesState state, ApiNoticeReadService readService, ILogger<ApiNoticesService> logger)
        : base(state)
    {
        _httpClient = httpClient;
        _readService = readService;
        _logger = logger;
    }

    protected override async Task<(IReadOnlyList<NoticeItem> Items, bool ReadStatusAvailable)> FetchAsync(UserId userId)
    {
        List<NoticeItem> items;
        try
        {
            // A null JSON body becomes an empty list, and the read lookup still runs.
            items = await _httpClient.GetFromJsonAsync<List<NoticeItem>>("api/notices") ?? new();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "お知らせの取得に失敗しました。");
            return (Array.Empty<NoticeItem>(), false);
        }
        try
        {
            // Reads are keyed by the (source type, notice id) pair; the enum is cast to byte so
            // both sides build the same tuple.
            var reads = (await _readService.GetReadsAsync(userId)).Select(r => (r.SourceType, r.NoticeId)).ToHashSet();
            foreach (var item in items)
            {
                item.IsRead = reads.Contains(((byte)item.SourceType, item.NoticeId));
            }
            return (items, true);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "お知らせの既読状態の取得に失敗しました。");
            return (items, false);
        }
    }

    protected override Task SaveReadAsync(UserId userId, NoticeItem item)
        => _readService.MarkReadAsync(userId, (byte)item.SourceType, item.NoticeId);
}
