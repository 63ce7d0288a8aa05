namespace Lanletro.Shared.Services.EventBus;

/// <summary>IAppEventBus で配信するイベントの目印。</summary>
public interface IAppEvent
{
}
