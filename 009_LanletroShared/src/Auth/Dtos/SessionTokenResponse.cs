using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Auth.Dtos;

/// <summary>
/// セッションJWT取得レスポンス
/// </summary>
public class SessionTokenResponse
{
    /// <summary>セッションJWT（サーバが発行）</summary>
    public string AccessToken { get; set; } = "";

    /// <summary>JWT有効期限（UnixTimeSeconds）</summary>
    public long ExpiresAt { get; set; }

    /// <summary>契約本体のアカウントID</summary>
    public CustomerId CustomerId { get; set; }

    /// <summary>対象DB名</summary>
    public string? DbName { get; set; }

    /// <summary>契約プラン種別</summary>
    public string? PlanType { get; set; }

    /// <summary>契約有効期限（ISO8601）</summary>
    public string? ContractExpiry { get; set; }

    /// <summary>PC紐づけ検証状態</summary>
    public string? PcLinkStatus { get; set; }
}
