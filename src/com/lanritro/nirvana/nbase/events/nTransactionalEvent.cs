namespace com.lanritro.nirvana.nbase.events
{
    /// <summary>
    /// 	A class to represent instructions to the server that these events require
    /// 	transactional support and need handling
    /// 	@version $Revision: 1.2 $
    /// </summary>
    public interface nTransactionalEvent
    {
        /// <summary>
        /// 	Return the channel attributes id encapsulated within the event if it has
        /// 	one
        /// 	@return
        /// </summary>
        long getChannelAttributesId();
    }
}
