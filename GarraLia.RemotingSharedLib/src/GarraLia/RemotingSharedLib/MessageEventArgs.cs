using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// A message the service sends to its clients: MessageType tells the client how to react,
    /// Title and Message are the texts it shows.
    /// </summary>
    [Serializable]
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs()
        {
        }

        public MessageEventArgs(MessageEventType messageType)
        {
            MessageType = messageType;
        }

        public MessageEventArgs(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public MessageEventType MessageType { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }
    }
}
