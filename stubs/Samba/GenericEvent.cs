// Stand-in for the POS host's event service (the host program is not rebuilt).
using Microsoft.Practices.Prism.Events;
using Samba.Presentation.Services.Common;

namespace Samba.Presentation.Services.Common
{
    /// <summary>
    /// A topic with a value, published on GenericEvent of the value's type.
    /// </summary>
    public class EventParameters<T>
    {
        public string Topic { get; set; }

        public T Value { get; set; }
    }

    public class GenericEvent<T> : CompositePresentationEvent<EventParameters<T>>
    {
    }

    /// <summary>
    /// The host's one event aggregator.
    /// </summary>
    public static class EventServiceFactory
    {
        public static EventAggregator EventService { get; } = new EventAggregator();
    }
}

namespace Samba.Presentation.Common
{
    public static class EventExtensions
    {
        /// <summary>
        /// Publishes the value under a topic on GenericEvent of its type.
        /// </summary>
        public static void PublishEvent<T>(this T value, string topic)
        {
            EventServiceFactory.EventService.GetEvent<GenericEvent<T>>().Publish(new EventParameters<T> { Topic = topic, Value = value });
        }
    }
}
