/*
 * Exception for a duplicate code, using the shared KenpoUnionValidation.CodeDuplicateMessage text.
 */
namespace Lanletro.Domain.CMN.Services.KenpoUnion;

public class KenpoUnionCodeDuplicateException : Exception
{
    public KenpoUnionCodeDuplicateException()
        : base(KenpoUnionValidation.CodeDuplicateMessage)
    {
    }
}
