using System;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using System.Text;

namespace com.lanritro.foundation.security
{	
	public class fCredential : fBaseTransportObject
	{
		private byte[] myCredential;

		private string myName;

		/// <summary>
		/// The default credential is the UTF-8 bytes of the name "Anonymous".
		/// </summary>
		public fCredential()
		{
			myName = "Anonymous";
			System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();
			myCredential = utf8.GetBytes(myName);
		} // Constructor

		public fCredential(String name, byte[] acredential)
		{
			myName = name;
			myCredential = acredential;
		} // Constructor

		public string getName()
		{
			return myName;
		}

		public byte[] getCredential()
		{
			return myCredential;
		}

		/// <summary>
		/// Accepts another credential or a plain name and compares names only, not the credential
		/// bytes. Any other type, or a null name, gives false. Being lowercase, this does not
		/// override Object.Equals.
		/// </summary>
		public bool equals(Object test) {
			string name = null;
			if (test is fCredential)
				name = ((fCredential)test).getName();
			else if (test is string)
				name = ((string)test);
			else return false;

			string internalName = myName;
			return (internalName.CompareTo(name) == 0);
		} // equals

		/// <summary>
		/// Reads the credential name and credential bytes from the supplied stream.
		/// </summary>
		/// <param name="ois">The stream to read the credential object from.</param>
		public void readExternal(fEventInputStream ois)
		{
			// Fields are read in the order writeExternal writes them: name first, then bytes.
			myName = ois.readString();
			myCredential = ois.readByteArray();
		}

		/// <summary>
		/// Writes the credential name and credential bytes to the supplied stream.
		/// </summary>
		/// <param name="oos">The stream to write the credential object on to.</param>
		public void writeExternal(fEventOutputStream oos)
		{
			oos.writeString(myName);
			oos.writeByteArray(myCredential);
		}

		public int getSize()
		{
			// Adds 4 for each field plus the name's character count and the credential length. For
			// the default "Anonymous" that is 4 + 9 + 4 + 9 = 26.
			int strLen = 4 + myName.Length;
			return strLen + 4 + myCredential.Length;
		}

	} // fCredential

	
}
