using System.Collections;
using System.Runtime.Remoting.Channels;

namespace GarraLia.RemotingServer
{
    /// <summary>
    /// Interceptor Server Channel Sink Provider
    /// </summary>
    internal class InterceptorServerChannelSinkProvider : IServerChannelSinkProvider
    {
        private IServerChannelSinkProvider _next;

        public InterceptorServerChannelSinkProvider()
        {
        }

        /// <summary>
        /// This signature lets the provider be created from remoting configuration; the properties
        /// and provider data are ignored.
        /// </summary>
        public InterceptorServerChannelSinkProvider(IDictionary properties, ICollection providerData)
        {
        }

        /// <summary>
        /// Returns channel-specific data.
        /// </summary>
        /// <param name="channelData">Channel-specific data.</param>
        public void GetChannelData(IChannelDataStore channelData)
        {
        }

        /// <summary>
        /// Returns an <see cref="IServerChannelSink"/>.
        /// </summary>
        /// <param name="channel">
        /// The <see cref="IChannelReceiver"/> for which the sink chain is being constructed.
        /// </param>
        /// <returns>The first sink of the newly constructed sink chain.</returns>
        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            IServerChannelSink nextSink = null;

            // With no next provider this sink ends the chain, and it is built with a null next
            // sink.
            if (_next != null)
            {
                nextSink = _next.CreateSink(channel);

                // If the downstream provider builds no sink, no chain is returned, rather than
                // ending the chain here.
                if (nextSink == null)
                {
                    return null; // we do not provider a default (this could be changed)
                }
            }

            // The interceptor sits in front of everything the next provider built, so it sees each
            // call first.
            return new InterceptorServerChannelSink(nextSink);
        }

        /// <summary>
        /// Gets the next sink provider in the chain and allows setting it
        /// if the next channel sink providers are to be accessed through
        /// the configuration interface. This mechanism can be used to
        /// dynamically control the process of sink chain building.
        /// </summary>
        public IServerChannelSinkProvider Next
        {
            get { return _next; }
            // The remoting infrastructure sets this while building the provider chain, before
            // CreateSink is called.
            set { _next = value; }
        }
    }
}
