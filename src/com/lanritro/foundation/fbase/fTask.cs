namespace com.lanritro.foundation.fbase
{
    /// <summary>
    /// 	Class to outline a task within the system, tasks can be queued on the thread
    /// 	pool for processing.
    /// @version $Revision: 1.4 $
    /// </summary>
    public interface fTask
    {
        /// <summary>
        /// 	@param threadContext
        /// </summary>
        void ThreadPoolCallback(object threadContext);

        /// <summary>
        /// 	Returns true if the task wishes to requeue the task after runing
        /// 	@return boolean do we requeue me?
        /// </summary>
        bool reQueue();
    }
}
