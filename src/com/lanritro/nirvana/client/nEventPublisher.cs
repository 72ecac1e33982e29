namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// 	Null interface that blocks the dispatch method from the channels and other
    /// 	publishing objects
    /// @version $Revision: 1.9 $
    /// </summary>
    public interface nEventPublisher
    {
        /// <summary>
        /// publish takes one nConsumeEvent per call.
        /// </summary>
        void publish(nConsumeEvent evt);
    }
}
