using System;
namespace com.lanritro.foundation.io
{
	/// <summary>
	/// Fits as many events as possible into each packet: queued events stay in the output
	/// buffer, which is flushed only when it is full or the queue has drained.
	/// </summary>
	public class fConnectionFlushWriteHandler : fConnectionWriteHandler
	{
		public fConnectionFlushWriteHandler(fConnection connection) : base(connection)
		{
		}

		public override void processObject(Object anObj, long queueSize, bool allowClose)
		{
			lock (myConnection.eventOut)
			{
				guardedWrite(() =>
				{
					writeQueued(anObj);
					if (queueSize <= 1)
					{
						myConnection.eventOut.flush();
					}
				}, allowClose);
			}
		}
	}
}
