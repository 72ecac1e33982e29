namespace com.lanritro.foundation.drivers.multicast.crypto
{
	/// <summary>
	/// The digest used when no checksum is wanted: it takes any data and gives an empty digest,
	/// which an empty checksum matches.
	/// </summary>
	internal class fNullDigest : fDigest
	{
		private readonly byte[] myPassphrase;

		public fNullDigest(byte[] passphrase)
		{
			myPassphrase = passphrase;
		}

		public override int getLength()
		{
			return 0;
		}

		public override void update(byte[] data)
		{
		}

		public override void update(byte[] data, int offset, int len)
		{
		}

		public override void reset()
		{
		}

		public override byte[] digest()
		{
			return new byte[0];
		}

		public override fDigest getNewInstance()
		{
			return new fNullDigest(myPassphrase);
		}
	}
}
