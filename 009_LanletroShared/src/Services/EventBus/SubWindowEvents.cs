namespace Lanletro.Shared.Services.EventBus;

/// <summary>
/// 窗口页面参数刷新事件参数
/// </summary>
/// <param name="WindowId">窗口ID</param>
/// <param name="PageParameters">新的页面参数</param>
public record SubWindowPageParametersRefreshedEvent(Guid WindowId, Dictionary<string, object> PageParameters) : IAppEvent;

/// <summary>
/// Carries only the window ID, with no new page parameters.
/// </summary>
public record SubWindowReactivatedEvent(Guid WindowId) : IAppEvent;
