namespace Lanletro.Domain.CMN.Services.KikinOrg;

/// <summary>
/// Thrown when a fund code is already registered; the message always comes from
/// KikinOrgValidation.CodeDuplicateMessage.
/// </summary>
public class KikinOrgCodeDuplicateException : Exception
{
    public KikinOrgCodeDuplicateException()
        : base(KikinOrgValidation.CodeDuplicateMessage)
    {
    }
}
