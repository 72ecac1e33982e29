using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
namespace com.lanritro.foundation.security.sasl
{
    /// <summary>
    /// SASL settings shared by the login contexts.
    /// </summary>
    public static class Defs
    {
        /// <summary>
        /// Mechanism names, as given in the Nirvana.sasl.client.mechanism variable, matched
        /// without regard to case.
        /// </summary>
        public static readonly IDictionary<string, MechNames> nirvanaMechanismsFromString =
            new Dictionary<string, MechNames>(StringComparer.OrdinalIgnoreCase)
            {
                {"PLAIN", MechNames.PLAIN},
                {"CRAM-MD5", MechNames.CRAM_MD5},
                {"DIGEST-MD5", MechNames.DIGEST_MD5}
            };

        /// <summary>
        /// The password as sent when prehashing is on: SHA-256 of the lower-cased user name, a
        /// colon and the password, in UTF-8.
        /// </summary>
        public static byte[] hashPassword(string user, SecureString password)
        {
            string plain = new NetworkCredential(string.Empty, password).Password;
            return SHA256.HashData(Encoding.UTF8.GetBytes(user.ToLower() + ":" + plain));
        }
    }
}
