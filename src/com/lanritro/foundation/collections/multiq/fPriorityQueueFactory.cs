/*
 * Builds multi-level priority queues of fPrioritized items and can wrap them as fQueue<object>.
 * The factory methods create either a fConcurrentLinkedPriorityQueue sized by the static
 * sPriorityQueueNumber, or an fPriorityQueue. An fPriorityQueue is a fMultiQueue whose put
 * strategy sends each item to a sub-queue chosen from its priority, and whose pop strategy takes
 * from the highest-index non-empty sub-queue first. The adapter lets callers that work with plain
 * objects use those queues by casting on put.
 */
namespace com.lanritro.foundation.collections.multiq
{

    using System;
    using fPrioritized = com.lanritro.foundation.fbase.fPrioritized;

    public class fPriorityQueueFactory
    {
        private fPriorityQueueFactory()
        {
        }

        /// <summary>
        /// Forwards every call to the wrapped queue; put casts its argument to fPrioritized, so an
        /// object of any other type throws InvalidCastException here rather than inside the queue.
        /// </summary>
        private class fPriorityQueueAdapter : fQueue<object>
        {
            private readonly fQueue<fPrioritized> myQueue;

            public fPriorityQueueAdapter(fQueue<fPrioritized> aQueue)
            {
                this.myQueue = aQueue;
            }

            public virtual void put(object obj)
            {
                myQueue.put((fPrioritized)obj);
            }

            public virtual object pop()
            {
                return myQueue.pop();
            }

            public virtual object top()
            {
                return myQueue.top();
            }

            public virtual int size()
            {
                return myQueue.size();
            }
        }

        public static fQueue<fPrioritized> createPriorityQueue()
        {
            // Reads sPriorityQueueNumber at call time, so changing that static field affects only
            // queues created afterwards.
            return new fConcurrentLinkedPriorityQueue(sPriorityQueueNumber);
        }

        public static fQueue<object> createAdaptedPriorityQueue()
        {
            return new fPriorityQueueAdapter(createPriorityQueue());
        }

        public static fQueue<fPrioritized> createPriorityQueue(int priorityLevels, int sizePerQueue)
        {
            return new fPriorityQueue(priorityLevels, sizePerQueue);
        }

        public static fQueue<object> createAdaptedPriorityQueue(int priorityLevels, int sizePerQueue)
        {
            return new fPriorityQueueAdapter(createPriorityQueue(priorityLevels, sizePerQueue));
        }

        public static bool sPriorityQueuesEnabled = false;

        public static int sPriorityQueueNumber = 10;

        public static int sPriorityQueueSize = com.lanritro.foundation.io.fConnectionSettings.getHWMark();

        /// <summary>
        /// Both strategies receive this instance and read its myQueues array directly, so routing
        /// and popping depend on the sub-queue count passed to the base constructor.
        /// </summary>
        private class fPriorityQueue : fMultiQueue<com.lanritro.foundation.fbase.fPrioritized>
        {
            public fPriorityQueue(int numberOfQueues, int initialQueueSize) : base(numberOfQueues, initialQueueSize)
            {
            }

            internal override fPutStrategy<fPrioritized> initPutStrategy()
            {
                return new fPriorityPutStrategy<fPrioritized>(this);
            }

            internal override fPopStrategy<fPrioritized> initPopStrategy()
            {
                return new fReversePopStrategy<fPrioritized>(this);
            }
        }

        private class fPriorityPutStrategy<T> : fPutStrategy<T> where T : com.lanritro.foundation.fbase.fPrioritized
        {
            private readonly fMultiQueue<T> myMultiQueue;

            public fPriorityPutStrategy(fMultiQueue<T> multiQueue)
            {
                this.myMultiQueue = multiQueue;
            }

            public void put(T obj)
            {
                // The sub-queue index is ceil(priority * n / 10) - 1, and the product is an int
                // multiply done before conversion to double. With 5 sub-queues, priority 3 gives
                // 15 / 10 = 1.5, ceiling 2, index 1; priority 10 gives 50 / 10 = 5, index 4, the
                // last queue.
                int priorityQueueNum = calcQueueNumber(obj.getPriority(), myMultiQueue.myQueues.Length);
                myMultiQueue.myQueues[priorityQueueNum].put(obj);
            }

            private static int calcQueueNumber(int priorityLevel, int numberOfQueues)
            {
                double tmp = priorityLevel * numberOfQueues;
                double prioMulti = (tmp) / 10;
                return (int) System.Math.Ceiling(prioMulti) - 1;
            }
        }

        private class fReversePopStrategy<T> : fPopStrategy<T>
        {
            private readonly fMultiQueue<T> myMultiQueue;
            /// <summary>
            /// Index of the sub-queue that the last top() call returned from, or -1 when none is
            /// pending; it ties pop to a preceding top.
            /// </summary>
            private int currentTop = -1;

            public fReversePopStrategy(fMultiQueue<T> multiQueue)
            {
                this.myMultiQueue = multiQueue;
            }

            public T pop()
            {
                // After a top(), pop takes from the same sub-queue that supplied the peeked item,
                // so a top/pop pair removes the item that was shown; the marker is then reset.
                if (currentTop != -1)
                {
                    T obj = myMultiQueue.myQueues[currentTop].pop();
                    currentTop = -1;
                    return obj;
                }
                //iterate backwards through the queues returning highest priority item first
                for (int i = myMultiQueue.myQueues.Length - 1; i >= 0; i--)
                {
                    if (myMultiQueue.myQueues[i].size() > 0)
                    {
                        return myMultiQueue.myQueues[i].pop();
                    }
                }
                // Every sub-queue is empty, so the default value is returned, which is null for
                // reference types.
                return default(T);
            }

            public T top()
            {
                //iterate backwards through the queues returning highest priority item first
                for (int i = myMultiQueue.myQueues.Length - 1; i >= 0; i--)
                {
                    if (myMultiQueue.myQueues[i].size() > 0)
                    {
                        // Remembers this index for the following pop().
                        currentTop = i;
                        return myMultiQueue.myQueues[i].top();
                    }
                }
                return default(T);
            }
        }
    }

}
