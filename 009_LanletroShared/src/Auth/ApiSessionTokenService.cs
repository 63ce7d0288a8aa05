/*
 * Obtains a server-issued session JWT by posting PC keys, machine name and version info to
 * api/auth/session, caches it with its expiry, and exposes the contract data returned with it
 * (customer id, DB name, plan, contract expiry, PC link status). GetSessionTokenAsync returns the
 * cached token while it is more than five minutes from expiry, and otherwise goes through
 * RefreshAsync. RefreshAsync delegates to RefreshCoreAsync and then marks or clears the shared
 * session-expiry state from the outcome. RefreshCoreAsync lets one refresh run at a time and
 * rechecks the cache once it holds the lock, so callers queued behind a successful refresh reuse
 * its token unless force is set. A 401 marks the session expired, a 403 is classified by its JSON
 * error code and may raise OnContractInvalid, and other failures are recorded as communication
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Auth.Dtos;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Startup;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Auth;

/// <summary>
/// サーバ発行のセッション JWT を取得・キャッシュ・自動更新するサービス実装。
/// <c>POST api/auth/session</c> で顧客 DB 情報入りの JWT を取得する。
/// </summary>
public class ApiSessionTokenService : ISessionTokenService
{
    /// <summary>セッション JWT 取得専用 HttpClient 名</summary>
    public const string HttpClientName = "SessionTokenClient";

    /// <summary>
    /// A token counts as stale five minutes before its real expiry; for example, a token whose
    /// ExpiresAt is 3600 s away is reused for the first 3300 s and refreshed on calls after that.
    /// </summary>
    private static readonly TimeSpan RefreshSkew = TimeSpan.FromMinutes(5);

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IPcIdentity _pcIdentity;
    private readonly IAuthService _authService;
    private readonly ISessionExpiryState _sessionExpiry;
    private readonly ILogger<ApiSessionTokenService> _logger;
    /// <summary>
    /// One-slot semaphore, so at most one refresh runs at a time; it guards writes to _token,
    /// _expiresAt and the public state properties, while GetSessionTokenAsync reads _token without
    /// it.
    /// </summary>
    private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Null or empty means there is no usable token; every failed refresh sets it back to null.
    /// </summary>
    private string? _token;
    /// <summary>
    /// Holds the default value until the first success and is only consulted together with a
    /// non-empty _token.
    /// </summary>
    private DateTimeOffset _expiresAt;

    public ApiSessionTokenService(IHttpClientFactory httpClientFactory, IPcIdentity pcIdentity, IAuthService authService, ISessionExpiryState sessionExpiry, ILogger<ApiSessionTokenService> logger)
    {
        _httpClientFactory = httpClientFactory;
        _pcIdentity = pcIdentity;
        _authService = authService;
        _sessionExpiry = sessionExpiry;
        _logger = logger;
    }

    /// <inheritdoc />
    public bool IsContractValid { get; private set; }

    /// <inheritdoc />
    public SessionTokenFailureReason LastFailureReason { get; private set; }

    /// <inheritdoc />
    public PcLinkVerificationStatus LastPcLinkStatus { get; private set; }

    /// <inheritdoc />
    public CustomerId CustomerId { get; private set; }

    /// <inheritdoc />
    public string? DbName { get; private set; }

    /// <inheritdoc />
    public string? PlanType { get; private set; }

    /// <inheritdoc />
    public string? ContractExpiry { get; private set; }

    /// <inheritdoc />
    public event System.Action? OnContractInvalid;

    /// <inheritdoc />
    public async Task<string?> GetSessionTokenAsync(CancellationToken ct = default)
    {
        // Lock-free fast path using the same freshness test as RefreshCoreAsync, so the semaphore
        // is only taken when a refresh may be needed.
        if (!string.IsNullOrEmpty(_token) && DateTimeOffset.UtcNow < _expiresAt - RefreshSkew)
        {
            return _token;
        }
        await RefreshAsync(force: false, ct).ConfigureAwait(false);
        // After a failed refresh this is null, because every failure path in RefreshCoreAsync
        // clears _token.
        return _token;
    }

    /// <inheritdoc />
    public async Task<bool> RefreshAsync(bool force = false, CancellationToken ct = default)
    {
        (bool Success, bool AuthError) result = await RefreshCoreAsync(force, ct).ConfigureAwait(false);
        // AuthError is only set on a 401 and never together with Success; 403 and communication
        // failures leave the expiry state untouched. Exceptions from the notifier are logged and
        // swallowed so the refresh result is still returned.
        if (result.AuthError)
        {
            // セッション失効（Azure AD 再サインイン必要）を通知する。
            try { _sessionExpiry.MarkExpired(); }
            catch (System.Exception ex) { _logger.LogWarning(ex, "セッション失効の通知に失敗しました"); }
        }
        else if (result.Success)
        {
            // 認証復帰時に失効フラグをクリアする
            try { _sessionExpiry.Clear(); }
            catch (System.Exception ex) { _logger.LogWarning(ex, "セッション失効の解除通知に失敗しました"); }
        }
        return result.Success;
    }

    /// <summary>
    /// Returns Success and AuthError, which lets RefreshAsync tell an Azure AD rejection apart from
    /// other failures.
    /// </summary>
    private async Task<(bool Success, bool AuthError)> RefreshCoreAsync(bool force, CancellationToken ct)
    {
        // Awaited before the try block, so a cancellation while waiting propagates to the caller
        // and the finally never releases a lock that was not taken.
        await _lock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Recheck under the lock: a caller that waited while another refresh succeeded returns
            // without a new request. force skips this, because the server may have rejected a
            // token that still looks fresh here.
            if (!force && !string.IsNullOrEmpty(_token) && DateTimeOffset.UtcNow < _expiresAt - RefreshSkew)
            {
                return (true, false);
            }
            // PC keys are requested for CustomerId.Empty, not for the CustomerId property set by
            // an earlier response.
            CustomerId customerId = CustomerId.Empty;
            // Materialized once so the same list goes into both the debug log and the request
            // body.
            List<PcKey> pcKeys = _pcIdentity.GetPcKeys(customerId).ToList();
            _logger.LogDebug("ApiSessionTokenService.RefreshAsync 送信前: customerId={CustomerId} PcKeys=[{PcKeys}] MachineName={Machine}", customerId.Value ?? "(null)", string.Join(",", pcKeys), _pcIdentity.GetMachineName());
            SessionTokenRequest request = BuildRequest(pcKeys, _pcIdentity.GetMachineName());
            using (HttpClient client = _httpClientFactory.CreateClient(HttpClientName))
            using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, "api/auth/session"))
            {
                req.Content = JsonContent.Create(request);
                using (HttpResponseMessage response = await client.SendAsync(req, ct).ConfigureAwait(false))
                {
                    // Checked before EnsureSuccessStatusCode so a 401 is reported as AuthError
                    // instead of a communication error; IsContractValid is left unchanged.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Azure AD トークンが無効/失効。
                    _token = null;
                    LastFailureReason = SessionTokenFailureReason.Unauthorized;
                    LastPcLinkStatus = PcLinkVerificationStatus.Unknown;
                    _logger.LogWarning("セッション JWT 発行が 401 で拒否されました(Azure AD トークン無効/失効の可能性)");
                    // 呼出側に識別可能な失敗を返す（契約無効とは別）。
                    return (false, true);
                }
                // On a 403 the body decides the outcome. Only contract_invalid sets
                // IsContractValid to false and raises OnContractInvalid, and its handlers run
                // while the semaphore is still held.
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    _token = null;
                    LastPcLinkStatus = PcLinkVerificationStatus.Unknown;
                    SessionTokenFailureReason failureError = await ParseSessionErrorAsync(response, ct).ConfigureAwait(false);
                    LastFailureReason = failureError;
                    if (failureError == SessionTokenFailureReason.ContractInvalid)
                    {
                        IsContractValid = false;
                        _logger.LogWarning("セッション JWT 発行拒否 (契約無効)");
                        OnContractInvalid?.Invoke();
                    }
                    else
                    {
                        _logger.LogWarning("セッション JWT 発行拒否 (未知のサーバエラーコード): {Reason}", failureError);
                    }
                    return (false, false);
                }
                    // Any other non-success status throws HttpRequestException here, which the
                    // catch below records as CommunicationError.
                    response.EnsureSuccessStatusCode();
                    SessionTokenResponse? body = await response.Content.ReadFromJsonAsync<SessionTokenResponse>(ct).ConfigureAwait(false);
                    // A null body or a missing or empty AccessToken is treated as a communication
                    // error, not as success.
                    if (body == null || string.IsNullOrEmpty(body.AccessToken))
                    {
                        _token = null;
                        LastFailureReason = SessionTokenFailureReason.CommunicationError;
                        LastPcLinkStatus = PcLinkVerificationStatus.Unknown;
                        _logger.LogWarning("セッション JWT レスポンス異常(空)");
                        return (false, false);
                    }

                    _token = body.AccessToken;
                    // ExpiresAt arrives as Unix seconds and is read as UTC, matching the
                    // DateTimeOffset.UtcNow comparisons above.
                    _expiresAt = DateTimeOffset.FromUnixTimeSeconds(body.ExpiresAt);
                    CustomerId = body.CustomerId;
                    DbName = body.DbName;
                    PlanType = body.PlanType;
                    ContractExpiry = body.ContractExpiry;
                    // A successful response restores the contract flag and resets the failure
                    // reason, undoing any earlier 403 or 401 state.
                    IsContractValid = true;
                    LastFailureReason = SessionTokenFailureReason.None;
                    LastPcLinkStatus = body.PcLinkStatus.FromServerCode();
                    // The information-level log leaves out customer and DB name; those appear only
                    // in the debug line below.
                    _logger.LogInformation("セッション JWT 取得: ExpiresAt={Exp} PcLinkStatus={PcStatus}", _expiresAt, LastPcLinkStatus);
                    _logger.LogDebug("セッション JWT 取得: CustomerId={Customer}, DbName={Db}, ExpiresAt={Exp}, PcLinkStatus={PcStatus}", CustomerId, DbName, _expiresAt, LastPcLinkStatus);
                    return (true, false);
                }
            }
        }
        catch (Exception ex)
        {
            // 通信/サーバエラーは通信エラーとして扱う。
            _logger.LogWarning(ex, "セッション JWT 取得に失敗しました(通信/サーバエラー)");
            // Catches transport errors, timeouts, cancellations during the send, JSON read errors
            // and the exception from EnsureSuccessStatusCode.
            _token = null;
            LastFailureReason = SessionTokenFailureReason.CommunicationError;
            LastPcLinkStatus = PcLinkVerificationStatus.Unknown;
            return (false, false);
        }
        finally
        {
            // Runs on every return path inside the try, including the early fresh-cache return.
            _lock.Release();
        }
    }

    /// <summary>
    /// セッション JWT 呼出の要求本体（pcKeys / machineName / appVersion / apiContractVersion）を組み立てる。
    /// </summary>
    internal static SessionTokenRequest BuildRequest(List<PcKey> pcKeys, string machineName)
    {
        // ApiContractVersion is fixed at 1, and AppVersion comes from ApiContractProtocol.
        return new SessionTokenRequest
        {
            PcKeys = pcKeys,
            MachineName = machineName,
            AppVersion = ApiContractProtocol.AppVersion,
            ApiContractVersion = 1
        };
    }

    // エラー識別子 contract_invalid を契約無効、それ以外を未知のサーバエラーへ分類する。
    internal static async Task<SessionTokenFailureReason> ParseSessionErrorAsync(HttpResponseMessage response, CancellationToken ct)
    {
        try
        {
            using System.IO.Stream stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            using System.Text.Json.JsonDocument doc = await System.Text.Json.JsonDocument.ParseAsync(stream, cancellationToken: ct).ConfigureAwait(false);
            // Only a string-valued top-level "error" property is classified. For example,
            // {"error":"contract_invalid"} gives ContractInvalid, while {"error":"x"} or
            // {"error":1} gives UnknownServerError.
            if (doc.RootElement.TryGetProperty("error", out System.Text.Json.JsonElement errEl) && errEl.ValueKind == System.Text.Json.JsonValueKind.String)
            {
                return errEl.GetString() == "contract_invalid"
                    ? SessionTokenFailureReason.ContractInvalid
                    : SessionTokenFailureReason.UnknownServerError;
            }
        }
        catch
        {
            // 本文なし / 解釈不能は未知のサーバエラー扱いとする。
        }
        // Also reached when the body is empty, is not JSON, or its root is not an object
        // (TryGetProperty then throws and the catch swallows it).
        return SessionTokenFailureReason.UnknownServerError;
    }
}
