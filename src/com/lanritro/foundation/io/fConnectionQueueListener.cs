namespace com.lanritro.foundation.io
{
    /// <summary>
    /// 	A mechanism to control and monitor thresholds with a connection to ensure
    /// 	target levels and QoS is maintained.
    /// </summary>
    public interface fConnectionQueueListener
    {
        /// <summary>
        /// 	The low water mark of the queue has been reached
        /// 	@param lwm the watermark that has been reached
        /// 	@param queueSize the current size of the queue
        /// </summary>
        void reachedLWM(long lwm, int queueSize);

        /// <summary>
        /// 	The high water mark of the queue has been reached
        /// 	@param hwm the watermark that has been reached
        /// 	@param queueSize the current size of the queue
        /// </summary>
        void reachedHWM(long hwm, int queueSize);

        /// <summary>
        /// 	The queue has not been accessed for a given period of time
        /// 	@param waitTime the amount of time specified for access
        /// 	@param queueSize the current size of the queue
        /// 	@param eventsTx the number of events we have written
        /// 	@param eventsRx the number of events we have processed off the queue
        /// </summary>
        void reachedAccessWaitLimit(long waitTime, int queueSize, long eventsTx, long eventsRx);

        /// <summary>
        /// 	The queue has not been added too for a given period of time
        /// 	@param waitTime the amount of time specified for push
        /// 	@param queueSize the current size of the queue
        /// 	@param eventsTx the number of events we have written
        /// 	@param eventsRx the number of events we have processed off the queue
        /// </summary>
        void reachedPushWaitLimit(long waitTime, int queueSize, long eventsTx, long eventsRx);

        /// <summary>
        /// 	The queue is full and is blocked for adding new events
        /// 	@param waitTime the amount of time that it has been blocked
        /// 	@param queueSize the current size of the queue
        /// 	@param eventsTx the number of events we have written
        /// 	@param eventsRx the number of events we have processed off the queue
        /// </summary>
        void reachedQueueBlockLimit(long waitTime, int queueSize, long eventsTx, long eventsRx);

        /// <summary>
        /// 	The queue was blocked but has now freed up for adding new events
        /// 	@param waitTime the amount of time that it has been blocked
        /// 	@param queueSize the current size of the queue
        /// 	@param eventsTx the number of events we have written
        /// 	@param eventsRx the number of events we have processed off the queue
        /// </summary>
        void queueUnBlocked(long waitTime, int queueSize, long eventsTx, long eventsRx);
    }
}
