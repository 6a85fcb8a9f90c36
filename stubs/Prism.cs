// Stand-in for Prism.Events (Prism.Core is not served here): a small working event aggregator.
// Subscribers are held strongly and called on the publisher's thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Events
{
    public abstract class EventBase
    {
        protected readonly List<Delegate> Subscriptions = new List<Delegate>();

        protected void Add(Delegate action)
        {
            lock (Subscriptions) Subscriptions.Add(action);
        }

        protected List<T> Snapshot<T>()
        {
            lock (Subscriptions) return Subscriptions.OfType<T>().ToList();
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action) => Add(action);

        public void Publish() => Snapshot<Action>().ForEach(a => a());
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => Add(action);

        /// <summary>
        /// The keepSubscriberReferenceAlive argument is ignored in this stub, so the subscriber is
        /// kept alive either way; Prism holds it only weakly when the argument is false.
        /// </summary>
        public void Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) => Add(action);

        public void Publish(TPayload payload) => Snapshot<Action<TPayload>>().ForEach(a => a(payload));
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var e))
                    _events[typeof(TEventType)] = e = new TEventType();
                return (TEventType)e;
            }
        }
    }
}
