/*
 * A lock-guarded outgoing message queue. Enqueue copies each message into a pooled buffer.
 * DequeueAndSerializeAll later drains every queued message into one length-prefixed payload and
 * returns those buffers to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debug = UnityEngine.Debug;
using Color = UnityEngine.Color;

namespace Telepathy {    
    public class MagnificentSendPipe {
        private Pool<byte[]> pool;
        private readonly Queue<ArraySegment<byte>> queue = new Queue<ArraySegment<byte>>();

        public MagnificentSendPipe(int MaxMessageSize) {
            // Every pooled buffer is MaxMessageSize bytes long, so a larger message makes
            // BlockCopy in Enqueue throw.
            this.pool = new Pool<byte[]>(() => new byte[MaxMessageSize]);
        }
        
        public int Count {
            get { lock(this) { return queue.Count; }}
        }

        public int PoolCount {
            get { lock (this) { return this.pool.Count(); } }
        }

        /// <summary>
        /// The copy lets the caller reuse its own array as soon as this returns.
        /// </summary>
        public void Enqueue(ArraySegment<byte> message) {
            lock (this) {
                var buffer = pool.Take();
                Buffer.BlockCopy(message.Array!, message.Offset, buffer, 0, message.Count);
                queue.Enqueue(new ArraySegment<byte>(buffer, 0, message.Count));
            }
        }

        /// <summary>
        /// Each message is written as a 4-byte big-endian length followed by its bytes. For
        /// messages of 3 and 5 bytes, packetSize is 16. The payload array is reused when it is big
        /// enough, so only its first packetSize bytes are valid. The method returns false with
        /// packetSize 0 when the queue is empty.
        /// </summary>
        public bool DequeueAndSerializeAll(ref byte[] payload, out int packetSize) {
            lock (this) {
                packetSize = 0;
                if (this.queue.Count == 0) return false;

                packetSize = queue.Sum(message => 4 + message.Count);

                if (payload == null || payload.Length < packetSize)
                    payload = new byte[packetSize];

                int position = 0;

                while (queue.Count > 0) {
                    var entry = queue.Dequeue();

                    Utils.IntToBytesBigEndianNonAlloc(entry.Count, payload, position);
                    position += 4;

                    Buffer.BlockCopy(entry.Array, entry.Offset, payload, position, entry.Count);
                    position += entry.Count;

                    // The buffer goes back to the pool only after its bytes are copied out.
                    this.pool.Return(entry.Array);
                }

                return true;
            }
        }

        public void Clear() {
            lock (this) {
                while(queue.Count > 0) {
                    this.pool.Return(this.queue.Dequeue().Array!);
                }
            }
        }
    }
}
