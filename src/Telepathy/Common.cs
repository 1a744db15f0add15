using System.Net.Sockets;


namespace Telepathy {
    public abstract class Common {
        public readonly int MaxMessageSize;
        public bool NoDelay = true;
        /// <summary>
        /// Milliseconds, as for socket timeouts. A ReceiveTimeout of 0 means no timeout.
        /// </summary>
        public int SendTimeout = 5000;
        
        // disabled for as long as I remember but let's not touch it.
        public int ReceiveTimeout = 0;


        protected Common(int MaxMessageSize) {
            this.MaxMessageSize = MaxMessageSize;
        }
    }
}
