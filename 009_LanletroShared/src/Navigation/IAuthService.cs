namespace Lanletro.Shared.Navigation;

/// <summary>
/// サインイン（Entra ID）のサービス。ホストが実装する。
/// </summary>
public interface IAuthService
{
    /// <summary>サインイン中アカウントのクレーム（"oid" など）。</summary>
    Task<IReadOnlyDictionary<string, string>> GetClaimsAsync();

    /// <summary>バックエンド API 用のアクセストークン。取得できなければ null。</summary>
    Task<string?> GetApiAccessTokenAsync();

    /// <summary>サインアウトする。selectAccount が true なら次回はアカウント選択から。</summary>
    Task SignOutAsync(bool selectAccount = true);
}
