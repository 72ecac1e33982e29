/*
 * Converts client SASL mechanism values to MechNames one for one, keeping array order. A null
 * array gives null, and a value with no table entry throws KeyNotFoundException.
 */
using System.Collections.Generic;

using com.lanritro.foundation.security.sasl;

namespace com.lanritro.nirvana.client
{
    static class nSaslMechanismProcessor
    {
        /// <summary>
        /// Only PLAIN, DIGEST_MD5 and CRAM_MD5 have entries.
        /// </summary>
        private static readonly Dictionary<nSASLMechanism, MechNames> translator = new Dictionary<nSASLMechanism, MechNames> {
            { nSASLMechanism.PLAIN     , MechNames.PLAIN     },
            { nSASLMechanism.DIGEST_MD5, MechNames.DIGEST_MD5},
            { nSASLMechanism.CRAM_MD5,   MechNames.CRAM_MD5  }
        };

        internal static MechNames[] toMechNames(nSASLMechanism[] clientMechs)
        {
            if (clientMechs == null)
                return null;

            MechNames[] mechs = new MechNames[clientMechs.Length];
            for (int i = 0; i < clientMechs.Length; i++)
            {
                mechs[i] = translator[clientMechs[i]];
            }
            return mechs;
        }
    }
}
