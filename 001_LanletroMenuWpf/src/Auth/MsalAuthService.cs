using System.IO;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;
using Lanletro.Shared.Navigation;

namespace Lanletro.Menu.Wpf.Auth;

/// <summary>
/// Microsoft Entra ID(Azure AD)のサインイン。MSAL でトークンを取得し、トークンキャッシュは
/// %LOCALAPPDATA%\rennolia\MsalCache に DPAPI で暗号化して保存する。
/// 対話サインインはシステムブラウザで行う。Auth:SkipLogin のときは MSAL に接続しない(クレーム空・トークン null)。
/// </summary>
public sealed class MsalAuthService : IAuthService
{
    /// <summary>
    /// The path is per Windows user, so each user on the PC has their own token cache.
    /// </summary>
    private static readonly string CacheDirectory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "rennolia", "MsalCache");

    /// <summary>
    /// One shared empty result, returned when there is no sign-in or no principal.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> NoClaims = new Dictionary<string, string>();

    private readonly AzureAdConfig _azureAd;
    private readonly AuthConfig _auth;
    private readonly ILogger<MsalAuthService> _logger;
    /// <summary>
    /// One at a time for token calls and sign-out, so only one browser sign-in can run and _result
    /// and _selectAccount change together.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    private IPublicClientApplication? _app;
    private AuthenticationResult? _result;
    private bool _selectAccount;

    public MsalAuthService(AzureAdConfig azureAd, AuthConfig auth, ILogger<MsalAuthService> logger)
    {
        _azureAd = azureAd;
        _auth = auth;
        _logger = logger;
    }

    /// <summary>
    /// ApiScope is space-separated; "a  b" gives two scopes, because the empty entry is dropped.
    /// </summary>
    private string[] Scopes => _azureAd.ApiScope.Split(' ', StringSplitOptions.RemoveEmptyEntries);

    /// <inheritdoc />
    public async Task<IReadOnlyDictionary<string, string>> GetClaimsAsync()
    {
        if (_auth.SkipLogin) return NoClaims;
        // Claims come from the signed-in account only; this never opens the browser.
        var result = _result ?? await TryAcquireAsync(interactive: false);
        if (result?.ClaimsPrincipal is null) return NoClaims;
        // A claim type that appears more than once keeps only its first value.
        return result.ClaimsPrincipal.Claims
            .GroupBy(c => c.Type)
            .ToDictionary(g => g.Key, g => g.First().Value);
    }

    /// <inheritdoc />
    public async Task<string?> GetApiAccessTokenAsync()
    {
        if (_auth.SkipLogin) return null;
        // This may open the browser when no silent token can be had.
        var result = await TryAcquireAsync(interactive: true);
        return result?.AccessToken;
    }

    /// <inheritdoc />
    public async Task SignOutAsync(bool selectAccount = true)
    {
        if (_auth.SkipLogin) return;
        await _gate.WaitAsync();
        try
        {
            // Dropping the result makes the next call stop reusing the in-memory account.
            _result = null;
            // With selectAccount the next sign-in skips the cached account and shows the account
            // picker.
            _selectAccount = selectAccount;
            // The cached accounts stay on disk, but _selectAccount still blocks their silent
            // reuse.
            if (_auth.PreserveCacheOnSignOut) return;
            var app = await GetAppAsync();
            foreach (var account in await app.GetAccountsAsync())
            {
                await app.RemoveAsync(account);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// サインイン済みなら黙ってトークンを更新する。未サインインのとき、Auth:EnableSilentLogin なら
    /// キャッシュのアカウントで黙って試し、だめなら(interactive のときだけ)ブラウザで対話サインインする。
    /// </summary>
    private async Task<AuthenticationResult?> TryAcquireAsync(bool interactive)
    {
        await _gate.WaitAsync();
        try
        {
            var app = await GetAppAsync();
            var account = _result?.Account;
            // After a sign-out that asked for account selection, the cache is not used until an
            // interactive sign-in succeeds.
            if (account is null && _auth.EnableSilentLogin && !_selectAccount)
            {
                account = (await app.GetAccountsAsync()).FirstOrDefault();
            }

            if (account is not null)
            {
                try
                {
                    return _result = await app.AcquireTokenSilent(Scopes, account).ExecuteAsync();
                }
                catch (MsalUiRequiredException ex)
                {
                    _logger.LogInformation(ex, "サイレントでのトークン取得不可。対話サインインが必要です。");
                }
            }

            // A non-interactive call never opens the browser and returns null here.
            if (!interactive) return null;

            _logger.LogInformation("ブラウザでの対話サインインを開始します。");
            // The system browser, not an embedded view, which relies on a loopback redirect URI.
            var request = app.AcquireTokenInteractive(Scopes).WithUseEmbeddedWebView(false);
            if (_selectAccount) request = request.WithPrompt(Prompt.SelectAccount);
            _result = await request.ExecuteAsync();
            // Selection is asked only once; later silent refreshes use the new account.
            _selectAccount = false;
            return _result;
        }
        catch (MsalException ex)
        {
            // Any other MSAL failure, including a cancelled browser sign-in, gives null, not an
            // exception.
            _logger.LogWarning(ex, "トークン取得に失敗しました。");
            return null;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<IPublicClientApplication> GetAppAsync()
    {
        // Built lazily; both callers hold _gate, so only one instance is built.
        if (_app is not null) return _app;

        var builder = PublicClientApplicationBuilder.Create(_azureAd.ClientId)
            .WithRedirectUri(string.IsNullOrEmpty(_azureAd.RedirectUri) ? "http://localhost" : _azureAd.RedirectUri);
        // Authority, when set, wins over TenantId.
        builder = !string.IsNullOrEmpty(_azureAd.Authority)
            ? builder.WithAuthority(_azureAd.Authority)
            : builder.WithTenantId(_azureAd.TenantId);
        var app = builder.Build();

        var storage = new StorageCreationPropertiesBuilder("msal_cache.bin", CacheDirectory).Build();
        var cacheHelper = await MsalCacheHelper.CreateAsync(storage);
        // Tokens persist across runs, so a later start can sign in silently.
        cacheHelper.RegisterCache(app.UserTokenCache);

        return _app = app;
    }
}
