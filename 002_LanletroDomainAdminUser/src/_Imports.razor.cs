/*
 * Declares an empty _Imports class whose protected Execute method does nothing.
 */
namespace Lanletro.Domain.AdminUser;

public class _Imports
{
    protected void Execute() { }
}
