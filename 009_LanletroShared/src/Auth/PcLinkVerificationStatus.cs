/*
 * Maps the server's snake_case PC link codes onto an enum. Null, unrecognised codes and case
 * variants all become Unknown; for example, "Verified" with a capital letter gives Unknown because
 * the match is exact. Unknown is the zero value, so it is also the default of an unset field.
 */
namespace Lanletro.Shared.Auth;

/// <summary>
/// PC紐づけ検証状態
/// </summary>
public enum PcLinkVerificationStatus
{
    /// <summary>
    /// PcRegistrationFlow.HandleAsync returns NotHandled for Unknown and Verified.
    /// </summary>
    Unknown = 0,
    Verified = 1,
    RegistrationRequired = 2,
    AccountBoundToOtherMachine = 3,
    MachineBoundToOtherAccount = 4,
    MissingPcKeys = 5,
}

/// <summary>
/// サーバの PC紐づけ状態コード（snake_case）の読み取り。
/// </summary>
public static class PcLinkVerificationStatusExtensions
{
    /// <summary>
    /// 例: "registration_required" → RegistrationRequired。未知のコードと null は Unknown。
    /// </summary>
    public static PcLinkVerificationStatus FromServerCode(this string? code) => code switch
    {
        "verified" => PcLinkVerificationStatus.Verified,
        "registration_required" => PcLinkVerificationStatus.RegistrationRequired,
        "account_bound_to_other_machine" => PcLinkVerificationStatus.AccountBoundToOtherMachine,
        "machine_bound_to_other_account" => PcLinkVerificationStatus.MachineBoundToOtherAccount,
        "missing_pc_keys" => PcLinkVerificationStatus.MissingPcKeys,
        _ => PcLinkVerificationStatus.Unknown,
    };
}
