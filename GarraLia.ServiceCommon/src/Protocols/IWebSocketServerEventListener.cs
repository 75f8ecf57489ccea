/*
 * WebSocket server carrying messages of type T. A MessageReceived handler gets the incoming
 * message and fills in an outgoing one, plus a WebSocketReturnType that picks between doing
 * nothing, sending that reply, or closing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarraLia.ServiceCommon.Protocols
{
    public interface IWebSocketServerEventListener<T>
    {
        Task StartAsync(CancellationToken cancellationToken);

        Task StopAsync();

        void SendMessage(T message);

        bool IsRunning { get; }

        event EventHandler ConnectionError;

        event MessageReceivedHandler<T> MessageReceived;
    }

    public enum WebSocketReturnType
    {
        None = 0,
        SendMessage = 1,
        Close = 2
    }

    public delegate void MessageReceivedHandler<T>(T inMessage, out T outMessage, out WebSocketReturnType returnType);
}
