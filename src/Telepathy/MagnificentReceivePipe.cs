namespace Telepathy {
    /// <summary>
    /// Incoming side of a connection. Every buffer in its pool is MaxMessageSize bytes.
    /// </summary>
    public class MagnificentReceivePipe {
        private Pool<byte[]> pool;

        public MagnificentReceivePipe(int MaxMessageSize) {
            this.pool = new Pool<byte[]>(() => new byte[MaxMessageSize]);
        }
    }
}
