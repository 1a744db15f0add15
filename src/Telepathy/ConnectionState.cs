using System.Net.Sockets;
using System.Threading;

namespace Telepathy {
    /// <summary>
    /// Per-connection state shared by the send thread and its owner. Every sendPipe buffer is
    /// MaxMessageSize bytes.
    /// </summary>
    public class ConnectionState {
        public TcpClient client;
        public readonly MagnificentSendPipe sendPipe;

        // we need a manual reset event, where we can check .isSet
        public ManualResetEvent sendPending = new ManualResetEvent(false);

        public ConnectionState(TcpClient client, int MaxMessageSize) {
            this.client = client;
            this.sendPipe = new MagnificentSendPipe(MaxMessageSize);
        }
    }
}
