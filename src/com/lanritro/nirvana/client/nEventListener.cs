namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// 	This interface is to be used by the channel object returned during a
    /// 	subscribe method on the nSession object
    /// @version $Revision: 1.9 $ @since 1.0 Posted: 17:04
    /// </summary>
    public interface nEventListener
    {
        /// <summary>
        /// go receives each nConsumeEvent delivered to the listener.
        /// </summary>
        void go(nConsumeEvent evt);
    }
}
