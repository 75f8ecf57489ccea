using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace GarraLia.RemotingServer
{
    /// <summary>
    /// Interceptor Server Channel Sink: sits behind the formatter sink and passes each call on to
    /// the next sink; at the end of the chain it dispatches the call itself.
    /// </summary>
    internal class InterceptorServerChannelSink : BaseChannelSinkWithProperties, IServerChannelSink
    {
        private readonly IServerChannelSink _next;

        public InterceptorServerChannelSink(IServerChannelSink next)
        {
            _next = next;
        }

        public IServerChannelSink NextChannelSink
        {
            get { return _next; }
        }

        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg,
            ITransportHeaders requestHeaders, Stream requestStream, out IMessage responseMsg,
            out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            if (_next == null)
            {
                responseHeaders = null;
                responseStream = null;
                return ChannelServices.DispatchMessage(sinkStack, requestMsg, out responseMsg);
            }

            return _next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream,
                out responseMsg, out responseHeaders, out responseStream);
        }

        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg,
            ITransportHeaders headers, Stream stream)
        {
            sinkStack.AsyncProcessResponse(msg, headers, stream);
        }

        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg,
            ITransportHeaders headers)
        {
            return null;
        }
    }
}
