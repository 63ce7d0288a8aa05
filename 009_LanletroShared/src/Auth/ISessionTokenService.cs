using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Auth;

/// <summary>
/// セッションJWT管理サービス
/// ログイン成功時:サーバでAPIキー検証 → セッションJWT発行
/// 業務API呼び出し時:有効なセッションJWTを返す
/// 契約無効検知時:OnContractInvalidイベントを発火
/// </summary>
public interface ISessionTokenService
{
    /// <summary>
    /// 有効なセッションJWTを返す
    /// </summary>
    Task<string> GetSessionTokenAsync(CancellationToken ct = default);

    /// <summary>
    /// アプリ常時監視用：トークンを強制リフレッシュ
    /// </summary>
    Task<bool> RefreshAsync(bool force = false, CancellationToken ct = default);

    /// <summary>契約有効フラグ</summary>
    bool IsContractValid { get; }

    /// <summary>直近の取得失敗理由</summary>
    SessionTokenFailureReason LastFailureReason { get; }

    /// <summary>
    /// 直近のセッションJWTから取得した PC紐づけ検証状態
    /// </summary>
    PcLinkVerificationStatus LastPcLinkStatus { get; }

    /// <summary>契約DB名</summary>
    string DbName { get; }

    /// <summary>プラン種別</summary>
    string PlanType { get; }

    /// <summary>契約有効期限（ISO8601）</summary>
    string ContractExpiry { get; }

    /// <summary>契約本体のアカウントID</summary>
    CustomerId CustomerId { get; }

    /// <summary>
    /// 契約無効検知時イベント
    /// 購読側でリダイレクト処理・画面封印を行う
    /// </summary>
    event Action OnContractInvalid;
}
