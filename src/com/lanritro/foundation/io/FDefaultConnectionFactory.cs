using com.lanritro.foundation.drivers;
using System.IO;
namespace com.lanritro.foundation.io
{
	/// <summary>
	///  Title: FDefaultConnectionFactory
	///  <P> Description: Default Connection establisher for I/O. Provides
	///      connection that uses the object streams.
	/// 
	/// </summary>
	public class fDefaultConnectionFactory : fConnectionFactory
	{
		
		/// <summary>
		/// <p> Returns a fConnection, for a given fDriverFactory. The
		/// established fConnection provides methods for creating and
		/// sending events and fUpdates to the server.
		/// 
		/// </summary>
		/// <param name="driverFactory">
		/// the factory object of type fDriverFactory that is used to
		/// establish driver connections.
		/// </param>
		/// <param name="eventFactory">
		/// the fBaseEventFactory for creating events.
		/// </param>
		/// <param name="bufSize">
		/// int buffer size.
		/// </param>
		/// <param name="enableCompression">
		/// boolean compress streams.
		/// </param>
		/// <param name="version">
		/// the version byte written to the stream.
		/// </param>
		public fConnection establishConnection(fDriverFactory driverFactory, fBaseEventFactory eventFactory, int bufSize, bool enableCompression, int version)
		{
			// Opens the driver, wraps it in event streams and writes the version byte before the
			// connection object exists.
			fDriver driver = driverFactory.connect(2);
			fEventInputStream istream = new fEventInputStream(new System.IO.BufferedStream(driver.getInputStream()), eventFactory, bufSize, enableCompression);
			// The output stream uses fBufferedStream while the input stream uses the standard
			// BufferedStream.
			fEventOutputStream ostream = new fEventOutputStream(new fBufferedStream(driver.getOutputStream()), eventFactory, enableCompression);
			// Only the low byte of version is sent, so values above 255 are truncated.
			ostream.writeByte((byte) version);
			// Flushing here sends the version byte immediately instead of leaving it in the buffer
			// until the first event.
			ostream.flush();
			return new fConnection(driver, ostream, istream, eventFactory, enableCompression);
		}
	}
}
