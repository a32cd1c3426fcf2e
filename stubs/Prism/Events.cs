// Stand-in for Prism.Events from the Prism library, which is not served here. Subscribers are
// called on the publisher's thread, in the order they subscribed.
namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var existing))
                {
                    existing = new TEvent();
                    _events[typeof(TEvent)] = existing;
                }

                return (TEvent)existing;
            }
        }
    }

    public abstract class EventBase
    {
        private readonly List<Delegate> _subscribers = new();

        protected void Add(Delegate subscriber)
        {
            lock (_subscribers) _subscribers.Add(subscriber);
        }

        protected void Remove(Delegate subscriber)
        {
            lock (_subscribers) _subscribers.Remove(subscriber);
        }

        protected IEnumerable<T> Subscribers<T>()
        {
            lock (_subscribers) return _subscribers.OfType<T>().ToList();
        }
    }

    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// Holds a strong reference and returns nothing; Prism's Subscribe keeps a weak reference
        /// by default and returns a SubscriptionToken.
        /// </summary>
        public void Subscribe(Action action) => Add(action);

        public void Unsubscribe(Action action) => Remove(action);

        public void Publish()
        {
            foreach (var subscriber in Subscribers<Action>())
            {
                subscriber();
            }
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => Add(action);

        public void Unsubscribe(Action<TPayload> action) => Remove(action);

        public void Publish(TPayload payload)
        {
            foreach (var subscriber in Subscribers<Action<TPayload>>())
            {
                subscriber(payload);
            }
        }
    }
}
