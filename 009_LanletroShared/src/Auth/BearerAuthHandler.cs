/*
 * Acts as a DelegatingHandler for backend API calls. It rewrites each request URI through
 * ApiContractProtocol.EnsureVersioned, adds the token from IAuthService.GetApiAccessTokenAsync as
 * a Bearer header when it is non-empty, and adds X-Pc-Mac with the comma-joined PC keys unless the
 * request already has that header. It does not retry: the inner handler's response is returned
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Auth;

/// <summary>
/// API 呼び出しに Bearer トークンと PC キー（X-Pc-Mac）を付与する DelegatingHandler
/// </summary>
public class BearerAuthHandler : DelegatingHandler
{
    /// <summary>PC キー (ApplicationId) ヘッダー名。</summary>
    public const string PcMacHeader = "X-Pc-Mac";

    private readonly IAuthService _authService;
    private readonly IPcIdentity _pcIdentity;
    private readonly ILogger<BearerAuthHandler> _logger;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public BearerAuthHandler(IAuthService authService, IPcIdentity pcIdentity, ILogger<BearerAuthHandler> logger)
    {
        _authService = authService;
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
            // Rewritten first, so the debug logs below show the versioned URI.
            request.RequestUri = ApiContractProtocol.EnsureVersioned(requestUri);
        }

        // バックエンド API 専用トークンを取得して付与
        string? token = await _authService.GetApiAccessTokenAsync();
        // With an empty token the request is sent without a new Authorization header, and any
        // header already set stays as it is.
        if (!string.IsNullOrEmpty(token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        // PC キー (ApplicationId) ヘッダー付与
        if (!request.Headers.Contains(PcMacHeader))
        {
            // Keys are looked up for CustomerId.Empty, unlike CustomerDbBearerAuthHandler, which
            // uses the session's CustomerId.
            CustomerId customerId = CustomerId.Empty;
            IReadOnlyList<PcKey> pcKeys = _pcIdentity.GetPcKeys(customerId);
            if (pcKeys.Count > 0)
            {
                // Keys are joined with their ToString values, so two keys A and B become "A,B".
                var macHeader = string.Join(",", pcKeys);
                request.Headers.Add(PcMacHeader, macHeader);
                _logger.LogDebug("BearerAuthHandler: X-Pc-Mac 付与 customerId={CustomerId} header=[{Header}] uri={Uri}", customerId.Value ?? "(null)", macHeader, request.RequestUri);
            }
            else
            {
                _logger.LogDebug("BearerAuthHandler: X-Pc-Mac 未付与 (keys 空) customerId={CustomerId} uri={Uri}", customerId.Value ?? "(null)", request.RequestUri);
            }
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
