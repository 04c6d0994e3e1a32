// Stand-in for Prism's event aggregator (Prism is not served by NuGet): in-process publish/subscribe,
// written from this program's calls.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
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
                if (!_events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType();
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
        private readonly List<(SubscriptionToken Token, Delegate Action)> _subscriptions = new List<(SubscriptionToken, Delegate)>();

        protected SubscriptionToken InternalSubscribe(Delegate action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var token = new SubscriptionToken();
            lock (_subscriptions) _subscriptions.Add((token, action));
            return token;
        }

        protected void InternalPublish(params object[] arguments)
        {
            List<(SubscriptionToken Token, Delegate Action)> snapshot;
            lock (_subscriptions) snapshot = new List<(SubscriptionToken, Delegate)>(_subscriptions);
            foreach (var subscription in snapshot)
            {
                subscription.Action.DynamicInvoke(arguments);
            }
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token == token);
        }

        protected bool InternalContains(Delegate action)
        {
            lock (_subscriptions) return _subscriptions.Exists(s => s.Action.Equals(action));
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => InternalSubscribe(action);

        public void Publish() => InternalPublish();

        public bool Contains(Action action) => InternalContains(action);
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => InternalSubscribe(action);

        public void Publish(TPayload payload) => InternalPublish(payload);

        public bool Contains(Action<TPayload> action) => InternalContains(action);
    }
}
