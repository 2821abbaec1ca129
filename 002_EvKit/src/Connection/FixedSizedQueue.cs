/*
 * Wraps a concurrent queue so it holds at most MaxSize items. Each Enqueue, and construction from
 * an initial sequence, drops the oldest items from the front until the count fits. Trimming and
 * Clear take the same lock, so they never interleave with each other. Plain enqueues and reads go
 * straight to the concurrent queue.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Connection
{
    public class FixedSizedQueue<T>
    {

        private ConcurrentQueue<T> queue;

        private int _maxSize = 1024;
        public int MaxSize
        {
            get
            {
                return _maxSize;
            }

            // Lowering the limit does not trim the queue by itself. Excess items stay until the
            // next Enqueue.
            set
            {
                lock (LOCK)
                {
                    _maxSize = value;
                }
            }
        }

        public int Count {
            get
            {
                return queue.Count;
            }
        }


        private object LOCK = new object();

        public FixedSizedQueue(int maxSize, IEnumerable<T> items = null)
        {
            MaxSize = maxSize;

            if (items == null)
            {
                queue = new ConcurrentQueue<T>();
            }
            else
            {
                queue = new ConcurrentQueue<T>(items);
                // An initial sequence keeps only its last maxSize items. For example, 5 items with
                // maxSize 3 keep items 3 to 5.
                EnsureLimitConstraint();
            }

        }

        public void Enqueue(T obj)
        {
            queue.Enqueue(obj);

            EnsureLimitConstraint();
        }

        private void EnsureLimitConstraint()
        {
            if (queue.Count > MaxSize)
            {
                lock (LOCK)
                {
                    T overflow;

                    // The count is tested again under the lock, because another thread may have
                    // trimmed or enqueued since the outer check.
                    while (queue.Count > MaxSize)
                    {
                        queue.TryDequeue(out overflow);
                    }
                }
            }
        }

        public void Clear()
        {
            lock (LOCK)
            {
                T overflow;

                while(queue.Count > 0)
                {
                    queue.TryDequeue(out overflow);
                }
            }
        }

        /// <summary>
        /// Returns a snapshot copy, so later enqueues or trims do not change the returned array.
        /// </summary>
        public T[] GetArray()
        {
            return queue.ToArray();
        }

    }
}
