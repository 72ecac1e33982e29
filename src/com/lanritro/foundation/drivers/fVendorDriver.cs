namespace com.lanritro.foundation.drivers
{
    /// <summary>
    /// Implemented by whatever hands out fDriver instances.
    /// </summary>
    public interface fVendorDriver
    {
        /// <summary>
        /// A Connection is about to close
        /// </summary>
        /// <param name="vended">connection about to close</param>
        void remove(fDriver vended);
    }
}
