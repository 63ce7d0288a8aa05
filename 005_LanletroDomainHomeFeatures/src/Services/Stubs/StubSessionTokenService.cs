using Lanletro.Shared.Auth;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Services.Stubs;

/// <summary>
/// Stand-in for the session server (SkipLogin / E2E). The session server also checks the customer's contract, and
/// this stand-in, like the API stand-in, refuses it: no token is issued and the contract reads invalid.
/// </summary>
public class StubSessionTokenService : ISessionTokenService
{
    public bool IsContractValid => false;
    public SessionTokenFailureReason LastFailureReason { get; private set; }
    public PcLinkVerificationStatus LastPcLinkStatus => PcLinkVerificationStatus.Unknown;
    public string DbName => "";
    public string PlanType => "";
    public string ContractExpiry => "";
    public CustomerId CustomerId => CustomerId.FromRaw("");

    public event Action? OnContractInvalid;

    public async Task<string> GetSessionTokenAsync(CancellationToken ct = default)
    {
        await RefreshAsync(false, ct);
        return "";
    }

    public Task<bool> RefreshAsync(bool force = false, CancellationToken ct = default)
    {
        LastFailureReason = SessionTokenFailureReason.ContractInvalid;
        OnContractInvalid?.Invoke();
        return Task.FromResult(false);
    }
}
