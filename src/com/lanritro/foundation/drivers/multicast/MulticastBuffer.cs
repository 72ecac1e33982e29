using System;

namespace com.lanritro.foundation.drivers.multicast
{

	using System;
	using System.IO;

	using fCRC32					= com.lanritro.foundation.fbase.fCRC32;
	using fTimer					= com.lanritro.foundation.fbase.fTimer;
	using fDigest					= com.lanritro.foundation.drivers.multicast.crypto.fDigest;

	
	/// <summary>
	/// A multicast packet is an 8-byte big-endian id header, then the payload, then optionally a
	/// digest over header plus payload. Id -1 marks a reset packet and -2 a keep-alive.
	/// </summary>
	public class fBuffer
	{
				
		/// <summary>
		/// Length of the id header. packBuffer and the parsing constructors place the payload
		/// directly after it.
		/// </summary>
		public static int headerSize = 8; // sizeof(long)
		private readonly long myId;
		private byte[] myData;
		private long myLastReTransmitTime;
		private long myRemovalTime;
		
		
		/// <summary>
		/// Keep-alive packet: id -2, and the payload is the next id the sender expects, as 8
		/// big-endian bytes. getKeepAliveId reads that id back.
		/// </summary>
		public static byte[] getKeepAliveBuffer(long expectedId, fDigest digest)
		{		
			byte[] databuf = new byte[8];
			fBufferHelper.packLong(expectedId, databuf, 0);
			fBuffer eventbuffer = new fBuffer(-2, databuf);
			return eventbuffer.packBuffer(digest);
		}
		
		/// <summary>
		/// Reset packet: id -1, and the payload is the current tick count.
		/// </summary>
		public static byte[] getResetBuffer(fDigest digest)
		{			
			byte [] databuf = new byte[8];
			fBufferHelper.packLong(fTimer.getTicks(), databuf, 0);
			fBuffer eventbuffer = new fBuffer(-1, databuf);
			return eventbuffer.packBuffer(digest);
		}
		
		/// <summary>
		/// Copies the input, so later changes by the caller do not reach this buffer. Removal time
		/// starts at creation time plus the configured delay.
		/// </summary>
		public fBuffer(long bid, byte[] buffer)
		{
			myLastReTransmitTime = fTimer.currentTimeMillis();
			myRemovalTime = myLastReTransmitTime + fMulticastConstants.sOutputBufferRemovalDelay;
			myId = bid;
			myData = new byte[buffer.Length];
			Array.Copy(buffer, 0, myData, 0, buffer.Length);
		}
		
		public fBuffer(long bid, byte[] buffer, int offset, int len)
		{
			myLastReTransmitTime = fTimer.currentTimeMillis();
			myRemovalTime = myLastReTransmitTime + fMulticastConstants.sOutputBufferRemovalDelay;
			myId = bid;
			myData = new byte[len];
			Array.Copy(buffer, offset, myData, 0, len);
		}
		
		/// <summary>
		/// Parses a received packet of len bytes. With a digest, the last getLength() bytes are the
		/// digest of everything before them. For example, len 40 with a 16-byte digest gives a
		/// 16-byte payload at offset 8.
		/// </summary>
		public fBuffer(byte[] buf, int len, fDigest digest)
		{
			myLastReTransmitTime = fTimer.currentTimeMillis();
			myRemovalTime = myLastReTransmitTime + fMulticastConstants.sOutputBufferRemovalDelay;
			// we know that the buffer is at least the required size
			myId = fBufferHelper.unpackLong(buf, 0);
			// With 7 bytes or fewer, myData stays null.
			if (len > 7)
			{
				// unpack buffer and crc
				if (digest != null)
				{
					// check there is enough space
					if (len > headerSize + digest.getLength())
					{
						// copy CRC information
						byte[] crc = new byte[digest.getLength()];
						Array.Copy(buf, len - crc.Length, crc, 0, crc.Length);
						// update digest
						digest.update(buf, 0, len - crc.Length);
						// thorw exception
						if (!digest.test(crc))
						{
							throw new System.IO.IOException("CRC on packet failed");
						}
						// Puts the shared digest back to its passphrase-seeded start for the next
						// packet.
						digest.reset();
						myData = new byte[len - (headerSize + crc.Length)];
						Array.Copy(buf, headerSize, myData, 0, myData.Length);
					}
					else
					{
						throw new System.IO.IOException("CRC buffer underrun");
					}
				}
				else
				{
					myData = new byte[len - headerSize];
					Array.Copy(buf, headerSize, myData, 0, myData.Length);
				}
			}
		}
		
		/// <summary>
		/// Parses an unsigned packet, where everything after the header is payload.
		/// </summary>
		public fBuffer(byte[] buffer)
		{
			myLastReTransmitTime = fTimer.currentTimeMillis();
			myRemovalTime = myLastReTransmitTime + fMulticastConstants.sOutputBufferRemovalDelay;
			//              we know the buffer is at least the required size
			myId = fBufferHelper.unpackLong(buffer, 0);
			if (buffer.Length > 7)
			{
				myData = new byte[buffer.Length - fBuffer.headerSize];
				Array.Copy(buffer, fBuffer.headerSize, myData, 0, myData.Length);
			}
		}
		
		/// <summary>
		/// Output layout is [id:8][payload][digest], with the digest taken over the first
		/// headerSize + payload bytes. A 5-byte payload with MD5 gives 8 + 5 + 16 = 29 bytes.
		/// </summary>
		public byte[] packBuffer(fDigest digest)
		{
			byte[] storeBuffer;
			// packs the data into one large array that includes multicast data in network byte ordered images
			// creates data buffer, updates digest and creates the image.
			if (digest != null)
			{
				// null digest will no store a CRC
				storeBuffer = new byte[fBuffer.headerSize + myData.Length + digest.getLength()];
			}
			else
			{
				storeBuffer = new byte[fBuffer.headerSize + myData.Length];
			}
			fBufferHelper.packLong(myId, storeBuffer, 0);
			Array.Copy(myData, 0, storeBuffer, fBuffer.headerSize, myData.Length);
			if (digest != null)
			{
				digest.update(storeBuffer, 0, fBuffer.headerSize + myData.Length);
				Array.Copy(digest.digest(), 0, storeBuffer, fBuffer.headerSize + myData.Length, digest.getLength());
				// Reseeds the digest so the next packBuffer or parse starts from the passphrase
				// alone.
				digest.reset();
			}
			return storeBuffer;
		}
		
		public long getId()
		{
			return myId;
		}
		
		
		public byte[] getData()
		{
			return myData;
		}
		
		public void  setData(byte[] data)
		{
			this.myData = data;
		}
		
		public long getLastTransmitTime()
		{
			return myLastReTransmitTime;
		}
		
		public void  setLastTransmitTime(long time)
		{
			this.myLastReTransmitTime = time;
		}
		
		public long getRemovalTime()
		{
			return myRemovalTime;
		}
		
		public void setRemovalTime(long time)
		{
			this.myRemovalTime = time;
		}

		/// <summary>
		/// Only keep-alive packets carry an id in their payload; any other id yields -1.
		/// </summary>
		public long getKeepAliveId()
		{
			if(myId == -2)
			{
				return fBufferHelper.unpackLong(this.myData, 0);
			}
			return -1;
		}
	}
	
	/// <summary>
	/// Big-endian packing of integers into byte arrays. Callers advance offsets themselves.
	/// </summary>
	internal class fBufferHelper
	{
				
		//-------------------------------------------------------------------------------------------------------------
		// unpackByte - unpacks a byte value from array;
		//
		// @parm byte[] buf		- buffer to read from
		// @parm int offset		- offset in buffer
		public static byte unpackByte(byte[] buf, int offset)
		{
			return (byte) readNative(1, buf, offset);
		}
		
		
		//-------------------------------------------------------------------------------------------------------------
		// unpackShort - unpacks a short value from array;
		//
		// @parm byte[] buf		- buffer to read from
		// @parm int offset		- offset in buffer
		public static short unpackShort(byte[] buf, int offset)
		{
			return (short) readNative(2, buf, offset);
		}
		
		
		//-------------------------------------------------------------------------------------------------------------
		// unpackInt - unpacks an int value from array;
		//
		// @parm byte[] buf		- buffer to read from
		// @parm int offset		- offset in buffer
		public static int unpackInt(byte[] buf, int offset)
		{
			return (int) readNative(4, buf, offset);
		}
		
		
		//-------------------------------------------------------------------------------------------------------------
		// unpackLong - unpacks a long value from array;
		//
		// @parm byte[] buf		- buffer to read from
		// @parm int offset		- offset in buffer
		public static long unpackLong(byte[] buf, int offset)
		{
			return readNative(8, buf, offset);
		}
		
		
		//-------------------------------------------------------------------------------------------------------------
		// readNative - Generic function to read a native value from a byte array
		//
		// @parm int size		- size of type to read (1,2,4,8)
		// @parm byte[] buf		- buffer to read from
		// @parm int off		- offset in buffer
		public static long readNative(int size, byte[] buf, int off)
		{
			// Starts with the shift for the most significant byte: size 4 starts at 24 and drops
			// by 8 per byte.
			int s = 8 * (size - 1);
			long res = 0;
			for (int i = 0; i < size; i++)
			{
				// The mask keeps each byte unsigned. A size-8 read can still give a negative long
				// when the top bit is set.
				res = (((long) (buf[i + off] & 0xFF)) << s) | res;
				s -= 8;
			}
			return res;
		}
		
		
		//-------------------------------------------------------------------------------------------------------------
		// packByte - Types to allow for ease of calling. Accepts a type of the required length
		// offset is NOT incremented
		//
		// @parm byte val		- value to write
		// @parm byte[] buff	- buffer to write to
		// @parm int offset		- offset in buffer
		public static void  packByte(byte val, byte[] buff, int offset)
		{
			writeNative(val, 1, buff, offset);
		}
		
		
		//-------------------------------------------------------------------------------------------------------------
		// packShort - Types to allow for ease of calling. Accepts a type of the required length
		// offset is NOT incremented
		//
		// @parm short val		- value to write
		// @parm byte[] buff	- buffer to write to
		// @parm int offset		- offset in buffer
		public static void packShort(short val, byte[] buff, int offset)
		{
			writeNative(val, 2, buff, offset);
		}
		
		
		//-------------------------------------------------------------------------------------------------------------
		// packInt - Types to allow for ease of calling. Accepts a type of the required length
		// offset is NOT incremented
		//
		// @parm int val		- value to write
		// @parm byte[] buff	- buffer to write to
		// @parm int offset		- offset in buffer
		public static void packInt(int val, byte[] buff, int offset)
		{
			writeNative(val, 4, buff, offset);
		}
		
		
		//-------------------------------------------------------------------------------------------------------------
		// packLong - Types to allow for ease of calling. Accepts a type of the required length
		// offset is NOT incremented
		//
		// @parm long val		- value to write
		// @parm byte[] buff	- buffer to write to
		// @parm int offset		- offset in buffer
		public static void packLong(long val, byte[] buff, int offset)
		{
			writeNative(val, 8, buff, offset);
		}
		
		
		//-------------------------------------------------------------------------------------------------------------
		// writeNative - Generic function to write a native value into a byte array
		// offset is NOT incremented
		//
		// @parm int size		- size of type to write (1,2,4,8)
		// @parm long val		- value to write
		// @parm byte[] buff	- buffer to write to
		// @parm int offset		- offset in buffer
		public static void  writeNative(long val, int size, byte[] buff, int offset)
		{
			// Writes the most significant byte first, so 0x0102 with size 2 gives bytes 01, 02.
			// Bits above size bytes are dropped.
			int s = 8 * (size - 1);
			for (int i = 0; i < size; i++)
			{
				buff[offset] = (byte) ((val >> s) & 0xFF);
				offset++;
				s -= 8;
			}
		}
	}
}
