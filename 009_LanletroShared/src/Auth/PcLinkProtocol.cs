namespace Lanletro.Shared.Auth;

/// <summary>
/// PC紐づけ・端末認証関連の HTTP ヘッダ／JWT クレイム名。
/// </summary>
public static class PcLinkProtocol
{
    /// <summary>PC紐づけ用のリクエストヘッダ</summary>
    public const string PcMacHeader = "X-Pc-Mac";

    /// <summary>PC紐づけ用の JWT クレイム名</summary>
    public const string PcMacClaim = "pc_mac";

    /// <summary>開発環境で検証を省略する際の値</summary>
    public const string DevSkipSentinel = "dev-skip";
}
