/*
 * Collects writes in an 8192-byte array and hands them to the wrapped stream in larger pieces;
 * Flush and Dispose push out what is held.
 */
using System;
using System.IO;
namespace com.lanritro.foundation.io
{
	/// <summary>
	/// A write buffer over a stream: writes collect in memory and reach the inner stream when the
	/// buffer fills or on Flush, which also flushes the inner stream.
	/// </summary>
	public class fBufferedStream : Stream
	{
		private readonly Stream myStream;
		private readonly byte[] myBuffer;
		private int myCount;

		public fBufferedStream(Stream stream)
		{
			myStream = stream;
			myBuffer = new byte[8192];
		}

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return myStream.CanWrite; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// When data doesn't fit the free space, held bytes go first to keep order; a write of
			// 8192 bytes or more then skips the buffer. Example: with 8000 held, a 300-byte write
			// sends the 8000 and buffers the 300.
			if (count > myBuffer.Length - myCount)
			{
				writeBuffer();
				if (count >= myBuffer.Length)
				{
					myStream.Write(buffer, offset, count);
					return;
				}
			}
			Buffer.BlockCopy(buffer, offset, myBuffer, myCount, count);
			myCount += count;
		}

		public override void Flush()
		{
			writeBuffer();
			myStream.Flush();
		}

		private void writeBuffer()
		{
			if (myCount > 0)
			{
				myStream.Write(myBuffer, 0, myCount);
				// The count is cleared only after the inner write returns, so a failing write
				// leaves the bytes held.
				myCount = 0;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					writeBuffer();
				}
				finally
				{
					// The wrapped stream is disposed even when pushing out held bytes throws.
					myStream.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
	}
}
