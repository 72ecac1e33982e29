using System;
using com.lanritro.foundation.fbase;
namespace com.lanritro.foundation.io
{
	/// <summary>
	/// The standard write handler: writes each queued event and flushes when the queue has no
	/// more behind it, or when the oldest unflushed event has waited
	/// fConnectionSettings.writeQueueMaxDelay milliseconds.
	/// </summary>
	public class fConnectionPeakWriteHandler : fConnectionWriteHandler
	{
		private long myFirstUnflushed = -1;

		public fConnectionPeakWriteHandler(fConnection connection) : base(connection)
		{
		}

		public override void processObject(Object anObj, long queueSize, bool allowClose)
		{
			lock (myConnection.eventOut)
			{
				guardedWrite(() =>
				{
					writeQueued(anObj);
					long now = fTimer.currentTimeMillis();
					if (myFirstUnflushed < 0)
					{
						myFirstUnflushed = now;
					}
					if (queueSize <= 1 || now - myFirstUnflushed >= fConnectionSettings.writeQueueMaxDelay)
					{
						myConnection.eventOut.flush();
						myFirstUnflushed = -1;
					}
				}, allowClose);
			}
		}
	}
}
