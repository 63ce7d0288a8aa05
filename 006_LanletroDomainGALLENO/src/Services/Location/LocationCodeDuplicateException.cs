/*
 * Exception that always carries the shared duplicate-location-code message from
 * LocationValidation.
 */
namespace Lanletro.Domain.GALLENO.Services.Location;

public class LocationCodeDuplicateException : Exception
{
    public LocationCodeDuplicateException() : base(LocationValidation.CodeDuplicateMessage) { }
}
