/*
 * Resolves a PC link verification status into a PcRegistrationOutcome by prompting the user,
 * showing error dialogs and posting to the user-machine endpoints. HandleAsync is the entry point.
 * When Auth:EnablePcLinkForceRebind is true and the status is one of the three mismatch states, it
 * first tries the force-rebind endpoint, and it falls through to the status switch only when that
 * attempt returns null. HandlePcUnlinkedAsync forces a session refresh and feeds the refreshed
 * status back into HandleAsync. Refusal, a missing key and every failed registration return
 * LogoutRequired.
 */
using System.Net.Http.Json;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Lanletro.Shared.Services.MessageBox;

namespace Lanletro.Shared.Auth.PcRegistration;

/// <summary>
/// <see cref="IPcRegistrationFlow"/> の標準実装。
/// <para>
/// PC紐づけ検証状態に応じてユーザーに問い合わせ、同意を受けて登録 API を呼ぶ。
/// </para>
/// <para>
/// 登録の同意は <see cref="IMessageBoxService.ConfirmWarning"/> の「はい／いいえ」で確認する。
/// 登録できなかった経路はエラーを表示したうえで <see cref="PcRegistrationOutcome.LogoutRequired"/> を返す。
/// </para>
/// </summary>
public sealed class PcRegistrationFlow : IPcRegistrationFlow
{
    /// <summary>
    /// Named HttpClient used by both POSTs; the relative paths api/user-machine/... resolve against
    /// its BaseAddress.
    /// </summary>
    public const string HttpClientName = "PcRegistrationClient";

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IMessageBoxService _messageBox;
    /// <summary>
    /// 端末識別子の抽象化。
    /// </summary>
    private readonly IPcIdentity _pcIdentity;
    private readonly ISessionTokenService _session;
    private readonly IConfiguration _configuration;
    private readonly ILogger<PcRegistrationFlow> _logger;

    public PcRegistrationFlow(
        IHttpClientFactory httpClientFactory,
        IMessageBoxService messageBox,
        IPcIdentity pcIdentity,
        ISessionTokenService session,
        IConfiguration configuration,
        ILogger<PcRegistrationFlow> logger)
    {
        _httpClientFactory = httpClientFactory;
        _messageBox = messageBox;
        _pcIdentity = pcIdentity;
        _session = session;
        _configuration = configuration;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<PcRegistrationOutcome> HandleAsync(PcLinkVerificationStatus status, CancellationToken ct = default)
    {
        // label names the device and labelKind names its kind; both are concatenated directly into
        // the dialog texts below.
        var label = _pcIdentity.GetIdentityLabel();
        var labelKind = _pcIdentity.GetIdentityKind();

        // EnablePcLinkForceRebind=true の開発・検証環境に限り、未登録・不一致の 3 状態で
        // force-rebind を試行する。
        var shouldTryForceRebind = status is PcLinkVerificationStatus.RegistrationRequired
            or PcLinkVerificationStatus.AccountBoundToOtherMachine
            or PcLinkVerificationStatus.MachineBoundToOtherAccount;

        // GetValue with a default of false means a missing or unparsable-as-absent key leaves
        // force-rebind off, so only the switch runs.
        if (shouldTryForceRebind && _configuration.GetValue<bool>("Auth:EnablePcLinkForceRebind", false))
        {
            var forced = await TryForceRebindAsync(label, status, ct);
            // A null result (404 or exception) falls through to the switch; for example,
            // RegistrationRequired then still shows the registration prompt.
            if (forced is PcRegistrationOutcome.Registered or PcRegistrationOutcome.LogoutRequired)
            {
                return forced.Value;
            }
        }

        switch (status)
        {
            case PcLinkVerificationStatus.RegistrationRequired:
                // 未登録: 利用登録の確認
                return await PromptRegistrationAsync(label, labelKind, ct);

            case PcLinkVerificationStatus.AccountBoundToOtherMachine:
                // アカウントが別の端末に登録済み
                await _messageBox.Error("このアカウントは別の" + labelKind + "に登録済みです。\nアカウント管理画面で確認してください。", "PC紐づけエラー", null);
                return PcRegistrationOutcome.LogoutRequired;

            case PcLinkVerificationStatus.MachineBoundToOtherAccount:
                // 端末が別のアカウントに登録済み
                await _messageBox.Error("この" + label + "は別のアカウントに登録済みです。\nアカウント管理画面で確認してください。", "PC紐づけエラー", null);
                return PcRegistrationOutcome.LogoutRequired;

            case PcLinkVerificationStatus.MissingPcKeys:
                // 端末識別子が取得できなかった
                await _messageBox.Error(label + "識別子を取得できなかったため利用登録できません。ネットワーク設定 / RDP セッションを確認してから再ログインしてください。", "PC紐づけエラー", null);
                return PcRegistrationOutcome.LogoutRequired;

            // Verified, Unknown and any undeclared enum value return NotHandled, leaving the
            // decision to the caller.
            default:
                return PcRegistrationOutcome.NotHandled;
        }
    }

    /// <summary>
    /// 開発・検証環境向けの強制再登録。
    /// 戻り値が null の場合は「force-rebind 経路を使わず通常フローを継続する」ことを示す
    /// (サーバが 404 を返した場合、または通信で例外が発生した場合)。
    /// 戻り値が非 null の場合は通常フローへ戻らず、その outcome で終了する。
    /// </summary>
    private async Task<PcRegistrationOutcome?> TryForceRebindAsync(string label, PcLinkVerificationStatus status, CancellationToken ct)
    {
        // An empty key ends the flow with LogoutRequired rather than null, so no fallback
        // registration prompt is shown.
        var pcKey = _pcIdentity.GetPreferredRegistrationKey(_session.CustomerId);
        if (string.IsNullOrEmpty(pcKey))
        {
            _logger.LogError(
                "force-rebind: PC 識別子が取得できないため不可。CustomerId={CustomerId}",
                _session.CustomerId);
            await _messageBox.Error(label + "識別子を取得できなかったため、強制再登録できません。ネットワーク設定を確認してから再ログインしてください。", "登録できません", null);
            return PcRegistrationOutcome.LogoutRequired;
        }

        var machineName = _pcIdentity.GetMachineName();
        try
        {
            // The client is disposed after each call; IHttpClientFactory keeps ownership of the
            // underlying handlers.
            using var client = _httpClientFactory.CreateClient(HttpClientName);
            _logger.LogInformation(
                "force-rebind POST 送信: BaseAddress={BaseAddress} Path={Path} CustomerId={CustomerId} PcKey={PcKey} MachineName={Machine} (元 Status={Status})",
                client.BaseAddress?.ToString() ?? "(null)", "api/user-machine/force-rebind",
                _session.CustomerId.Value ?? "(null)", pcKey, machineName, status);

            // PostAsJsonAsync serialises this anonymous object with web defaults, so the
            // properties go out camelCase as pcKey and machineName.
            var body = new
            {
                PcKey = pcKey,
                MachineName = machineName,
            };
            using var response = await client.PostAsJsonAsync("api/user-machine/force-rebind", body, ct);

            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // 404 はサーバ側 Auth:EnablePcLinkForceRebind が未設定の信号。通常フローへフォールバックする。
                _logger.LogInformation(
                    "force-rebind が 404。サーバ側 Auth:EnablePcLinkForceRebind が未設定。通常フローへフォールバック (Status={Status})", status);
                return null;
            }

            // Any other non-success status, for example 403 or 500, is final: its numeric code
            // appears in the dialog and the user is logged out.
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning(
                    "force-rebind が失敗。Status={Status} HttpStatus={HttpStatus}",
                    status, (int)response.StatusCode);
                await _messageBox.Error($"{label}の強制再登録に失敗しました({(int)response.StatusCode})。", "登録できません", null);
                return PcRegistrationOutcome.LogoutRequired;
            }

            _logger.LogWarning(
                "force-rebind 成功 (dev): {Label}={Key} 元 Status={Status}",
                label, pcKey, status);
            return PcRegistrationOutcome.Registered;
        }
        catch (Exception ex)
        {
            // 通信失敗などは登録不能の確定ではないと見なし、通常フローへフォールバック。
            _logger.LogError(ex, "force-rebind API 呼び出しで例外。通常フローへフォールバック。");
            // This also catches cancellation through ct, after which HandleAsync continues into
            // the switch.
            return null;
        }
    }

    /// <inheritdoc />
    public async Task<PcRegistrationOutcome> HandlePcUnlinkedAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("PcUnlinked 受信: セッション JWT を強制リフレッシュします。");

        // Only a refresh that succeeds and still reports Verified counts as Registered. A failed
        // refresh, or any other status, is passed to HandleAsync; for example,
        // RegistrationRequired leads to the prompt and Unknown to NotHandled.
        if (await _session.RefreshAsync(force: true, ct: ct) && _session.LastPcLinkStatus == PcLinkVerificationStatus.Verified)
        {
            _logger.LogWarning("PcUnlinked 受信後の RefreshAsync が verified を返しました (解除が反映されない可能性)。");
            return PcRegistrationOutcome.Registered;
        }

        return await HandleAsync(_session.LastPcLinkStatus, ct);
    }

    /// <summary>
    /// ユーザーに登録確認ダイアログを出し、同意すれば登録 API を呼ぶ。
    /// <para>
    /// ユーザーが拒否した場合、識別子が取得できない場合、登録に失敗した場合は
    /// <see cref="PcRegistrationOutcome.LogoutRequired"/> を返す。
    /// </para>
    /// </summary>
    private async Task<PcRegistrationOutcome> PromptRegistrationAsync(string label, string labelKind, CancellationToken ct)
    {
        var confirmed = await _messageBox.ConfirmWarning(
            $"この{label}は未登録です。\n現在ログイン中のアカウントでこの{label}を利用登録しますか？",
            label + "の利用登録", null);

        // Declining skips the API entirely and shows no error dialog, only a log entry.
        if (!confirmed)
        {
            _logger.LogInformation("ユーザが{Label}登録に同意しなかったため、強制ログアウトに進みます。", label);
            return PcRegistrationOutcome.LogoutRequired;
        }

        // The key is fetched only after consent and is scoped to the session's CustomerId, the
        // same way as in TryForceRebindAsync.
        var pcKey = _pcIdentity.GetPreferredRegistrationKey(_session.CustomerId);
        if (string.IsNullOrEmpty(pcKey))
        {
            _logger.LogError("PC 識別子が取得できないため登録不可。CustomerId={CustomerId}", _session.CustomerId);
            await _messageBox.Error(label + "識別子を取得できなかったため、利用登録できません。ネットワーク設定を確認してから再ログインしてください。", "登録できません", null);
            return PcRegistrationOutcome.LogoutRequired;
        }

        var machineName = _pcIdentity.GetMachineName();

        try
        {
            using var client = _httpClientFactory.CreateClient(HttpClientName);
            _logger.LogInformation(
                "register POST 送信: BaseAddress={BaseAddress} Path={Path} CustomerId={CustomerId} PcKey={PcKey} MachineName={Machine}",
                client.BaseAddress?.ToString() ?? "(null)", "api/user-machine/register",
                _session.CustomerId.Value ?? "(null)", pcKey, machineName);

        var body = new
        {
            PcKey = pcKey,
            MachineName = machineName,
            };
            using var response = await client.PostAsJsonAsync("api/user-machine/register", body, ct);

            if (!response.IsSuccessStatusCode)
            {
                // The failure body is parsed for an error code. The two binding conflicts get
                // specific messages; any other code, or null, gets the generic message.
                var reason = await TryParseErrorCodeAsync(response);
                if (reason == "account_bound_to_other_machine")
                {
                    _logger.LogWarning("{Label}登録拒否: account_bound_to_other_machine", label);
                    await _messageBox.Error("このアカウントは別の" + labelKind + "に登録済みです。\nアカウント管理画面で確認してください。", "登録できません", null);
                    return PcRegistrationOutcome.LogoutRequired;
                }

                if (reason == "machine_bound_to_other_account")
                {
                    _logger.LogWarning("{Label}登録拒否: machine_bound_to_other_account", label);
                    await _messageBox.Error("この" + label + "は別のアカウントに登録済みです。\nアカウント管理画面で確認してください。", "登録できません", null);
                    return PcRegistrationOutcome.LogoutRequired;
                }

                // reason is null when the body was not the expected JSON, and is logged as
                // "(unknown)".
                _logger.LogWarning("{Label}登録 API が失敗を返しました: {Status} {Reason}", label, (int)response.StatusCode, reason ?? "(unknown)");
                await _messageBox.Error(label + "の利用登録に失敗しました。\n予期しないエラーです。繰り返し発生する場合はお問い合わせください。", "登録できません", null);
                return PcRegistrationOutcome.LogoutRequired;
            }

            _logger.LogInformation("{Label}登録に成功: {Key}", label, pcKey);
            return PcRegistrationOutcome.Registered;
        }
        catch (Exception ex)
        {
            // 通信失敗 (HttpRequestException / TaskCanceledException 等) もユーザー視点では
            // HTTP エラーと同等に扱う。
            _logger.LogError(ex, "{Label}登録 API 呼び出しで例外", label);
            await _messageBox.Error(label + "の利用登録に失敗しました(通信エラー)。ネットワーク状況を確認してから再ログインしてください。", "登録できません", null);
            return PcRegistrationOutcome.LogoutRequired;
        }
    }

    /// <summary>
    /// <c>{"error":"..."}</c> 形式の JSON からエラーコードを取り出す補助。
    /// 想定外のレスポンス形式は null を返す（呼び出し側で LogWarning に反映）。
    /// </summary>
    private static async Task<string?> TryParseErrorCodeAsync(HttpResponseMessage response)
    {
        try
        {
            // The content stream is read once; errors from reading or parsing are swallowed by the
            // catch below.
            using var stream = await response.Content.ReadAsStreamAsync();
            using var doc = await System.Text.Json.JsonDocument.ParseAsync(stream);
            // TryGetProperty throws InvalidOperationException when the root is not an object, such
            // as an array; the catch turns that into null as well.
            if (doc.RootElement.TryGetProperty("error", out var errorProp) &&
                errorProp.ValueKind == System.Text.Json.JsonValueKind.String)
            {
                return errorProp.GetString();
            }
        }
        catch
        {
            // レスポンスが JSON でない場合はコードを諦め、ステータスコードだけで判定する
        }
        return null;
    }
}
