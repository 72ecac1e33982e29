namespace com.lanritro.nirvana.nbase.events
{
    /// <summary>
    /// 	An interface allowing you to implement join info cache interface for the
    /// 	client to handle local evicitions of the cached join data This method gets
    /// 	called when the server lets the client give up on a join information set and
    /// 	the 
    /// 	@version $Revision: 1.3 $
    /// </summary>
    public interface nJoinInfoCache
    {
        /// <summary>
        /// 	Given the bytes[] issued by the server in the event header return the
        /// 	string version persisted locally to save memory between the client and
        /// 	server.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string lookup(byte[] info);
    }
}
