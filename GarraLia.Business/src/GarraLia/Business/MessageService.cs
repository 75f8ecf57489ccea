/*
 * Fans remoting events out to every registered client. Each broadcast copies the client table
 * under a lock and then calls the clients one by one outside it. A client whose call throws
 * RemotingException is removed, and any other failure is ignored. For the two events passed by
 * ref, each client works on a copy of the arguments that is written back, and the loop stops at
 * the first client that sets Handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using GarraLia.RemotingSharedLib;

namespace GarraLia.Business
{
    /// <summary>
    /// Implement an interface to send event to all connected client.<br/>
    /// </summary>
    public class MessageService : IMessage
    {
        /// <summary>
        /// Maps each registration id to its client; the dictionary also serves as the lock for
        /// every access.
        /// </summary>
        private readonly Dictionary<int, IMessage> _connectedClients;
        /// <summary>
        /// Goes up by one per registration, so ids are not reused after unregistering.
        /// </summary>
        private int _nextClientId;

        #region IMessage Members
        /// <summary>
        /// Clients are called in turn on the caller's thread, so a slow client delays the clients
        /// after it.
        /// </summary>
        public void RaiseMessageEvent(MessageEventArgs e)
        {
            foreach (var client in GetExistingsClients())
            {
                CallClients(client.Key, () => client.Value.RaiseMessageEvent(e));
            }
        }

        public void RaiseBackupProgress(ProgressEventArgs e)
        {
            foreach (var client in GetExistingsClients())
            {
                CallClients(client.Key, () => client.Value.RaiseBackupProgress(e));
            }
        }

        public void RaiseRestoreProgress(ProgressEventArgs e)
        {
            foreach (var client in GetExistingsClients())
            {
                CallClients(client.Key, () => client.Value.RaiseRestoreProgress(e));
            }
        }

        public void RaiseSynchroProgress(ProgressEventArgs e)
        {
            foreach (var client in GetExistingsClients())
            {
                CallClients(client.Key, () => client.Value.RaiseSynchroProgress(e));
            }
        }

        public void RaiseUpdateProgress(ProgressEventArgs e)
        {
            foreach (var client in GetExistingsClients())
            {
                CallClients(client.Key, () => client.Value.RaiseUpdateProgress(e));
            }
        }

        public void RaiseCountBackupSelectionProgress(ProgressEventArgs e)
        {
            foreach (var client in GetExistingsClients())
            {
                CallClients(client.Key, () => client.Value.RaiseCountBackupSelectionProgress(e));
            }
        }

        public void RaiseEventAdded(EventArgs e)
        {
            foreach (var client in GetExistingsClients())
            {
                CallClients(client.Key, () => client.Value.RaiseEventAdded(e));
            }
        }

        public void RaiseOnNetworkShareCredentialsNeeded(ref NetworkShareCredentialsNeededEventArgs e)
        {
            foreach (var client in GetExistingsClients())
            {
                // Each client gets its own copy, and its changes are copied back into e after the
                // call. If no client sets Handled, e ends up holding whatever the last client
                // left.
                var copyEventArgs = e.Copy();
                CallClients(client.Key, () => client.Value.RaiseOnNetworkShareCredentialsNeeded(ref copyEventArgs));

                copyEventArgs.CopyTo(e);

                if (e.Handled)
                {
                    return;
                }
            }
        }

        public void RaiseOnUserValidationNeeded(ref UserValidationNeededEventArgs e)
        {
            foreach (var client in GetExistingsClients())
            {
                var copyEventArgs = e.Copy();
                CallClients(client.Key, () => client.Value.RaiseOnUserValidationNeeded(ref copyEventArgs));

                copyEventArgs.CopyTo(e);

                if (e.Handled)
                {
                    return;
                }
            }
        }

        public void RaiseCSUpdated(CSUpdatedEventArgs e)
        {
            foreach (var client in GetExistingsClients())
            {
                CallClients(client.Key, () => client.Value.RaiseCSUpdated(e));
            }
        }

        public void RaiseCSSynchroConnected(CSSynchroConnectedArgs e)
        {
            foreach (var client in GetExistingsClients())
            {
                CallClients(client.Key, () => client.Value.RaiseCSSynchroConnected(e));
            }
        }

        public void RaiseOnFileChanged(FileChangedEventArgs e)
        {
            foreach (var client in GetExistingsClients())
            {
                CallClients(client.Key, () => client.Value.RaiseOnFileChanged(e));
            }
        }

        public void RaiseDisconnected()
        {
            foreach (var client in GetExistingsClients())
            {
                CallClients(client.Key, () => client.Value.RaiseDisconnected());
            }
        }

        #endregion
        public MessageService()
        {
            _nextClientId = 0;
            _connectedClients = new Dictionary<int, IMessage>();
        }

        public void RegisterClient(IMessage client)
        {
            lock (_connectedClients)
            {
                // Registering the same client twice gives it two ids, so it then receives every
                // event twice.
                _connectedClients.Add(_nextClientId, client);
                ++_nextClientId;
            }
        }

        public void UnregisterClient(IMessage client)
        {
            lock (_connectedClients)
            {
                // == on the interface compares references; only the first matching id is removed,
                // so a client registered twice keeps its other entry.
                var id = _connectedClients.Where(c => c.Value == client).Select(c => (int?)c.Key).FirstOrDefault();
                // The nested lock on the same object is allowed because Monitor locks are
                // reentrant.
                if (id.HasValue)
                    UnregisterClient(id.Value);
            }
        }

        private void UnregisterClient(int clientId)
        {
            lock (_connectedClients)
            {
                _connectedClients.Remove(clientId);
            }
        }

        private IEnumerable<KeyValuePair<int, IMessage>> GetExistingsClients()
        {
            lock (_connectedClients)
            {
                // Returns a copy, so callbacks run outside the lock and clients can register or
                // unregister during a broadcast without breaking the loop.
                return _connectedClients.ToList();
            }
        }

        /// <summary>
        /// A RemotingException means the client is gone and its id is dropped. Any other exception
        /// is swallowed and the client stays registered.
        /// </summary>
        private void CallClients(int clientId, Action action)
        {
            try
            {
                action();
            }
            catch (RemotingException)
            {
                UnregisterClient(clientId);
            }
            catch
            {
            }
        }
    }
}
