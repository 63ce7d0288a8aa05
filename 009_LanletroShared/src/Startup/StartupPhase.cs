/*
 * Steps of the startup flow, each with its failure or end state next to it.
 */
namespace Lanletro.Shared.Startup;

/// <summary>
/// アプリ起動フェーズ
/// </summary>
public enum StartupPhase
{
    /// <summary>
    /// The values are explicit, so a phase kept or compared as an int keeps its meaning.
    /// </summary>
    NotStarted = 0,
    CheckingMaintenance = 1,
    MaintenanceOngoing = 2,
    Authenticating = 3,
    AuthFailed = 4,
    VerifyingTwoFactor = 5,
    TwoFactorFailed = 6,
    ContractInvalid = 7,
    FetchingData = 8,
    CheckingVersion = 9,
    UpdateRequired = 10,
    Ready = 11,
    Error = 12,
}
