using System;
using System.Linq;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Context for transparency over how the queue series readers are created
    /// </summary>
    public class nQueueReaderContext
    {
        private nEventListener listener;
        /// <summary>
        /// Priority order is not maintained by default.
        /// </summary>
        private Boolean maintainPriority = false;
        private String selector;
        private nMessageValidator validator;
        /// <summary>
        /// The window defaults to 0; the queue factory methods may overwrite it when they create a
        /// reader.
        /// </summary>
        private int window;
        /// <summary>
        /// The peek batch size defaults to 1, which means one event per read for the caching
        /// reader.
        /// </summary>
        private int myPeekBatchSize = 1;

        /// <summary>
        ///Constructor 
        /// </summary>
        public nQueueReaderContext()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="selector">The selector of this queue series context</param>
        public nQueueReaderContext(String selector)
            : this(null, selector, 0)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aListener">The listener that will be registered with the subscriber</param>
        public nQueueReaderContext(nEventListener aListener)
            : this(aListener, null, 0)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aListener">The listener that will be registered with the subscriber</param>
        /// <param name="windowSize">The subscribers prefered windows size</param>
        public nQueueReaderContext(nEventListener aListener, int windowSize)
            : this(aListener, null, windowSize)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aListener">The listener that will be registered with the subscriber</param>
        /// <param name="selector">the selector that the subscriber will use to select events from the channel.</param>
        public nQueueReaderContext(nEventListener aListener, String selector)
            : this(aListener, selector, 0)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aListener">The listener that will be registered with the subscriber</param>
        /// <param name="selector">the selector that the subscriber will use to select events from the channel.</param>
        /// <param name="windowSize">The subscribers prefered windows size</param>
        public nQueueReaderContext(nEventListener aListener, String selector, int windowSize)
        {
            // The listener may be null; only the async reader rejects a null listener, while the
            // sync readers accept one.
            this.listener = aListener;
            this.selector = selector;
            this.window = windowSize;
        }

        /// <summary>
        /// Gets the selector of this queue series context
        /// </summary>
        /// <returns>selector as string</returns>
        public String getSelector()
        {
            return selector;
        }

        /// <summary>
        /// Sets the selector to be used for the queue series context
        /// </summary>
        /// <param name="selector">The selector for the queue series</param>
        public void setSelector(String selector)
        {
            this.selector = selector;
        }

        /// <summary>
        /// Gets the subscribers event listener
        /// </summary>
        /// <returns>the event listener</returns>
        public nEventListener getListener()
        {
            return listener;
        }

        /// <summary>
        /// Sets the event listener for the subscriber.
        /// </summary>
        public void setListener(nEventListener listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Gets the subscribers batch size that is to be used for reading through the QueueSyncCachingReader class
        /// </summary>
        /// <returns>the batch size for the subscriber</returns>
        public int getPeekBatchSize()
        {
            return myPeekBatchSize;
        }

        /// <summary>
        /// Sets the subscribers batch size to be used for reading through the QueueSyncCachingReader class
        /// </summary>
        public void setPeekBatchSize(int peekBatchSize)
        {
            myPeekBatchSize = peekBatchSize;
        }

        /// <summary>
        /// Gets the subscribers message validator
        /// </summary>
        /// <returns>get the event validator</returns>
        public nMessageValidator getValidator()
        {
            return validator;
        }

        /// <summary>
        /// Sets the event validator for the subscriber
        /// </summary>
        /// <param name="validator">The event validator</param>
        public void setValidator(nMessageValidator validator)
        {
            this.validator = validator;
        }

        /// <summary>
        /// Gets the subscribers windows size
        /// </summary>
        /// <returns>the subscribers window size</returns>
        public int getWindow()
        {
            return window;
        }

        /// <summary>
        /// Sets the subscribers windows size
        /// </summary>
        public void setWindow(int window)
        {
            // The queue factory methods can override this setter: sync and async readers reset the
            // window to 0, and transactional async readers raise a window of 0 to 1.
            this.window = window;
        }

        /// <summary>
        /// Gets whether to maintain the events priority when reading from a priority queue with syncronous reader
        /// <p><b>Warning: </b>setting this will make the reader more synchronous.</p>
        /// </summary>
        /// <returns>true if the order is to be maintained, false otherwise</returns>
        public Boolean canMaintainPriority()
        {
            return maintainPriority;
        }

        /// <summary>
        /// Sets whether priority should be maintained across priority queue or not.
        /// </summary>
        /// <param name="flag">true to maintain the priority order</param>
        public void setMaintainPriority(Boolean flag)
        {
            maintainPriority = flag;
        }
    }
}
