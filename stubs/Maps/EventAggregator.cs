// Stand-in for the Maps host's event aggregator: publishes a message to each subscriber that handles its type.
using System.Collections.Generic;
using System.Linq;

namespace Maps.Plugins.ViewModels.Messaging
{
    public interface IHandle<in TMessage>
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        void Unsubscribe(object subscriber);

        void PublishOnCurrentThread(object message);
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly List<object> subscribers = new List<object>();

        public void Subscribe(object subscriber) => subscribers.Add(subscriber);

        public void Unsubscribe(object subscriber) => subscribers.Remove(subscriber);

        public void PublishOnCurrentThread(object message)
        {
            var handlerType = typeof(IHandle<>).MakeGenericType(message.GetType());
            foreach (var subscriber in subscribers.Where(handlerType.IsInstanceOfType).ToList())
            {
                handlerType.GetMethod(nameof(IHandle<object>.Handle)).Invoke(subscriber, new[] { message });
            }
        }
    }
}
