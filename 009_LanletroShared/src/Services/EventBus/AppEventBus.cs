/*
 * Routes in-process events to handlers keyed by the exact type given as the generic argument.
 * Subscribe and Unsubscribe edit a per-type handler list, and Publish calls a copy of that list.
 * One lock guards the shared dictionary, but handlers run outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanletro.Shared.Services.EventBus
{
    /// <summary>
    /// アプリケーション全体で使用するイベントバスの実装
    /// Publish: イベントを発行
    /// Subscribe: イベントを受信
    /// Unsubscribe: イベント受信を解除
    /// </summary>
    public class AppEventBus : IAppEventBus
    {
        /// <summary>
        /// Each list holds only Action&lt;TEvent&gt; delegates for its key type, which makes the
        /// cast in Publish valid. Lists are created on first Subscribe and stay even when emptied.
        /// </summary>
        private readonly Dictionary<Type, List<Delegate>> _handlers = new();
        private readonly object _lock = new();

        /// <summary>
        /// イベントを発行する。登録されている全受信ハンドラーにイベントが配送される。
        /// スレッドセーフ。
        /// </summary>
        public void Publish<TEvent>(TEvent evt) where TEvent : IAppEvent
        {
            List<Delegate>? snapshot;
            lock (_lock)
            {
                if (!_handlers.TryGetValue(typeof(TEvent), out var list))
                    return;
                // Copying under the lock lets handlers subscribe or unsubscribe during delivery
                // without disturbing the loop below; such changes apply from the next Publish.
                snapshot = list.ToList();
            }

            // Handlers run in subscription order on the publishing thread; an exception from one
            // stops the rest and reaches the caller.
            foreach (var handler in snapshot)
            {
                ((Action<TEvent>)handler)(evt);
            }
        }

        /// <summary>
        /// イベントを受信する（登録）
        /// </summary>
        /// <typeparam name="TEvent">受信するイベントの型</typeparam>
        /// <param name="handler">イベント発行時に実行されるアクション</param>
        public void Subscribe<TEvent>(Action<TEvent> handler) where TEvent : IAppEvent
        {
            lock (_lock)
            {
                if (!_handlers.ContainsKey(typeof(TEvent)))
                {
                    _handlers[typeof(TEvent)] = new List<Delegate>();
                }
                _handlers[typeof(TEvent)].Add(handler);
            }
        }

        /// <summary>
        /// イベントの受信登録を解除する（スレッドセーフ）
        /// </summary>
        /// <typeparam name="TEvent">解除するイベントの型</typeparam>
        /// <param name="handler">解除するアクション</param>
        public void Unsubscribe<TEvent>(Action<TEvent> handler) where TEvent : IAppEvent
        {
            lock (_lock)
            {
                if (_handlers.TryGetValue(typeof(TEvent), out var list))
                {
                    // Remove drops only the first equal delegate, so a handler subscribed twice
                    // needs two calls.
                    list.Remove(handler);
                }
            }
        }
    }
}
