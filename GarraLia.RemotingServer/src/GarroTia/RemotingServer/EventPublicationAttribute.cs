using System;

namespace GarroTia.RemotingServer
{
    /// <summary>
    /// Used to mark methods that publish an event on the event aggregator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Event, AllowMultiple = true)]
    public sealed class EventPublicationAttribute : Attribute
    {
        /// <summary>
        /// Set once in the constructor; AllowMultiple lets one event carry several topics through
        /// separate attributes.
        /// </summary>
        private readonly string topic;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventPublicationAttribute"/> class.
        /// </summary>
        /// <param name="topic">The topics the event is published on.</param>
        public EventPublicationAttribute(string topic)
        {
            // An empty topic is rejected as well as null, so Topic always returns a non-empty
            // string.
            if (string.IsNullOrEmpty(topic))
            {
                throw new ArgumentException("topic must not be null or empty.", "topic");
            }

            this.topic = topic;
        }

        /// <summary>
        /// Gets the topic associated with the event.
        /// </summary>
        public string Topic
        {
            get { return topic; }
        }
    }
}
