/*
 * A first-in first-out fQueue built on the standard generic Queue: put appends, pop removes the
 * oldest item, top peeks at it and size counts the items.
 */
using System.Collections.Generic;

namespace com.lanritro.foundation.collections
{
    public class Queue<T> : fQueue<T>
    {
        private readonly System.Collections.Generic.Queue<T> myQueue;

        public Queue()
        {
            myQueue = new System.Collections.Generic.Queue<T>();
        }

        public Queue(int initialSize)
        {
            myQueue = new System.Collections.Generic.Queue<T>(initialSize);
        }

        /// <summary>
        /// Copies the other queue's items into a new inner queue, so later puts or pops on one
        /// queue do not change the other.
        /// </summary>
        public Queue(Queue<T> copyQ)
        {
            myQueue = new System.Collections.Generic.Queue<T>(copyQ.myQueue);
        }

        public void put(T obj)
        {
            myQueue.Enqueue(obj);
        }

        /// <summary>
        /// The standard Queue throws InvalidOperationException when it is empty, and top does the
        /// same.
        /// </summary>
        public T pop()
        {
            return myQueue.Dequeue();
        }

        public T top()
        {
            return myQueue.Peek();
        }

        public int size()
        {
            return myQueue.Count;
        }
    }
}
