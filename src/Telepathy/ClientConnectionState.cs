/*
 * Client-side connection state that adds a receive thread, a receive pipe and a Connecting flag to
 * the base TCP client and send pipe.
 */
using System.Net.Sockets;
using System.Threading;

namespace Telepathy {
    internal class ClientConnectionState : ConnectionState {
        public Thread receiveThread;

        public readonly MagnificentReceivePipe receivePipe;

        public volatile bool Connecting;
        /// <summary>
        /// False once Dispose has nulled the client, or when its socket is missing or not
        /// connected.
        /// </summary>
        public bool Connected => this.client is { Client: not null } && client.Client.Connected;

        public ClientConnectionState(int MaxMessageSize) : base(new TcpClient(), MaxMessageSize) {
            this.receivePipe = new MagnificentReceivePipe(MaxMessageSize);
        }

        /// <summary>
        /// Dispose closes the socket, interrupts any receive thread, returns queued sends to the
        /// pool and drops the client.
        /// </summary>
        public void Dispose() {
            this.client.Close();

            this.receiveThread?.Interrupt();

            this.Connecting = false;

            this.sendPipe.Clear();
            
            this.client = null;
        }
    }
}
