using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Tracks whether the app is offline, either through device connectivity or through an explicit
    /// server-failure flag.
    /// </summary>
    public class ConnectionService : IConnectionService
    {
        private readonly ISendMessages _sendMessages;
        private bool _serverOffline;
        private readonly IConnectivity _connectivity;

        public ConnectionService(ISendMessages sendMessages, IConnectivity connectivity)
        {
            _sendMessages = sendMessages;
            _connectivity = connectivity;
        }

        /// <summary>
        /// The lock makes only the first caller set the flag and send the no-connection message;
        /// later calls return at once.
        /// </summary>
        public void DisconnectFromServer()
        {
            lock (this)
            {
                if (_serverOffline)
                {
                    return;
                }

                // The flag is never cleared in this class, so IsDisconnected stays true from here
                // on.
                _serverOffline = true;
                _sendMessages.SendMessage(this, NetworkMessage.Create(GetType(), NetworkMessages.ServerErrorNoConnection));
            }
        }

        public bool IsDisconnected()
        {
            // Read without the lock; a just-set flag may be seen on the next call.
            if (_serverOffline)
            {
                return true;
            }

            // Limited or local-only network access also counts as disconnected; only full Internet
            // counts as connected.
            return _connectivity.NetworkAccess != NetworkAccess.Internet;
        }
    }
}
