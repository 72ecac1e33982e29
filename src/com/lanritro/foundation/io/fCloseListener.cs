using System;

namespace com.lanritro.foundation.io
{
    /// <summary>
    /// 	Allows a class to state that it wants to be informed of the closure of an
    /// 	object.
    /// @version $Revision: 1.7 $ @since 1.0 Posted: 12:07
    /// </summary>
    public interface fCloseListener
    {
        /// <summary>
        /// 	This method is called when an object is closed and the listener gets
        /// 	notified. Note that the object that closed is in an unstable state at the
        /// 	point of notification so stick to calls of isClosed, close() and anything
        /// 	else internal to the object Possibly in the future we could modify it to
        /// 	call closed(Object) and get a reference to the object This would allow us
        /// 	possibly to query stats post close and re-route transactions, I'm sure you
        /// 	can think of something.
        /// </summary>
        void closed();
    }
}
