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

                // The flag holds while the device stays online; IsDisconnected clears it once the
                // device loses the Internet.
                _serverOffline = true;
                _sendMessages.SendMessage(this, NetworkMessage.Create(GetType(), NetworkMessages.ServerErrorNoConnection));
            }
        }

        public bool IsDisconnected()
        {
            // Limited or local-only network access also counts as disconnected; only full Internet
            // counts as connected.
            if (_connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // The server was judged unreachable over the connection now lost; App asks the
                // server again when the Internet returns and marks it again if it still fails.
                _serverOffline = false;
                return true;
            }

            // Read without the lock; a just-set flag may be seen on the next call.
            return _serverOffline;
        }
    }
}
