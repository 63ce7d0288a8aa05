/*
 * Immutable record pairing a domain id with a page key.
 */
namespace Lanletro.Shared.Navigation;

public record NavigationLocation(string DomainId, string PageKey);
