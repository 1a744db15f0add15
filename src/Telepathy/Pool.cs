/*
 * A stack-based object pool: Take reuses the most recently returned item or creates a new one. It
 * has no locking of its own; MagnificentSendPipe calls it only inside its lock.
 */
using System;
using System.Collections.Generic;

namespace Telepathy {
    public class Pool<T> {
        private readonly Func<T> objectGenerator;
        private readonly Stack<T> objects = new Stack<T>();

        public Pool(Func<T> objectGenerator) {
            this.objectGenerator = objectGenerator;
        }

        public T Take() => objects.Count > 0 ? objects.Pop() : objectGenerator();
        /// <summary>
        /// Items are pushed without checks, so returning one twice puts it in the pool twice.
        /// </summary>
        public void Return(T item) => objects.Push(item);
        public void Clear() => objects.Clear();
        public int Count() => objects.Count;
    }
}
