/*
 * Holds a user name and password as a NetworkCredential, optionally together with SASL mechanism
 * preferences.
 */
using System.Net;
using System.Security;
using com.lanritro.foundation.security.sasl;

namespace com.lanritro.foundation.security
{
	public class fAuthCredential
	{
        private NetworkCredential creds;
		private readonly MechNames[] mechPrefs;
		/// <summary>
		/// The preference array is shared with other by reference, not cloned.
		/// </summary>
		public fAuthCredential(fAuthCredential other)
		{
            creds = new NetworkCredential(other.creds.UserName, other.creds.SecurePassword);
			mechPrefs = other.mechPrefs;
		}
        /// <summary>
        /// Constructors without a preference argument leave mechPrefs null, so getMechPrefs then
        /// returns null.
        /// </summary>
        public fAuthCredential(NetworkCredential creds)
        {
            this.creds = creds;
        }

		public fAuthCredential(System.String userName)
		{
            // Casting null to string selects the string-password overload of the NetworkCredential
            // constructor.
            creds = new NetworkCredential(userName, (string)null);
		}
        public fAuthCredential(NetworkCredential creds, MechNames[] SASLMechPrefs)
        {
            this.creds = creds;
            mechPrefs = SASLMechPrefs;
        }
        public fAuthCredential(System.String userName, SecureString password, MechNames[] SASLMechPrefs)
		{
            creds = new NetworkCredential(userName, password);
			mechPrefs = SASLMechPrefs;
		}

		public MechNames[] getMechPrefs()
		{
			return mechPrefs;
		}

		/// <summary>
		/// True only when the stored password has at least one character.
		/// </summary>
		public bool hasPassword()
		{
            return creds.SecurePassword.Length > 0;
		}

		public string getUserName()
		{
            return creds.UserName;
		}

        public NetworkCredential getCredentials()
        {
            return creds;
        }

		/// <summary>
		/// Drops the stored password; the NetworkCredential that the caller passed in keeps its own.
		/// </summary>
		public void dispose()
		{
			creds = new NetworkCredential(creds.UserName, (string)null);
		}
	}
}
