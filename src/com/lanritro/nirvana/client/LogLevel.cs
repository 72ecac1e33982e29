using com.lanritro.foundation.fbase;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// The client's log levels on fLogger's scale.
	/// </summary>
	internal static class LogLevel
	{
		public const int DEBUG = fLogger.sSuccess;
		public const int DIAGNOSTIC = fLogger.sInformative;
		public const int WARNING = fLogger.sWarning;
		public const int ERROR = fLogger.sFailure;
		public const int EXCEPTION = fLogger.sFailure;
		public const int SEVERE = fLogger.sFatal;
	}
}
