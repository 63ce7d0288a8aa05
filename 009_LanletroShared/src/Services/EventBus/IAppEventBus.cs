namespace Lanletro.Shared.Services.EventBus;

/// <summary>
/// プロセス内イベントバス。
/// 送信側は IAppEvent を実装した record を Publish するだけで、購読側の存在を知らない。
/// 購読側は型付き Subscribe / Unsubscribe で受信する。
/// </summary>
public interface IAppEventBus
{
    void Publish<TEvent>(TEvent evt) where TEvent : IAppEvent;

    /// <summary>
    /// Handlers are typed by TEvent, so Unsubscribe must get the same delegate and type argument
    /// that Subscribe got.
    /// </summary>
    void Subscribe<TEvent>(Action<TEvent> handler) where TEvent : IAppEvent;

    void Unsubscribe<TEvent>(Action<TEvent> handler) where TEvent : IAppEvent;
}
