namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// 	A simple interface to apply to a LogMe mehtod in the nSession to log
    /// 	diagnostics
    /// 	@version $Revision: 1.3 $
    /// </summary>
    public interface nLogListener
    {
        /// <summary>
        /// 	The session has something to Log
        /// 	@param msg the message to log
        /// </summary>
        void Message(string msg);
    }
}
