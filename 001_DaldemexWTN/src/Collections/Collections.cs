using System;
using System.Collections.Generic;
using System.Threading;

namespace Daldemex.WTN.Collections
{
    /// <summary>
    /// Provides a thread-safe bounding and blocking memory-constrained first-in-first-out (FIFO) data collection.
    /// </summary>
    public class BlockingCollection<T>
    {
        /// <summary>
        /// The queue also serves as the lock and monitor object for all operations.
        /// </summary>
        private Queue<T> _data;

        public BlockingCollection()
        {
            _data = new Queue<T>();
        }

        public void Add(T data)
        {
            lock (_data)
            {
                try
                {
                    _data.Enqueue(data);

                    // Pulse on every add so that each queued item can wake one waiter; Take
                    // re-checks the queue after waking.
                    Monitor.Pulse(_data);
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }

        public T Take()
        {
            lock (_data)
            {
                try
                {
                    // Loop re-checks after waking so a spurious or stolen wake-up waits again.
                    while (_data.Count == 0)
                    {
                        Monitor.Wait(_data);
                    }

                    return _data.Dequeue();
                }
                catch (ThreadInterruptedException)
                {
                }
            }
			// Reached only after an interrupt; callers cannot tell that default from a queued
			// default value.
			return default(T);
        }

        public T TryTake(TimeSpan timeSpan)
        {
            lock (_data)
            {
                try
                {
                    if (_data.Count > 0)
                    {
                        return _data.Dequeue();
                    }
                    else
                    {
                        // A single wait: if the item was already taken by another waiter,
                        // this is reported the same way as a timeout.
                        if (Monitor.Wait(_data, timeSpan) == false)
                        {
                            return default(T);
                        }
                        else
                        {
                            return _data.Count > 0 ? _data.Dequeue() : default(T);	// use _data.Dequeue instead of _data.Take, because we are already in a lock;
                        }
                    }
                }
                catch (ThreadInterruptedException)
                {
                    // An interrupt is reported the same way as a timeout.
                    return default(T);
                }
            }
        }
    }

    /// <summary>
    /// Defines methods to manipulate thread-safe collections intended for producer/consumer usage. This can be used to provide implementations of bounding and blocking queueing collections.
    /// </summary>
    public interface IProducerConsumerCollection<T>: IEnumerable<T>, System.Collections.ICollection
    {
        void CopyTo(T[] array, int index);

        /// <summary>
        /// Attempts to add an object to the System.Collections.Concurrent.IProducerConsumerCollection&lt;T&gt;.
        /// </summary>
        /// <param name="item">The object to add to the System.Collections.Concurrent.IProducerConsumerCollection&lt;T&gt;. The value can be null reference (Nothing in Visual Basic) for reference types.</param>
        /// <returns>true if the object was added successfully; false if it was not added because the collection has reached its maximum capacity.</returns>
        bool TryAdd(T item);

        /// <summary>
        /// Attempts to remove and return an object from the System.Collections.Concurrent.IProducerConsumerCollection&lt;T&gt;.
        /// </summary>
        /// <param name="item">When this method returns, if the operation was successful, item contains the object removed. If no object was available to be removed, the value is unspecified.</param>
        /// <returns>true if an element was removed and returned successfully; otherwise, false.</returns>
        bool TryTake(out T item);

        /// <summary>
        /// Copies the items stored in the System.Collections.Concurrent.IProducerConsumerCollection&lt;T>; to a new array.
        /// </summary>
        /// <returns>A new array containing a snapshot of elements copied from the System.Collections.Concurrent.IProducerConsumerCollection&lt;T>;.</returns>
        T[] ToArray();
    }
}
