namespace com.lanritro.foundation.fbase
{
    /// <summary>
    /// 	This class is used to listen within the realm for time intervals of a
    /// 	minute. It makes sure that there are only one per realm regardless of how
    /// 	many have been registered. There is one listener per realm that
    /// 	re-distributes each minute.
    /// @version $Revision: 1.11 $ @since 1.0 Posted: 19:50
    /// </summary>
    public interface fMinuteListener
    {
        /// <summary>
        /// 	This method is called every minute with the current time in ms.
        /// 	@param currentMinuteMillis current time in ms
        /// </summary>
        void tick(long currentMinuteMillis);
    }
}
