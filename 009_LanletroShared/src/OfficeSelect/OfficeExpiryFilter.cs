/*
 * Three choices for expired offices: leave them out, include them, or show only them.
 */
namespace Lanletro.Shared.OfficeSelect;

public enum OfficeExpiryFilter
{
    Exclude,
    Include,
    Only
}
