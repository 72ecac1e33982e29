/*
 * Keyed digests for packet checks. reset reinitializes the hash and feeds a passphrase into it
 * before any packet bytes, so digests match only when both ends share the algorithm and
 * passphrase. Callers follow update, then digest or test, then reset, because digest finalizes the
 * hash state. The algorithm is chosen by name, and a CRC variant pads its checksum to eight bytes.
 */
using System;
using System.Security.Cryptography;

namespace com.lanritro.foundation.drivers.multicast.crypto
{

	using System;
	using System.Security.Cryptography;

	using fCRC32 = com.lanritro.foundation.fbase.fCRC32;
	
	public abstract class fDigest
	{
		public abstract int getLength();
		
		public abstract void update(byte[] data);
		public abstract void update(byte[] data, int offset, int len);
		public abstract void reset();
		public abstract byte[] digest();
		public abstract fDigest getNewInstance();

		/// <summary>
		/// Either returns true or throws IOException on a length or byte mismatch; it calls digest,
		/// so the hash state is finalized afterwards.
		/// </summary>
		public virtual bool test(byte[] crc)
		{
			byte[] b = digest();
			if (b.Length != crc.Length)
			{
				throw new System.IO.IOException("CRCException: lengths do not match");
			}
			for (int i = 0; i < crc.Length; i++)
			{
				if (b[i] != crc[i])
				{
					throw new System.IO.IOException("CRCException: Digests do not match");
				}
			}
			return true;
		}

		public string byteArrayToString(byte[] data)
		{
			return byteArrayToString(data, data.Length);
		}

		/// <summary>
		/// Formats the first len bytes as two-digit uppercase hex, each followed by a comma, inside
		/// brackets and ending with a newline.
		/// </summary>
		public string byteArrayToString(byte[] data, int len)
		{
			string output = "[";
			for (int i = 0; i < len; i++)
			{
				long tmp = data[i];
				if (tmp < 0)
				{
					tmp = (tmp * - 1) + 128;
				}
				output = output + tmp.ToString("X2") + ",";
			}
			return output + "]\n";
		}
	}
	
	internal class fMD5Digest:fStandardDigests
	{
		public fMD5Digest(byte[] password):base("MD5", password)
		{
		}
	}
	
	/// <summary>
	/// Wraps a HashAlgorithm; update hashes bytes without producing output by passing a null output
	/// buffer to TransformBlock.
	/// </summary>
	internal class fStandardDigests:fDigest
	{
		protected HashAlgorithm myDigest;
		protected byte[] myPassphrase;
		protected byte[] myHash;
		protected String myHashName;
		
		public fStandardDigests(String algorithm, byte[] password):base()
		{
			myHashName = algorithm;
			myPassphrase = password;
			setup();
		}
		
		/// <summary>
		/// Bytes in the hash, e.g. 16 for the 128 bits of MD5 and 20 for the 160 bits of SHA-1.
		/// </summary>
		public override int getLength()
		{
			return myDigest.HashSize / 8;
		}
		
		
		public override void update(byte[] data)
		{
			update(data, 0, data.Length);
		}
		
		public override void update(byte[] data, int offset, int len)
		{
			myDigest.TransformBlock(data, offset, len, null, 0);
		}
		
		/// <summary>
		/// Finishes with an empty final block and returns the completed Hash.
		/// </summary>
		public override byte[] digest()
		{
			myDigest.TransformFinalBlock(new byte[0], 0, 0);
			return myDigest.Hash;
		}
		
		/// <summary>
		/// A separate object with its own hash state, built from the same name and passphrase.
		/// </summary>
		public override fDigest getNewInstance()
		{
			return new fStandardDigests(myHashName, myPassphrase);
		}
		
		public override void reset()
		{
			myDigest.Initialize();
			myDigest.TransformBlock(myPassphrase, 0, myPassphrase.Length, null, 0);
		}
		
		protected void  setup()
		{
			// Names are matched case-insensitively: CRC selects fCRC32, SHA1 or SHA selects SHA-1,
			// and any other name falls back to MD5.
			switch (myHashName.ToUpper())
			{
				
				case "CRC":
					myDigest = new fCRC32();
					break;
				
				case "SHA1":
				case "SHA":
					myDigest = new SHA1CryptoServiceProvider();
					break;
				
				default: 
					myDigest = new MD5CryptoServiceProvider();
					break;
				
			}
			if (myDigest.CanTransformMultipleBlocks)
			{
				myDigest.TransformBlock(myPassphrase, 0, myPassphrase.Length, null, 0);
			}
		}
	}
	
	internal class fCrc32Digest:fStandardDigests
	{
	   public fCrc32Digest(byte[] password):base("CRC", password)
	   {
	   }
	   
	   public override int getLength()
	   {
	       return 8;
	   }
	   
       /// <summary>
       /// Returns eight bytes: four zeros followed by the first four bytes of the CRC hash,
       /// matching the length reported by getLength.
       /// </summary>
       public override byte[] digest()
       {
           byte[] backup = new byte[8];
           myDigest.TransformFinalBlock(new byte[0], 0, 0);
           byte[] tmp = myDigest.Hash;
           Array.Copy(tmp, 0, backup, 4, 4);
           return backup;
       }
   }
}
