/*
 * Connects to a local server through shared memory. A handshake on a connect-request map yields a
 * buffer name and size, and the driver then talks through a pair of memory-mapped streams named
 * from them. The constructor runs that handshake and then registers with SHMDriverTimeOutMonitor,
 * and close unregisters before closing both streams.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.drivers.configuration;
using com.lanritro.foundation.drivers.shm;
using com.lanritro.foundation.security;

namespace com.lanritro.foundation.drivers
{
	class fSHMDriver:fDriver
	{
		/// <summary>
		/// Byte positions within the connect-request map: the random client value, the packed name
		/// length and buffer size, and the start of the name bytes.
		/// </summary>
		readonly int sRandomId = 9;
		readonly int sNameLenPos = 17;
		readonly int sNamePos = 25;
		readonly long active = 1;
		readonly long confirm = 2;
		readonly int sCommandPos;
		readonly long idle;
		fMemoryMappedInputStream myInput;
		fMemoryMappedOutputStream myOutput;
		string myPathName;
		long myTimeout = 10000;
		
		public fSHMDriver(String name, fLoginContext ctx)
			:base(ctx)
		{
			connectToServer(name);
			SHMDriverTimeOutMonitor.getInstance().add(this);
		}
		
		public override bool isIPC()
		{ 
			return true;
		}
		
		void connectToServer(String pathName)
		{
			string connectRequestPath = pathName + "/connectRequest";
			fMemoryMap map = new fMemoryMap(connectRequestPath,8192,false);
			Random rand = new Random((int)fTimer.currentTimeMillis());
			
			bool connectValueOK = false;
			
			long timeout = fTimer.getTicks()+20000;
			while(!connectValueOK)
			{
				// Sleeps 1 ms between checks until the command slot reads idle or the deadline set
				// 20000 ticks ahead passes; one deadline covers every attempt of the loop.
				while(map.ReadInt64(sCommandPos) != idle && timeout > fTimer.getTicks())
				{
					Thread.Sleep(1);
				}
				if(map.ReadInt64(sCommandPos) != idle)
					throw new Exception("SHM> Client timed out waiting for server to respond");
					map.Write(sCommandPos, active);
					long val = rand.Next();
					while(val==0)
						val = rand.Next();
				
					map.Write(sRandomId, val);
					while(map.ReadInt64(sCommandPos) != confirm && timeout > fTimer.getTicks())
					{
						Thread.Sleep(1);
					}
					if(map.ReadInt64(sCommandPos) != confirm)
						throw new Exception("SHM> Client timed out waiting for server to respond");
					// A mismatch sends the loop back to wait for the slot and try again with a new
					// random value.
					if(map.ReadInt64(sRandomId) == val)
						connectValueOK = true;
			}
			
			// The low 32 bits hold the name length and the high 32 bits the buffer size; for
			// example 0x0000100000000008 gives an 8-byte name and a 4096-byte buffer.
			long val64 = map.ReadInt64(sNameLenPos);
			int nameLen = (int)(val64 & 0xffffffff);
			int bufSize = (int)(val64 >> 32);
			byte[] buffer = new byte[nameLen];
			map.ReadArray(sNamePos, buffer, 0, nameLen);
			// Writing idle back frees the command slot once the reply has been read.
			map.Write(sCommandPos,idle);
			map.Dispose();
			UTF8Encoding encoding = new UTF8Encoding();
			String bufferName = encoding.GetString(buffer);
			myOutput = new fMemoryMappedOutputStream(pathName+bufferName+"_srv_out",bufSize);
			myInput  = new fMemoryMappedInputStream(pathName+bufferName+"_srv_in",bufSize,myTimeout);
			// Blocks until a reader attaches to the output map, with a limit of 10000.
			myOutput.waitForReader(10000);
			myID = pathName+bufferName;
			myPathName = pathName;
		}
		
		public override void close()
		{
			SHMDriverTimeOutMonitor.getInstance().remove(this);
			base.close();
			myOutput.Close();
			myInput.Close();
		}
		
		public bool hasTimedOut()
		{
			return myInput.hasTimedOut();
		}
		
		public override fConnectionDetails getConnectionDetails()
		{
			return new fConnectionDetails("shm://"+myPathName);
		}
		
		public override Boolean isSecure()
		{
			return false;
		}

		public override Stream getInputStream()
		{
			return myInput;
		}

		public override Stream getOutputStream()
		{
			return myOutput;
		}

		public override void setTimeout(int value)
		{
		}
		
		public override int getTimeout()
		{
			return 0;
		}
		
		public override String getId()
		{
			return myID;
		}

		public override String getLocalId()
		{
			char[] c = new char[0];
			return new String(c);
		}

		public override int getLocalPort()
		{
			return 0;
		}


	}
}
