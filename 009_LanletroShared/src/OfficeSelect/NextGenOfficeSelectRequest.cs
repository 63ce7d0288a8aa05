/*
 * Builds the office-select menu label and routes office-select requests through a replaceable
 * Handler delegate. RequestAsync claims a busy flag with an atomic compare-exchange, logs the open
 * and then the outcome kind to the usage log, awaits Handler, and clears the flag in finally so
 * that a throwing handler does not leave it set. Close requests are passed unchanged to the
 * CloseActiveRequested subscribers.
 */
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lanletro.Shared.OfficeSelect;

/// <summary>
/// 事業所選択メニュー表示文字「事業所選択 (<c>事業所名</c>)」の組み立て。
/// </summary>
public static class NextGenOfficeSelectMenuText
{
    /// <summary>メニュー表示の基本文言。</summary>
    private const string BaseLabel = "事業所選択";

    /// <summary>現在の事業所が取得できたあとなら「事業所選択 (<c>事業所名</c>)」、未取得なら「事業所選択」を返す。</summary>
    public static string MenuLabel(string? officeName)
        => officeName is null ? BaseLabel : $"{BaseLabel} ({officeName})";
}

/// <summary>
/// <see cref="INextGenOfficeSelectRequest"/> の既定実装（メニュー依頼 → 共通画面表示 → 結果応答）。
/// 処理中の多重要求は Interlocked で黙って捨てる。
/// </summary>
public class NextGenOfficeSelectRequest : INextGenOfficeSelectRequest
{
    /// <summary>
    /// Holds 0 when idle and 1 while a request is in flight. It is only read and written through
    /// Interlocked, so concurrent callers see a consistent value.
    /// </summary>
    private int _requesting;
    private readonly ILogger<NextGenOfficeSelectRequest> _logger;
    private readonly IUsageLog _usageLog;

    public NextGenOfficeSelectRequest(ILogger<NextGenOfficeSelectRequest> logger, IUsageLog usageLog)
    {
        _logger = logger;
        _usageLog = usageLog;
    }

    /// <inheritdoc />
    public Func<Task<GallenoDto?>>? Handler { get; set; }

    /// <inheritdoc />
    public event Action? CloseActiveRequested;

    /// <inheritdoc />
    public void RequestCloseActive() => CloseActiveRequested?.Invoke();

    /// <inheritdoc />
    public async Task<GallenoDto?> RequestAsync(OfficeSelectSource source)
    {
        // A second call made while the first is still awaiting Handler returns null at once and
        // writes no usage log entry. The caller gets the same null as when no office is selected.
        if (Interlocked.CompareExchange(ref _requesting, 1, 0) != 0) return null;
        _usageLog.OfficeSelectOpen(source);
        try
        {
            // With no Handler, the request ends with null and is logged as HandlerMissing rather
            // than NoSelection.
            var result = Handler is null ? null : await Handler();
            // 結果区分（Selected または NoSelection または HandlerMissing）。
            var kind = Handler is null
                ? OfficeSelectResultKind.HandlerMissing
                : result is not null
                    ? OfficeSelectResultKind.Selected
                    : OfficeSelectResultKind.NoSelection;
            _usageLog.OfficeSelectResult(source, kind);
            if (result is not null)
            {
                _logger.LogDebug("事業所選択結果詳細 OfficeSelectResultDetail GallenoSeq={GallenoSeq}", result.Seq);
            }
            return result;
        }
        finally
        {
            // This runs even when Handler throws. The exception then propagates, and no result
            // entry is written to the usage log.
            Interlocked.Exchange(ref _requesting, 0);
        }
    }
}
