/*
 * Acts as a DelegatingHandler for customer-DB APIs. It versions the request URI, adds the session
 * JWT from ISessionTokenService and an X-Pc-Mac header keyed by the session's CustomerId, then
 * sends the request once. On a 401 it forces one token refresh and resends a copy of the request.
 * If the forced refresh fails, the caller gets a new, empty 401 instead of the server's response.
 * The second response is returned as it is, even when it is another 401, so each call sends at
 * most two requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Auth;

/// <summary>
/// 顧客 DB 向け API にセッション JWT と PC キー (X-Pc-Mac = pcKeys ApplicationId) を付与する DelegatingHandler。
/// 401 受信時はトークンを強制更新して 1 回リトライする。トークン更新失敗時は 401 レスポンスを返す。
/// </summary>
public class CustomerDbBearerAuthHandler : DelegatingHandler
{
    /// <summary>PC キー (ApplicationId) ヘッダー名。</summary>
    public const string PcMacHeader = "X-Pc-Mac";

    private readonly ISessionTokenService _session;
    private readonly IPcIdentity _pcIdentity;
    private readonly ILogger<CustomerDbBearerAuthHandler> _logger;

    /// <summary>コンストラクタ</summary>
    public CustomerDbBearerAuthHandler(ISessionTokenService session, IPcIdentity pcIdentity, ILogger<CustomerDbBearerAuthHandler> logger)
    {
        _session = session;
        _pcIdentity = pcIdentity;
        _logger = logger;
    }

    /// <inheritdoc />
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // API バージョニング(/api/v1)へ正規化
        Uri? requestUri = request.RequestUri;
        if (requestUri != null)
        {
            request.RequestUri = ApiContractProtocol.EnsureVersioned(requestUri);
        }

        await AttachTokenAsync(request, cancellationToken).ConfigureAwait(false);
        AttachPcMac(request);

        // The token is attached before the PC key header because AttachPcMac reads
        // _session.CustomerId, which the token call may have just refreshed.
        HttpResponseMessage response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.StatusCode != HttpStatusCode.Unauthorized)
        {
            return response;
        }

        // トークン失効: 強制更新してリトライ
        response.Dispose();
        // force: true skips the fresh-cache shortcut, since the rejected token may still look
        // valid locally. RefreshAsync also updates the session-expiry state.
        bool refreshed = await _session.RefreshAsync(force: true, cancellationToken).ConfigureAwait(false);
        if (!refreshed)
        {
            // This synthetic 401 has no content and no RequestMessage, so callers cannot read a
            // server error body from it.
            return new HttpResponseMessage(HttpStatusCode.Unauthorized);
        }

        using HttpRequestMessage retry = await CloneRequestAsync(request, cancellationToken).ConfigureAwait(false);
        // The copy carries the old Authorization header, so this overwrites it with the refreshed
        // token. AttachPcMac then does nothing, because X-Pc-Mac was copied too.
        await AttachTokenAsync(retry, cancellationToken).ConfigureAwait(false);
        AttachPcMac(retry);
        return await base.SendAsync(retry, cancellationToken).ConfigureAwait(false);
    }

    private async Task AttachTokenAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // May itself trigger a refresh when the cached token is within five minutes of expiry; a
        // null or empty result leaves the request without a Bearer header.
        string? token = await _session.GetSessionTokenAsync(ct).ConfigureAwait(false);
        if (!string.IsNullOrEmpty(token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
    }

    private void AttachPcMac(HttpRequestMessage request)
    {
        // An existing header wins, which keeps caller-set values and avoids adding the header
        // twice on the retry copy.
        if (request.Headers.Contains(PcMacHeader)) return;
        // This is the customer from the last successful session response, or its initial value if
        // no session has been obtained.
        CustomerId customerId = _session.CustomerId;
        IReadOnlyList<PcKey> pcKeys = _pcIdentity.GetPcKeys(customerId);
        if (pcKeys.Count > 0)
        {
            var macHeader = string.Join(",", pcKeys);
            request.Headers.Add(PcMacHeader, macHeader);
            _logger.LogDebug("CustomerDbBearerAuthHandler: X-Pc-Mac 付与 _session.CustomerId={CustomerId} header=[{Header}] uri={Uri}", _session.CustomerId.Value ?? "(null)", macHeader, request.RequestUri);
        }
        else
        {
            _logger.LogDebug("CustomerDbBearerAuthHandler: X-Pc-Mac 未付与 (keys 空) _session.CustomerId={CustomerId} uri={Uri}", _session.CustomerId.Value ?? "(null)", request.RequestUri);
        }
    }

    /// <summary>
    /// Copies method, URI, HTTP version, request headers and content with its headers. Content is
    /// buffered fully into memory so the retry has its own stream.
    /// </summary>
    private static async Task<HttpRequestMessage> CloneRequestAsync(HttpRequestMessage original, CancellationToken ct)
    {
        HttpRequestMessage clone = new HttpRequestMessage(original.Method, original.RequestUri)
        {
            Version = original.Version
        };

        foreach (System.Collections.Generic.KeyValuePair<System.String, System.Collections.Generic.IEnumerable<System.String>> header in original.Headers!)
        {
            clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        if (original.Content != null)
        {
            // The MemoryStream is owned by the new StreamContent and is released when the clone's
            // content is disposed.
            MemoryStream ms = new MemoryStream();
            await original.Content.CopyToAsync(ms, ct).ConfigureAwait(false);
            ms.Position = 0;
            clone.Content = new StreamContent(ms);
            // StreamContent starts without content headers, so headers such as Content-Type must
            // be copied for the server to read the body the same way.
            foreach (System.Collections.Generic.KeyValuePair<System.String, System.Collections.Generic.IEnumerable<System.String>> header in original.Content.Headers!)
            {
                clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        return clone;
    }
}
