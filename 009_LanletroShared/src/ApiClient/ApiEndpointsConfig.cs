namespace Lanletro.Shared.ApiClient;

/// <summary>
/// API エンドポイント設定
/// </summary>
public class ApiEndpointsConfig
{
    /// <summary>System DB API のベースURL</summary>
    public string SystemDbApi { get; set; } = string.Empty;
    /// <summary>Customer DB API のベースURL</summary>
    public string CustomerDbApi { get; set; } = string.Empty;
    /// <summary>ワンタイムパスワード発行系 API のベースURL</summary>
    public string MailOtpApi { get; set; } = string.Empty;
}
