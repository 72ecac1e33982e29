namespace com.lanritro.foundation.fbase
{
    /// <summary>
    /// 	An event queue can be parameterised with a number of options to control
    /// 	flow-control
    /// 	@version $Revision: 1.4 $
    /// </summary>
    public interface fQueueHandler
    {
        /// <summary>
        /// 	Called for each object on the queue that needs to be processed
        /// 	@param anObject the object to be processed
        /// 	@param queueSize the remaining size of the queue after this objecvt has
        /// 	been processed
        /// 	@param allowClose is there a shutdown request in place. If so use this to
        /// 	drain the queue through and let it shutdown.
        /// </summary>
        void processObject(object anObject, long queueSize, bool allowClose);

        /// <summary>
        /// 	The high water mark has been triggered because the queue size has exceeded
        /// 	the allotted high water limit.
        /// </summary>
        void reachedHWM();

        /// <summary>
        /// 	The low water mark has been triggered because the queue size has reached
        /// 	zero.
        /// </summary>
        void reachedLWM();
    }
}
