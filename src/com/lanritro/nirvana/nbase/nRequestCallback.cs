using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.nbase
{
    /// <summary>
    /// 	This callback allows a replier session to be informed of the status of what
    /// 	the original requestor session is viewing so that it may conflate updates to
    /// 	nirvana for efficiency and save twice writes on data. this is a global message
    /// 	for all in touch sessions that then get informed of a deal change.
    /// @version $Revision: 1.4 $
    /// </summary>
    public interface nRequestCallback
    {
        /// <summary>
        /// 	a request is coming back. This is a response to the request status to give
        /// 	a hint as to whether a subscriber is actively watching the request and
        /// 	whether it needs updating.
        /// </summary>
        /// <param name="request"> the original request</param>
        /// <param name="response">the result event status</param>
        void response(nEvent request, nEvent response);
    }
}
