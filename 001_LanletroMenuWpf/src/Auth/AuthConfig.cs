namespace Lanletro.Menu.Wpf.Auth;

/// <summary>
/// AppSettings.json の "Auth" セクションにマップするコンフィグモデル。
/// </summary>
public class AuthConfig
{
    /// <summary>
    /// 認証バイパスモード。
    /// - true: トークン取得（MSAL接続）をスキップ
    /// - false: 通常のログインフロー
    /// </summary>
    public bool SkipLogin { get; set; }

    /// <summary>
    /// true のとき、ローカルの API を使用する。
    /// </summary>
    public bool UseLocalApi { get; set; }

    /// <summary>サイレントログイン（トークンキャッシュ再利用）を有効化する。</summary>
    public bool EnableSilentLogin { get; set; }

    /// <summary>サインアウト時のトークンキャッシュ保持を有効化する。</summary>
    public bool PreserveCacheOnSignOut { get; set; }

    /// <summary>
    /// PC 紐付け解除通知を受信したときの新規 PC 登録ダイアログを有効化するスイッチ。
    /// 既定は OFF。
    /// </summary>
    public bool EnablePcLinkForceRebind { get; set; }
}
