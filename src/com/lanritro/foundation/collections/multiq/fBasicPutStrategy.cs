/*
 * Hands each put to one of the multi-queue's inner queues in turn, choosing the queue by a call
 * counter modulo the queue count.
 */
using com.lanritro.foundation.fbase;

namespace com.lanritro.foundation.collections.multiq
{
	internal class fBasicPutStrategy<T> : fPutStrategy<T>
	{
		public fBasicPutStrategy(fMultiQueue<T> multiQueue)
		{
			myMultiQueue = multiQueue;
		}

        #region fPutStrategy Members

        public void put(T obj)
        {
			// With three queues, successive puts land on queues 0, 1, 2, 0.
			myMultiQueue.myQueues[count % myMultiQueue.myQueues.Length].put(obj);
            
            count++;
        }

        #endregion



        private readonly fMultiQueue<T> myMultiQueue;
        private int count;

	}
}
