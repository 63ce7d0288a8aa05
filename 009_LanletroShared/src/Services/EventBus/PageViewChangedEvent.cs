/*
 * Event that carries the domain and menu identifiers of the page view that is now shown.
 */
namespace Lanletro.Shared.Services.EventBus;

public record PageViewChangedEvent(string DomainId, string MenuId) : IAppEvent;
