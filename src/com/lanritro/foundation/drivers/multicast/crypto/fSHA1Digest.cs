namespace com.lanritro.foundation.drivers.multicast.crypto
{
	/// <summary>
	/// SHA-1 digest keyed with the passphrase.
	/// </summary>
	internal class fSHA1Digest : fStandardDigests
	{
		public fSHA1Digest(byte[] password) : base("SHA", password)
		{
		}
	}
}
