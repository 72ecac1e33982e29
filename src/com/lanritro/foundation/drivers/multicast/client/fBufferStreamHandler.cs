namespace com.lanritro.foundation.drivers.multicast.client
{
    /// <summary>
    /// 	This class allows you to implement a handler for multicast streams, either
    /// 	for the producer or consumer.
    /// @version $Revision: 1.5 $
    /// </summary>
    public interface fBufferStreamHandler
    {
        /// <summary>
        /// 	If there are no current consumers or producers on a multicast connection
        /// 	and the buffer size has been reached then you are in danger of data being
        /// 	overwritten. A token has been seen but no one has consumed the data. The
        /// 	only solution is to drop the buffer. The poor slob who hasn't read the
        /// 	buffer yet won't see it because it's too slow, too bad...
        /// 	@since 3.0.0
        /// </summary>
        void bufferOverRun();

        /// <summary>
        /// 	Data is available
        /// 	@param buf the data
        /// </summary>
        void push(fBuffer buf);

        /// <summary>
        /// 	The number of buffers to hold before the stream starts tossing the contents
        /// 	@return int size of the buffers to allocate
        /// @since 3.1
        /// </summary>
        int getBufferSize();
    }
}
