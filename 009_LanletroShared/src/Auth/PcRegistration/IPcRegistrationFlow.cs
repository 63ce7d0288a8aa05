namespace Lanletro.Shared.Auth.PcRegistration;

/// <summary>
/// PC紐づけ検証状態に応じた利用登録フロー。
/// </summary>
public interface IPcRegistrationFlow
{
    /// <summary>検証状態に応じて登録確認・エラー表示を行い、結果を返す。</summary>
    Task<PcRegistrationOutcome> HandleAsync(PcLinkVerificationStatus status, CancellationToken ct = default);

    /// <summary>PC紐づけ解除を受信した際の処理。</summary>
    Task<PcRegistrationOutcome> HandlePcUnlinkedAsync(CancellationToken ct = default);
}
