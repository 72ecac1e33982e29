namespace com.lanritro.nirvana.nbase
{
    /// <summary>
    /// 	An interface that can be handled over the wire as a callback mechanism for
    /// 	remotely invokes methods and operations on remote data group structures to
    /// 	enable operations to occur without having to pull the entire data group
    /// 	structure down (possibly many MB of spares tree thrashing locks).
    /// @version $Revision: 1.4 $ @since 2.0
    /// </summary>
    public interface nDataGroupCallback
    {
        /// <summary>
        /// 	Execute the method call on the given parameters object
        /// 	@param evt
        /// </summary>
        void execute(object evt);
    }
}
