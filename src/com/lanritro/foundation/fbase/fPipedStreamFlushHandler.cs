namespace com.lanritro.foundation.fbase
{
    /// <summary>
    /// 	This interface is used to notify client classes when the flush method of a
    /// 	fPipedOutputStream is called. It allows a class to set up an arbitration
    /// 	mechanism in the event that java notifies his listeners on flush.
    /// </summary>
    public interface fPipedStreamFlushHandler
    {
        /// <summary>
        /// Called on each flush of the piped output stream, and carries no arguments.
        /// </summary>
        void flushCalled();
    }
}
