namespace com.lanritro.foundation.fbase
{
    /// <summary>
    /// Levels of logged events on fLogger's scale.
    /// </summary>
    public static class fEvent
    {
        public const int DEBUG = fLogger.sSuccess;
        public const int WARNING = fLogger.sWarning;
        public const int ERROR = fLogger.sFailure;
    }
}
