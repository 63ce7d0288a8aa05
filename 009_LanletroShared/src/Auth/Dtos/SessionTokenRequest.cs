using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Auth.Dtos;

/// <summary>
/// セッションJWT取得リクエスト。
/// </summary>
public class SessionTokenRequest
{
    /// <summary>PC紐づけキー</summary>
    public List<PcKey> PcKeys { get; set; } = [];

    /// <summary>表示・監査用のホスト名。</summary>
    public string? MachineName { get; set; }

    /// <summary>アプリケーション バージョン</summary>
    public string? AppVersion { get; set; }

    /// <summary>クライアントが要求する API 契約 MAJOR（省略可）</summary>
    public int? ApiContractVersion { get; set; }
}
