/*
 * Carries a single flag saying whether two-factor authentication is required.
 */
namespace Lanletro.Shared.TwoFactor;

public class TwoFactorSettingDto
{
    public bool IsRequired { get; set; }
}
