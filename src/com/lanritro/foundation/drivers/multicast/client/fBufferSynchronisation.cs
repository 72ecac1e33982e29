namespace com.lanritro.foundation.drivers.multicast.client
{
    /// <summary>
    /// 	A listener to be informed of changes in the state of synchronisation of the
    /// 	multicast stream @version $Revision: 1.4 $
    /// </summary>
    public interface fBufferSynchronisation
    {
        /// <summary>
        /// 	Called when all buffers are in sync
        /// </summary>
        void buffersInSync();

        /// <summary>
        /// 	Called when all buffers are not in sync
        /// </summary>
        void buffersOutOfSync();

        /// <summary>
        /// 	Resets all the buffers in the stream
        /// </summary>
        void reset();
    }
}
