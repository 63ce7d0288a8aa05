namespace Lanletro.Shared.Auth;

/// <summary>
/// PC紐づけ検証状態
/// </summary>
public enum PcLinkVerificationStatus
{
    /// <summary>
    /// Unknown is the default value of 0.
    /// </summary>
    Unknown = 0,
    Verified = 1,
    RegistrationRequired = 2,
    AccountBoundToOtherMachine = 3,
    MachineBoundToOtherAccount = 4,
    MissingPcKeys = 5,
}
