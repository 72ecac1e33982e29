/*
 * Holds the cursor state for peeking through a queue series: a selector fixed at construction,
 * plus an index, window size and has-more flag that callers read and update between peeks.
 */
using System;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Context to allow a user to peek at events on a queue series
    /// </summary>
    public sealed class nQueuePeekContext
    {
        /// <summary>
        /// Readonly and set only by the constructor; unlike the other fields, it has no setter.
        /// </summary>
        readonly String myFilter;
        int myCurrentIdx;
        bool MYhasMore;
        int myWindowSize;

        public nQueuePeekContext()
            : this(0, null)
        {
        }

        public nQueuePeekContext(int windowSize)
            : this(windowSize, null)
        {
        }

        /// <summary>
        /// Every constructor ends here, so a new context always starts at index 0 with hasMore
        /// true; the shorter overloads pass window 0 and a null selector.
        /// </summary>
        public nQueuePeekContext(int windowSize, String selector)
        {
            myWindowSize = windowSize;
            myCurrentIdx = 0;
            MYhasMore = true;
            this.myFilter = selector;
        }

        public Boolean hasMore()
        {
            return MYhasMore;
        }

        public int getIndex()
        {
            return myCurrentIdx;
        }

        public void setIndex(int idx)
        {
            myCurrentIdx = idx;
        }

        public int getWindowSize()
        {
            return myWindowSize;
        }

        public void setWindowSize(int size)
        {
            myWindowSize = size;
        }

        public void setHasMore(Boolean flag)
        {
            MYhasMore = flag;
        }

        public String getSelector()
        {
            return myFilter;
        }
    }
}
