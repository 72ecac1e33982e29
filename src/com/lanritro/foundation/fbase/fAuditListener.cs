using com.lanritro.foundation.io;

namespace com.lanritro.foundation.fbase
{
    /// <summary>
    /// 	A quick interface allowing you to link into the audit log.
    /// @version $Revision: 1.4 $
    /// </summary>
    public interface fAuditListener
    {
        /// <summary>
        /// 	The auditlog has been pushed a new event to add to the queue
        /// 	@param audit the event
        /// </summary>
        void report(fBaseEvent audit);
    }
}
