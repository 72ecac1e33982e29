/*
 * Builds a MailKit SASL mechanism for the first requested name from the caller's credentials and
 * wraps it in a client that works in raw bytes. createSaslClient throws fSaslException for an
 * empty request or an unsupported first name. The returned client answers each server challenge
 * through evaluateChallenge until isComplete reports the mechanism authenticated.
 */
using System;
using MailKit.Security;
namespace com.lanritro.foundation.security.sasl
{
    /// <summary>
    /// fSasl over the MailKit package's SASL mechanisms (PLAIN, CRAM-MD5, DIGEST-MD5).
    /// </summary>
    internal class fMailKitSasl : fSasl
    {
        public fSaslClient createSaslClient(MechNames[] mechnames, string protocol, string serverName, fAuthCredential cbh)
        {
            if (mechnames == null || mechnames.Length == 0)
            {
                throw new fSaslException("No SASL mechanism requested");
            }
            // Only the first name is used; later names are never tried as fallbacks, so the caller
            // must put the wanted mechanism first.
            switch (mechnames[0])
            {
                case MechNames.PLAIN:
                    return new fMailKitSaslClient(new SaslMechanismPlain(cbh.getCredentials()));
                case MechNames.CRAM_MD5:
                    return new fMailKitSaslClient(new SaslMechanismCramMd5(cbh.getCredentials()));
                case MechNames.DIGEST_MD5:
                    // The digest-uri is protocol/serverName; MailKit takes it from a URI's scheme
                    // and host, and System.Uri lower-cases the scheme.
#pragma warning disable 618
                    return new fMailKitSaslClient(new SaslMechanismDigestMd5(new Uri(protocol + "://" + serverName), cbh.getCredentials()));
#pragma warning restore 618
                default:
                    throw new fSaslException("Unsupported SASL mechanism " + mechnames[0]);
            }
        }

        private class fMailKitSaslClient : fSaslClient
        {
            private readonly SaslMechanism myMechanism;

            public fMailKitSaslClient(SaslMechanism mechanism)
            {
                myMechanism = mechanism;
            }

            public bool hasInitialResponse()
            {
                return myMechanism.SupportsInitialResponse;
            }

            public bool isComplete()
            {
                return myMechanism.IsAuthenticated;
            }

            public byte[] evaluateChallenge(byte[] challenge)
            {
                try
                {
                    // MailKit takes and returns base64 text, so the challenge is encoded going in
                    // and the response decoded coming out; a null response stays null rather than
                    // becoming an empty array.
                    string response = myMechanism.Challenge(Convert.ToBase64String(challenge));
                    return response == null ? null : Convert.FromBase64String(response);
                }
                catch (AuthenticationException e)
                {
                    // MailKit's refusal is rethrown as the package's own exception with the
                    // mechanism in the message, e.g. "SASL-PLAIN challenge refused: ...".
                    throw new fSaslException("SASL-" + getMechanismName() + " challenge refused: " + e.Message);
                }
            }

            public string getMechanismName()
            {
                return myMechanism.MechanismName;
            }

            public void dispose()
            {
            }
        }
    }
}
