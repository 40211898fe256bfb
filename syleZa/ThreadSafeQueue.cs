/*
 * Wraps a Queue<T> so several threads can use it. Count, Contains and Peek take a shared reader
 * lock, while Enqueue and Dequeue take an exclusive writer lock, each waiting with no time limit.
 * Every lock is released in a finally block, so a Peek or Dequeue that throws on an empty queue
 * does not leave the lock held. Each call locks separately, so a Count check followed by Dequeue
 * is not atomic, and another thread can empty the queue in between.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace syleZa
{
    public class ThreadSafeQueue<T>
    {
        private Queue<T> _queue;
        private ReaderWriterLock _queueLock = new ReaderWriterLock();

        public ThreadSafeQueue()
        {
            _queue = new Queue<T>();
        }

        /// <summary>
        /// A null collection gives an empty queue instead of an exception.
        /// </summary>
        public ThreadSafeQueue(IEnumerable<T> collection)
        {
            _queue = collection != null ? new Queue<T>(collection) : new Queue<T>();
        }

        public int Count
        {
            get
            {
                _queueLock.AcquireReaderLock(-1);
                try
                {
                    return _queue.Count;
                }
                finally
                {
                    _queueLock.ReleaseReaderLock();
                }
            }
        }

        public bool Contains(T item)
        {
            _queueLock.AcquireReaderLock(-1);
            try
            {
                return _queue.Contains(item);
            }
            finally
            {
                _queueLock.ReleaseReaderLock();
            } 
        }

        public T Peek()
        {
            _queueLock.AcquireReaderLock(-1);
            try
            {
                return _queue.Peek();
            }
            finally
            {
                _queueLock.ReleaseReaderLock();
            } 
        }

        public void Enqueue(T item)
        {
            _queueLock.AcquireWriterLock(-1);
            try
            {
                _queue.Enqueue(item);
            }
            finally
            {
                _queueLock.ReleaseWriterLock();
            } 
        }

        public T Dequeue()
        {
            _queueLock.AcquireWriterLock(-1);
            try
            {
                return _queue.Dequeue();
            }
            finally
            {
                _queueLock.ReleaseWriterLock();
            } 
        }
    }
}
